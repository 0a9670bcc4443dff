<%@ Control Language="C#" Inherits="Welririx.Cashiering.PaymentMethod_Check" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebPMCheckNo" runat="server" LabelText="Check #" Bind="DrawerTransaction.CheckNumber" Required="true" />
<wx:EditBox ID="ebPMCheckName" runat="server" LabelText="Account holder" Bind="DrawerTransaction.CheckAccountholderName" />
<wx:EditBox ID="ebPMCheckBank" runat="server" LabelText="Bank" Bind="DrawerTransaction.CheckIssuingBank" />
<wx:EditBox ID="ebRouting" runat="server" LabelText="Routing #" Bind="DrawerTransaction.CheckRoutingNoString" />
<wx:EditBox ID="ebAccount" runat="server" LabelText="Account #" Bind="DrawerTransaction.CheckAccountNoString" />
<wx:EditBox ID="ebPMCheckID" runat="server" LabelText="ID" Bind="DrawerTransaction.CheckwriterID" />
<wx:EditBox ID="ebPMComments" runat="server" LabelText="Comments" Bind="DrawerTransaction.Comments" />
<wx:Button ID="btnGetRead" runat="server" ButtonText="Read Check" ClickRuleId="OnReadCheck" Enabled="false" />
