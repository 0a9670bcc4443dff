<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Cash Register</title><link rel="stylesheet" href="../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<wx:GroupBox ID="gbContent" runat="server">
  <wx:NavigationBar ID="nbFunctions" runat="server">
    <wx:Button ID="btnReceipt" runat="server" ButtonText="Receipt" ClickRuleId="onReceipt" />
    <wx:Button ID="btnSuspend" runat="server" ButtonText="Suspend / Resume" ClickRuleId="OnSuspendResumTransaction" />
    <wx:Button ID="btnNoSale" runat="server" ButtonText="No Sale" ClickRuleId="onNoSale" />
    <wx:Button ID="btnCashCheck" runat="server" ButtonText="Cash a Check" ClickRuleId="OnCashCheckClicked" />
    <wx:Button ID="btnVoid" runat="server" ButtonText="Void / Cancel" ClickRuleId="onVoidTransaction" />
    <wx:Button ID="btnViewRegister" runat="server" ButtonText="Register Transactions" ClickRuleId="OnViewTransaction" ServerRuleParameter="REG" />
    <wx:Button ID="btnViewDrawer" runat="server" ButtonText="Drawer Transactions" ClickRuleId="OnViewTransaction" ServerRuleParameter="DRWR" />
    <wx:Button ID="btnLogOut" runat="server" ButtonText="Log Out" ClickRuleId="OnLogOutClicked" />
  </wx:NavigationBar>
  <wx:TabPane ID="tpRegisterOptions" runat="server">
    <wx:TabPage ID="tpCharges" runat="server" Title="Charges" ContentRuleId="Rule_swpCharges" RuleId="onChargesTabSelect" />
    <wx:TabPage ID="tpPayments" runat="server" Title="Payments" ContentRuleId="Rule_swpPayments" RuleId="onPaymentsTabSelect" />
    <wx:TabPage ID="tpViewPayments" runat="server" Title="View Payments" ContentRuleId="Rule_swpViewPayments" RuleId="onViewPaymentsTabSelect" />
  </wx:TabPane>
  <wx:Label ID="lblStatus" runat="server" />
</wx:GroupBox>
</form>
</body>
</html>
