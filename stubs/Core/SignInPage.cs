// Stand-in for the suite's sign-in: checks a user's name and password against the store and keeps the user in the ASP.NET session.
using System;
using System.Web;

namespace Welririx.Core.AccessControl
{
    public class SignInPage : System.Web.UI.Page
    {
        public const string SessionKey = "Welririx.AccessUser";
        public string Message = string.Empty;

        /// <summary>The signed-in user of this request's session, or null.</summary>
        public static IAccessUser Current
        {
            get { return HttpContext.Current == null || HttpContext.Current.Session == null ? null : HttpContext.Current.Session[SessionKey] as IAccessUser; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack && Request.HttpMethod != "POST") return;
            AccessUser user = new AccessUser { UserName = Request.Form["UserName"] };
            bool match = false;
            if (user.Load().IsSuccess && user.IsLoaded) user.ComparePassword(Request.Form["Password"], ref match);
            if (!match)
            {
                Message = "Invalid user name or password.";
                return;
            }
            Session[SessionKey] = user;
            Response.Redirect(Request.QueryString["ReturnUrl"] ?? "~/Default.aspx");
        }
    }
}
