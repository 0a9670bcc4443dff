<%@ Control Language="C#" Inherits="Welririx.Cashiering.ExternalCharge_TaxOnly" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebECUnitPrice" runat="server" Bind="Charge.UnitPrice" LabelText="Price" Enabled="false" />
<wx:EditBox ID="ebECTax" runat="server" Bind="Charge.TaxRate" LabelText="Tax rate" Enabled="false" />
<wx:EditBox ID="ebECTaxAmt" runat="server" Bind="Charge.Tax" LabelText="Tax" Enabled="false" />
<wx:EditBox ID="ebECTotalDue" runat="server" Bind="Charge.Total" LabelText="Total" Enabled="false" />
