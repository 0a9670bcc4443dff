/*
 * Code-behind for a page that holds the NBLogin navigation bar and the grdDrawerLookup grid, the
 * grid ID that the login applet searches for when it fills and reads drawer rows. It adds no logic
 * beyond attaching its empty Page_Load handler.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core;

namespace Welririx.Cashiering
{
	public class LoginUser : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.NavigationBar NBLogin;
		protected Welririx.UI.Web.Controls.Grid grdDrawerLookup;

		private void Page_Load(object sender, System.EventArgs e)
		{
			
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(Page_Load);
		}
	}
}
