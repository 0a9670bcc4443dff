<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebParcelID" runat="server" LabelText="Parcel" Bind="Charge.Search_Location" PopupRuleId="OnPopupWindowOpen" />
