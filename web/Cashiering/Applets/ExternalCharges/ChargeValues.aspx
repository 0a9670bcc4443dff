<%@ Page Language="C#" Inherits="Welririx.Cashiering.ChargeValues" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Charge Values</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<h2>Charge values</h2>
<wx:EditBox ID="ebIdTitle" runat="server" Bind="Charge.ChargeID" LabelText="ID" />
<wx:EditBox ID="ebQuantity" runat="server" Bind="Charge.Quantity" LabelText="Quantity" FormatType="Integer" ChangeRuleId="CalculateChargeAmount" />
<wx:EditBox ID="ebUnitPrice" runat="server" Bind="Charge.UnitPrice" LabelText="Price" FormatType="Decimal" ChangeRuleId="CalculateChargeAmount" />
<wx:EditBox ID="ebSubtotal" runat="server" Bind="Charge.Subtotal" LabelText="Subtotal" Enabled="false" />
<wx:EditBox ID="ebTax" runat="server" Bind="Charge.Tax" LabelText="Tax" Enabled="false" />
<wx:EditBox ID="ebTotal" runat="server" Bind="Charge.Total" LabelText="Total" Enabled="false" />
<wx:NavigationBar ID="nbChargeValues" runat="server">
  <wx:Button ID="btnPrevious" runat="server" ButtonText="Previous" ClickRuleId="OnClickPrevious" />
  <wx:Button ID="btnAdd" runat="server" ButtonText="Add" ClickRuleId="OnClickAdd" />
  <wx:Button ID="btnAddClose" runat="server" ButtonText="Add and Close" ClickRuleId="OnClickAddClose" />
  <wx:Button ID="btnSave" runat="server" ButtonText="Save" ClickRuleId="OnClickSave" />
  <wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="DefaultCloseRule" />
</wx:NavigationBar>
</form>
</body>
</html>
