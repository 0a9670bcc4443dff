<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<%@ Register Assembly="Welririx.Platform" Namespace="Welririx.UI.Web.Controls" TagPrefix="wx" %>
<wx:EditBox ID="ebSearchLicenseApplicationNumber" runat="server" LabelText="Application number" Bind="Charge.Search_ApplicationNumber" />
<wx:EditBox ID="ebSearchLicenseApplicationType" runat="server" LabelText="Type" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchLicenseApplicationStatus" runat="server" LabelText="Status" PopupRuleId="OnPopupWindowOpen" />
<wx:EditBox ID="ebSearchLicenseApplicationEndorsementType" runat="server" LabelText="Endorsement" PopupRuleId="OnPopupWindowOpen" />
