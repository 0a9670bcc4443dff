<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebSearchCaseNumber" runat="server" LabelText="Case number" Bind="Charge.Search_ApplicationNumber" />
<wx:EditBox ID="ebSearchCaseType" runat="server" LabelText="Type" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchCaseStatus" runat="server" LabelText="Status" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchCaseGroup" runat="server" LabelText="Group" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchCaseResolution" runat="server" LabelText="Resolution" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchCaseGroupName" runat="server" LabelText="Group name" Bind="Charge.Search_GroupName" PopupRuleId="OnGroupNamePopup" />
