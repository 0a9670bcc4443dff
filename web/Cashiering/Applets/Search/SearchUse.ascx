<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebSearchUseApplicationNumber" runat="server" LabelText="Application number" Bind="Charge.Search_ApplicationNumber" />
<wx:EditBox ID="ebSearchUseApplicationType" runat="server" LabelText="Type" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchUseApplicationStatus" runat="server" LabelText="Status" PopupRuleId="OnPopupWindowOpen" />
