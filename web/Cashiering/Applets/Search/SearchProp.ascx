<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebPropertyID" runat="server" LabelText="Property" Bind="Charge.Search_Location" PopupRuleId="OnPopupWindowOpen" />
