<%@ Control Language="C#" Inherits="Welririx.Cashiering.GenericChargeSwap" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<h2>Unpaid charges</h2>
<wx:EditBox ID="ebDetails" runat="server" Bind="ExternalCharge.ChargeDetails" LabelText="Details start with" />
<wx:Grid ID="gdExternalCharges" runat="server" Moniker="Welririx.Cashiering.ExternalCharge" KeyColumn="EXTCHGKEY" MultiSelect="true">
  <wx:GridColumn ID="EXTCHGKEY" runat="server" Bind="ExternalChargeKey" HideAlways="true" />
  <wx:GridColumn ID="gcDetails" runat="server" Bind="ChargeDetails" HeaderText="Details" />
  <wx:GridColumn ID="gcSubtotal" runat="server" Bind="Subtotal" HeaderText="Amount" />
</wx:Grid>
