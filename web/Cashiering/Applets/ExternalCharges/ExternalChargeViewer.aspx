<%@ Page Language="C#" Inherits="Welririx.Cashiering.ExternalChargeViewer" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<%@ Register Src="ExternalCharge_TaxOnly.ascx" TagPrefix="c" TagName="Amounts" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Charge Details</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="form1" runat="server">
<wx:GroupBox ID="GroupBox1" runat="server" GroupBoxTitle="Charge details">
  <wx:EditBox ID="ebCharge" runat="server" Bind="Charge.ChargeDetails" LabelText="Charge" />
  <wx:EditBox ID="ebIDTitle" runat="server" Bind="Charge.ChargeID" LabelText="ID" />
  <wx:EditBox ID="ebChargeDateTime" runat="server" Bind="Charge.ChargedDateTime" LabelText="Charged" Enabled="false" />
  <wx:UserControlContainer ID="uccExtChgFields" runat="server"><c:Amounts ID="amounts" runat="server" /></wx:UserControlContainer>
  <wx:TextTemplate ID="ttAccount" runat="server" Visible="false"><wx:Label ID="lblAccountNum" runat="server" LabelText="Account" /></wx:TextTemplate>
  <wx:Button ID="Button1" runat="server" ButtonText="Account" ClickRuleId="onAcctClickThru" />
  <wx:Button ID="Button2" runat="server" ButtonText="Escrow / Application" ClickRuleId="onAPClickThru" />
  <wx:Button ID="Button6" runat="server" ButtonText="Parent" ClickRuleId="OnClickParent" />
</wx:GroupBox>
<wx:NavigationBar ID="ncExtChg" runat="server">
  <wx:Button ID="btnSave" runat="server" ButtonText="Save" ClickRuleId="DefaultSaveRule" />
  <wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="DefaultCloseRule" />
</wx:NavigationBar>
</form>
</body>
</html>
