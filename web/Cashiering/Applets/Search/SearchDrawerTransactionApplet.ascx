<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<h2>Drawer transactions</h2>
<wx:Grid ID="grdList" runat="server" Moniker="Welririx.Cashiering.DrawerTransaction">
  <wx:GridColumn ID="gcNumber" runat="server" Bind="TransactionNumber" HeaderText="Entry #" />
  <wx:GridColumn ID="gcRegTran" runat="server" Bind="RegisterTransaction.RegisterTransactionNumber" HeaderText="Transaction #" />
  <wx:GridColumn ID="gcDate" runat="server" Bind="TransactionDateTime" HeaderText="Date" />
  <wx:GridColumn ID="gcType" runat="server" Bind="TransactionType" HeaderText="Type" />
  <wx:GridColumn ID="gcTender" runat="server" Bind="Tender" HeaderText="Tender" />
  <wx:GridColumn ID="gcAmount" runat="server" Bind="TransactionAmount" HeaderText="Amount" />
  <wx:GridColumn ID="gcVoided" runat="server" Bind="IsVoided" HeaderText="Voided" />
</wx:Grid>
<wx:NavigationBar ID="nbList" runat="server">
  <wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="QuitSearch" />
</wx:NavigationBar>
