using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Utlities;
using Welririx.Utlities.RMSubject;

namespace Welririx.Cashiering
{
	/// <summary>
	/// Landing page of the cash register; it only sets the header title.
	/// </summary>
	public class Welcome : Welririx.UI.Web.Controls.Page
	{		

		private void Page_Load(object sender, System.EventArgs e)
		{
			this.HeaderTitle = "Cash Register";
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so the Load handler is wired before the
			// base page initialises.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	
	}
}
