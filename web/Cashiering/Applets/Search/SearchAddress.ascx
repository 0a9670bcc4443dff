<%@ Control Language="C#" Inherits="Welririx.Property.AddressSearchControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebStreetNumber" runat="server" LabelText="Street number" />
<wx:EditBox ID="ebStreetName" runat="server" LabelText="Street" />
<wx:EditBox ID="ebCity" runat="server" LabelText="City" />
<wx:EditBox ID="ebZipCode" runat="server" LabelText="Zip" />
