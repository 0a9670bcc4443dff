/*
 * Code-behind for the external charge viewer page that ExternalChargeViewerApplet opens in a 650
 * by 486 window. Its protected fields bind by name to the page's controls: navigation bar, charge
 * and title boxes, name and address boxes, comments and buttons. Page_Load is empty, and
 * InitializeComponent only hooks it to Load.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Cashiering
{
    public class ExternalChargeViewer : Welririx.UI.Web.Controls.Page
    {
		protected Welririx.UI.Web.Controls.NavigationBar ncExtChg;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.Label Label1;
		protected Welririx.UI.Web.Controls.Button Button1;
		protected Welririx.UI.Web.Controls.Button Button2;
		protected Welririx.UI.Web.Controls.Label Label2;
		protected Welririx.UI.Web.Controls.Label Label3;
		protected Welririx.UI.Web.Controls.EditBox ebCharge;
		protected Welririx.UI.Web.Controls.EditBox ebIDTitle;
		/// <summary>
		/// Container for a user control holding further charge fields.
		/// </summary>
		protected Welririx.UI.Web.Controls.UserControlContainer uccExtChgFields;
		protected Welririx.UI.Web.Controls.HTMLComments ebECComments;
		protected Welririx.UI.Web.Controls.EditBox ebChargeDateTime;
		protected Welririx.UI.Web.Controls.EditBox ebLastName;
		protected Welririx.UI.Web.Controls.EditBox ebFirstName;
		protected Welririx.UI.Web.Controls.EditBox ebMiddleName;
		protected Welririx.UI.Web.Controls.EditBox ebAddress1;
		protected Welririx.UI.Web.Controls.EditBox ebAddress2;
		protected Welririx.UI.Web.Controls.EditBox ebCity;
		protected Welririx.UI.Web.Controls.EditBox ebState;
		protected Welririx.UI.Web.Controls.EditBox ebPostalCode;
		protected Welririx.UI.Web.Controls.Button Button6;
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Put user code to initialize the page here
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the Load handler is attached during
        /// Init.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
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
