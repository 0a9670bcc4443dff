<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:Label ID="lblPMEscrowAccount" runat="server" LabelText="Escrow account" Bind="DrawerTransaction.EscrowAccount.AccountNumber" />
<wx:Button ID="btnPMEscrowAccount" runat="server" ButtonText="Select Account" ClickRuleId="OnEscrowAccountPopup" />
<wx:Label ID="ebPMEscrowBal" runat="server" LabelText="Balance" DecimalPlaces="2" />
<wx:Label ID="ebPMMaxPayment" runat="server" LabelText="Most it can pay" DecimalPlaces="2" />
