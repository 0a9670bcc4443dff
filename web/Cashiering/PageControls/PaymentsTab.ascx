<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:DropDownBox ID="ddPaymentMethod" runat="server" LabelText="Tender" Bind="DrawerTransaction.Tender" ChangeRuleId="OnPaymentMethodSelect" />
<wx:EditBox ID="ebPMAmount" runat="server" LabelText="Amount" Bind="DrawerTransaction.TransactionAmount" FormatType="Decimal" ChangeRuleId="OnCashPaymentAmountChange" />
<wx:CheckBox ID="cbApplyExtraFundsAsOverpay" runat="server" LabelText="Apply extra as overpayment" />
<wx:UserControlContainer ID="uccPayments" runat="server" />
<wx:Button ID="btPay" runat="server" ButtonText="Pay" ClickRuleId="OnTenderPay" />
<wx:Grid ID="gdChargesGrid" runat="server" Bind="RegisterTransaction.Charges" KeyColumn="gcChargeKey" MultiSelect="true" SelectRuleId="OnSelectCharge">
  <wx:GridColumn ID="gcChargeKey" runat="server" Bind="ChargeKey" HideAlways="true" />
  <wx:GridColumn ID="gcChargeDetails" runat="server" Bind="ChargeDetails" HeaderText="Charge" />
  <wx:GridColumn ID="gcTotal" runat="server" Bind="Total" HeaderText="Total" />
  <wx:GridColumn ID="gcPaid" runat="server" Bind="PaymentAmount" HeaderText="Paid" />
</wx:Grid>
<wx:Label ID="lblTotalDue" runat="server" LabelText="Total due" Bind="RegisterTransaction.DisplayTotalDue" DecimalPlaces="2" />
<wx:Label ID="lblTotalPaid" runat="server" LabelText="Paid" Bind="RegisterTransaction.DisplayTotalPaid" DecimalPlaces="2" />
<wx:Label ID="lblBalance" runat="server" LabelText="Balance" Bind="RegisterTransaction.DisplayTransactionBalance" DecimalPlaces="2" />
<wx:Label ID="lblChange" runat="server" LabelText="Change" Bind="RegisterTransaction.Change" DecimalPlaces="2" />
