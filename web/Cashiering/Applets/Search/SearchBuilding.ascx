<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebSearchBuildingApplicationNumber" runat="server" LabelText="Application number" Bind="Charge.Search_ApplicationNumber" />
<wx:EditBox ID="ebSearchBuildingApplicationType" runat="server" LabelText="Type" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchBuildingApplicationStatus" runat="server" LabelText="Status" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchBuildingApplicationGroupName" runat="server" LabelText="Group name" Bind="Charge.Search_GroupName" PopupRuleId="OnGroupNamePopup" />
