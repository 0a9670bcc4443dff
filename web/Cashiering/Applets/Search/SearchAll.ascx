<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebLName" runat="server" Bind="Charge.Search_Name" LabelText="Name" />
<wx:EditBox ID="ebSearchAccountNumber" runat="server" Bind="Charge.Search_AccountNumber" LabelText="Account" ChangeRuleId="OnAccountNumberChange" PopupRuleId="OnAccountNumberCustomPopupClick" />
<wx:EditBox ID="ebSearchAccountBillNumber" runat="server" Bind="Charge.Search_BillNumber" LabelText="Bill number" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchApplicationNumber" runat="server" Bind="Charge.Search_ApplicationNumber" LabelText="Application number" />
<wx:EditBox ID="ebSearchGroupName" runat="server" Bind="Charge.Search_GroupName" LabelText="Group name" PopupRuleId="OnGroupNamePopup" />
