<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.Cashiering.SearchExternalCharges" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Lookup Form</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server"></form>
</body>
</html>
