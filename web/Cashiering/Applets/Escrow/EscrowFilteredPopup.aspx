<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Select Escrow Account</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<h2>Select Escrow Account</h2>
<wx:Grid ID="gdAccounts" runat="server" Bind="EscrowAccountCollection" KeyColumn="gcAccountKey" ZoomRuleId="OnSelectAccount">
  <wx:GridColumn ID="gcAccountKey" runat="server" Bind="EscrowAccountKey" HideAlways="true" />
  <wx:GridColumn ID="gcAccountNumber" runat="server" Bind="AccountNumber" HeaderText="Account" />
  <wx:GridColumn ID="gcHolder" runat="server" Bind="AccountHolder.LastName" HeaderText="Holder" />
  <wx:GridColumn ID="gcBalance" runat="server" Bind="AccountBalance" HeaderText="Balance" />
  <wx:GridColumn ID="gcMinimum" runat="server" Bind="MinimumAccountBalanceValue" HeaderText="Minimum" />
</wx:Grid>
<wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="DefaultCloseRule" />
</form>
</body>
</html>
