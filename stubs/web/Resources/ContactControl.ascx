<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebFirstName" runat="server" LabelText="First name" />
<wx:EditBox ID="ebLastName" runat="server" LabelText="Last name" />
<wx:EditBox ID="ebCompany" runat="server" LabelText="Company" />
<wx:EditBox ID="ebPosition" runat="server" LabelText="Capacity" />
