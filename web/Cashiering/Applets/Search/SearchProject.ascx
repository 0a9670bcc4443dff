<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebSearchProjectApplicationNumber" runat="server" LabelText="Application number" Bind="Charge.Search_ApplicationNumber" />
<wx:EditBox ID="ebSearchProjectApplicationType" runat="server" LabelText="Type" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchProjectApplicationSubdivision" runat="server" LabelText="Subdivision" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchProjectApplicationStatus" runat="server" LabelText="Status" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchProjectApplicationGroupName" runat="server" LabelText="Group name" Bind="Charge.Search_GroupName" PopupRuleId="OnGroupNamePopup" />
