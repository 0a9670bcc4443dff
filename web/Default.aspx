<%@ Page Language="C#" %>
<%@ Import Namespace="Welririx.Core.AccessControl" %>
<%@ Import Namespace="Welririx.UI.Web" %>
<script runat="server">
// The start: a signed-in user gets the cash register; once it has closed, the user is signed out.
protected void Page_Load(object sender, EventArgs e)
{
    IAccessUser user = SignInPage.Current;
    AppletWindow top = AppletHost.Top;
    if (top == null && (user == null || Session["Welririx.Started"] != null))
    {
        Session.Clear();
        Response.Redirect("~/Platform/SignIn.aspx");
        return;
    }
    if (top == null)
    {
        Session["Welririx.Started"] = true;
        AppletHost.Start("Welririx.Cashiering.CashRegisterApplet", user);
        top = AppletHost.Top;
    }
    Response.Redirect("~" + top.Url + (top.Url.Contains("?") ? "&" : "?") + "apid=" + top.AppletID);
}
</script>
