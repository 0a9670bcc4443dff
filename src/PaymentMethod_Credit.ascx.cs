using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Cashiering
{
    /// <summary>
    /// Code-behind for the credit card payment form; the fields are bound to the markup's controls
    /// by ID and no values are read or checked here.
    /// </summary>
    public class PaymentMethod_Credit : System.Web.UI.UserControl
    {
        protected Welririx.UI.Web.Controls.EditBox ebPMCreditCardNo;
        protected Welririx.UI.Web.Controls.EditBox ebPMCardholderName;
        protected Welririx.UI.Web.Controls.EditBox ebPMExpirationDate;
        protected Welririx.UI.Web.Controls.Button btnSlideCard;
        protected Welririx.UI.Web.Controls.EditBox ebPMComments;
        protected Welririx.UI.Web.Controls.TextTemplate TextTemplate1;
        protected Welririx.UI.Web.Controls.TextTemplate TextTemplate2;
        protected Welririx.UI.Web.Controls.TextTemplate Texttemplate3;
        protected Welririx.UI.Web.Controls.DropDownBox ddbCreditCardType;
        protected Welririx.UI.Web.Controls.EditBox ebPMAuthorization;

        /// <summary>
        /// Page Load
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {

        }

        /// <summary>
        /// Initialize Component(Override)
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            // The Load handler must be wired before base.OnInit continues the lifecycle, or
            // Page_Load would not be called.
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
