<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:Grid ID="gdPayments" runat="server" KeyColumn="gcTranNum" SelectRuleId="OnSelectPaymentFromGrid">
  <wx:GridColumn ID="gcTranNum" runat="server" HeaderText="Payment #" />
  <wx:GridColumn ID="gcStatus" runat="server" HeaderText="Status" />
  <wx:GridColumn ID="gcTender" runat="server" HeaderText="Tender" />
  <wx:GridColumn ID="CheckCardNo" runat="server" HeaderText="Check / Card" />
  <wx:GridColumn ID="gcTotalAmt" runat="server" HeaderText="Amount" />
  <wx:GridColumn ID="gcAppliedAmt" runat="server" HeaderText="Applied" />
  <wx:GridColumn ID="gcAvailableAmt" runat="server" HeaderText="Available" />
</wx:Grid>
<wx:NavigationBar ID="nbDistribution" runat="server">
  <wx:Button ID="btnApply" runat="server" ButtonText="Apply" ClickRuleId="OnDistributePayment" />
  <wx:Button ID="btnOverPay" runat="server" ButtonText="Overpay" ClickRuleId="OnAddOverpayment" />
  <wx:Button ID="btnClear" runat="server" ButtonText="Clear" ClickRuleId="OnClearDistributions" />
  <wx:Button ID="btnReverse" runat="server" ButtonText="Reverse" ClickRuleId="OnVoidPayment" />
  <wx:Button ID="btnAdvanced" runat="server" ButtonText="Edit Distributions" ClickRuleId="OnEditDistributions" />
</wx:NavigationBar>
<wx:Grid ID="gdChargesGrid" runat="server" Bind="RegisterTransaction.Charges" KeyColumn="gcChargeKey" MultiSelect="true" SelectRuleId="OnSelectCharge">
  <wx:GridColumn ID="gcChargeKey" runat="server" Bind="ChargeKey" HideAlways="true" />
  <wx:GridColumn ID="gcChargeDetails" runat="server" Bind="ChargeDetails" HeaderText="Charge" />
  <wx:GridColumn ID="gcTotal" runat="server" Bind="Total" HeaderText="Total" />
  <wx:GridColumn ID="gcPaid" runat="server" Bind="PaymentAmount" HeaderText="Paid" />
</wx:Grid>
