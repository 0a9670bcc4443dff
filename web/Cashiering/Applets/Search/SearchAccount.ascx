<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebSearchAccountNumber" runat="server" ChangeRuleId="OnAccountNumberChange" LabelText="Account" Bind="Charge.Search_AccountNumber" PopupRuleId="OnAccountNumberCustomPopupClick" />
<wx:EditBox ID="ebSearchAccountBillType" runat="server" LabelText="Bill type" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchAccountBillNumber" runat="server" LabelText="Bill number" Bind="Charge.Search_BillNumber" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchAccountBillStatus" runat="server" LabelText="Bill status" PopupRuleId="OnPopupWindowOpen" />
