<%@ Page Language="C#" Inherits="Welririx.Cashiering.SearchExternalCharges" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Lookup Form</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="Form1" runat="server">

</form>
</body>
</html>
