using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Welririx.Cashiering {
    /// <summary>
    /// User control for tax-only charges, holding unit price, tax rate, tax amount and total due
    /// boxes.
    /// </summary>
    public class ExternalCharge_TaxOnly : System.Web.UI.UserControl {
        protected Welririx.UI.Web.Controls.EditBox ebECUnitPrice;
        protected Welririx.UI.Web.Controls.EditBox ebECTax;
        protected Welririx.UI.Web.Controls.EditBox ebECTotalDue;
        protected Welririx.UI.Web.Controls.EditBox ebECTaxAmt;

        private void Page_Load(object sender, System.EventArgs e) {
            // Put user code to initialize the page here
        }

        override protected void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent comes first so Page_Load is attached before the base class
            // raises Load.
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
