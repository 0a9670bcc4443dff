<%@ Page Language="C#" Inherits="Welririx.Cashiering.PrintReceipt" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Receipt</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="Form1" runat="server">
<wx:NavigationBar ID="NavigationBar1" runat="server">
  <wx:Button ID="button1" runat="server" ButtonText="Close" ClickRuleId="OnReceiptClose" />
</wx:NavigationBar>
<wx:GroupArea ID="GROUPAREA1" runat="server">
  <wx:Label ID="lblTranNum" runat="server" LabelText="Transaction #" Bind="RegisterTransaction.RegisterTransactionNumber" />
  <wx:Label ID="lblDate" runat="server" LabelText="Date" Bind="RegisterTransaction.TransactionDateTime" />
  <wx:Label ID="lblCashier" runat="server" LabelText="Cashier" Bind="RegisterTransaction.Cashier.Name" />
  <wx:Label ID="lblCashierID" runat="server" LabelText="Cashier ID" Bind="RegisterTransaction.Cashier.EmployeeID" />
  <wx:Label ID="lblPayer" runat="server" LabelText="Payer" Bind="RegisterTransaction.Contact.FirstName" />
  <wx:Label ID="lblPayerData" runat="server" Bind="RegisterTransaction.Contact.LastName" />
  <wx:EditBox ID="EditBox1" runat="server" LabelText="Header" Bind="RegisterTransaction.CashRegister.RegisterGroupSetupKey.ReceiptHeader" Enabled="false" />
</wx:GroupArea>
<wx:GroupBox ID="grpMainPage" runat="server" GroupBoxTitle="Receipt" style="position:relative;height:420px" />
<wx:Grid ID="gdCharges" runat="server" KeyColumn="gridColumn1">
  <wx:GridColumn ID="gcDistDetail" runat="server" HeaderText="Detail" />
  <wx:GridColumn ID="gcStatus" runat="server" HeaderText="Status" />
  <wx:GridColumn ID="gcTotalDue" runat="server" HeaderText="Due" />
  <wx:GridColumn ID="gcDistAmount" runat="server" HeaderText="Amount" />
</wx:Grid>
<wx:GroupBox ID="gbFooter" runat="server" />
</form>
</body>
</html>
