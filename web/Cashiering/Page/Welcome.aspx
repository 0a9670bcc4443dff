<%@ Page Language="C#" Inherits="Welririx.Cashiering.Welcome" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Cash Register</title><link rel="stylesheet" href="../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<div id="container" style="visibility:hidden">Validating this machine...</div>
<p>Opening the cash register...</p>
<wx:EditBox ID="ebHidden" runat="server" Visible="false" />
</form>
</body>
</html>
