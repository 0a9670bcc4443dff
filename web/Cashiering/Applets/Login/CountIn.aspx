<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Count In Drawer</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<h2>Count in the drawer</h2>
<wx:EditBox ID="ebCashIn" runat="server" LabelText="Cash in the drawer" Bind="CashDrawer.CashInAmount" FormatType="Decimal" />
<wx:NavigationBar ID="nbCountIn" runat="server">
  <wx:Button ID="btnCountIn" runat="server" ButtonText="Count In" ClickRuleId="OnCountIn" />
  <wx:Button ID="btnCancel" runat="server" ButtonText="Cancel" ClickRuleId="DefaultCloseRule" />
</wx:NavigationBar>
</form>
</body>
</html>
