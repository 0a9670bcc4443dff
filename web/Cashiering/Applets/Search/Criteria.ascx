<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:UserControlContainer ID="uccProductSpecific" runat="server" />
<wx:DropDownBox ID="ddbLocationSelection" runat="server" LabelText="Location" Options="Address,Property,Parcel" ChangeRuleId="OnLocationSelection" />
<wx:UserControlContainer ID="uccSearchLocation" runat="server"><wx:UserControlContainer ID="uccSearchAddress" runat="server" /></wx:UserControlContainer>
