<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Edit Payment Distributions</title><link rel="stylesheet" href="../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<h2>Edit Payment Distributions</h2>
<wx:Grid ID="gdDistributionGrid" runat="server" Bind="RegisterTransaction.PaymentDistributions" KeyColumn="gcDistIndex" UpdateRuleId="OnEditDistribution" DeleteRuleId="OnRemoveDistribution">
  <wx:GridColumn ID="gcDistIndex" runat="server" Bind="DistributionKey" HideAlways="true" />
  <wx:GridColumn ID="gcDistPayment" runat="server" Bind="DrawerTransaction.TransactionNumber" HeaderText="Payment #" />
  <wx:GridColumn ID="gcDistTender" runat="server" Bind="DrawerTransaction.Tender" HeaderText="Tender" />
  <wx:GridColumn ID="gcDistCharge" runat="server" Bind="Charge.ChargeDetails" HeaderText="Charge" />
  <wx:GridColumn ID="gcDistStatus" runat="server" Bind="Status" HeaderText="Status" />
  <wx:GridColumn ID="gcDistDistribution" runat="server" Bind="DistributionAmount" HeaderText="Amount" Editable="true" />
</wx:Grid>
<wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="OnEditDistributionsClosed" />
</form>
</body>
</html>
