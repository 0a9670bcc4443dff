using System;

namespace CashRegisterApplet {
    /// <summary>
    /// Popup search grid for picking a charge type; the selected row key goes back to
    /// MiscChargePopupClosed as grid state.
    /// </summary>
    public abstract class MiscChargePopup : System.Web.UI.UserControl {
        protected Welririx.UI.Web.Controls.Grid gdSearch;
        protected Welririx.UI.Web.Controls.EditBox ebChargeType;
        protected Welririx.UI.Web.Controls.GridColumn gridColumn1;
        protected Welririx.UI.Web.Controls.GridColumn gridColumn2;
        protected Welririx.UI.Web.Controls.SearchGridLayout RG;

        private void Page_Load(object sender, System.EventArgs e) {
        }

        override protected void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // Designer wiring comes before base.OnInit so the Load handler is attached before the
            // base class runs its own initialisation and raises later events.
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
