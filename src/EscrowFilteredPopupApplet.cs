/*
 * Shows a modal list of active escrow accounts whose holders are among a given set of contacts,
 * and returns the one the user picks. SetDefaultValues registers a contact collection and an
 * escrow account collection in CompList by moniker. The parent calls InitView with its contacts,
 * which loads the filtered accounts and then opens the popup page. When the page calls
 * OnSelectAccount, the chosen account key closes the modal view and goes back to the parent.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Events;
using Welririx.Resources;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
namespace Welririx.Cashiering
{
    /// <summary>
    /// EscrowFilteredPopupApplet is a generic popup based on a set of search results
    /// provided from the parent.
    /// </summary>
    public class EscrowFilteredPopupApplet : Welririx.UI.Web.ChildVisualApplet
    {
        #region State Keys
        /// <summary>
        /// Each moniker and ID pair is passed to CompList.Add(moniker, id); the escrow account pair
        /// is not registered in this class.
        /// </summary>
        private const string m_sMonContacts = "Welririx.Resources.ContactCollection";
        private const string m_sContacts = "ContactCollection";
        private const string m_sMonEscrowAccount = "Welririx.Resources.EscrowAccount";
        private const string m_sEscrowAccount = "EscrowAccount";
        private const string m_sMonEscrowAccounts = "Welririx.Resources.EscrowAccountCollection";
        private const string m_sEscrowAccounts = "EscrowAccountCollection";
        #endregion

        #region Constructors
        /// <summary>
        /// EscrowFilteredPopupApplet
        /// </summary>
        public EscrowFilteredPopupApplet()
            : base()
        {
        }
        #endregion

        #region CleanUpApplet
        /// <summary>
        /// Nothing beyond the base cleanup, as this class saves no state of its own.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
        }
        #endregion


        #region SetDefaultValues()
        /// <summary>
        /// Applets override this to initialize any default values
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result = base.SetDefaultValues();

            // Add miniature versions for classes or instantiate now
            CompList.Add(m_sMonContacts, m_sContacts);
            // Registering these IDs here is what lets InitView and PerformFilteredSearch fetch the
            // collections with GetByID later.
            CompList.Add(m_sMonEscrowAccounts, m_sEscrowAccounts);

            return result;
        }
        #endregion SetDefaultValues()

        /// <summary>
        /// With null contacts no search runs, but the 1000 by 436 modal still opens, showing
        /// whatever the escrow collection already holds.
        /// </summary>
        public Result InitView(IContactCollection p_Contacts)
        {
            Result result = Result.Success;
            IContactCollection contacts = CompList.GetByID(m_sContacts) as IContactCollection;

            if (p_Contacts != null)
            {
                contacts = p_Contacts;
               // setup the filters and perform the query 
                result += PerformFilteredSearch(contacts);
            }


            result += OpenModalWindow(this.PagePath + "/Applets/Escrow/EscrowFilteredPopup.aspx", 1000, 436, "Select Escrow Account");
            return result;
        }

        #region Private/Helper Methods

        private Result PerformFilteredSearch(IContactCollection oContacts)
        {
            Result result = Result.Success;

            IEscrowAccountCollection escrowAccounts = CompList.GetByID(m_sEscrowAccounts) as IEscrowAccountCollection;
            
            // need to build a DB Operative Collection

            DBOperativeCollection dbops = new DBOperativeCollection();
            // Only active escrow accounts are loaded, and only those whose holder identity key is
            // greater than 0.
            dbops.Add(new IDOperativeByCommonID("Resources", "EscrowAccount.AccountStatus", ComparisonOperator.Equal, EscrowAccountStatus.Active));
            dbops.Add(new IDOperativeByCommonID("Resources", "EscrowAccount.AccountHolder.Identity.IdentityKey", ComparisonOperator.GreaterThan, 0));

            // Add Contacts
            if (oContacts.Count > 0)
            {
                // Builds a parenthesized key list, e.g. contacts with keys 5 and 9 give "(5" then
                // "(5,9" and finally "(5,9)".
                string sIDs = "(";
                string strcomma = string.Empty;
                foreach (IContact cont in oContacts)
                {
                    sIDs = sIDs + strcomma + cont.Identity.IdentityKey;
                    if (strcomma == string.Empty)
                    {
                        strcomma = ",";
                    }
                }
                sIDs = sIDs + ")";
                // The key list is added as free-form SQL text restricting CONTACT.IDKEY to those
                // contacts.
                string strContactsCondition = "AND (CONTACT.IDKEY IN  " + sIDs + ")";
                dbops.Add(new IDOpFreeForm(strContactsCondition));
                // load the filtered results
                result += escrowAccounts.Load(dbops);
            }

            // With an empty contact collection Load is never called and the collection keeps its
            // earlier contents.
            return result;
        }

        #endregion 

        #region InitialLoad()
        /// <summary>
        /// Overridden default method
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result = base.InitialLoad();

            //  Nothing by default
            return result;
        }
        #endregion InitialLoad()
        #region Actions called from the Page 

        
        /// <summary>
        /// OnSelectAccount
        /// </summary>
        public Result OnSelectAccount()
        {
            Result result = Result.Success;
            GridState gdState = null;

            //get the selected account from the Grid
            gdState = GetControlValueContaining("gdAccounts") as GridState;
            if (gdState != null)
            {
                // The grid's selected key is converted to an int and passed to CloseModalView; if
                // the grid state is missing the modal stays open.
                int iAccountKey = Converter.CastToInt(gdState.SelectedKey);
                this.CloseModalView(iAccountKey);
            }
            return result;
        }
        #endregion Actions called from the Page
    }
}
