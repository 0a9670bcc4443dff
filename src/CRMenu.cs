#region Using directives

using Welririx.UI.Web.Controls;

#endregion

namespace Welririx.Cashiering {
    /// <summary>
    /// Menu offering the command that configures the cash register hardware.
    /// </summary>
    public class CRMenu : MenuCommandCollection {
        /// <summary>
        /// The three permission flags are accepted but not read, so the single hardware command is
        /// added regardless of them.
        /// </summary>
        public CRMenu(bool bCanAdd, bool bCanUpdate, bool bCanExpire) {
            Add(new MenuCommand("Hardware Configuration", "onConfigureRegHW"));
        }
    }
}
