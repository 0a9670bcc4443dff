<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<h2>Register transactions of the drawer</h2>
<wx:Grid ID="grdList" runat="server" Moniker="Welririx.Cashiering.RegisterTransaction">
  <wx:GridColumn ID="gcNumber" runat="server" Bind="RegisterTransactionNumber" HeaderText="Transaction #" />
  <wx:GridColumn ID="gcDate" runat="server" Bind="TransactionDateTime" HeaderText="Date" />
  <wx:GridColumn ID="gcType" runat="server" Bind="TransactionType" HeaderText="Type" />
  <wx:GridColumn ID="gcStatus" runat="server" Bind="Status" HeaderText="Status" />
  <wx:GridColumn ID="gcPayer" runat="server" Bind="Contact.LastName" HeaderText="Payer" />
</wx:Grid>
<wx:NavigationBar ID="nbList" runat="server">
  <wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="QuitSearch" />
</wx:NavigationBar>
