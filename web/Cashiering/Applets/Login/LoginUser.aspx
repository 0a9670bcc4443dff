<%@ Page Language="C#" Inherits="Welririx.Cashiering.LoginUser" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Login</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<h2>Log in to a cash drawer</h2>
<wx:Grid ID="grdDrawerLookup" runat="server" KeyColumn="gcPrimary" ZoomRuleId="OnZoomAction">
  <wx:GridColumn ID="gcPrimary" runat="server" HideAlways="true" />
  <wx:GridColumn ID="gcRegister" runat="server" HeaderText="Register" />
  <wx:GridColumn ID="gcDrawerKey" runat="server" HeaderText="Drawer" />
  <wx:GridColumn ID="gcCashier" runat="server" HeaderText="Cashier" />
  <wx:GridColumn ID="gcStatus" runat="server" HeaderText="Status" />
  <wx:GridColumn ID="gcStart" runat="server" HeaderText="Start" />
  <wx:GridColumn ID="gcStop" runat="server" HeaderText="Stop" />
</wx:Grid>
<wx:NavigationBar ID="NBLogin" runat="server">
  <wx:Button ID="btnLogin" runat="server" ButtonText="Log In" ClickRuleId="OnZoomAction" />
  <wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="DefaultCloseRule" />
</wx:NavigationBar>
</form>
</body>
</html>
