<%@ Page Language="C#" Inherits="Welririx.Cashiering.SearchInternalCharges" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Internal Charges</title><link rel="stylesheet" href="../../../Platform/site.css" /></head>
<body>
<form id="Form1" runat="server">
<wx:DropDownBox ID="ddbSearchType" runat="server" LabelText="Search" ChangeRuleId="onChargesDDSelect" />
<wx:CheckBox ID="chkSearchSpecific" runat="server" Bind="Charge.Search_INC_SpecificBillingCharges" LabelText="Specific billing charges" />
<wx:TabPane ID="tpSearch" runat="server">
  <wx:TabPage ID="tpgCriteria" runat="server" Title="Criteria" ContentRuleId="Rule_swpCriteria" RuleId="OnCriteriaSelect" />
  <wx:TabPage ID="tpgResults" runat="server" Title="Results" ContentRuleId="Rule_swpResults" RuleId="OnResultsSelect" />
</wx:TabPane>
<wx:NavigationBar ID="NavigationBar1" runat="server">
  <wx:Button ID="bSearchCharges" runat="server" ButtonText="Search" ClickRuleId="OnSearchCharge" />
  <wx:Button ID="bSelectAllCharges" runat="server" ButtonText="Select All" ClickRuleId="OnSelectAllCharges" />
  <wx:Button ID="bDeselectAllCharges" runat="server" ButtonText="Deselect All" ClickRuleId="OnDeselectAllCharges" />
  <wx:Button ID="bAddCharges" runat="server" ButtonText="Add" ClickRuleId="OnAddCharge" />
  <wx:Button ID="bAddCloseCharges" runat="server" ButtonText="Add &amp; Close" ClickRuleId="OnAddCloseCharge" />
  <wx:Button ID="bClear" runat="server" ButtonText="Clear" ClickRuleId="ClearSearchCriteria" />
  <wx:Button ID="bClose" runat="server" ButtonText="Close" ClickRuleId="DefaultCloseRule" />
</wx:NavigationBar>
</form>
</body>
</html>
