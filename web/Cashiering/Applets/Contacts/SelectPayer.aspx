<%@ Page Language="C#" Inherits="Welririx.Cashiering.SelectPayer" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Select Payer</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="Form1" runat="server">
<wx:GroupArea ID="gaPayment" runat="server">
<wx:Grid ID="gcContactGrid" runat="server" Bind="ContactCollection" KeyColumn="gcContactKey">
  <wx:GridColumn ID="gcContactLastName" runat="server" Bind="Contact.LastName" HeaderText="Last name" />
  <wx:GridColumn ID="gcContactGridFirstName" runat="server" Bind="Contact.FirstName" HeaderText="First name" />
  <wx:GridColumn ID="gcContactGridCompany" runat="server" Bind="Contact.Company" HeaderText="Company" />
  <wx:GridColumn ID="gcContactGridCapacity" runat="server" Bind="Contact.Position" HeaderText="Capacity" />
  <wx:GridColumn ID="gcRespAccountHolder" runat="server" Bind="IsRespAccountHolder" HeaderText="Account holder" />
  <wx:GridColumn ID="gcContactKey" runat="server" Bind="Contact.ContactKey" HideAlways="true" />
</wx:Grid>
</wx:GroupArea>
<wx:NavigationBar ID="NavigationBar1" runat="server">
  <wx:Button ID="Button1" runat="server" ButtonText="Select Payer" ClickRuleId="DefaultSelectRule" />
  <wx:Button ID="Button2" runat="server" ButtonText="Add Payer" ClickRuleId="OnAddPayer" />
  <wx:Button ID="btnNoPayer" runat="server" ButtonText="No Payer" ClickRuleId="DefaultCloseRule" />
</wx:NavigationBar>
</form>
</body>
</html>
