<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Cash a Check</title><link rel="stylesheet" href="../../Platform/site.css" /></head>
<body>
<form id="Form1" runat="server">
<h2>Cash a check</h2>
<wx:EditBox ID="ebEmployeeID" runat="server" LabelText="Employee ID" Bind="RegisterTransaction.AssociatedEmployee.EmployeeID" Required="true" />
<wx:EditBox ID="ebAmount" runat="server" LabelText="Amount" Bind="DrawerTransaction.TransactionAmount" FormatType="Decimal" Required="true" />
<wx:EditBox ID="ebCheckNumber" runat="server" LabelText="Check #" Bind="DrawerTransaction.CheckNumber" Required="true" />
<wx:EditBox ID="ebCheckName" runat="server" LabelText="Account holder" Bind="DrawerTransaction.CheckAccountholderName" />
<wx:EditBox ID="ebCheckBank" runat="server" LabelText="Bank" Bind="DrawerTransaction.CheckIssuingBank" />
<wx:EditBox ID="ebCheckID" runat="server" LabelText="Check writer ID" Bind="DrawerTransaction.CheckwriterID" />
<wx:EditBox ID="ebRouting" runat="server" LabelText="Routing #" Bind="DrawerTransaction.CheckRoutingNoString" />
<wx:EditBox ID="ebAccount" runat="server" LabelText="Account #" Bind="DrawerTransaction.CheckAccountNoString" />
<wx:EditBox ID="ebComments" runat="server" LabelText="Comments" Bind="DrawerTransaction.Comments" />
<wx:Label ID="lblCheckCashed" runat="server" Visible="false" />
<wx:NavigationBar ID="nbCashCheck" runat="server">
  <wx:Button ID="btnOK" runat="server" ButtonText="Cash Check" ClickRuleId="OnCashACheck" />
  <wx:Button ID="btnClose" runat="server" ButtonText="Close" ClickRuleId="OnCloseCashCheck" />
</wx:NavigationBar>
</form>
</body>
</html>
