<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebSearchTradeLicenseNumber" runat="server" LabelText="License number" Bind="Charge.Search_ApplicationNumber" />
<wx:EditBox ID="ebSearchTradeLicenseType" runat="server" LabelText="Type" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchTradeLicenseStatus" runat="server" LabelText="Status" PopupRuleId="OnPopupWindowOpen" />
