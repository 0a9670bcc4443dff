<%@ Page Language="C#" Inherits="Welririx.Cashiering.ContactAdd" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Add Payer</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="Form1" runat="server">
<wx:UserControlContainer ID="uccContactSwap" runat="server" />
<wx:NavigationBar ID="NavigationBar1" runat="server">
  <wx:Button ID="btnSave" runat="server" ButtonText="Save" ClickRuleId="OnPayerSave" />
  <wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="OnContactClose" />
</wx:NavigationBar>
</form>
</body>
</html>
