<%@ Page Language="C#" Inherits="Welririx.Cashiering.Donations" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Donation</title><link rel="stylesheet" href="../Platform/site.css" /></head>
<body>
<form id="Form1" runat="server">
<wx:RadioButtonArray ID="rbaDonationChoice" runat="server" Value="Single" Options="Single=Single account,Multi=Charged accounts" ChangeRuleId="OnRBVChange" />
<wx:EditBox ID="ebSearchAccountBillNumber" runat="server" LabelText="Account" PopupRuleId="OnPopupWindowOpen" />
<wx:DropDownBox ID="ddbAccounts" runat="server" LabelText="Account" ChangeRuleId="onAccountDDSelect" />
<wx:TextTemplate ID="ttDonationDesc" runat="server"><wx:Label ID="lblDonationDesc" runat="server" /></wx:TextTemplate>
<wx:EditBox ID="ebAmount" runat="server" LabelText="Amount" FormatType="Decimal" ChangeRuleId="OnAmountChanged" />
<wx:TextTemplate ID="ttMessage" runat="server"><wx:Label ID="lblMessaage" runat="server" /></wx:TextTemplate>
<wx:NavigationBar ID="NavigationBar1" runat="server">
  <wx:Button ID="bAddCharges" runat="server" ButtonText="Add Donation" ClickRuleId="OnAddDonation" />
  <wx:Button ID="Button1" runat="server" ButtonText="Close" ClickRuleId="DefaultCloseRule" />
</wx:NavigationBar>
</form>
</body>
</html>
