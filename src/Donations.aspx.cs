using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Cashiering
{
    /// <summary>
    /// Code-behind for the donation page; the controls are declared here so the markup can bind
    /// them, while the behavior lives in DonationsApplet.
    /// </summary>
    public class Donations : Welririx.UI.Web.Controls.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
     protected Welririx.UI.Web.Controls.Button bAddCharges;
     protected Welririx.UI.Web.Controls.Button Button1;
     protected Welririx.UI.Web.Controls.RadioButtonArray rbaDonationChoice;
     protected Welririx.UI.Web.Controls.EditBox ebSearchAccountBillNumber;
     protected Welririx.UI.Web.Controls.EditBox ebAmount;
     protected Welririx.UI.Web.Controls.DropDownBox ddbAccounts;
     protected Welririx.UI.Web.Controls.TextTemplate ttDonationDesc;
     protected Welririx.UI.Web.Controls.Label lblDonationDesc;
     protected Welririx.UI.Web.Controls.TextTemplate ttMessage;
     protected Welririx.UI.Web.Controls.Label lblMessaage;

        protected void Page_Load(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Initialize Component(Override)
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            // The Load handler is attached before base.OnInit so it is in place when the Load
            // event fires.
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
