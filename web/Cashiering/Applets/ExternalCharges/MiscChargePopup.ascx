<%@ Control Language="C#" Inherits="CashRegisterApplet.MiscChargePopup" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:Grid ID="gdSearch" runat="server" KeyColumn="gridColumn1">
  <wx:GridColumn ID="gridColumn1" runat="server" Bind="ChargeType" HideAlways="true" />
  <wx:GridColumn ID="gridColumn2" runat="server" Bind="Description" HeaderText="Charge type" />
</wx:Grid>
