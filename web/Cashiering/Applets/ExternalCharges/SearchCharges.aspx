<%@ Page Language="C#" Inherits="Welririx.Cashiering.SearchCharges" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<%@ Register Src="MiscChargePopup.ascx" TagPrefix="c" TagName="Picker" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Charges</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<h2>Pick a charge type</h2>
<wx:UserControlContainer ID="uccSearch" runat="server"><c:Picker ID="picker" runat="server" /></wx:UserControlContainer>
<wx:NavigationBar ID="NavigationBar1" runat="server">
  <wx:Button ID="btnNext" runat="server" ButtonText="Next" ClickRuleId="OnClickNext" />
  <wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="DefaultCloseRule" />
</wx:NavigationBar>
</form>
</body>
</html>
