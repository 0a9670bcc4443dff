<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Src="~/Cashiering/Applets/ExternalCharges/GenericChargeSwap.ascx" TagPrefix="c" TagName="Swap" %>
<c:Swap ID="swap" runat="server" />
