<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Supervisor Override</title><link rel="stylesheet" href="../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<h2>Supervisor Override</h2>
<wx:Label ID="lblMessage" runat="server" />
<wx:EditBox ID="ebUserName" runat="server" LabelText="Supervisor" />
<wx:EditBox ID="ebPassword" runat="server" LabelText="Password" FormatType="Password" />
<wx:NavigationBar ID="nbOverride" runat="server">
  <wx:Button ID="btnOK" runat="server" ButtonText="OK" ClickRuleId="OnOverride" />
  <wx:Button ID="btnCancel" runat="server" ButtonText="Cancel" ClickRuleId="OnCancel" />
</wx:NavigationBar>
</form>
</body>
</html>
