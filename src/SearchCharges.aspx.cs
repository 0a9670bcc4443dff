using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Cashiering
{
    /// <summary>
    /// Page behind SearchCharges.aspx, the start page that ExternalChargesApplet opens; it holds
    /// only control fields.
    /// </summary>
    public class SearchCharges : Welririx.UI.Web.Controls.Page
    {
		protected Welririx.UI.Web.Controls.GroupArea GROUPAREA1;
		protected Welririx.UI.Web.Controls.UserControlContainer uccSearch;
		protected Welririx.UI.Web.Controls.Label lblProcessed;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Put user code to initialize the page here
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent first attaches Page_Load before base initialisation and later
            // page events run.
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
