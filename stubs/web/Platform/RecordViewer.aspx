<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Record</title><link rel="stylesheet" href="site.css" /></head>
<body>
<form id="form1" runat="server">
<wx:Grid ID="gdFields" runat="server" KeyColumn="Field">
  <wx:GridColumn ID="Field" runat="server" HeaderText="Field" />
  <wx:GridColumn ID="Value" runat="server" HeaderText="Value" />
</wx:Grid>
<wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="DefaultCloseRule" />
</form>
</body>
</html>
