using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Welririx.UI.Web.Controls;
namespace Welririx.Cashiering
{
    /// <summary>
    /// Page class that only declares its controls and wires the Load event. It has no logic of its
    /// own.
    /// </summary>
    public class SearchInternalCharges : Welririx.UI.Web.Controls.Page
    {
        protected HtmlForm Form1;
        protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
        protected Welririx.UI.Web.Controls.Button bAddCharges;
        protected Welririx.UI.Web.Controls.Button bAddCloseCharges;
        protected Welririx.UI.Web.Controls.Button bSearchCharges;
        protected Welririx.UI.Web.Controls.Button bSelectAllCharges;
        protected Welririx.UI.Web.Controls.DropDownBox ddbSearchType;
        protected Welririx.UI.Web.Controls.CheckBox chkSearchSpecific;
        protected Welririx.UI.Web.Controls.TabPane tpSearch;
        protected Welririx.UI.Web.Controls.TabPage tpgCriteria;
        protected Welririx.UI.Web.Controls.TabPage tpgResults;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// InitializeComponent runs before base.OnInit so the Load handler is attached before the
        /// page lifecycle reaches the Load stage.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

    }
}
