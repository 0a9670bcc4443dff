<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebSearchPlanningApplicationNumber" runat="server" LabelText="Application number" Bind="Charge.Search_ApplicationNumber" />
<wx:EditBox ID="ebSearchPlanningApplicationGroupName" runat="server" LabelText="Group name" Bind="Charge.Search_GroupName" PopupRuleId="OnGroupNamePopup" />
<wx:EditBox ID="ebSearchPlanningApplicationType" runat="server" LabelText="Type" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchPlanningApplicationStatus" runat="server" LabelText="Status" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchPlanningApplicationProjectName" runat="server" LabelText="Project" PopupRuleId="OnPopupWindowOpen" />
