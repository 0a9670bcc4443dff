<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:NavigationBar ID="nbChargeMenu" runat="server">
  <wx:Button ID="Selection_1" runat="server" Visible="false" ButtonText="Internal Charges" />
  <wx:Button ID="Selection_2" runat="server" Visible="false" />
  <wx:Button ID="Selection_3" runat="server" Visible="false" />
  <wx:Button ID="Selection_4" runat="server" Visible="false" />
  <wx:Button ID="Selection_5" runat="server" Visible="false" />
  <wx:Button ID="Selection_6" runat="server" Visible="false" />
  <wx:Button ID="Selection_7" runat="server" Visible="false" />
  <wx:Button ID="Selection_8" runat="server" Visible="false" />
  <wx:Button ID="Selection_9" runat="server" Visible="false" />
  <wx:Button ID="Selection_10" runat="server" Visible="false" />
  <wx:Button ID="Selection_11" runat="server" Visible="false" />
  <wx:Button ID="Selection_12" runat="server" Visible="false" />
  <wx:Button ID="Selection_13" runat="server" Visible="false" />
  <wx:Button ID="Selection_14" runat="server" Visible="false" />
  <wx:Button ID="Selection_15" runat="server" Visible="false" />
  <wx:Button ID="Selection_16" runat="server" Visible="false" />
  <wx:Button ID="Selection_17" runat="server" Visible="false" />
  <wx:Button ID="Selection_18" runat="server" Visible="false" />
  <wx:Button ID="Selection_19" runat="server" Visible="false" />
  <wx:Button ID="Selection_20" runat="server" Visible="false" />
  <wx:Button ID="Selection_21" runat="server" Visible="false" />
  <wx:Button ID="Selection_22" runat="server" Visible="false" />
  <wx:Button ID="Selection_23" runat="server" Visible="false" />
  <wx:Button ID="Selection_24" runat="server" Visible="false" />
  <wx:Button ID="Selection_25" runat="server" Visible="false" />
  <wx:Button ID="Selection_26" runat="server" Visible="false" />
  <wx:Button ID="Selection_27" runat="server" Visible="false" />
</wx:NavigationBar>
<wx:Grid ID="gdChargesGrid" runat="server" Bind="RegisterTransaction.Charges" KeyColumn="gcChargeKey" MultiSelect="true" SelectRuleId="OnSelectCharge" ZoomRuleId="OnChangeCharge" DeleteRuleId="OnRemoveCharge" RowRules="Details=OnZoomDetails,Parent=OnZoomParentRecord">
  <wx:GridColumn ID="gcChargeKey" runat="server" Bind="ChargeKey" HideAlways="true" />
  <wx:GridColumn ID="gcChargeType" runat="server" Bind="ChargeSetup.ChargeType" HeaderText="Charge" />
  <wx:GridColumn ID="gcChargeDetails" runat="server" Bind="ChargeDetails" HeaderText="Details" />
  <wx:GridColumn ID="gcQuantity" runat="server" Bind="Quantity" HeaderText="Qty" />
  <wx:GridColumn ID="gcUnitPrice" runat="server" Bind="UnitPrice" HeaderText="Price" />
  <wx:GridColumn ID="gcTax" runat="server" Bind="Tax" HeaderText="Tax" />
  <wx:GridColumn ID="gcTotal" runat="server" Bind="Total" HeaderText="Total" />
  <wx:GridColumn ID="gcPaid" runat="server" Bind="PaymentAmount" HeaderText="Paid" />
</wx:Grid>
