using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;

namespace Welririx.Cashiering
{
    /// <summary>
    /// Code-behind for the check payment form; it only declares the fields that the markup's
    /// controls are bound to by ID and holds no logic of its own.
    /// </summary>
    public class PaymentMethod_Check : System.Web.UI.UserControl
    {
        protected Welririx.UI.Web.Controls.EditBox EditBox1;
        protected Welririx.UI.Web.Controls.EditBox ebPMCheckName;
        protected Welririx.UI.Web.Controls.EditBox ebPMCheckBank;
        protected Welririx.UI.Web.Controls.EditBox ebPMCheckID;
        protected Welririx.UI.Web.Controls.EditBox ebPMComments;
        protected Welririx.UI.Web.Controls.TextTemplate TextTemplate1;
        protected Welririx.UI.Web.Controls.TextTemplate TextTemplate2;
        protected Welririx.UI.Web.Controls.TextTemplate Texttemplate3;
        protected Welririx.UI.Web.Controls.EditBox ebPMCheckNo;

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
            // InitializeComponent runs before base.OnInit so the Load handler is attached before
            // the page lifecycle reaches Load.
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
