<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:Grid ID="gdResults" runat="server" Bind="ChargeCollection" KeyColumn="ApNumber" MultiSelect="true" SelectRuleId="OnRowSelect" RowRules="Parent=OnZoomParentRecord,Details=OnZoomDetails">
  <wx:GridColumn ID="ApNumber" runat="server" Bind="ChargeKey" HideAlways="true" />
  <wx:GridColumn ID="gcAccountNum" runat="server" Bind="InternalCharge.Account.Number" HeaderText="Account" HideAlways="true" />
  <wx:GridColumn ID="gcChargeID" runat="server" Bind="ChargeID" HeaderText="Record" />
  <wx:GridColumn ID="gcChargeType" runat="server" Bind="ChargeSetup.ChargeType" HeaderText="Type" />
  <wx:GridColumn ID="gcDetails" runat="server" Bind="ChargeDetails" HeaderText="Details" />
  <wx:GridColumn ID="gcTotal" runat="server" Bind="Total" HeaderText="Amount" />
</wx:Grid>
<wx:Label ID="lSelectedAmount" runat="server" LabelText="Selected total" DecimalPlaces="2" />
