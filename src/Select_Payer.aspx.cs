/*
 * Code-behind for the Select Payer page, which RegisterContactSelectionApplet opens in a modal
 * window. It declares the page's controls, including gcContactGrid, whose ID the applet uses to
 * read and set the selected row. The grid's columns show last name, first name, company, capacity,
 * responsible account holder and contact key. Page_Load does nothing, so the page's behaviour
 * comes from the applet rather than from this class.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.Core;
using Welririx.Utlities;
using Welririx.Utlities.RMSubject;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.Data.Comparison;
using Welririx.Resources;

namespace Welririx.Cashiering
{
	public class SelectPayer : Welririx.UI.Web.Controls.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected Welririx.UI.Web.Controls.GroupArea gaPayment;
		protected Welririx.UI.Web.Controls.Grid gcContactGrid;
		protected Welririx.UI.Web.Controls.GridColumn gcContactLastName;
		protected Welririx.UI.Web.Controls.GridColumn gcContactGridFirstName;
		protected Welririx.UI.Web.Controls.GridColumn gcContactGridCompany;
		protected Welririx.UI.Web.Controls.GridColumn gcContactGridCapacity;
		protected Welririx.UI.Web.Controls.GridColumn gcRespAccountHolder;
		protected Welririx.UI.Web.Controls.GridColumn gcContactKey;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.Button Button2;
		protected Welririx.UI.Web.Controls.Button Button1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
		}

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent attaches Page_Load before the base OnInit runs.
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
	}
}
