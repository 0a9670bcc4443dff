<%@ Control Language="C#" Inherits="Welririx.Cashiering.PaymentMethod_Credit" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebPMCreditCardNo" runat="server" LabelText="Card number" Bind="DrawerTransaction.CardNumber" Required="true" />
<wx:EditBox ID="ebPMExpirationDate" runat="server" LabelText="Expires (MM/YYYY)" Bind="DrawerTransaction.CreditFormatedExp" Required="true" />
<wx:EditBox ID="ebPMCardholderName" runat="server" LabelText="Cardholder" Bind="DrawerTransaction.CardholderName" />
<wx:EditBox ID="ebPMComments" runat="server" LabelText="Comments" Bind="DrawerTransaction.Comments" />
<wx:Label ID="ebPMAuthorization" runat="server" LabelText="Authorization" Bind="DrawerTransaction.CardAuthorization" />
<wx:Button ID="btnSlideCard" runat="server" ButtonText="Swipe Card" ClickRuleId="GetCardRead" />
