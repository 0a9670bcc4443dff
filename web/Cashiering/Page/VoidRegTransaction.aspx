<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Void Register Transaction</title><link rel="stylesheet" href="../../Platform/site.css" /></head>
<body>
<form id="Form1" runat="server">
<h2>Void the transaction</h2>
<wx:EditBox ID="ebUserName" runat="server" LabelText="User name" />
<wx:EditBox ID="ebPassword" runat="server" LabelText="Password" FormatType="Password" />
<wx:EditBox ID="ebVoidReason" runat="server" LabelText="Void reason code" Required="true" />
<wx:NavigationBar ID="nbVoid" runat="server">
  <wx:Button ID="btnOK" runat="server" ButtonText="Void" ClickRuleId="OnVoidComplete" />
  <wx:Button ID="btnClose" runat="server" ButtonText="Cancel" ClickRuleId="OnVoidClose" />
</wx:NavigationBar>
</form>
</body>
</html>
