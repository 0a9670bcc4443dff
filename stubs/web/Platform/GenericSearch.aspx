<%@ Page Language="C#" Inherits="Welririx.Search.GenericSearchPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Search</title><link rel="stylesheet" href="site.css" /></head>
<body><form id="form1" runat="server"></form></body>
</html>
