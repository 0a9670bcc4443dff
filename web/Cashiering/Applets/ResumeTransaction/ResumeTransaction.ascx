<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<h2>Suspended transactions</h2>
<wx:Grid ID="grdTrans" runat="server" Moniker="Welririx.Cashiering.RegisterTransaction" RowRules="Resume=DefaultLoadRule">
  <wx:GridColumn ID="gcNumber" runat="server" Bind="RegisterTransactionNumber" HeaderText="Transaction #" />
  <wx:GridColumn ID="gcDate" runat="server" Bind="TransactionDateTime" HeaderText="Date" />
  <wx:GridColumn ID="gcCashier" runat="server" Bind="Cashier.Name" HeaderText="Cashier" />
</wx:Grid>
<wx:NavigationBar ID="nbResume" runat="server">
  <wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="QuitSearch" />
</wx:NavigationBar>
