/*
 * Runs a popup where a cashier adds one donation charge to a register transaction.
 * SetDefaultValues creates a working charge (EX), a scratch account and a line item setup, and
 * keeps them in applet state. InitView relies on that EX: it registers the parent's
 * IRegisterTransaction in CompList, shares its Charges as EX.SelectedCharges and opens the page.
 * InitialLoad then picks Single mode (account number edit box) or Multi mode (dropdown of accounts
 * taken from the existing charges). Picking an account loads it and copies its donation charge
 * into EX, and OnAddDonation validates EX, copies it into a new charge on the transaction and
 * notifies the parent.
 */
using System;
using System.Collections;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Billing;
using Welririx.Cashiering;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Cashiering
{
	///<summary>
	///  Manages this page's visual components and their UI behavior. 
	///</summary>
	public class DonationsApplet : Welririx.UI.Web.ChildVisualApplet
	{
        #region StateKeys
        // State keys
        const string m_sCurrentPage = "CurrentPage";
        /// <summary>
        /// Holds the control-id prefix that SetPrefix cuts from the id given to
        /// InitialLoad(string).
        /// </summary>
        const string m_ControlPrefix = "ControlPrefix";

        //Member Contols
        const string m_sDDB_ACCOUNTS = "ddbAccounts";

        /// <summary>
        /// Keys for values kept in applet state across requests; m_sRegisterTransaction is used as
        /// a CompList ID instead, and m_sExternalChargeCollection and
        /// m_sExternalChargeCollectionZoomRecordKey are not read in this class.
        /// </summary>
        const string m_sExternalCharge = "Charge";
        const string m_sExternalChargeCollection = "ChargeCollection";
        const string m_sExternalChargeCollectionZoomRecordKey = "ExternalChargeCollectionZoomRecordKey";
        const string m_sLineItemSetup = "LineItemSetup";
        const string m_sAccount = "Account";
        const string m_sAskForDonation = "m_sAskForDonation";
        const string m_sRadioButtonChoice = "RadioButtonChoice";
        const string m_sRegisterTransaction = "RegisterTransaction";

        /// <summary>
        /// Plain fields, not saved to state, so they only hold the values set by SetDefaultValues
        /// during the same request.
        /// </summary>
        private string m_PageURL = "";
        private string m_PropertyTabURL = "";
        #endregion

        #region ConstructorsAndDisposer
        /// <summary>
        /// DonationsApplet
        /// </summary>
        public DonationsApplet()
            : base()
        {
        }
        #endregion

        #region CleanUpApplet

        /// <summary>
        /// The base cleanup runs first, then each key this class saves is removed so a new session
        /// starts again from SetDefaultValues.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            this.ClearStateValue(m_ControlPrefix);

            // Clear out all the states
            this.ClearStateValue(m_sCurrentPage);
            this.ClearStateValue(m_sLineItemSetup);
            this.ClearStateValue(m_sAccount);
            this.ClearStateValue(m_sExternalCharge);
            this.ClearStateValue(m_sRadioButtonChoice);
        }
        #endregion

        #region Properties
        /// <summary>
        /// This is the value of user selected Radio Button.
        /// May have "Single" or "Multi"
        /// </summary>
        private string RadioButtonChoice
        {
            get 
            {
                return this.GetStateValue(m_sRadioButtonChoice) as string;
            }
            set { this.SaveStateValue(m_sRadioButtonChoice, value); }
        }

        /// <summary>
        /// This is the Instance of the RegisterTransaction component
        /// sent from the Setup Register Page.
        /// Contains collection of ICharge 
        /// </summary>
        private IRegisterTransaction m_RegTransaction = null;
        /// <summary>
        /// Fetches the transaction lazily from CompList under the ID that InitView registers it
        /// with, and caches it in m_RegTransaction; before InitView runs the getter returns null.
        /// </summary>
        private IRegisterTransaction REGTRAN
        {
            get
            {
                if (m_RegTransaction == null)
                {
                    m_RegTransaction = CompList.GetByID(m_sRegisterTransaction) as IRegisterTransaction;
                }
                return m_RegTransaction;
            }
            set
            {
                m_RegTransaction = value;
            }
        }

        /// <summary>
        /// This is the newly created Charge 
        /// that will be added to the REGTRAN objectlist.
        /// </summary>
        private ICharge EX
        {
            get
            {
                return this.GetStateValue(m_sExternalCharge) as ICharge;
            }
            set { this.SaveStateValue(m_sExternalCharge, value); }
        }

        /// <summary>
        /// This is a temporary account that is selected from GenericSearch
        /// and to be used for loading other Bills Info
        /// </summary>
        private IAccount AAccount
        {
            get
            {
                return this.GetStateValue(m_sAccount) as IAccount;
            }
            set { this.SaveStateValue(m_sAccount, value); }
        }

        /// <summary>
        /// This must contain a record with Donation
        /// in it's ChargeType where we can copy and send
        /// as the EX information
        /// </summary>
        private ILineItemSetup ALineItemSetup
        {
            get
            {
                return this.GetStateValue(m_sLineItemSetup) as ILineItemSetup;
            }
            set { this.SaveStateValue(m_sLineItemSetup, value); }
        }

        private bool AskForDonation
        {
            // The value is unboxed with a direct cast, so a bool must already have been saved
            // under the key before the getter is read.
            get { return (bool)GetStateValue(m_sAskForDonation); }
            set { SaveStateValue(m_sAskForDonation, value); }
        }

        private string Prefix
        {
            get { return GetStateValue(m_ControlPrefix) as string; }
            set { SaveStateValue(m_ControlPrefix, value); }
        }

        protected string CurrentPage
        {
            get { return (string)GetStateValue(m_sCurrentPage); }
            set { SaveStateValue(m_sCurrentPage, value); }
        }
        #endregion

        #region Main
        #region SetDefaultValues
        /// <summary>
        /// SetDefaultValues
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;
            res = base.SetDefaultValues();
            if (res.IsSuccess)
            {
                // OnPopupClosed later replaces this path with "/Donations/Donations.aspx", so
                // InitView opens whichever value is current.
                CurrentPage = "/Donations.aspx";
                m_PageURL = this.PagePath + CurrentPage;
                m_PropertyTabURL = this.PagePath + "/Search/Criteria.ascx";

                // Every run of SetDefaultValues replaces the working charge, account and line item
                // setup with new components, discarding any earlier selection.
                EX = ServerApplication.NewComponent("Welririx.Cashiering.Charge", this.CurrentUser) as ICharge;
                AAccount = ServerApplication.NewComponent("Welririx.Billing.Account", this.CurrentUser) as IAccount;
                ALineItemSetup = ServerApplication.NewComponent("Welririx.Billing.LineItemSetup", this.CurrentUser) as ILineItemSetup;

                // Prepares EX as an external charge before any account or amount is set on it; the
                // radio choice is then cleared so InitialLoad can set it afresh.
                EX.SetupExternalCharge();

                //Reset this to null so that it can change 
                //everytime after Initial Load
                RadioButtonChoice = null;
            }

            return res;
        }
        #endregion

        /// <summary>
        /// The transaction must be registered before REGTRAN is read, because REGTRAN finds it only
        /// through CompList; the popup is 475 by 350.
        /// </summary>
        public Result InitView( IRegisterTransaction regTran )
        {
            Result res = Result.Success;

            CompList.Add(regTran, m_sRegisterTransaction);

            // Copy the existing selected chages
            EX.SelectedCharges = regTran.Charges;

            //Opened Separate Page
            string fullURL = this.PagePath + "/" + CurrentPage;

            res = OpenWindow(fullURL, 475, 350); 

            return res;
        }

        #region InitialLoad

        /// <summary>
        /// The mode follows the charges passed in by InitView: with at least one charge it is
        /// Multi, with none it is Single.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result res = Result.Success;

            res = base.InitialLoad();

            RadioButtonArray rbaChoice = FindControl(GetDecoratedName("rbaDonationChoice")) as RadioButtonArray;

            //only change until if different from earlier RBA state
            if (EX.SelectedCharges.Count > 0)
            {
                // In Multi mode the dropdown replaces the edit box and is filled from the selected
                // charges, and "Multi" is written to both the radio control and state.
                res += Page.AddCommand(new CmdSetControlAttribute("ebSearchAccountBillNumber", ControlAttribute.Visible, false));
                res += Page.AddCommand(new CmdSetControlAttribute(m_sDDB_ACCOUNTS, ControlAttribute.Visible, true));
                
                res += SetupAccountsDropDown();
                
                RadioButtonChoice = rbaChoice.Value = "Multi";
            }
            else
            {
                // In Single mode the edit box is shown and state simply mirrors whatever the radio
                // control already holds.
                res += Page.AddCommand(new CmdSetControlAttribute("ebSearchAccountBillNumber", ControlAttribute.Visible, true));
                res += Page.AddCommand(new CmdSetControlAttribute(m_sDDB_ACCOUNTS, ControlAttribute.Visible, false));

                RadioButtonChoice = rbaChoice.Value;
            }
            return res;
        }

        /// <summary>
        /// Unlike the parameterless overload this does not call the base InitialLoad; it only
        /// records the prefix when an id is given.
        /// </summary>
        protected override Result InitialLoad(string id)
        {
            Result res = Result.Success;

            if (id != null)
            {
                // Save the prefix portion of the control:
                SetPrefix(id);
            }
            return res;
        }

        /// <summary>
        /// Keeps everything up to and including the last underscore, e.g. "ctl01_ebAmount" gives
        /// "ctl01_"; with no underscore LastIndexOf returns -1 and the prefix becomes "".
        /// </summary>
        private void SetPrefix(string ctlValue)
        {
            int iLastPos = ctlValue.LastIndexOf('_');

            if (iLastPos < ctlValue.Length && ctlValue.Length > 0)
            {
                this.Prefix = ctlValue.Substring(0, iLastPos + 1);
            }
        }
        #endregion

        /// <summary>
        /// Overridden to do nothing, so clearing this applet leaves its controls and state as they
        /// are.
        /// </summary>
        public override Result DefaultClearRule()
        {
            Result res = Result.Success;

            return res;
        }

        /// <summary>
        /// This method adds an additional record in the 
        /// regTransaction.Charges collection
        /// </summary>
        public Result OnAddDonation(params object[] Records)
        {
            // Adds a charge only when the amount is positive, an account value is given and no
            // donation for EX's parent key is already among the selected charges.
            Result res = Result.Success;
            VisualDelegate vd = ParentDelegate;
            bool bHasDonation = false;
            string sAccountToCheck = "";

            // The radio value decides which control supplies the account: the edit box for
            // "Single", the dropdown for "Multi"; any other value leaves the account empty.
            string choice = GetControlValueContaining("rbaDonationChoice").ToString();

            if (choice == "Single")
            {
                sAccountToCheck = GetControlValueContaining("ebSearchAccountBillNumber") as string;
            }
            if (choice == "Multi")
            {
                sAccountToCheck = GetControlValueContaining(m_sDDB_ACCOUNTS) as string;
            }

            // Reads the amount box into EX.Total first, so the check below uses what is on screen
            // now rather than an earlier value.
            res += OnAmountChanged();
            if (EX.Total > 0 && sAccountToCheck != "")
            {
                //Check if it already exists or not
                foreach (ICharge ch in EX.SelectedCharges)
                {
                    // A charge counts as an existing donation when it shares EX.ParentKey and its
                    // charge type contains "Donation"; in that case nothing is added and no
                    // message is shown.
                    if (ch.ParentKey == EX.ParentKey && ch.ChargeSetup.ChargeType.Contains("Donation"))
                    {
                        bHasDonation = true;
                        break;
                    }
                }
                if (!bHasDonation)
                {
                    ICharge NewCharge =
                    ServerApplication.NewComponent("Welririx.Cashiering.Charge", this.CurrentUser) as ICharge;

                    // The new charge is a copy of EX, with Subtotal set equal to its Total.
                    res += NewCharge.CopyFrom(EX);
                    NewCharge.Subtotal = NewCharge.Total;

                    // Numbered one past the current count, e.g. with 3 selected charges the new
                    // one gets ChargeKey 4.
                    NewCharge.ChargeKey = EX.SelectedCharges.Count + 1;

                    // PaymentOrder -1 and the current local time are stamped on the charge before
                    // it is handed to the transaction.
                    NewCharge.PaymentOrder = -1;
                    NewCharge.ChargedDateTime = DateTime.Now;

                    res += REGTRAN.AddCharge(NewCharge);

                    // The parent is notified with the updated charge list and then its grid is
                    // refreshed; every result is kept, so a failed add or notice is reported.
                    res += VisualApplet.CallEventProc(
                            vd.AppletID,
                            vd.Moniker,
                            "OnChargesAddReturn",
                            this.VContext.Data,
                            null,
                            this.VContext.Page,
                            null,
                            EX.SelectedCharges
                            );
                    res += CallParentDelegate("RefreshChargesGrid", null);
                }
            }
            else
            {
                // Both checks run independently, so an invalid amount and a missing account can
                // each show a validation message at once.
                if (EX.Total <= 0)
                {
                    Page.AddCommand(new CmdSetValidationMsg("ebAmount",
                    "Value must be greater than 0."));
                }
                if (sAccountToCheck == "" || sAccountToCheck == null)
                {
                    if (choice == "Single")
                    {
                        Page.AddCommand(new CmdSetValidationMsg("ebSearchAccountBillNumber",
                        "Value must be valid."));
                    }
                    if (choice == "Multi")
                    {
                        Page.AddCommand(new CmdSetValidationMsg(m_sDDB_ACCOUNTS,
                        "Value must be valid."));
                    }
                }
            }
            return res;
        }


        /// <summary>
        /// This method listens for the change event
        /// in the RBValue control
        /// </summary>
        public Result OnRBVChange()
        {

            // Only "Multi" shows the dropdown; any other radio value shows the account number edit
            // box. The saved RadioButtonChoice is not changed here.
            Result res = Result.Success;

            string choice = GetControlValueContaining("rbaDonationChoice").ToString();

            if (choice == "Multi")
            {
                res += SetControlAttribute("ebSearchAccountBillNumber", ControlAttribute.Visible, false);
                res += SetControlAttribute(m_sDDB_ACCOUNTS, ControlAttribute.Visible, true);
            }
            else
            {
                res += SetControlAttribute("ebSearchAccountBillNumber", ControlAttribute.Visible, true);
                res += SetControlAttribute(m_sDDB_ACCOUNTS, ControlAttribute.Visible, false);
            }

            return res;
        }

        #region onRefresh

        

        /// <summary>
        /// OnPopupWindowOpen opens the KeyFields when the Zoom Button 
        /// is pressed.
        /// </summary>
        public Result OnPopupWindowOpen()
        {
            Result res = Result.Success;

            // Takes the part of the source id after its last underscore, e.g.
            // "ctl00_ebSearchAccountBillNumber" gives "ebSearchAccountBillNumber"; with no
            // underscore the index becomes 0 and the whole id is used.
            int iLastPos = VContext.SourceID.LastIndexOf('_');
            iLastPos++;

            string sTemp = VContext.SourceID.Substring(iLastPos);

            // The account dropdown is hidden before the search opens, whichever control raised the
            // event.
            res += SetControlAttribute(m_sDDB_ACCOUNTS, ControlAttribute.Visible, false);

            switch (sTemp)
            {
                case "ebSearchAccountBillNumber":
                    // Opens a generic search over accounts keyed by Account.Number; when it
                    // closes, OnPopupClosed receives the grid state and that column name.
                    res += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true,
                        "Welririx.Billing.Account", "Account.Number");
                    break;
                default:
                    res += OpenMessageBox( sTemp + " tried to open a Pop up. No generic search page has been associated to it.");
                    break;
            }
            return res;
        }

        /// <summary>
        /// OnPopupClosed takes the account selected in the search
        /// and loads its donation charge.
        /// </summary>
        public Result OnPopupClosed(params object[] args)
        {
            // Expects args[0] to be the search grid's GridState and args[1] the column name; the
            // key comes from the first selected row and is written back into the control that
            // opened the search.
            Result res = Result.Success;
            string KeyVal = string.Empty;

            if (args != null && args.Length > 0)
            {
                if (((GridState)args[0]).SelectedRows.Count > 0)
                {
                    KeyVal = ((GridState)args[0]).SelectedRows[0].Cells[args[1].ToString()].Value.ToString();
                    if (KeyVal != string.Empty)
                    {
                        res += SetControlValue(VContext.SourceID, KeyVal);
                    }
                }
                
                //Check first if this Account has the ability
                //to receive Donations(Contains the correct Charge Type in the ILineItemSetup)
                IChargeSetup CS = NewComponent("Welririx.Cashiering.ChargeSetup", this.CurrentUser) as IChargeSetup;

                if (AAccount != null && ALineItemSetup != null && CS != null)
                {
                    // The account is loaded by the chosen number, and a charge setup is loaded for
                    // the "Billing.Donation" charge type to check that donations can be created.
                    AAccount.Number = KeyVal;
                    res += AAccount.LoadByID();
                    
                    CS.ChargeType = "Billing.Donation";
                    res += CS.LoadByKey();
                }
                
                // When both load, ConvertDonations builds the account's donation charge, which is
                // copied into EX only if it was produced and every step so far succeeded.
                if (CS.IsLoaded && AAccount.IsLoaded )
                {
                    ICharge chg = null;
                    res += EX.ConvertDonations(AAccount.AccountKey, ref chg);
                    if (chg != null && res.IsSuccess)
                    {
                        res += EX.CopyFrom(chg);
                    }
                }
                else
                {
                    // Either the account or the donation charge setup failed to load, so the
                    // cashier is told no donation can be made.
                    res += OpenMessageBox("There are no qualifying Charge Types to create a donation");
                }

            }
            // The description and amount are refreshed from EX only when every earlier step
            // succeeded.
            if (res.IsSuccess)
            {
                res += OnAccountChanged();
            }

            // Set after every close, so a later InitView opens this path instead of the one set in
            // SetDefaultValues.
            CurrentPage = "/Donations/Donations.aspx";
            return res;
        }
        #endregion

        #region EventFunctions
        public Result OnAmountChanged()
        {
            Result res = Result.Success;
            // An empty or non-numeric amount reads as 0, which OnAddDonation's validation refuses.
            decimal amount;
            // Parsing uses the current culture's number format, so "12.50" gives 12.50 where "."
            // is the decimal separator.
            decimal.TryParse(Convert.ToString(GetControlValueContaining("ebAmount")), out amount);
            EX.Total = amount;
            return res;
        }
        #endregion
        /// <summary>
        /// Choosing the blank item re-enables the edit box; choosing an account number disables and
        /// clears the edit box, loads that account and copies its donation charge into EX.
        /// </summary>
        public Result onAccountDDSelect()
        {
            Result res = Result.Success;

            string s = GetControlValueContaining(m_sDDB_ACCOUNTS) as string;
            if (s != null && s == "")
            {
                res += SetControlAttribute("ebSearchAccountBillNumber", ControlAttribute.Enabled, true);
            }
            else if (s != null && s != "")
            {
                res += SetControlAttribute("ebSearchAccountBillNumber", ControlAttribute.Enabled, false);
                res += SetControlValue("ebSearchAccountBillNumber", "");
                if (AAccount != null)
                {
                    AAccount.Number = s;
                    res += AAccount.LoadByID();
                }
                if (AAccount.IsLoaded)
                {
                    ICharge chg = null;
                    res += EX.ConvertDonations(AAccount.AccountKey, ref chg);
                    if (chg != null && res.IsSuccess)
                    {
                        res += EX.CopyFrom(chg);
                    }
                }
            }
            if (res.IsSuccess)
            {
                res += OnAccountChanged();
            }

            return res;
        }
        #region Private Methods
        /// <summary>
        /// Fills the dropdown with a blank item followed by the accounts of the selected charges
        /// that have no "Donation" or "Billing.OneOff" charge yet.
        /// </summary>
        private Result SetupAccountsDropDown()
        {
            Result res = Result.Success;

            DropDownBox ddbAccounts = FindControl(GetDecoratedName(m_sDDB_ACCOUNTS)) as DropDownBox;
            ddbAccounts.Items.Clear();
            DropDownItem ddItem = new DropDownItem("", "", null);
            if (ddbAccounts != null && ddItem != null)
            {
                ddbAccounts.AddItem(ddItem);
                //Check colCharges for duplicate AccountID and Donation ChargeTypes
                ArrayList arrTmpCheck = new ArrayList();

                foreach ( ICharge ch in EX.SelectedCharges )
                {
                    // Each entry joins the account key and product, e.g. account 12 with product
                    // "Donation" gives "12Donation", which the lookups below match against.
                    arrTmpCheck.Add(ch.InternalCharge.Account.AccountKey.ToString() + ch.Product);
                }

                foreach ( ICharge ch in EX.SelectedCharges )
                {
                    if ( !arrTmpCheck.Contains(ch.InternalCharge.Account.AccountKey.ToString() + "Donation") )
                    {
                        if (!arrTmpCheck.Contains(ch.InternalCharge.Account.AccountKey.ToString() + "Billing.OneOff"))
                        {
                            // Reuses the scratch account from state to turn each key into an
                            // account number, so AAccount ends up holding the last account loaded
                            // here.
                            AAccount.AccountKey = ch.InternalCharge.Account.AccountKey;
                            res += AAccount.LoadByKey();

                            ddItem = new DropDownItem(AAccount.Number, AAccount.Number, null);
                            ddbAccounts.AddItem(ddItem);
                        }
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Shows EX's charge details in the description label and its total in the amount box.
        /// </summary>
        private Result OnAccountChanged()
        {
            Result res = Result.Success;
            res += SetControlValueContaining("lblDonationDesc", EX.ChargeDetails);
            res += SetControlValueContaining("ebAmount", EX.Total);
            return res;
        }

        /// <summary>
        /// Returns true only when a charge setup loads for the given charge type; the load's result
        /// is not checked otherwise.
        /// </summary>
        private bool HasChargeSetup(string sCharge)
        {
            IChargeSetup CS = (IChargeSetup)ServerApplication.NewComponent("Welririx.Cashiering.ChargeSetup",
                this.CurrentUser.UserInfo);

            CS.ChargeType = sCharge;
            CS.LoadByKey();
            if (CS.IsLoaded)
            {
                return true;
            }
            return false;
        }
        #endregion
        #endregion
    }
}
