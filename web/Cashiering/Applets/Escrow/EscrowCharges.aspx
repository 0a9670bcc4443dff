<%@ Page Language="C#" Inherits="Welririx.Cashiering.EscrowCharges" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Escrow Deposit</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<wx:EditBox ID="ebECContractor" runat="server" LabelText="Contractor" PopupRuleId="OnContractorEntry" />
<wx:EditBox ID="ebECEscrowNo" runat="server" Bind="Charge.ChargeDetails" LabelText="Escrow" Enabled="false" />
<wx:EditBox ID="ebECEscrowBal" runat="server" LabelText="Room to maximum" FormatType="Decimal" Enabled="false" />
<wx:EditBox ID="ebECDeposit" runat="server" Bind="Charge.Total" LabelText="Deposit" FormatType="Decimal" />
<wx:Grid ID="gdChargesGrid" runat="server" Bind="ChargeCollection">
  <wx:GridColumn ID="gcPlaceholder" runat="server" Bind="ChargeDetails" HeaderText="Charge" />
</wx:Grid>
<wx:NavigationBar ID="NavigationBar1" runat="server">
  <wx:Button ID="btnAdd" runat="server" ButtonText="Add" ClickRuleId="OnAddCharge" />
  <wx:Button ID="btnClear" runat="server" ButtonText="Clear" ClickRuleId="DefaultClearRule" />
  <wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="DefaultCloseRule" />
</wx:NavigationBar>
</form>
</body>
</html>
