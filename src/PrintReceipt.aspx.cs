/*
 * Receipt page that sets its header title when it loads; Page_Load is attached to the Load event
 * during OnInit.
 */
namespace Welririx.Cashiering
{
    using System;
    
    
    public partial class PrintReceipt : Welririx.UI.Web.Controls.InfoViewerPage
    {
        
        void Page_Load(object sender, System.EventArgs e) 
        { 
            HeaderTitle = "Receipt";
        }

        #region Web Form Designer generated code

        protected override void OnInit(EventArgs e) {
            // Wiring happens before base.OnInit so the handler is in place before the page reaches
            // its Load event.
            InitializeComponent();
            base.OnInit(e); 
        }

        private void InitializeComponent() {
			Load += new System.EventHandler(Page_Load);
        }

        #endregion
    }
}
