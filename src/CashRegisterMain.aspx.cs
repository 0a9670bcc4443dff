using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.UI;
using Welririx.Billing.BillingCommon;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.GenericProvider;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Billing;
using Infor.Devices;

using InforDevices.Common;

namespace Welririx.Cashiering
{
    /// <summary>
    /// The Main CashRegister Applet. Deals with Charges, Payments, and Suspended
    /// Transactions. Also loads child applets such as the Login, Add Charge, Tendering,
    /// Receipt Printing and Resuming Suspended Transactions.
    /// </summary>
    public class CashRegisterApplet : VisualApplet
    {
        /// <summary>
        /// Bit flags that GetAvailableFunctions adds together and UpdateAvailableFunctionButtons
        /// tests with bitwise AND. Every member is a distinct power of two, so adding distinct
        /// members gives the same value as OR-ing them and each button's bit can be tested on its
        /// own. The value 64 has no member. A flag added twice would carry into the next bit, so
        /// each flag must be added at most once per call.
        /// </summary>
        [Flags]
        public enum AvailableRegisterFunctions
        {
            None = 0,
            FindCharge = 1,
            Payment = 2,
            Receipt = 4,
            NoSale = 8,
            CashCheck = 16,
            Suspend = 32,
            Void = 128,
            Functions = 256,
            LogOut = 512,
            All = 1024
        }

        /// <summary>
        /// Names the tabs that ToggleTab can show or hide. Only Payments and PaymentSummary map to
        /// tab pane IDs; Charges and none fall to the default case, so ToggleTab issues no command
        /// for them.
        /// </summary>
        private enum RegisterTab
        {
            none = 0,
            Charges = 1,
            Payments = 2,
            PaymentSummary = 3
        }

        #region Constant

        //Applet constants for state values
        const string m_ChargeCount = "ChargeCount";

        //Message ID constants
        private const string _TRANS_CANCELED = "TRANS_CANCELED";
        /// <summary>
        /// Resource keys passed to LoadLocalString: onVoidTransaction builds the cancel
        /// confirmation box from the message and title, and CheckCancelMsgResult shows the canceled
        /// text as the status.
        /// </summary>
        private const string _TRANS_CANCEL_MSG = "TRANS_CANCEL_MSG";
        private const string _TRANS_CANCEL_TITLE = "TRANS_CANCEL_TITLE";

        /// <summary>
        /// IDs under which SetDefaultValues registers the business components in CompList. The lazy
        /// properties fetch them back by the same IDs, so a change to one side must be made on the
        /// other or the property returns null.
        /// </summary>
        private const string _CL_RegisterTransaction = "RegisterTransaction";
        private const string _CL_DrawerTransaction = "DrawerTransaction";
        private const string _CL_CashieringSetup = "CashieringSetup";
        private const string _CL_CashDrawer = "CashDrawer";
        private const string _CL_Contacts = "ContactCollection";

        //Pages
        private const string _PAGE_WELCOME = "Welcome.aspx";
        /// <summary>
        /// Page file names stored in CurrentPage. PageUrl appends the stored name to PagePath plus
        /// "/Page/", and InitialLoad switches on it to decide what to set up when a page loads.
        /// </summary>
        private const string _PAGE_REGISTER = "CashRegisterMain.aspx";
        private const string _PAGE_FUNCTIONS = "RegisterFunctions.aspx";
        private const string _PAGE_DISTRIBUTIONS = "EditDistributions.aspx";
        private const string _PAGE_VOID = "VoidRegTransaction.aspx";
        private const string _PAGE_CASHCHECK = "ExchangeTender.aspx";

        //Controls
        private const string _CONTROL_CHARGES = "ChargesTab.ascx";
        /// <summary>
        /// User control files swapped into the register tabs. CurrentSwapControl holds one of them,
        /// and OnSelectCharge and UpdatePageControls branch on which one is current.
        /// </summary>
        private const string _CONTROL_PAYMENTS = "PaymentsTab.ascx";
        private const string _CONTROL_VIEWPAYMENTS = "ViewPaymentsTab.ascx";
        /// <summary>
        /// Passed to GetControlValueContaining to reach the charges and payments grid states posted
        /// from the page.
        /// </summary>
        private const string _CHARGES_GRID = "gdChargesGrid";
        private const string _PAYMENTS_GRID = "gdPayments";

        //Tabs
        private const string _TAB_PANE = "tpRegisterOptions";

        //Distribution grid
        private const string IDC_DISTRIBUTION_GRID = "gdDistributionGrid";
        /// <summary>
        /// Cell keys read from each updated row of the distribution grid in OnEditDistribution: the
        /// edited amount and the distribution key.
        /// </summary>
        private const string IDC_DISTRIBUTION_GRID_DISTRIBUTION = "gcDistDistribution";
        private const string IDC_DISTRIBUTION_GRID_INDEX = "gcDistIndex";

        //Escrow Constants
        const string m_EscrowBalance = "EscrowBalance";
        /// <summary>
        /// State keys written by OnEscrowPopupClosed when an escrow account is chosen;
        /// EscrowAccountChecks reads the balance back, and CleanUpStateSettings clears both.
        /// </summary>
        const string m_EscrowMaxPayOut = "EscrowMaxPayOut";

        //Message IDs
        private const string messageID_InvalidCashAmount = "InvalidCashAmount";
        /// <summary>
        /// Resource keys for messages about a cash amount that does not match its rounding, a
        /// second payment from the same escrow account, and an escrow amount above the balance.
        /// </summary>
        private const string messageID_OneEscrowAccount = "OneEscrowPaymentAllow";
        private const string messageID_NoNegEscrowBalance = "NoNegEscrowBalance";

        //tender user controls
        private const string _CONTROL_PAYMENT_CASH = "PaymentMethod_Cash.ascx";
        /// <summary>
        /// Each tender case in SwapPaymentFields loads one of these into the payment area; a tender
        /// with no case loads PaymentMethod_Blank.ascx.
        /// </summary>
        private const string _CONTROL_PAYMENT_CREDIT = "PaymentMethod_Credit.ascx";
        private const string _CONTROL_PAYMENT_CHECK = "PaymentMethod_Check.ascx";
        private const string _CONTROL_PAYMENT_DEBIT = "PaymentMethod_Debit.ascx";
        private const string _CONTROL_PAYMENT_ESCROW = "PaymentMethod_Escrow.ascx";
        private const string _CONTROL_PAYMENT_MISC = "PaymentMethod_Misc.ascx";

        //tender control ids
        private const string IDC_TENDER_TYPE = "ddPaymentMethod";
        /// <summary>
        /// Undecorated control IDs. The code reaches the rendered control either by prefixing them
        /// with Prefix or by passing them through GetDecoratedName.
        /// </summary>
        private const string IDC_PAYMENT_BUTTON = "btPay";
        private const string IDC_PAYMENT = "uccPayments";
        private const string IDC_PAYMENT_AMOUNT = "ebPMAmount";

        //internal charges - controls
        private const string IDC_CHARGES_GRID_INDEX = "gcChargeKey";//hidden index of key for the charges grid

        /// <summary>
        /// Passed as the access ID to the SupervisorOverrideApplet by the payment, distribution and
        /// overpayment override prompts.
        /// </summary>
        const int m_ACCID_SUPERVISOROVERRIDE = 36328;          //Supervisor Override access right

        /// <summary>
        /// The checkbox's value is passed to AddPayment as a boolean;
        /// SetApplyExtraAsOverpayCheckbox leaves it open for cash and forces it checked and locked
        /// for every other tender.
        /// </summary>
        private const string m_CTRL_ApplyXtraFundsAsOverpayment = "cbApplyExtraFundsAsOverpay";//Payment func control
        #endregion

        /// <summary>
        /// Backing fields for the component properties below. Each is filled on first read from
        /// CompList and kept for the life of the applet instance, so all server rules of one
        /// instance share the same objects.
        /// </summary>
        private ICashDrawer _CashDrawer;
        private IRegisterTransaction _RegisterTransaction;
        private IDrawerTransaction _DrawerTransaction;
        private ICashieringSetup _CashieringSetup;

        #region Public Methods
        #region Magic Buttons

        /// <summary>
        /// Creates an generic button under the external charge tab. 
        /// </summary>
        /// <returns></returns>
        private Result CreateChargeButton(string chargeType, string description, bool isChargeGroup, ref int menuindex)
        {
            // Turns the placeholder button Selection_{menuindex} into a launcher for one charge
            // setup or one charge group and advances menuindex only when that slot existed, so
            // buttons pack into consecutive slots in call order. The method returns Success in
            // every case.
            Result res = Result.Success;
            // A setup beyond the last Selection_ button gets no button.
            object oButton = this.FindControl("Selection_" + menuindex.ToString());
            if (oButton == null)
            {
                return res;
            }
            ((Button)oButton).PredefinedType = Button.PredefinedButtons.Custom;
            ((Button)oButton).InactiveImageUrl = "";
            ((Button)oButton).DisabledOpacity = 30;
            ((Button)oButton).UpImageUrl = "Cashiering/form_button_80x41_rest.png";
            ((Button)oButton).DownImageUrl = "Cashiering/form_button_80x41_pressed.png";
            ((Button)oButton).OverImageUrl = "Cashiering/form_button_80x41_hover.png";
            ((Button)oButton).FocussedOverImageUrl = "Cashiering/form_button_80x41_hover.png";

            ((Button)oButton).ID = "((Button)o)_" + chargeType;
            ((Button)oButton).ButtonText = chargeType;
            ((Button)oButton).ClickRuleId = "OnChargeSelection";
            ((Button)oButton).TooltipText = description;
            ((Button)oButton).Visible = true;
            ((Button)oButton).Enabled = true;

            // ServerRuleParameter tells OnChargeSelection which path to take: GROUP_ opens the
            // group popup and CHARGE_ adds one setup directly. Example: group code FEES becomes
            // GROUP_FEES, and OnChargeSelection strips the six-character prefix to pass FEES to
            // the popup.
            if (isChargeGroup == true)
            {
                ((Button)oButton).ServerRuleParameter = "GROUP_" + chargeType;
            }
            else
            {
                ((Button)oButton).ServerRuleParameter = "CHARGE_" + chargeType;
            }
            // Incremented only after a slot was configured; the early return for a missing slot
            // leaves the caller's index unchanged, so every later call finds the same missing slot
            // and also returns.
            menuindex += 1;
            return res;
        }

        /// <summary>
        /// Creates buttons for the internal charge tab like the search button and possible custom buttons. 
        /// </summary>
        /// <returns></returns>
        private Result CreateInternalCharges(ref int menuindex)
        {
            // Claims up to three consecutive slots in this order: the internal search button, the
            // escrow deposit button and the donation button. Each claim increments menuindex only
            // when its slot exists, so a button that is not permitted leaves its slot to the next
            // one. The returned result is always Success.
            Result res = Result.Success;
            object oButton = this.FindControl("Selection_" + menuindex.ToString());
            if (oButton != null)
            {
                // Incremented before the button is configured, unlike CreateChargeButton; both
                // ways the index ends one past the slot just used.
                menuindex += 1;
                ((Button)oButton).PredefinedType = Button.PredefinedButtons.Custom;
                ((Button)oButton).InactiveImageUrl = "";
                ((Button)oButton).DisabledOpacity = 30;
                ((Button)oButton).UpImageUrl = "Cashiering/form_button_80x41_rest.png";
                ((Button)oButton).DownImageUrl = "Cashiering/form_button_80x41_pressed.png";
                ((Button)oButton).OverImageUrl = "Cashiering/form_button_80x41_hover.png";
                ((Button)oButton).FocussedOverImageUrl = "Cashiering/form_button_80x41_hover.png";

                ((Button)oButton).Visible = true;
                ((Button)oButton).Enabled = true;
                ((Button)oButton).ID = "btnInternal";
                // Text depends on licenses: any one of the CDR licenses gives CDR, with Billing
                // added when that is also licensed; Billing alone gives Billing. With none of them
                // the text and tooltip are not set here, so whatever the markup holds stays, yet
                // the button is still shown and still sends INTERNAL.
                if (CurrentUser.HasLicense("CDR Building Permits") || CurrentUser.HasLicense("CDR Code Enforcement") || CurrentUser.HasLicense("CDR Licensing") || CurrentUser.HasLicense("CDR Planning") || CurrentUser.HasLicense("CDR Project") || CurrentUser.HasLicense("CDR Trade Licensing") || CurrentUser.HasLicense("CDR Use"))
                {
                    if (CurrentUser.HasLicense("Billing"))
                    {
                        ((Button)oButton).ButtonText = "CDR / Billing";
                        ((Button)oButton).TooltipText = "Find internal CDR and Billing charges";
                    }
                    else
                    {
                        ((Button)oButton).ButtonText = "CDR";
                        ((Button)oButton).TooltipText = "Find internal CDR charges";
                    }
                }
                else if (CurrentUser.HasLicense("Billing"))
                {
                    ((Button)oButton).ButtonText = "Billing";
                    ((Button)oButton).TooltipText = "Find internal Billing charges";
                }
                ((Button)oButton).ClickRuleId = "OnChargeSelection";
                ((Button)oButton).ServerRuleParameter = "INTERNAL";
            }
            //escrow
            bool bEscrowInstalled = CurrentUser.HasAccess(36166);
            // The escrow and donation buttons are each gated by a numeric access ID checked
            // through HasAccess; each takes the slot at the current menuindex, so with escrow
            // refused the donation button moves up one slot.
            if (bEscrowInstalled == true)
            {
                object oBtnEscrow = this.FindControl("Selection_" + menuindex.ToString());
                if (oBtnEscrow != null)
                {
                    menuindex += 1;
                    ((Button)oBtnEscrow).PredefinedType = Button.PredefinedButtons.Custom;
                    ((Button)oBtnEscrow).InactiveImageUrl = "";
                    ((Button)oBtnEscrow).DisabledOpacity = 30;
                    ((Button)oBtnEscrow).UpImageUrl = "Cashiering/form_button_80x41_rest.png";
                    ((Button)oBtnEscrow).DownImageUrl = "Cashiering/form_button_80x41_pressed.png";
                    ((Button)oBtnEscrow).OverImageUrl = "Cashiering/form_button_80x41_hover.png";
                    ((Button)oBtnEscrow).FocussedOverImageUrl = "Cashiering/form_button_80x41_hover.png";

                    ((Button)oBtnEscrow).ID = "btnEscrow";
                    ((Button)oBtnEscrow).Visible = true;
                    ((Button)oBtnEscrow).Enabled = true;
                    ((Button)oBtnEscrow).ButtonText = "Escrow Deposit";
                    ((Button)oBtnEscrow).ClickRuleId = "OnChargeSelection";
                    ((Button)oBtnEscrow).TooltipText = "Find escrow account to deposit to.";

                    //internal launcher
                    ((Button)oBtnEscrow).ServerRuleParameter = "ESCROWDEPOSIT";
                }
            }

            // Donation button, shown only when the user passes this access check; it sends
            // DONATION, which OnChargeSelection routes to the donations applet.
            if (CurrentUser.HasAccess(36169))
            {
                object oBtnDonations = this.FindControl("Selection_" + menuindex.ToString());
                if (oBtnDonations != null)
                {
                    menuindex += 1;
                    ((Button)oBtnDonations).PredefinedType = Button.PredefinedButtons.Custom;
                    ((Button)oBtnDonations).InactiveImageUrl = "";
                    ((Button)oBtnDonations).DisabledOpacity = 30;
                    ((Button)oBtnDonations).UpImageUrl = "Cashiering/form_button_80x41_rest.png";
                    ((Button)oBtnDonations).DownImageUrl = "Cashiering/form_button_80x41_pressed.png";
                    ((Button)oBtnDonations).OverImageUrl = "Cashiering/form_button_80x41_hover.png";
                    ((Button)oBtnDonations).FocussedOverImageUrl = "Cashiering/form_button_80x41_hover.png";

                    ((Button)oBtnDonations).ID = "btnDonation";
                    ((Button)oBtnDonations).ButtonText = "Donation";
                    ((Button)oBtnDonations).ClickRuleId = "OnChargeSelection";
                    ((Button)oBtnDonations).TooltipText = "Post a donation to an account.";

                    //internal launcher
                    ((Button)oBtnDonations).ServerRuleParameter = "DONATION";
                    ((Button)oBtnDonations).Visible = true;
                    ((Button)oBtnDonations).Enabled = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Loads the buttons for the external charge tab from the charge setups.
        /// </summary>
        /// <returns></returns>
        private Result LoadChargeMenus()
        {
            // Rebuilds the charge button panel. All placeholder slots are hidden,
            // CreateInternalCharges takes the first free slots, and then each qualifying setup
            // gets its own button or shares one per charge group. Results are accumulated with +=,
            // except the group button call, whose result replaces the running one.
            Result res = Result.Success;
            IChargeSetupCollection lstCharges = ServerApplication.NewComponent("Welririx.Cashiering.ChargeSetupCollection", CurrentUser) as IChargeSetupCollection;
            ArrayList alGroup = new ArrayList();

            //clear all buttons first
            for (int i = 1; i < 28; i++)
            {
                // Slots 1 to 27 are hidden first, so buttons from an earlier build, or setups the
                // user can no longer use, do not stay visible when fewer buttons are made this
                // time.
                object oButton = this.FindControl("Selection_" + i.ToString());
                if (oButton != null)
                {
                    ((Button)oButton).Visible = false;
                }
            }
            // Slot numbering starts at 1 to match the first placeholder name, Selection_1.
            int iMenu = 1;

            //Add generic internal charge button.
            res += CreateInternalCharges(ref  iMenu);
            // The setups load after the internal buttons are placed, so the internal, escrow and
            // donation buttons always come before setup buttons.
            res += lstCharges.Load();

            //go thru each setup (charges, escrow disbursement, donation, etc.)
            //create a button for it if the user has access to the setup.
            foreach (IChargeSetup cs in lstCharges)
            {
                // Skips setups that are not effective, that the user cannot access, and any whose
                // charge type starts with Billing. or CDR. or equals EscrowAccount. Only what
                // passes all five tests can get a button.
                if (cs.IsEffective && CurrentUser.HasAccess(cs.AccessID) && !cs.ChargeType.StartsWith("Billing.") && !cs.ChargeType.StartsWith("CDR.") && cs.ChargeType != "EscrowAccount")
                {
                    // Setups not shown externally collapse into one button per charge group;
                    // alGroup records the group codes that already have a button. Example: three
                    // setups in group LIC, all with IsDisplayExternal false, give one GROUP_LIC
                    // button, and the popup opened by it receives LIC.
                    if (cs.IsDisplayExternal == false)
                    {
                        if (alGroup.Contains(cs.ChargeGroup.Code) == false)
                        {
                            alGroup.Add(cs.ChargeGroup.Code);
                            res = CreateChargeButton(cs.ChargeGroup.Code, cs.ChargeGroup.Description, true, ref iMenu);
                        }
                    }
                    else
                    {
                        // A setup shown externally gets its own button, labelled with its charge
                        // type and carrying CHARGE_ plus that type.
                        res += CreateChargeButton(cs.ChargeType, cs.Description, false, ref iMenu);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Applet method triggered when making a change from the existing transaction grid.
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public Result OnChangeCharge(params object[] objs)
        {
            // objs[0] is the charge key from the grid. The charge found by it opens in the same
            // popup used for new charges, and OnChargesAddReturn refreshes the grid when it
            // closes. A null objs does nothing.
            Result res = Result.Success;
            if (objs != null)
            {
                ICharge oCharge = null;

                res += this.oRegisterTransaction.Charges.FindByKey<ICharge>(objs[0], out oCharge);
                // A key not in the collection leaves oCharge null and opens nothing; the result
                // still carries whatever FindByKey returned.
                if (oCharge != null)
                {
                    res += CallChildApplet("Welririx.Cashiering.MiscChargePopupApplet", new EventDelegate(this.OnChargesAddReturn), oCharge, this.oRegisterTransaction);
                }

            }

            return res;
        }
        #endregion
        #region Charge related methods
        /// <summary>
        /// Recomputes a charge's subtotal, tax and total in place from quantity, unit price and tax
        /// rate; a null charge is left alone and Success is returned.
        /// </summary>
        public Result OnQuantityPriceChange(ref ICharge oCharge)
        {
            Result res = Result.Success;
            if (oCharge != null)
            {
                // Quantity multiplies the unit price only for setups sold by quantity; otherwise
                // the unit price alone is the subtotal, whatever the quantity holds.
                if (oCharge.ChargeSetup.IsSoldByQuantity)
                {
                    oCharge.Subtotal = oCharge.Quantity * oCharge.UnitPrice;
                }
                else
                {
                    oCharge.Subtotal = oCharge.UnitPrice;
                }
                if (oCharge.ChargeSetup.IsTaxable)
                {
                    // Tax is rounded to cents on its own before it is added, then the total is
                    // rounded again. Example: a rate of 0.0825 on 10.00 gives 0.825, which
                    // Decimal.Round rounds to even as 0.82, so the total is 10.82.
                    oCharge.Tax = Decimal.Round((decimal)oCharge.TaxRate * oCharge.Subtotal, 2);
                }
                else
                {
                    oCharge.Tax = 0.00m;
                }

                // Subtotal and tax both have at most two decimals for untaxed or unit-priced
                // charges, but a quantity times a price can carry more, so this rounding keeps the
                // total to cents.
                oCharge.Total = Decimal.Round(oCharge.Subtotal + oCharge.Tax, 2);
            }
            return res;
        }

        protected int CurrentChargeCount
        {
            get
            {
                // The count lives in applet state so it survives between server requests; a
                // missing value reads as 0. OnChargeSelection writes it and OnChargesAddReturn and
                // OnEscrowAddReturn compare against it.
                object oCount = GetStateValue(m_ChargeCount);
                if (oCount == null)
                {
                    return 0;
                }
                else
                {
                    return (int)oCount;
                }
            }
            set
            {
                SaveStateValue(m_ChargeCount, value);
            }
        }

        /// <summary>
        /// This method opens the remote applet to add a charge.
        /// </summary>
        /// <param name="selection"></param>
        /// <returns></returns>
        public Result OnChargeSelection(params Object[] selection)
        {
            // Handles every charge button; the button's ServerRuleParameter arrives as
            // selection[0] and chooses between the fixed launchers and the CHARGE_ and GROUP_
            // prefixes.
            Result res = Result.Success;
            //get value for the button parameter on which the event was triggered
            string btnSelected = string.Empty;
            string chargeType = string.Empty;

            // The transaction's drawer is pointed at the logged-in drawer and reloaded before any
            // child applet opens, so the transaction passed to child applets carries the stored
            // drawer data.
            oRegisterTransaction.CashDrawer.CashDrawerKey = oCashDrawer.CashDrawerKey;
            res += this.oRegisterTransaction.CashDrawer.LoadByKey();
            // A null or empty selection does nothing beyond the drawer reload above.
            if (selection != null && selection.Length > 0)
            {
                btnSelected = selection[0].ToString();
                // Reset to 0 so the callbacks switch to the payments tab whenever any charge
                // exists afterwards. Only INTERNAL replaces it with the current count; there the
                // tab switches only when the search added charges. Example: 2 charges before the
                // search and 3 after switches; 2 after does not.
                CurrentChargeCount = 0;
                switch (btnSelected)
                {
                    case "INTERNAL":
                        CurrentChargeCount = this.oRegisterTransaction.Charges.Count;
                        res += this.CallChildApplet("Welririx.Cashiering.SearchInternalChargesApplet", new EventDelegate(this.OnChargesAddReturn), this.oRegisterTransaction);
                        return res;

                    case "ESCROWDEPOSIT":
                        // Escrow deposit returns through OnEscrowAddReturn, which builds the
                        // escrow charge itself from the chosen account; the boolean true is passed
                        // to the popup as its only argument.
                        res += this.CallChildApplet("Welririx.Resources.Escrow.EscrowAccountsPopupApplet", new EventDelegate(this.OnEscrowAddReturn), true);
                        return res;

                    case "DONATION":
                        res += this.CallChildApplet("Welririx.Cashiering.DonationsApplet", new EventDelegate(this.OnChargesAddReturn), this.oRegisterTransaction);
                        return res;

                }
                // CHARGE_ has seven characters, so Substring(7) leaves the charge type; GROUP_ has
                // six, hence Substring(6). Example: CHARGE_PARK becomes PARK, and GROUP_LIC
                // becomes LIC.
                if (btnSelected.StartsWith("CHARGE_"))
                {
                    //create a charge and add it directly under the charge tab.
                    res += this.AddChargeFromMenu(btnSelected.Substring(7));
                    return res;
                }
                else if (btnSelected.StartsWith("GROUP_"))
                {
                    //time to open a remote applet to add a charge
                    res += this.CallChildApplet("Welririx.Cashiering.MiscChargePopupApplet", new EventDelegate(this.OnChargesAddReturn), btnSelected.Substring(6), this.oRegisterTransaction);
                    return res;
                }
                else
                {
                    // Any parameter that matches neither a fixed launcher nor a prefix only shows
                    // this message.
                    res += this.OpenMessageBox("This button is not supported.");
                    return res;
                }
            }
            return res;
        }

        /// <summary>
        /// Calls remote applets and creates a new charge from the charges tab. This must be initated from the Server Rule parameter
        /// on buttons with prefixes of "CHARGE_".
        /// </summary>
        /// <param name="chargeType"></param>
        /// <returns></returns>
        private Result AddChargeFromMenu(string chargeType)
        {
            // Adds a charge for one setup chosen by a CHARGE_ button. The setup is loaded by
            // charge type into a new charge component, and its search detail type chooses between
            // a search screen and the direct entry popup.
            Result res = Result.Success;
            // An empty type, which a bare CHARGE_ parameter would give, does nothing.
            if (chargeType != string.Empty)
            {
                ICharge oCharge = ServerApplication.NewComponent("Welririx.Cashiering.Charge", CurrentUser) as ICharge;
                oCharge.ChargeSetup.ChargeType = chargeType;
                res += oCharge.ChargeSetup.LoadByKey();
                // A search detail type key above 1 sends the user through the generic search
                // screen with the setup; otherwise the setup is converted into the charge here and
                // the popup lets the user enter the amount, description and quantity.
                if (oCharge.ChargeSetup.SearchDetail.CashieringDetailTypeKey > 1)
                {
                    //use generic search screen
                    res += this.CallChildApplet("Welririx.Cashiering.GenericChargeSearchApplet", new EventDelegate(this.OnChargesAddReturn), oCharge.ChargeSetup, this.oRegisterTransaction);
                }
                else
                {
                    //go straight to charge amount, descr, quantity applet.
                    res += oCharge.ConvertExternalChargetoCharge(ref oCharge, oCharge.ChargeSetup);
                    res += CallChildApplet("Welririx.Cashiering.MiscChargePopupApplet", new EventDelegate(this.OnChargesAddReturn), oCharge, this.oRegisterTransaction);
                }
            }
            return res;
        }



        private bool HasDonationSetup()
        {
            // Loads the donation one-off line item setup and returns true only when its one-off
            // indicator is Multiple. When the component cannot be created the result is false.
            bool returnVal = false;
            ILineItemSetup oLines = ServerApplication.NewComponent("Welririx.Billing.LineItemSetup", CurrentUser) as ILineItemSetup;
            if (oLines != null)
            {
                oLines.LoadDonationOneoffChargeLineItemSetup();
                if (oLines.OneOffTypeIndicator == LineItemSetupOneOffOption.Multiple)
                {
                    returnVal = true;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Applet callback method called after OnAddCharge.  
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public Result OnChargesAddReturn(params object[] objs)
        {
            // Shared callback for every child applet that adds or edits charges.
            Result res = Result.Success;
            GridState grid = GetControlValueContaining(_CHARGES_GRID) as GridState;

            if (grid != null)
            {
                // The grid refreshes from the server before UpdatePageControls, which reloads the
                // transaction and refreshes and reselects the grid again.
                res += grid.Refresh(true);
            }

            res += UpdatePageControls();
            int chargeCount = this.oRegisterTransaction.Charges.Count;

            // Switches to the payments tab only when the transaction now has more charges than
            // CurrentChargeCount recorded when the button was pressed, so closing a popup without
            // adding anything keeps the charges tab.
            if (chargeCount > this.CurrentChargeCount)
            {
                res += Page.AddCommand(new CmdSetCurrentTab(_TAB_PANE, "tpPayments"));
            }
            return res;
        }

        /// <summary>
        /// Applet callback method called after escrow add.
        /// </summary>
        /// <param name="objs"> an object array of data. </param>
        /// <returns></returns>
        public Result OnEscrowAddReturn(params object[] objs)
        {
            // Builds an escrow deposit charge from the account chosen in the escrow popup and adds
            // it to the transaction unless the collection reports it as a duplicate.
            Result res = Result.Success;
            if (objs != null && objs.Length > 0)
            {

                // objs[0] must be the popup's GridState with a selected row; its SelectedKey is
                // cast straight to int as the escrow account key.
                int escrowKey = (int)((GridState)objs[0]).SelectedKey;
                ICharge escrowCharge = ServerApplication.NewComponent("Welririx.Cashiering.Charge", CurrentUser) as ICharge;
                if (escrowCharge != null)
                {
                    // GetEscrowCharges fills this new charge from the escrow account key; only a
                    // successful result continues.
                    res += escrowCharge.GetEscrowCharges(escrowKey);
                    if (res.IsSuccess)
                    {
                        // A charge the collection reports as a duplicate is dropped without a
                        // message, so choosing the same account twice adds one deposit charge.
                        if (this.oRegisterTransaction.Charges.IsDuplicateCharge(escrowCharge) == false)
                        {
                            res += oRegisterTransaction.AddCharge(escrowCharge);
                            res += UpdatePageControls();
                            int chargeCount = this.oRegisterTransaction.Charges.Count;

                            // CurrentChargeCount was reset to 0 by OnChargeSelection for this
                            // path, so a successful add always moves to the payments tab.
                            if (chargeCount > this.CurrentChargeCount)
                            {
                                res += Page.AddCommand(new CmdSetCurrentTab(_TAB_PANE, "tpPayments"));
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Applet method called after a charge is removed. 
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public Result OnRemoveCharge(params object[] args)
        {
            // Runs after rows were deleted in the charges grid; each deleted key is removed from
            // the transaction before the page is refreshed.
            Result res = Result.Success;

            GridState grid = GetControlValueContaining(_CHARGES_GRID) as GridState;

            if (grid != null && oRegisterTransaction != null)
            {
                //remove all charges that we deleted
                foreach (object key in grid.DeletedKeys)
                {
                    // Grid keys come back as objects, so each is converted to int before
                    // DeleteCharge. The results of DeleteCharge are not added to res, so res stays
                    // Success and the refresh below runs.
                    int chargeKey = Converter.CastToInt(key);
                    oRegisterTransaction.DeleteCharge(chargeKey);
                }
            }

            if (res.IsSuccess)
            {
                //update register controls
                res += UpdatePageControls();
            }
            return res;
        }
        #endregion

        #region Class members (not forms)

        /// <summary>
        /// Each of these four properties fetches its component from CompList by the ID
        /// SetDefaultValues used and caches it in the backing field; the setter replaces the cached
        /// object.
        /// </summary>
        protected ICashieringSetup oCashieringSetup
        {
            get
            {
                if (_CashieringSetup == null)
                {
                    _CashieringSetup = this.CompList.GetByID(_CL_CashieringSetup) as ICashieringSetup;
                }
                return _CashieringSetup;
            }
            set { _CashieringSetup = value; }
        }

        protected ICashDrawer oCashDrawer
        {
            get
            {
                if (_CashDrawer == null)
                {
                    // RefreshState runs only on the first fetch; later reads return the cached
                    // drawer as it is, and callers that need stored data reload it themselves.
                    _CashDrawer = this.CompList.GetByID(_CL_CashDrawer) as ICashDrawer;
                    _CashDrawer.RefreshState();
                }
                return _CashDrawer;
            }
            set { _CashDrawer = value; }
        }

        protected IRegisterTransaction oRegisterTransaction
        {
            get
            {
                if (_RegisterTransaction == null)
                {
                    _RegisterTransaction = CompList.GetByID(_CL_RegisterTransaction) as IRegisterTransaction;
                }
                return _RegisterTransaction;
            }
            set { _RegisterTransaction = value; }
        }

        protected IDrawerTransaction oDrawerTransaction
        {
            get
            {
                if (_DrawerTransaction == null)
                {
                    _DrawerTransaction = this.CompList.GetByID(_CL_DrawerTransaction) as IDrawerTransaction;
                }
                return _DrawerTransaction;
            }
            set { _DrawerTransaction = value; }
        }

        /// <summary>
        /// Gets the current OP page to be shown in the main server page.
        /// </summary>
        protected string CurrentPage
        {
            // Kept in applet state, so PageUrl and the switch in InitialLoad see the page chosen
            // by an earlier request.
            get { return ((string)GetStateValue("CurrentPage")); }
            set { SaveStateValue("CurrentPage", value); }
        }

        /// <summary>
        /// Gets the current control to load in the latest ASP page.
        /// </summary>
        protected string CurrentSwapControl
        {
            // Holds the tab control currently swapped in; tab selection rules set it, and
            // OnSelectCharge, UpdatePageControls and GetCardReadReturn branch on it.
            get { return ((string)GetStateValue("CurrentSwapControl")); }
            set { SaveStateValue("CurrentSwapControl", value); }
        }

        protected override string PageUrl
        {
            // Example: with CurrentPage set to Welcome.aspx the URL is PagePath +
            // "/Page/Welcome.aspx".
            get { return PagePath + "/Page/" + this.CurrentPage; }
        }

        /// <summary>
        /// Gets the control prefix that will be used on the page.
        /// </summary>
        private string Prefix
        {
            // Holds the decorated name prefix up to and including the last underscore, as set by
            // SetPrefix; it stays null until the payments tab has set it.
            get { return ((string)GetStateValue("ControlPrefix")); }
            set { SaveStateValue("ControlPrefix", value); }
        }
        #endregion
        #endregion

        #region Applet Load and Unload Methods

        /// <summary>
        /// Nothing is set up here; components are registered in SetDefaultValues and the first view
        /// is chosen in InitView.
        /// </summary>
        public CashRegisterApplet()
            : base()
        {
        }

        /// <summary>
        /// Initializes applet variables
        /// </summary>
        /// <returns></returns>
        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;
            // The base result replaces the initial Success, and the components are registered only
            // when the base setup succeeded.
            res = base.SetDefaultValues();
            if (res.IsSuccess)
            {
                // Registers the four components under the IDs the lazy properties read back; this
                // has to run before any of those properties is used, or they return null.
                CompList.Add("Welririx.Cashiering.CashDrawer", _CL_CashDrawer);
                CompList.Add("Welririx.Cashiering.CashieringSetup", _CL_CashieringSetup);
                CompList.Add("Welririx.Cashiering.RegisterTransaction", _CL_RegisterTransaction);
                CompList.Add("Welririx.Cashiering.DrawerTransaction", _CL_DrawerTransaction);
                // Starts the charge counter at 0 so the first callback comparison has a value.
                this.CurrentChargeCount = 0;
            }
            return res;
        }

        protected override void CleanUpStateSettings()
        {
            // Clears every state key this class writes, so a later start does not see a stale
            // page, swap control, tender list, prefix, pending card swipe, charge count or escrow
            // value.
            base.CleanUpStateSettings();
            ClearStateValue("CurrentPage");
            ClearStateValue("CurrentSwapControl");
            ClearStateValue("DDBOptions");
            ClearStateValue("ControlPrefix");
            ClearStateValue("PendingCardResponse");
            ClearStateValue(m_ChargeCount);
            ClearStateValue(m_EscrowBalance);
            ClearStateValue(m_EscrowMaxPayOut);
        }

        /// <summary>
        /// Overridden method to display initial page the server will see. Usually
        /// the log-in page will be shown first.
        /// </summary>
        /// <returns></returns>
        public override Result InitView()
        {
            // First view of the applet: the welcome page with no swapped control. InitialLoad for
            // that page sets the tab title and queues the LogInRegister event, which opens the
            // login applet.
            Result res = Result.Success;
            this.CurrentSwapControl = string.Empty;
            this.CurrentPage = _PAGE_WELCOME;
            res += SetViewPage(this.PageUrl);

            return res;
        }

        /// <summary>
        /// Allows one register per browser session. The first caller stores a marker in the session
        /// and gets true; any later caller sees the marker, shows a message whose OK runs
        /// CloseNonUniqueInstance, and gets false.
        /// </summary>
        public bool IsUniqueRegisterInstance()
        {
            Result res = Result.Success;
            const string SESSION_KEY = "CASHREGISTERAPPLET";
            const string msg = "An instance of the Cash Register applet was detected. Only 1 Cash Register instance may operate in the browser simultaneously.";
            object session = System.Web.HttpContext.Current.Session[SESSION_KEY];
            if (session != null)
                res += OpenMessageBox(msg, CloseNonUniqueInstance, CmdShowMessageBox.MessageBoxButton.OK);
            else
                System.Web.HttpContext.Current.Session.Add(SESSION_KEY, "1");
            return session == null;
        }

        /// <summary>
        /// Closes this view after the duplicate-instance message has been acknowledged.
        /// </summary>
        public Result CloseNonUniqueInstance(params object[] args)
        {
            Result res = Result.Success;
            res += CloseView();
            return res;
        }

        /// <summary>
        /// This method should be called after the login process is completed.
        /// </summary>
        /// <param name="cashDrawerKey"> The key of the cash drawer used at login.</param>
        /// <returns> An Infinity Result Class </returns>
        public Result InitView(int cashDrawerKey)
        {
            // Finishes login with the drawer key the login applet returned and decides how the
            // register page is reached.
            Result res = Result.Success;

            // Keys of 1 or less close the view without opening the register.
            if (cashDrawerKey > 1)
            {

                // Loads the drawer by key and hands it to the register transaction, so charges and
                // payments post against the drawer used at login.
                oCashDrawer.CashDrawerKey = cashDrawerKey;
                res += this.oCashDrawer.LoadByKey();
                oCashDrawer.RefreshState();
                this.oRegisterTransaction.CashDrawer = oCashDrawer;
                bool isUserDevicesConfigured = false;
                // One enabled hardware setup is enough to need the device client; the loop stops
                // at the first one found.
                foreach (IRegisterHardwareSetup userDevice in oCashDrawer.CashRegister.RegisterHardwareSetups)
                {
                    if (userDevice.IsEnabled)
                    {
                        isUserDevicesConfigured = true;
                        break;
                    }
                }
                // Machine validation takes priority over everything else: the container is made
                // visible, the device client loads, and ContinueRegisterValidation checks the
                // machine identity before the register opens.
                if (this.oCashDrawer.CashRegister.IsValidateMachineName)
                {
                    string script = "var ctrl = cview.document.getElementById('container'); try{ctrl.style.visibility = 'visible';}catch(e){}";
                    res += this.Page.AddCommand(new CmdRenderScript(script));
                    res += this.LoadDeviceClient("ContinueRegisterValidation");
                }
                else if (isUserDevicesConfigured)
                {
                    // Without validation but with enabled hardware, the device client is loaded
                    // first; LoadControl_LoginCallback opens the register whether or not the
                    // client loaded.
                    res += this.LoadDeviceClient("LoadControl_LoginCallback");
                }
                else
                {
                    // With no validation and no enabled hardware the register page opens at once.
                    this.OpenLoggedInRegister();
                }
            }
            else
            {
                res += CloseView();
            }

            return res;
        }

        /// <summary>
        /// Shows the register page with the charges control; InitialLoad's register case then sets
        /// the buttons, the heading and the devices.
        /// </summary>
        public Result OpenLoggedInRegister()
        {
            Result res = Result.Success;

            this.CurrentSwapControl = _CONTROL_CHARGES;
            this.CurrentPage = _PAGE_REGISTER;
            res += SetViewPage(this.PageUrl);

            return res;
        }

        protected override Result InitialLoad()
        {
            // Runs when a page loads and sets it up according to the page name stored in
            // CurrentPage.
            Result res = Result.Success;
            res += base.InitialLoad();

            switch (CurrentPage)
            {
                //if we are at register screen...
                case _PAGE_REGISTER:
                    // Starts the tender list empty; SetupTenderDropDown calls Clear on it, so the
                    // list has to exist before the payments tab is used.
                    AllowedTenderTypes = new ArrayList();
                    this.CurrentSwapControl = _CONTROL_CHARGES;

                    //enable and disable function buttons
                    res += UpdateAvailableFunctionButtons();

                    string heading;
                    // Example: register R1, drawer key 12 and a cashier with employee ID E9 give
                    // "Register ID: R1     Drawer #12     Cashier: Name (E9)", with five spaces
                    // between the parts.
                    heading = "Register ID: " + oCashDrawer.CashRegister.RegisterID + "     Drawer #" + oCashDrawer.CashDrawerKey.ToString() + "     Cashier: " + oCashDrawer.Cashier.Name + " (" + oCashDrawer.Cashier.EmployeeID + ")";
                    object oGroupBox = this.FindControl("gbContent");
                    if (oGroupBox != null)
                    {
                        ((GroupBox)oGroupBox).GroupBoxTitle = heading;
                    }

                    //Start global barcode service if it exists.
                    res += this.StartBarcodeScanner();

                    //Start global card read service if it exists.
                    res += this.GetCardRead();

                    //send welcome message to line display.
                    res += this.SendToLineDisplay("Welcome");
                    //welcome message to control.
                    res += this.DisplayStatusMessage(string.Empty);

                    break;

                //login form data.
                case _PAGE_WELCOME:
                    // The welcome page queues a LogInRegister event from the hidden edit box,
                    // which opens the login child applet.
                    res += Page.AddCommand(new CmdSetViewTabTitle("Cash Register", this.Page.ViewId));
                    res += Page.AddCommand(new CmdRenderScript("queueEvent(\"LogInRegister\", \"ebHidden\", null, null, false)"));
                    break;

                //void transaction form data.
                case _PAGE_VOID:
                    // Void page: the user name is filled with the current user. A user who already
                    // holds the void right for this register group gets masked, disabled fields,
                    // and OnVoidComplete then authorizes that user without checking a password.
                    EditBox userName = FindControl("ebUserName") as EditBox;
                    EditBox password = FindControl("ebPassword") as EditBox;
                    if (userName != null && password != null)
                    {
                        userName.Value = CurrentUser.UserName;
                        if (CurrentUser.HasAccess("Cashiering/Register Groups/" + oRegisterTransaction.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Cash Register/Void Register Transaction"))
                        {
                            password.Value = "******";
                            userName.Enabled = false;
                            password.Enabled = false;
                        }
                    }
                    break;
            }
            return res;
        }

        /// <summary>
        /// Passes through to the base class unchanged.
        /// </summary>
        protected override Result InitialLoad(string id)
        {
            return base.InitialLoad(id);
        }
        #endregion


        #region New Methods

        private void SetPrefix(string ctlValue)
        {
            // Example: "tab1_ddPaymentMethod" has its last underscore at index 4, so Prefix
            // becomes "tab1_". A name with no underscore gives index -1 and an empty prefix, and
            // an empty name leaves Prefix as it was.
            int i = ctlValue.LastIndexOf('_');
            if (i < ctlValue.Length && ctlValue.Length > 0)
            {
                Prefix = ctlValue.Substring(0, i + 1);
            }
        }

        /// <summary>
        /// The login page is called, to start the login process.
        /// </summary>
        /// <returns>An Infinity Result Object</returns>
        public Result LogInRegister()
        {
            Result res = Result.Success;
            // The login applet receives null as its argument and returns through LoginCallback.
            res += CallChildApplet("Welririx.Cashiering.LogInUserApplet", new EventDelegate(this.LoginCallback), null);
            return res;
        }

        /// <summary>
        /// Should be called when the login process completed, to initialize the main register applet. 
        /// </summary>
        /// <param name="objs"> An object array of data </param>
        /// <returns> An Infiniyt Result Class</returns>
        public Result LoginCallback(params object[] objs)
        {
            Result res = Result.Success;
            // Expects at least two values, with objs[0] the drawer key as a boxed int; fewer
            // values close the register.
            if (objs.Length >= 2)
            {
                int cashDrawerKey = (int)objs[0];
                res += this.InitView(cashDrawerKey);
            }
            else
            {
                res += CloseView();
            }
            return res;
        }
        /// <summary>
        /// Method will trigger the refresh of the main charge grid. Must make grids refresh from the server to
        /// guarentee update to proper data. Also tries to update previously selected row values. 
        /// </summary>
        /// <returns> Infinity Server Result Class.</returns>
        public Result RefreshChargesGrid()
        {
            Result res = Result.Success;
            // Refreshes the charges grid from the server, selects every row and recomputes the
            // selection through OnSelectCharge.
            GridState grid = (GridState)GetControlValueContaining(_CHARGES_GRID);
            if (grid != null)
            {
                // The refresh result replaces res, then each row's SelectRow result is added to
                // it.
                res = grid.Refresh(true);
                if (grid.Data != null)
                {
                    foreach (DataRow row in grid.Data.Table.Rows)
                    {
                        res += grid.SelectRow(row, true);
                    }
                }
                res += this.OnSelectCharge();
            }
            return res;
        }

        /// <summary>
        /// Server rule called when the Charges Tab is clicked. The charges tab control is swapped in
        /// and the charge menu buttons are loaded.
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public Result Rule_swpCharges(params object[] keys)
        {
            Result res = Result.Success;
            // The swap control is recorded before FillTab, so rules that follow branch on the
            // charges control. The charge buttons are rebuilt every time this tab is filled.
            this.CurrentSwapControl = _CONTROL_CHARGES;

            res = this.FillTab(this.VContext.SourceID, "tpCharges", this.PagePath + "/PageControls/" + this.CurrentSwapControl);
            res += this.LoadChargeMenus();

            return res;
        }

        /// <summary>
        /// Server rule called when the Payment Tab is clicked. The payments tab control is swapped in.
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public Result Rule_swpPayments(params object[] keys)
        {
            Result res = Result.Success;
            // Records the payments control and fills the payments tab with it; the tender
            // drop-down is set up later by onPaymentsTabSelect.
            this.CurrentSwapControl = _CONTROL_PAYMENTS;

            res = this.FillTab(this.VContext.SourceID, "tpPayments", this.PagePath + "/PageControls/" + this.CurrentSwapControl);

            return res;
        }

        /// <summary>
        /// Server rule called when the Payment Summary Tab is clicked. The payment summary tab control is swapped in.
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public Result Rule_swpViewPayments(params object[] keys)
        {
            Result res = Result.Success;
            // Records the payment summary control and fills its tab; the payments grid is built by
            // onViewPaymentsTabSelect.
            this.CurrentSwapControl = _CONTROL_VIEWPAYMENTS;
            res = this.FillTab(this.VContext.SourceID, "tpViewPayments", this.PagePath + "/PageControls/" + this.CurrentSwapControl);
            return res;
        }

        /// <summary>
        /// Updates the charges tab when it's selected and clears the charge selection.
        /// </summary>
        /// <returns>An Infinity Server Result Class.</returns>
        public Result onChargesTabSelect()
        {
            Result res = Result.Success;

            // Calling with None deselects every charge, because the None tender never passes the
            // candidate test; the returned amount is not used.
            this.CurrentSwapControl = _CONTROL_CHARGES;

            decimal tranAmount = new decimal(0.00);
            res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.None, ref tranAmount, false, null);


            return res;
        }

        /// <summary>
        /// Updates the payments tab when it's selected. 
        /// </summary>
        /// <returns></returns>
        public Result onPaymentsTabSelect()
        {
            Result res = Result.Success;

            this.CurrentSwapControl = _CONTROL_PAYMENTS;
            //counter the missing prefix upon initial load of this tab and set the grid state
            if (this.GetDecoratedName(IDC_TENDER_TYPE) != null && Prefix == null)
            {
                // Prefix is taken from the decorated name of the tender drop-down, and only while
                // it is still null.
                this.SetPrefix(this.GetDecoratedName(IDC_TENDER_TYPE));
            }
            //sets up the tender drop down to show which tenders are allowed. Defaults selection and payment amount.
            res += SetupTenderDropDown();

            return res;
        }

        /// <summary>
        /// Updates the payment summary tab when it is selected. 
        /// </summary>
        /// <returns></returns>
        public Result onViewPaymentsTabSelect()
        {
            Result res = Result.Success;

            this.CurrentSwapControl = _CONTROL_VIEWPAYMENTS;
            // Builds the payments grid, enables only Advanced (subject to rights) until a payment
            // row is selected, and deselects all charges.
            res += LoadPaymentsGrid();
            res += this.SetAvailableDistributionButtons(false, false, false, false, true);

            decimal tranAmount = new decimal(0.00);
            res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.None, ref tranAmount, false, null);
            return res;
        }

        /// <param name="objs"></param>
        /// <returns></returns>
        public Result OnZoomParentRecord(params object[] objs)
        {
            Result res = Result.Success;
            // Passes the action name first and the rule's arguments as one array, which
            // OnZoomRecord unpacks as objs[0] and objs[1].
            res += this.OnZoomRecord("Parent", objs);
            return res;
        }

        /// <summary>
        /// Opens the charge viewer for the selected charge through OnZoomRecord with the Details
        /// action.
        /// </summary>
        public Result OnZoomDetails(params object[] objs)
        {
            Result res = Result.Success;
            res += this.OnZoomRecord("Details", objs);
            return res;
        }

        /// <summary>
        /// Opens the parent record or the details viewer for the selected charge.
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        private Result OnZoomRecord(params object[] objs)
        {
            Result res = Result.Success;
            GridState grid = GetControlValueContaining(_CHARGES_GRID) as GridState;

            string action = objs[0].ToString();
            Welririx.Core.Business.IComponent lItem = null;

            // The charge key is the first element of the inner array. Example: OnZoomDetails(42)
            // arrives as {"Details", {42}}, giving key 42.
            int chargeKey = Converter.CastToInt(((object[])objs[1])[0]);

            res += oRegisterTransaction.Charges.FindByKey(chargeKey, ref lItem);

            // An unknown key leaves lItem null and opens nothing.
            if (lItem != null)
            {
                switch (action)
                {
                    case "Parent":
                        // Escrow account charges open their detail applet on the back-office
                        // record key; other charges use the parent key. Detail holds the applet
                        // name, and no callback is registered.
                        if (((ICharge)lItem).ChargeSetup.ChargeType != "EscrowAccount")
                        {
                            res += CallChildApplet(
                                ((ICharge)lItem).Detail, null, ((ICharge)lItem).ParentKey);
                        }
                        else
                        {
                            res += CallChildApplet(
                                ((ICharge)lItem).Detail, null, ((ICharge)lItem).BackOfficeRecordKey);
                        }
                        break;
                    case "Details":
                        // The viewer returns to OnReturnFromChargeViewer, which reloads the
                        // transaction and refreshes the page.
                        res += CallChildApplet("Welririx.Cashiering.ExternalChargeViewerApplet",
                               new EventDelegate(this.OnReturnFromChargeViewer), (ICharge)lItem);
                        break;
                }
            }
            return res;
        }

        /// <summary>
        /// Reloads the transaction after the charge viewer closes and refreshes the buttons, grids
        /// and line display.
        /// </summary>
        public Result OnReturnFromChargeViewer(params object[] args)
        {
            Result res = Result.Success;
            res += oRegisterTransaction.Load();
            res += this.UpdatePageControls();
            return res;
        }

        /// <summary>
        /// Displays a window message using a string parameter.
        /// </summary>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        private Result DisplayWindowMessage(string sMessage)
        {
            Result res = Result.Success;
            // Shows the text as given in a message box, without localization.
            res += OpenMessageBox(sMessage);
            return res;
        }

        /// <summary>
        /// Displays a window message using a localized string parameter
        /// </summary>
        /// <param name="sMessage">A string inorder to find what message is to be disolayed.</param>
        /// <returns>An Infinity Server Result Class.</returns>
        private Result DisplayLocalizedWindowMessage(string sMessage)
        {
            Result res = Result.Success;
            // Falls back to the ID itself when LoadLocalString returns null or empty. Example:
            // "CannotModifyEscrow" with no string shows "CannotModifyEscrow".
            string localized = base.LoadLocalString(sMessage);
            res += OpenMessageBox(String.IsNullOrEmpty(localized) ? sMessage : localized);
            return res;
        }

        /// <summary>
        /// Method displays a status message.
        /// </summary>
        /// <param name="sMessage"> The message we want displayed.</param>
        /// <returns>An Infinity Server Result Class.</returns>
        private Result DisplayStatusMessage(string sMessage)
        {
            Result res = Result.Success;
            // When the drawer is over its cash amount, the icon path and a Cash Limit line are put
            // in front of the message, separated from it by a <br/> tag.
            if (oCashDrawer.IsOverCashAmount == true)
            {
                sMessage = "" + oCashDrawer.IsOverIconPath + "  Cash Limit <br/> " + sMessage;
            }
            res += base.SetControlValueContaining("lblStatus", sMessage);

            if (res.IsSuccess == false) //try a different approach if can't send by control value first.
            {
                // The failure is dropped and the message is sent as a page command instead, so the
                // caller sees Success unless the command also fails.
                res = Result.Success;
                res += Page.AddCommand(new CmdSetControlValue("lblStatus", sMessage));
            }
            return res;
        }

        /// <summary>
        /// Holds the payment options queried by the server business rule.
        /// </summary>
        public ArrayList AllowedTenderTypes
        {
            // The list lives in applet state under DDBOptions. It is null until the register
            // page's InitialLoad sets an empty list, and it holds CashDrawerTender values in the
            // order they were added.
            get
            {
                return GetStateValue("DDBOptions") as ArrayList;
            }
            set
            {
                SaveStateValue("DDBOptions", value);
            }
        }

        /// <summary>
        /// Set by GetCardReadReturn when a swipe can be paid by credit. SetPaymentTenderType checks
        /// it first and forces Credit, and ProcessPendingCardSlide clears it before asking for
        /// confirmation.
        /// </summary>
        public MSRResponse PendingCardResponse
        {
            get
            {
                return GetStateValue("PendingCardResponse") as Infor.Devices.MSRResponse;

            }
            set
            {
                SaveStateValue("PendingCardResponse", value);
            }
        }

        /// <summary>
        /// Loops throught the charges on the transaction and sets the available payements for the register.
        /// Also swaps out the controls to start the payment process.
        /// </summary>
        /// <returns>An Infinity Server Result Class.</returns>
        private Result SetupTenderDropDown()
        {
            Result res = Result.Success;
            // Rebuilt from scratch each time the payments tab is selected, so it follows the
            // current charges.
            AllowedTenderTypes.Clear();
            DropDownBox dropDown = FindControl(this.GetDecoratedName(IDC_TENDER_TYPE)) as DropDownBox;
            if (dropDown == null)
            {
                // When the drop-down is not in the server control tree, a command clears it in the
                // browser; AddPaymentToDropDown then adds items by command as well.
                res += Page.AddCommand(new CmdClearDropDownBox(this.GetDecoratedName(IDC_TENDER_TYPE)));
            }
            // A tender is offered when at least one charge allows it and the register's setup for
            // that tender allows it. The union over all charges is taken, so a tender can be
            // offered that only some charges accept. The order of the checks sets the default: for
            // the first charge, Check, Credit, Cash, Debit, Escrow, then Misc.
            foreach (ICharge c in oRegisterTransaction.Charges)
            {
                if (TenderAllowed(c.TenderType, CashieringTenderType.Check) && oRegisterTransaction.CashRegister.CheckSetup.IsTenderAllowed)
                {
                    res += this.AddPaymentToDropDown(CashDrawerTender.Check);
                }
                if (TenderAllowed(c.TenderType, CashieringTenderType.Credit) && oRegisterTransaction.CashRegister.CreditSetup.IsTenderAllowed)
                {
                    res += this.AddPaymentToDropDown(CashDrawerTender.Credit);
                }
                if (TenderAllowed(c.TenderType, CashieringTenderType.Cash) && oRegisterTransaction.CashRegister.CashSetup.IsTenderAllowed)
                {
                    res += this.AddPaymentToDropDown(CashDrawerTender.Cash);
                }
                if (TenderAllowed(c.TenderType, CashieringTenderType.Debit) && oRegisterTransaction.CashRegister.DebitSetup.IsTenderAllowed)
                {
                    res += this.AddPaymentToDropDown(CashDrawerTender.Debit);
                }
                if (TenderAllowed(c.TenderType, CashieringTenderType.Escrow) && oRegisterTransaction.CashRegister.EscrowSetup.IsTenderAllowed)
                {
                    res += this.AddPaymentToDropDown(CashDrawerTender.Escrow);
                }
                if (TenderAllowed(c.TenderType, CashieringTenderType.Misc) && oRegisterTransaction.CashRegister.MiscSetup.IsTenderAllowed)
                {
                    res += this.AddPaymentToDropDown(CashDrawerTender.Miscellaneous);
                }
            }
            // With no tender allowed, None is added so the drop-down is not empty;
            // DefaultChargeSelection then leaves the pay button disabled.
            if (AllowedTenderTypes.Count == 0)
            {
                res += this.AddPaymentToDropDown(CashDrawerTender.None);
            }
            res += this.SetPaymentTenderType();

            return res;
        }

        /// <summary>
        /// Helper function to evaluate if a certain tender type constant is allowed
        /// based on the type from a charge.
        /// </summary>
        /// <param name="allowedTenders"></param>
        /// <param name="tenderType"></param>
        /// <returns></returns>
        private static bool TenderAllowed(short allowedTenders, CashieringTenderType tenderType)
        {
            // True when every bit of tenderType is also set in allowedTenders. Example with a mask
            // of 0b0101: a tender value of 0b0100 passes, since 5 & 4 = 4; a value of 0b0010
            // fails, since 5 & 2 = 0.
            return (((int)tenderType & allowedTenders) == (int)tenderType);
        }

        /// <summary>
        /// Adds a tender type to the drop down selection.Mind the alpha config ordering.
        ///  ***Should be called within the scope of setting up the drop down box
        /// </summary>
        /// <param name="tendertype">An integer corresponding to the tender types setup in the cashiering setup form.</param>
        /// <returns></returns>
        private Result AddPaymentToDropDown(CashDrawerTender tendertype)
        {
            Result res = Result.Success;
            // Duplicates are skipped, so calling this once per charge adds each tender at most
            // once and keeps the order of first appearance.
            if (AllowedTenderTypes.Contains(tendertype) == false)
            {
                AllowedTenderTypes.Add(tendertype);
                DropDownBox dropDown = FindControl(this.GetDecoratedName(IDC_TENDER_TYPE)) as DropDownBox;
                if (dropDown != null)
                {
                    // Item text and value are both the enum name, which DefaultChargeSelection
                    // later selects with Tender.ToString().
                    DropDownItem newItem = new DropDownItem(tendertype.ToString(), tendertype.ToString(), null);
                    dropDown.AddItem(newItem);
                }
                else
                {
                    res += Page.AddCommand(new CmdAddDropDownSelection(this.GetDecoratedName(IDC_TENDER_TYPE), tendertype.ToString(), tendertype.ToString()));
                }
            }
            return res;
        }

        /// <summary>
        /// Sets the payment tender type. Honors CheckCard defaulting. Otherwise performs default charge selection.
        /// </summary>
        /// <returns></returns>
        private Result SetPaymentTenderType()
        {
            Result res = Result.Success;
            // A pending card swipe overrides the list: Credit is forced even when it is not
            // listed, then the selection is defaulted and the swipe is processed.
            if (PendingCardResponse != null)
            {
                oDrawerTransaction.Tender = CashDrawerTender.Credit;
                res += this.SwapPaymentFields();
                res += DefaultChargeSelection();
                res += ProcessPendingCardSlide();
            }
            else
            {

                // Keeps the current tender when it is still allowed and not None; otherwise uses
                // the first allowed tender, or None when the list is empty. Example: tender Cash
                // with the list [Credit, Check] becomes Credit.
                if (AllowedTenderTypes.Contains(oDrawerTransaction.Tender) == false || oDrawerTransaction.Tender == CashDrawerTender.None)
                {
                    CashDrawerTender givenTender = CashDrawerTender.None;
                    if (AllowedTenderTypes.Count > 0)
                    {
                        givenTender = ((CashDrawerTender)AllowedTenderTypes[0]);
                    }
                    oDrawerTransaction.Tender = givenTender;
                }
                res += DefaultChargeSelection();
            }
            return res;
        }

        /// <summary>
        /// Default charges not involved in check or card payment. 
        /// </summary>
        /// <returns></returns>
        private Result DefaultChargeSelection()
        {
            Result res = Result.Success;
            decimal tranAmount = new decimal(0.00);
            // Shows the tender in the drop-down on the server tree when it is there, and otherwise
            // sets it by control value.
            DropDownBox dropDown = FindControl(this.GetDecoratedName(IDC_TENDER_TYPE)) as DropDownBox;
            if (dropDown != null)
            {
                dropDown.SelectedValue = oDrawerTransaction.Tender.ToString();
            }
            else
            {
                res += SetControlValueContaining(IDC_TENDER_TYPE, oDrawerTransaction.Tender.ToString());
            }

            //enable pay button. enabled if tender type is seleceted
            res += base.EnableControl(this.Prefix + IDC_PAYMENT_BUTTON, oDrawerTransaction.Tender != CashDrawerTender.None);
            // Selects every charge payable by this tender and returns their unpaid sum, which
            // becomes both the transaction amount and the value in the amount box.
            res += this.SetChargeGridBasedOnTenderSelection(oDrawerTransaction.Tender, ref tranAmount, false, null);
            oDrawerTransaction.TransactionAmount = tranAmount;

            res += SetControlValueContaining(IDC_PAYMENT_AMOUNT, tranAmount.ToString());
            // The overpay checkbox follows the tender, and the matching payment fields are swapped
            // in last.
            res += this.SetApplyExtraAsOverpayCheckbox(oDrawerTransaction.Tender);

            res += this.SwapPaymentFields();
            return res;
        }

        /// <summary>
        /// Server rule method triggered off a payment method change
        /// </summary>
        /// <returns></returns>
        public Result OnPaymentMethodSelect()
        {
            Result res = Result.Success;
            // Works from oDrawerTransaction.Tender as it stands when the rule runs; the amount is
            // only recalculated when the swap succeeded.
            res += this.SwapPaymentFields();

            decimal tranAmount = new decimal(0);
            if (res.IsSuccess)
            {
                // The drawer transaction is passed for escrow checking, so with Escrow only the
                // charges linked to the chosen account holder are selected.
                res += this.SetChargeGridBasedOnTenderSelection(oDrawerTransaction.Tender, ref tranAmount, false, oDrawerTransaction);
                res += this.SetControlValueContaining(IDC_PAYMENT_AMOUNT, tranAmount.ToString());
                oDrawerTransaction.TransactionAmount = tranAmount;
                res += this.SetApplyExtraAsOverpayCheckbox(oDrawerTransaction.Tender);
            }

            return res;
        }

        /// <summary>
        /// Validates the amount after a cash amount edit; the outcome shows only as a validation
        /// message, and the rule returns Success either way.
        /// </summary>
        public Result OnCashPaymentAmountChange()
        {
            Result res = Result.Success;
            this.ValidateCashPaymentAmount();
            return res;
        }

        private bool ValidateCashPaymentAmount()
        {
            bool isValid = true;
            // Checks that a cash amount needs no rounding; it returns true for every other tender.
            decimal tranAmount = oDrawerTransaction.TransactionAmount;
            Result res = Result.Success;
            if (oDrawerTransaction.Tender == CashDrawerTender.Cash)
            {
                Rounding rndRules = new Rounding();
                decimal roundingAmt = NullDefault.DecimalDefault;
                // DetermineAmountToRound rounds a copy of the amount by the CASH rule. If the copy
                // differs from the entered amount, the box gets a message naming the entered
                // amount in currency format.
                res += rndRules.DetermineAmountToRound("CASH", ref tranAmount, out roundingAmt);
                if (oDrawerTransaction.TransactionAmount != tranAmount)
                {
                    isValid = false;
                    string msgError = ServerApplication.Strings.LoadLocalString(messageID_InvalidCashAmount, this, new string[] { oDrawerTransaction.TransactionAmount.ToString("C") });
                    res += this.Page.AddCommand(new CmdSetValidationMsg(this.GetDecoratedName(IDC_PAYMENT_AMOUNT), msgError));
                }
            }
            return isValid;
        }

        /// <summary>
        /// Server rule event triggered when a charge is selected on the charges or payments tab. 
        /// </summary>
        /// <returns></returns>
        public Result OnSelectCharge()
        {
            Result res = Result.Success;
            // Branches on the swapped tab control: charges, payments or payment summary. Any other
            // value does nothing.
            if (this.CurrentSwapControl == _CONTROL_CHARGES)
            {
                //get current grid
                GridState chargeGrid = ((GridState)GetControlValueContaining(_CONTROL_CHARGES));

                // Charges tab: DisplayTotalDue is zeroed and each selected charge is copied into a
                // new collection.
                IChargeCollection clctCharges = (IChargeCollection)NewComponent("Welririx.Cashiering.ChargeCollection", CurrentUser);

                if (chargeGrid != null && oRegisterTransaction != null && clctCharges != null)
                {
                    //reset the transaction total amount
                    oRegisterTransaction.DisplayTotalDue = 0.00m;

                    //get selected list from grid
                    Hashtable oSelect = chargeGrid.GetSelectedList();
                    IDictionaryEnumerator enumChargeKey = oSelect.GetEnumerator();
                    Welririx.Core.Business.IComponent tempCharge = null;
                    while (enumChargeKey.MoveNext())
                    {
                        int chargeKey = Converter.CastToInt(enumChargeKey.Key);
                        // A fresh charge is created for each key and filled by CopyFrom, so the
                        // collection holds copies and the transaction's charges are not changed.
                        ICharge charge = ServerApplication.NewComponent("Welririx.Cashiering.Charge", CurrentUser) as ICharge;
                        res += this.oRegisterTransaction.Charges.FindByKey(chargeKey, ref tempCharge);
                        if (tempCharge != null)
                        {
                            charge.CopyFrom((ICharge)tempCharge);
                        }
                        if (res.IsSuccess && charge != null)
                        {
                            //mark charges as marked for payment and add to collection
                            res = clctCharges.Add(charge);
                        }
                    }
                }
            }
            else if (this.CurrentSwapControl == _CONTROL_PAYMENTS)
            {
                decimal tranAmount = new decimal(0);

                // Payments tab: the user's selection is honoured but limited to charges the tender
                // allows, and their unpaid sum becomes the payment amount.
                GridState chargeGrid = (GridState)GetControlValueContaining(_CHARGES_GRID);
                if (chargeGrid != null && oDrawerTransaction != null)
                {
                    res += this.SetChargeGridBasedOnTenderSelection(oDrawerTransaction.Tender, ref tranAmount, true, oDrawerTransaction);
                }

                oDrawerTransaction.TransactionAmount = tranAmount;
                // The amount box is set by a page command with the undecorated ID; the command's
                // result is not added to res.
                Page.AddCommand(new CmdSetControlValue(IDC_PAYMENT_AMOUNT, tranAmount.ToString()));
            }
            else if (this.CurrentSwapControl == _CONTROL_VIEWPAYMENTS)
            {
                decimal tranAmount = new decimal(0);

                // Payment summary tab: the charges that the selected payment's tender can cover
                // are selected; the amount is computed but not shown.
                GridState grid = (GridState)GetControlValueContaining(_PAYMENTS_GRID);
                if (grid != null && grid.SelectedKey != null)
                {
                    Welririx.Core.Business.IComponent lItem = null;
                    res += oRegisterTransaction.DrawerTransactions.FindByKey(grid.SelectedKey, ref lItem);
                    if (lItem != null)
                    {
                        res += this.SetChargeGridBasedOnTenderSelection(((IDrawerTransaction)lItem).Tender, ref tranAmount, true, (IDrawerTransaction)lItem);
                    }
                }
            }
            return res;

        }

        /// <summary>
        /// Grid state needs to be refreshed, before this method is called. After the grid is refresh, this methd selects and
        /// deselects rows based on the selected tender. Also determines the payment amount based on the charge amount.
        /// </summary>
        /// <param name="p_SelectedType"></param>
        /// <param name="dPayment"></param>
        /// <param name="isUserSelection"></param>
        /// <returns></returns>
        private Result SetChargeGridBasedOnTenderSelection(CashDrawerTender p_SelectedType, ref decimal dPayment, bool isUserSelection, IDrawerTransaction transactionToValidate)
        {
            Result res = Result.Success;
            // With isUserSelection true, the grid's selected list is read before the null test
            // below, so callers passing true must have the charges grid present.
            GridState chargeGrid = (GridState)GetControlValueContaining(_CHARGES_GRID);
            Hashtable selectedChargesTable = null;
            if (isUserSelection == true)
            {
                selectedChargesTable = chargeGrid.GetSelectedList();
            }
            // dPayment is zeroed first, so callers get 0 when the grid or the transaction is
            // missing.
            dPayment = 0.00m;

            //BUG 854142.  Added the chargeGrid != null condition to the test below.
            if (oRegisterTransaction != null && chargeGrid != null)
            {
                CashieringTenderType oTenderType = CashieringTenderType.None;

                // Maps the drawer tender to the charge tender flag; None and any tender without a
                // case leave None, which deselects every charge in the loop.
                switch (p_SelectedType)
                {
                    case CashDrawerTender.Debit:
                        oTenderType = CashieringTenderType.Debit;
                        break;
                    case CashDrawerTender.Escrow:
                        oTenderType = CashieringTenderType.Escrow;
                        break;
                    case CashDrawerTender.Check:
                        oTenderType = CashieringTenderType.Check;
                        break;
                    case CashDrawerTender.Credit:
                        oTenderType = CashieringTenderType.Credit;
                        break;
                    case CashDrawerTender.Cash:
                        oTenderType = CashieringTenderType.Cash;
                        break;
                    case CashDrawerTender.Miscellaneous:
                        oTenderType = CashieringTenderType.Misc;
                        break;
                }

                dPayment = 0.00m;

                //Charges whose tender type is not allowed, or that fail escrow validation, are deselected.
                foreach (ICharge charge in this.oRegisterTransaction.Charges)
                {
                    // A charge is a candidate only when its mask allows the tender and the tender
                    // is not None.
                    if (TenderAllowed(charge.TenderType, oTenderType) && oTenderType != CashieringTenderType.None)
                    {
                        // For Escrow, a charge whose contacts do not include the payment's escrow
                        // account holder is deselected. With no transaction to check, every escrow
                        // charge fails here, so the amount is 0.
                        if (oTenderType == CashieringTenderType.Escrow && !ValidateEscrowOnSelection(charge, transactionToValidate))
                        {
                            res += chargeGrid.SelectRowByKey(charge.ChargeKey, false);
                            continue;
                        }
                        bool select = true;
                        // On a user selection only the candidates the user had selected are
                        // counted, and the others are left as they are; otherwise every candidate
                        // is selected.
                        if (isUserSelection == true)
                        {
                            select = selectedChargesTable.Contains(charge.ChargeKey);
                        }
                        if (select == true)
                        {
                            res += chargeGrid.SelectRowByKey(charge.ChargeKey, true);
                            // Only the unpaid part of each selected charge is added. Example: a
                            // 50.00 charge with 20.00 paid and a 30.00 charge fully paid add 30.00
                            // and 0.00, so dPayment is 30.00.
                            if (charge.PaymentAmount < charge.Total)
                            {
                                dPayment += (charge.Total - charge.PaymentAmount);
                            }
                        }
                    }
                    else
                    {
                        res += chargeGrid.SelectRowByKey(charge.ChargeKey, false);
                    }
                }

                // For cash, the CASH rounding rule is applied once to the sum after the loop, not
                // to each charge.
                if (res.IsSuccess && oTenderType == CashieringTenderType.Cash)
                {
                    Rounding rndRules = new Rounding();
                    decimal roundingAmt = NullDefault.DecimalDefault;
                    res += rndRules.DetermineAmountToRound("CASH", ref dPayment, out roundingAmt);
                }

            }
            return res;
        }

        /// <summary>
        /// Returns false if the charge escrow account key is 
        /// not the same as the escrow account key being set on the payment.
        /// </summary>
        /// <param name="oCharge"></param>
        /// <param name="tranToValidate"></param>
        /// <returns></returns>
        private bool ValidateEscrowOnSelection(ICharge oCharge, IDrawerTransaction tranToValidate)
        {
            // Compares the identity key of the escrow account holder with each contact linked to
            // the charge and returns true at the first match; a null charge or transaction returns
            // false.
            if (oCharge != null && tranToValidate != null)
            {
                foreach (IChargeContactLink chargeContact in oCharge.ChargeContacts)
                {
                    if (tranToValidate.EscrowAccount.AccountHolder.Identity.IdentityKey == chargeContact.Contact.Identity.IdentityKey)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Swaps out the payment user control fields based on the selected drop down tender. 
        /// </summary>
        /// <returns></returns>
        public Result SwapPaymentFields()
        {
            Result res = Result.Success;
            // Puts the user control for the current tender into the payment area Prefix +
            // uccPayments; nothing happens without both transactions.
            if (oDrawerTransaction != null && oRegisterTransaction != null)
            {
                switch (oDrawerTransaction.Tender)
                {
                    case CashDrawerTender.Check:
                        res += SwapView(Prefix + IDC_PAYMENT, this.PagePath + "/PageControls/" + _CONTROL_PAYMENT_CHECK);
                        // For checks, the check read button is enabled only when the register has
                        // a Micr hardware setup. Every GetHardwareSetup call here passes true as
                        // its second argument.
                        IRegisterHardwareSetup instaLinkCheck = oCashDrawer.CashRegister.GetHardwareSetup(POSHardwaretype.Micr, true);
                        if (instaLinkCheck != null)
                        {
                            res += EnableControl(GetDecoratedName("btnGetRead"), true);
                        }
                        break;
                    case CashDrawerTender.Cash:
                        res += SwapView(Prefix + IDC_PAYMENT, this.PagePath + "/PageControls/" + _CONTROL_PAYMENT_CASH);
                        break;
                    case CashDrawerTender.Debit:
                        res += SwapView(Prefix + IDC_PAYMENT, this.PagePath + "/PageControls/" + _CONTROL_PAYMENT_DEBIT);
                        break;
                    case CashDrawerTender.Miscellaneous:
                        res += SwapView(Prefix + IDC_PAYMENT, this.PagePath + "/PageControls/" + _CONTROL_PAYMENT_MISC);
                        break;
                    case CashDrawerTender.Escrow:
                        res += SwapView(Prefix + IDC_PAYMENT, this.PagePath + "/PageControls/" + _CONTROL_PAYMENT_ESCROW);
                        break;
                    case CashDrawerTender.Credit:
                        res += SwapView(Prefix + IDC_PAYMENT, this.PagePath + "/PageControls/" + _CONTROL_PAYMENT_CREDIT);
                        break;
                    default:
                        // With no prefix yet, the blank control's area is found through
                        // GetDecoratedName instead.
                        if (this.Prefix != null && this.Prefix != "")
                        {
                            res += SwapView(Prefix + IDC_PAYMENT, PagePath + "/PageControls/" + "PaymentMethod_Blank.ascx");
                        }
                        else
                        {
                            res += SwapView(this.GetDecoratedName(IDC_PAYMENT), PagePath + "/PageControls/" + "PaymentMethod_Blank.ascx");
                        }
                        break;
                }
            }
            return res;
        }

        /// <summary>
        /// Method takes the charges that the user has selected in the grid and marks
        /// the charge for payment.
        /// </summary>
        /// <param name="isChargeSelected"> Whether a charge was selected to pay. </param>
        /// <returns></returns>
        private Result SetSelectedCharges(out bool isChargeSelected)
        {
            // Rewrites IsSelectedForPayment on every charge from the charges grid selection and
            // reports whether any charge was selected.
            Result res = Result.Success;
            isChargeSelected = false;

            GridState chargeGrid = this.GetControlValueContaining(_CHARGES_GRID) as GridState;
            Hashtable selectedList = null;
            if (chargeGrid != null)
            {
                selectedList = chargeGrid.GetSelectedList();
            }

            if (selectedList != null)
            {
                // With a non-empty selection every flag is rewritten, so flags from an earlier
                // attempt are cleared. With an empty selection, or no grid, the flags are left as
                // they were and false is reported.
                if (selectedList.Count > 0)
                {
                    foreach (ICharge c in this.oRegisterTransaction.Charges)
                    {
                        if (selectedList.Contains(c.ChargeKey))
                        {
                            c.IsSelectedForPayment = true;
                            isChargeSelected = true;
                        }
                        else
                        {
                            c.IsSelectedForPayment = false;
                        }
                    }
                }
                else
                {
                    isChargeSelected = false;
                }
            }
            else
            {
                isChargeSelected = false;
            }
            return res;
        }

        /// <summary>
        /// Returns false and shows a page message when an escrow payment is larger than the account
        /// balance or repeats an escrow account already used in this transaction; every other
        /// tender is accepted.
        /// </summary>
        private bool EscrowAccountChecks()
        {
            bool accepted = true;

            if (oRegisterTransaction != null && oDrawerTransaction != null)
            {
                if (oDrawerTransaction.Tender == CashDrawerTender.Escrow)
                {
                    //escrow withdrawal amount can not be more than available
                    decimal balance = (decimal)GetStateValue(m_EscrowBalance);
                    if (oDrawerTransaction.TransactionAmount > balance)
                    {
                        accepted = false;
                        this.Page.AddCommand(new CmdSetPageLevelMsg(null, this.LoadLocalString(messageID_NoNegEscrowBalance), false));
                    }

                    //only one escrow account withdrawal per transaction
                    if (accepted)
                    {
                        // Rejects a second payment from the same escrow account: an earlier drawer
                        // entry with Escrow tender, Transaction type, not voided and the same
                        // account key blocks it.
                        foreach (IDrawerTransaction drawer in this.oRegisterTransaction.DrawerTransactions)
                        {
                            if (drawer.Tender == CashDrawerTender.Escrow &&
                                drawer.TransactionType == CashDrawerTranType.Transaction &&
                                drawer.IsVoided == false &&
                                drawer.EscrowAccount.EscrowAccountKey == oDrawerTransaction.EscrowAccount.EscrowAccountKey)
                            {
                                accepted = false;
                                break;
                            }
                        }

                        if (accepted == false)
                        {
                            this.Page.AddCommand(new CmdSetPageLevelMsg(null, this.LoadLocalString(messageID_OneEscrowAccount), false));
                        }
                    }
                }
            }
            return accepted;
        }

        /// <summary>
        /// Resets the escrow balance shown on the screen.
        /// </summary>
        /// <returns></returns>
        public Result OnEscrowChange()
        {
            Result res = Result.Success;
            // Sets the displayed escrow balance to 0 after an escrow change; the balance stored in
            // state is not changed.
            decimal balance = 0.0m;
            this.SetControlValueContaining("ebPMEscrowBal", balance);
            return res;
        }

        /// <summary>
        /// Gathers the contacts linked to escrow-payable charges and opens the filtered escrow
        /// popup with them; the chosen account comes back through OnEscrowPopupClosed.
        /// </summary>
        public Result OnEscrowAccountPopup()
        {
            Result res = Result.Success;
            IContactCollection clctContacts = ServerApplication.NewComponent("Welririx.Resources.ContactCollection", CurrentUser) as IContactCollection;
            res += GetEscrowContacts(ref clctContacts);
            res += CallChildApplet("Welririx.Cashiering.EscrowFilteredPopupApplet", new EventDelegate(this.OnEscrowPopupClosed), clctContacts);

            return res;
        }

        private Result GetEscrowContacts(ref IContactCollection oContacts)
        {
            Result res = Result.Success;
            IContact oContact = null;
            foreach (ICharge charge in this.oRegisterTransaction.Charges)
            {
                foreach (IChargeContactLink chargeContact in charge.ChargeContacts)
                {
                    // The escrow test depends only on the charge, so a charge that cannot take
                    // escrow adds none of its contacts.
                    if ((charge.TenderType & (int)CashieringTenderType.Escrow) == (int)CashieringTenderType.Escrow)
                    {
                        // Each contact is created fresh, loaded by key and added with AddUnique.
                        oContact = (IContact)ServerApplication.NewComponent("Welririx.Resources.Contact", CurrentUser);
                        oContact.ContactKey = chargeContact.Contact.ContactKey;
                        res += oContact.LoadByKey();
                        oContacts.AddUnique(oContact);

                    }
                }
            }
            return res;
        }

        public Result OnEscrowPopupClosed(params object[] val)
        {
            Result res = Result.Success;
            // Only an int key is handled; any other value, an empty array, or a key of 1 or less
            // changes nothing.
            if (oDrawerTransaction != null && val != null && val.Length > 0 && val[0] is int)
            {
                int escrowKey = Converter.CastToInt(val[0]);
                if (escrowKey > 1)
                {
                    //get the balance and max payout amounts
                    decimal balance = 0.0m;
                    decimal maxPay = 0.0m;

                    oDrawerTransaction.EscrowAccount.EscrowAccountKey = escrowKey;
                    oDrawerTransaction.EscrowAccount.GetAccountBalance(ref balance);
                    // The maximum payout is the balance less the account's minimum balance and
                    // stays 0 when the balance is 0 or below. Example: balance 500.00 with minimum
                    // 100.00 gives 400.00.
                    if (balance > 0.0m)
                    {
                        maxPay = balance - oDrawerTransaction.EscrowAccount.MinimumAccountBalanceValue;
                    }
                    this.SetControlValueContaining("ebPMEscrowBal", balance);
                    // Both figures go to the screen and to state; EscrowAccountChecks later reads
                    // the stored balance.
                    this.SaveStateValue(m_EscrowBalance, balance);

                    this.SetControlValueContaining("ebPMMaxPayment", maxPay);
                    this.SaveStateValue(m_EscrowMaxPayOut, maxPay);

                    decimal tranAmount = 0.00m;
                    // With the account set, the grid keeps only charges linked to its holder, and
                    // the amount box shows their unpaid sum.
                    res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.Escrow, ref tranAmount, false, oDrawerTransaction);
                    res += this.SetControlValueContaining(IDC_PAYMENT_AMOUNT, tranAmount.ToString());
                }
            }
            return res;
        }

        /// <summary>
        /// Server PAY rule method. Validates the payment and calls the next method to evaluate supervisor override restrictions
        /// </summary>
        /// <returns></returns>
        public Result OnTenderPay()
        {
            Result res = Result.Success;
            // Cleared by any failed tender check; only a valid form goes on to the
            // check-acceptance rule and the payment.
            bool isValidForm = true;
            //validate form
            if (this.ValidatePageControls())
            {
                //Check to see if charges are selected
                bool isChargeSelected = false;
                // Selection flags are written before the checks, so ValidateChargesAcceptChecks
                // sees the current grid selection.
                res += SetSelectedCharges(out isChargeSelected);
                // An amount of 0 or less stops here with a validation message on the amount box.
                if (oDrawerTransaction.TransactionAmount > 0m)
                {

                    if (oDrawerTransaction != null && oRegisterTransaction != null)
                    {
                        //check that charge(s) is selected
                        if (isChargeSelected)
                        {
                            switch (oDrawerTransaction.Tender)
                            {
                                case CashDrawerTender.Credit:
                                    //remove dashes in from card number.
                                    oDrawerTransaction.CardNumber = oDrawerTransaction.CardNumber.Replace("-", "");

                                    // valid tracks whether the date parsed, notExpired whether it
                                    // is still current.
                                    bool valid = true;
                                    bool notExpired = true;
                                    try
                                    {

                                        string tempDate = (string)GetControlValueContaining("ebPMExpirationDate");

                                        // The expiry must parse exactly as MM/yyyy with the
                                        // invariant culture, and a card is good through its whole
                                        // expiry month: a month equal to the current month and
                                        // year passes, and the month before fails.
                                        DateTime formatDate = DateTime.ParseExact(tempDate, @"MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                                        if (formatDate.Year > DateTime.Today.Year || (formatDate.Year == DateTime.Today.Year && formatDate.Month >= DateTime.Today.Month))
                                        {
                                            oDrawerTransaction.CardExpirationDate = formatDate;
                                        }
                                        else
                                        {
                                            notExpired = false;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any parse failure, including a null or empty control
                                        // value, is caught here and reported as a bad format.
                                        valid = false;
                                    }
                                    if (valid == false || notExpired == false)
                                    {
                                        isValidForm = false;
                                        string controlname = this.GetDecoratedName("ebPMExpirationDate");
                                        // When no decorated name exists, the posted control values
                                        // are searched for the first key that contains the ID, so
                                        // the message lands on the rendered control.
                                        if (controlname.Length == 0)
                                        {
                                            foreach (DictionaryEntry item in VContext.ControlValues)
                                            {
                                                if (item.Key.ToString().IndexOf("ebPMExpirationDate") > -1)
                                                {
                                                    controlname = item.Key.ToString();
                                                    break;
                                                }
                                            }
                                        }

                                        if (valid == false)
                                        {
                                            res += this.Page.AddCommand(new CmdSetValidationMsg(controlname, "The DateTime Format is not valid. Use format MM/YYYY."));
                                        }
                                        else
                                        {
                                            res += this.Page.AddCommand(new CmdSetValidationMsg(controlname, "The expiration date provided has already passed."));
                                        }
                                    }
                                    break;
                                case CashDrawerTender.Debit:
                                    //remove dashes in from card number.
                                    oDrawerTransaction.CardNumber = oDrawerTransaction.CardNumber.Replace("-", "");
                                    break;

                                case CashDrawerTender.Cash:
                                    // Cash must equal its rounded amount.
                                    isValidForm = this.ValidateCashPaymentAmount();
                                    break;
                                default:
                                    // Every other tender, Check and Miscellaneous included, goes
                                    // through EscrowAccountChecks, which only restricts Escrow.
                                    isValidForm = this.EscrowAccountChecks();
                                    break;
                            }
                            bool isChargeAcceptChecks = false;
                            bool canAllowOverrides = false;
                            string restricedAccountNo = string.Empty;
                            if (isValidForm)
                            {
                                // Check acceptance is tested only for selected charges, and only
                                // when Billing is licensed and the tender is Check.
                                res += ValidateChargesAcceptChecks(oDrawerTransaction, out isChargeAcceptChecks, out canAllowOverrides,
                                                                    out restricedAccountNo);

                                // Three outcomes: refused with a stop message, sent to supervisor
                                // override, or paid at once.
                                if (isChargeAcceptChecks == false)
                                {
                                    if (canAllowOverrides == false)
                                    {
                                        res += this.OpenMessageBox("Account#" + restricedAccountNo + " cannot accept checks.", CmdShowMessageBox.MessageBoxType.Stop);

                                    }
                                    else
                                    {
                                        //query for supervisor override.
                                        StringBuilder message = new StringBuilder();

                                        // isChargeAcceptChecks is already false in this branch, so
                                        // the message always names the account.
                                        if (isChargeAcceptChecks == false)
                                        {
                                            message.Append("Account # " + restricedAccountNo + " cannot accept checks.");
                                        }
                                        // On approval, OnReturnFromSupervisorOverride_TakePayment
                                        // continues with the payment.
                                        res += this.CallChildApplet("Welririx.Resources.SupervisorOverrideApplet", new EventDelegate(OnReturnFromSupervisorOverride_TakePayment), message.ToString(), "Supervisor Override", m_ACCID_SUPERVISOROVERRIDE);
                                    }
                                }
                                else
                                {
                                    res += this.ContinueAcceptingPayment_TakePayment();
                                }
                            }
                        }
                        else
                        {
                            // No charge was selected in the grid, so nothing is paid.
                            res += this.OpenMessageBox("Select a fee to pay.");
                        }
                    }
                }
                else
                {
                    res += this.Page.AddCommand(new CmdSetValidationMsg(IDC_PAYMENT_AMOUNT, "Transaction amount must be greater than 0."));
                }
            }

            return res;
        }

        /// <summary>
        /// Result of the supervisor override.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public Result OnReturnFromSupervisorOverride_TakePayment(params object[] args)
        {
            Result res = Result.Success;
            if (args != null)
            {
                if (args.Length > 0)
                {
                    if (System.Convert.ToBoolean(args[0]) == true)
                    {
                        res += this.ContinueAcceptingPayment_TakePayment();
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Validates whether the charges have the authority to accept checks.
        /// </summary>
        /// <param name="p_DrawerTransactionToCheck"></param>
        /// <param name="p_bCanAcceptChecks"></param>
        /// <param name="p_bCanAllowOverride"></param>
        /// <param name="RestrictedAccountNo"></param>
        /// <returns></returns>
        private Result ValidateChargesAcceptChecks(IDrawerTransaction p_DrawerTransactionToCheck,
                                                   out bool p_bCanAcceptChecks, out bool p_bCanAllowOverride,
                                                   out string RestrictedAccountNo)
        {
            Result res = Result.Success;
            // Defaults to accepting with overrides allowed; only Billing-licensed users paying by
            // check are tested.
            p_bCanAcceptChecks = true;
            p_bCanAllowOverride = true;
            RestrictedAccountNo = string.Empty;

            //check accounts charges against checks
            if (CurrentUser.HasLicense("Billing") && p_DrawerTransactionToCheck.Tender == CashDrawerTender.Check)
            {
                foreach (ICharge charge in oRegisterTransaction.Charges)
                {

                    if (charge.IsSelectedForPayment == false)
                    {
                        continue;
                    }
                    // An account that refuses checks blocks acceptance, and account keys of 1 or
                    // less are skipped. The loop goes on after a refusal that allows overrides and
                    // stops at the first account that also refuses overrides, so
                    // RestrictedAccountNo names that account, or else the last refusing account.
                    if (charge.InternalCharge.Account.IsAcceptChecks == false && charge.InternalCharge.Account.AccountKey > 1)
                    {
                        p_bCanAcceptChecks = false;
                        RestrictedAccountNo = charge.InternalCharge.Account.Number;
                        if (charge.InternalCharge.Account.IsAllowCheckOverrides == false)
                        {
                            p_bCanAllowOverride = false;
                            RestrictedAccountNo = charge.InternalCharge.Account.Number;
                            break;
                        }
                    }
                }
            }

            return res;
        }



        /// <summary>
        /// Determines wether the overpay checkbox will be enabled or not depending upon the tender.
        /// Sets the appropriate check box value..
        /// </summary>
        /// <param name="tender"> The tender type constant EVALUATED. </param>
        /// <returns></returns>
        private Result SetApplyExtraAsOverpayCheckbox(CashDrawerTender tender)
        {
            Result res = Result.Success;
            // Cash unchecks and enables the box, so the cashier chooses; every other tender checks
            // and locks it.
            if (tender == CashDrawerTender.Cash)
            {
                res += base.SetControlValueContaining(m_CTRL_ApplyXtraFundsAsOverpayment, false);
                res += base.EnableControl(GetDecoratedName(m_CTRL_ApplyXtraFundsAsOverpayment), true);
            }
            else
            {
                res += base.SetControlValueContaining(m_CTRL_ApplyXtraFundsAsOverpayment, true);
                res += base.EnableControl(GetDecoratedName(m_CTRL_ApplyXtraFundsAsOverpayment), false);
            }

            return res;
        }

        private Result ContinueAcceptingPayment_TakePayment()
        {
            Result res = Result.Success;
            // A copy is posted so the shared drawer transaction keeps the form values until the
            // reset; CardNumber is set again on the copy after CopyFrom.
            IDrawerTransaction copy = ServerApplication.NewComponent("Welririx.Cashiering.DrawerTransaction", CurrentUser) as IDrawerTransaction;
            copy.CopyFrom(oDrawerTransaction);
            copy.CardNumber = oDrawerTransaction.CardNumber;
            // The overpay checkbox value is required; without it an error result is returned and
            // nothing is posted.
            object ctlVal = GetControlValContaining(m_CTRL_ApplyXtraFundsAsOverpayment);
            if (ctlVal != null)
            {
                // AddPayment gets the copy by ref; its TransactionNumber then reloads the shared
                // drawer transaction, so the messages below show what was stored.
                res += oRegisterTransaction.AddPayment(ref copy, Convert.ToBoolean(ctlVal));
                oDrawerTransaction.TransactionNumber = copy.TransactionNumber;
                res += oDrawerTransaction.LoadByKey();
                if (res.IsSuccess)
                {
                    // Reported as accepted when the payment-server key is below 1000 or the status
                    // is Accepted; otherwise the response code and message are shown.
                    if (oDrawerTransaction.PaymentServerTransaction.PaymentServerTransactionKey < 1000 || oDrawerTransaction.PaymentServerTransaction.TransactionStatus == TransactionStatus.Accepted)
                    {
                        res += this.DisplayStatusMessage("Payment of " + oDrawerTransaction.TransactionAmount.ToString("C") + " accepted");
                    }
                    else
                    {
                        res += this.DisplayStatusMessage("Payment of " + oDrawerTransaction.TransactionAmount.ToString("C") + " was declined with the following response: (" + oDrawerTransaction.PaymentServerTransaction.ResponseCode.ToString() + ":" + oDrawerTransaction.PaymentServerTransaction.ResponseMessage + ")");
                    }

                    IRegisterHardwareSetup printer = oCashDrawer.CashRegister.GetHardwareSetup(POSHardwaretype.Printer, true);
                    // Endorsement is offered only when the register endorses checks, the tender is
                    // Check and a printer is set up. Both the prompt's answer and the other branch
                    // end in ResetAfterPayment.
                    if (oCashDrawer.CashRegister.IsEndorseCheck == true && oDrawerTransaction.Tender == CashDrawerTender.Check && printer != null)
                    {
                        res += PromptEndorsement();
                    }
                    else
                    {
                        res += this.ResetAfterPayment();
                    }
                }
                else
                {
                    // On failure the page is refreshed without clearing the form.
                    res += UpdatePageControls();
                }
            }
            else
            {
                res += new Result(-1, ResultSeverity.Error, string.Format("Control {0} is null or does not have a value."
                                                                                                         , m_CTRL_ApplyXtraFundsAsOverpayment));
            }
            return res;
        }

        /// <summary>
        /// Resets the Payment fields after the payment process is completed.
        /// </summary>
        /// <returns></returns>
        private Result ResetAfterPayment()
        {
            Result res = Result.Success;

            //Determine if to auto open the drawer.
            this.EvalCashDrawerOpen(oDrawerTransaction);
            // The tender is kept across Clear, so the next payment starts with the same tender.
            CashDrawerTender tempTender = oDrawerTransaction.Tender;

            //refresh the drawer transaction but keep the tender type
            res += oDrawerTransaction.Clear();
            oDrawerTransaction.CreditFormatedExp = String.Empty;
            oDrawerTransaction.Tender = tempTender;

            //update register form
            res += this.UpdatePageControls();
            // Reapplying the tender recomputes the charge selection and amount for the next
            // payment.
            res += this.SetPaymentTenderType();
            base.PerformToWindow = true;

            return res;
        }

        /// <summary>
        /// Certain tenders trigger the auto open of a cash drawer.
        /// </summary>
        /// <param name="oTransaction"></param>
        private bool EvalCashDrawerOpen(IDrawerTransaction oTransaction)
        {
            // A voided transaction never opens the drawer. Otherwise the drawer opens when the
            // register's setup for the transaction's tender has IsOpendrawerOnTransaction, and the
            // method returns true whenever it called OpenCashDrawer.
            if (oTransaction.IsVoided == false)
            {
                if ((oCashDrawer.CashRegister.CashSetup.IsOpendrawerOnTransaction &&
                    oTransaction.Tender == CashDrawerTender.Cash) ||
                    (oCashDrawer.CashRegister.MiscSetup.IsOpendrawerOnTransaction &&
                    oTransaction.Tender == CashDrawerTender.Miscellaneous) ||
                    (oCashDrawer.CashRegister.EscrowSetup.IsOpendrawerOnTransaction &&
                    oTransaction.Tender == CashDrawerTender.Escrow) ||
                    (oCashDrawer.CashRegister.DebitSetup.IsOpendrawerOnTransaction &&
                    oTransaction.Tender == CashDrawerTender.Debit) ||
                    (oCashDrawer.CashRegister.CheckSetup.IsOpendrawerOnTransaction &&
                    oTransaction.Tender == CashDrawerTender.Check) ||
                    (oCashDrawer.CashRegister.CreditSetup.IsOpendrawerOnTransaction &&
                    oTransaction.Tender == CashDrawerTender.Credit))
                {
                    this.OpenCashDrawer();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Method will evaluate available function buttons based on the selection in the payment grid.
        /// </summary>
        /// <returns></returns>
        public Result OnSelectPaymentFromGrid()
        {
            // Decides which distribution buttons apply to the selected payment and shows which
            // charges its tender can cover.
            Result res = Result.Success;
            decimal tranAmount = new decimal(0.00);

            //enable or disable function button
            GridState paymentGrid = this.GetControlValueContaining(_PAYMENTS_GRID) as GridState;

            if (paymentGrid.SelectedKey != null)
            {

                // The selected key is taken as the drawer transaction's key.
                int key = System.Convert.ToInt32(paymentGrid.SelectedKey);
                Welririx.Core.Business.IComponent component = null;
                res += this.oRegisterTransaction.DrawerTransactions.FindByKey(key, ref component);
                if (component != null)
                {
                    IDrawerTransaction drawerTran = (IDrawerTransaction)component;
                    //If the payment is voided, don't all distribution methods.
                    if (drawerTran.IsVoided == true)
                    {
                        // Voided payment: the row is unselected, all charges deselected, and only
                        // Advanced remains possible.
                        res += paymentGrid.SelectRowByKey(key, false);
                        res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.None, ref tranAmount, false, null);
                        res += this.SetAvailableDistributionButtons(false, false, false, false, true);
                        res += this.DisplayWindowMessage("Cannot perform action on a voided payment.");
                    }
                    else
                    {
                        //Evaluate payment server transaction. Don't allow any method but view if it has been declined.
                        if (drawerTran.PaymentServerTransaction.PaymentServerTransactionKey > 1)
                        {
                            // A declined or failed payment-server result is handled like a voided
                            // payment and returns early.
                            if (drawerTran.PaymentServerTransaction.TransactionStatus == TransactionStatus.Declined ||
                               drawerTran.PaymentServerTransaction.TransactionStatus == TransactionStatus.Failed)
                            {
                                res += paymentGrid.SelectRowByKey(key, false);
                                res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.None, ref tranAmount, false, null);
                                res += this.SetAvailableDistributionButtons(false, false, false, false, true);
                                res += this.DisplayWindowMessage("Cannot perform action on a declined or failed payment.");
                                return res;
                            }
                        }

                        // A usable payment selects the charges its tender can cover and allows all
                        // five distribution actions, subject to rights.
                        res += this.SetChargeGridBasedOnTenderSelection(drawerTran.Tender, ref tranAmount, false, drawerTran);
                        res += this.SetAvailableDistributionButtons(true, true, true, true, true);
                    }
                }
                else
                {
                    // A key not found in the transaction leaves only Advanced possible.
                    res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.None, ref tranAmount, false, null);
                    res += this.SetAvailableDistributionButtons(false, false, false, false, true);
                }


            }
            else
            {
                res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.None, ref tranAmount, false, null);
                res += this.SetAvailableDistributionButtons(false, false, false, false, true);
            }
            return res;
        }

        /// <summary>
        /// Enables buttons which are allowed by security.
        /// </summary>
        /// <param name="Apply"></param>
        /// <param name="Overpay"></param>
        /// <param name="Clear"></param>
        /// <param name="Reverse"></param>
        /// <param name="Advanced"></param>
        /// <returns></returns>
        private Result SetAvailableDistributionButtons(bool Apply, bool Overpay, bool Clear, bool Reverse, bool Advanced)
        {
            Result res = Result.Success;
            // Each button is enabled only when the caller allows it and the user holds the
            // matching right under this register group. Example: Apply true without the Apply
            // Payment right leaves btnApply disabled.
            bool UserHasApplyAccess = this.CurrentUser.HaveAccRight("Cashiering/Register Groups/" + this.oCashDrawer.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Payment Distribution/Apply Payment");
            bool UserHasOverpayAccess = this.CurrentUser.HaveAccRight("Cashiering/Register Groups/" + this.oCashDrawer.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Payment Distribution/Apply Overpayment");
            bool UserHasClearAccess = this.CurrentUser.HaveAccRight("Cashiering/Register Groups/" + this.oCashDrawer.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Payment Distribution/Clear Distributions");
            bool UserHasReverseAccess = this.CurrentUser.HaveAccRight("Cashiering/Register Groups/" + this.oCashDrawer.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Payment Distribution/Reverse Payment");
            bool UserHasAdvancedAccess = this.CurrentUser.HaveAccRight("Cashiering/Register Groups/" + this.oCashDrawer.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Payment Distribution/Advanced Distributions");
            res += this.EnableControl(this.Prefix + "btnApply", (Apply && UserHasApplyAccess));
            res += this.EnableControl(this.Prefix + "btnOverPay", (Overpay && UserHasOverpayAccess));
            res += this.EnableControl(this.Prefix + "btnClear", (Clear && UserHasClearAccess));
            res += this.EnableControl(this.Prefix + "btnReverse", (Reverse && UserHasReverseAccess));
            res += this.EnableControl(this.Prefix + "btnAdvanced", (Advanced && UserHasAdvancedAccess));
            return res;
        }

        /// <summary>
        /// Reverses the payment selected in the payments grid unless it is already voided, then
        /// checks the drawer and refreshes the page.
        /// </summary>
        public Result OnVoidPayment(params object[] args)
        {
            Result res = Result.Success;
            GridState paymentGrid = this.GetControlValueContaining(_PAYMENTS_GRID) as GridState;

            if (paymentGrid != null)
            {
                if (paymentGrid.SelectedKey != null)
                {
                    // The selected key is taken as the transaction number, and a fresh drawer
                    // transaction is loaded by it, so the voided state comes from storage.
                    int transactionNumber = Converter.CastToInt(paymentGrid.SelectedKey);
                    IDrawerTransaction drawerTransaction = ServerApplication.NewComponent("Welririx.Cashiering.DrawerTransaction", CurrentUser) as IDrawerTransaction;
                    drawerTransaction.TransactionNumber = transactionNumber;
                    res += drawerTransaction.LoadByKey();
                    if (res.IsSuccess)
                    {
                        if (drawerTransaction.IsVoided == false)
                        {
                            res += this.oRegisterTransaction.ReversePayment(this.oRegisterTransaction, drawerTransaction.TransactionNumber, CurrentUser);
                            int transactionNo = drawerTransaction.TransactionNumber;
                            if (res.IsSuccess)
                            {
                                res += DisplayStatusMessage("Payment Transaction #" + transactionNo.ToString() + " for " + drawerTransaction.TransactionAmount.ToString("C") + " has been voided");
                                decimal paymentAmount = new decimal(0.00);
                                res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.None, ref paymentAmount, false, null);
                            }
                        }
                        else
                        {
                            // An already voided payment adds an Info result instead of reversing.
                            res += new Result(-1, ResultSeverity.Info, "Cannot void a payment that is already voided.");
                        }

                        //Determine if to auto open the drawer. 
                        this.EvalCashDrawerOpen(drawerTransaction);

                        //update register form
                        res += UpdatePageControls();
                    }
                }
                else
                {
                    // Without a selected payment the user is asked to pick one.
                    res += this.DisplayWindowMessage("Select a payment from the payments grid to reverse.");

                }
            }
            return res;
        }
        #region Distribution

        /// <summary>
        /// Continues the distribution only when args[0] converts to true.
        /// </summary>
        public Result OnReturnFromSupervisorOverride_Distribute(params object[] args)
        {
            Result res = Result.Success;
            if (args != null)
            {
                if (args.Length > 0)
                {
                    if (System.Convert.ToBoolean(args[0]) == true)
                    {
                        res += this.ContinueToDistribute();
                    }
                }
            }

            return res;
        }

        private Result ContinueToDistribute()
        {
            Result res = Result.Success;


            ArrayList Charges = null;//store charge keys
            ArrayList Payments = null;//store payment keys


            // Payments[0] needs at least one selected payment; which one is first follows
            // Hashtable enumeration order.
            res += this.GetPaymentAndChargeGridKeys(out Payments, out Charges);
            res += this.oRegisterTransaction.ReApplyPayment((int)Payments[0]);
            if (res.IsSuccess)
            {
                res += this.UpdatePageControls();
                decimal paymentAmount = new decimal(0.00);
                res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.None, ref paymentAmount, false, null);
            }
            return res;
        }

        /// <summary>
        /// Continues the overpayment only when args[0] converts to true.
        /// </summary>
        public Result OnReturnFromSupervisorOverride_Overpayment(params object[] args)
        {
            Result res = Result.Success;
            if (args != null)
            {
                if (args.Length > 0)
                {
                    if (System.Convert.ToBoolean(args[0]) == true)
                    {
                        res += this.ContinueOverpayment();
                    }
                }
            }

            return res;
        }

        private Result ContinueOverpayment()
        {
            Result res = Result.Success;


            ArrayList Charges = null;//store charge keys
            ArrayList Payments = null;//store payment keys


            res += this.GetPaymentAndChargeGridKeys(out Payments, out Charges);
            // Applies the overpayment of the first selected payment, then refreshes and deselects
            // charges when that succeeded.
            res += this.oRegisterTransaction.ApplyOverpayment((int)Payments[0]);
            if (res.IsSuccess)
            {
                res += this.UpdatePageControls();
                decimal paymentAmount = new decimal(0.00);
                res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.None, ref paymentAmount, false, null);
            }
            return res;
        }

        /// <summary>
        /// Makes a call to distribute the payment to the selected charges
        /// </summary>
        /// <returns></returns>
        public Result OnDistributePayment()
        {
            Result res = Result.Success;
            bool isSelectedForPayment = false;//check at least 1 charge is selected
            // Flags the selected charges first, since ValidateChargesAcceptChecks reads
            // IsSelectedForPayment.
            res += this.SetSelectedCharges(out isSelectedForPayment);

            ArrayList Charges = null;//store charge keys
            ArrayList Payments = null;//store payment keys

            res += this.GetPaymentAndChargeGridKeys(out Payments, out Charges);

            if (Payments.Count > 0)
            {
                if (isSelectedForPayment)
                {
                    bool isValid = false;
                    bool isOverrideUser = false;
                    string badAccount = string.Empty;
                    // The first selected payment is loaded fresh, so its stored tender decides
                    // whether the check rule applies.
                    IDrawerTransaction dt = ServerApplication.NewComponent("Welririx.Cashiering.DrawerTransaction", CurrentUser) as IDrawerTransaction;
                    dt.TransactionNumber = Convert.ToInt32(Payments[0]);
                    res += dt.LoadByKey();
                    res += this.ValidateChargesAcceptChecks(dt, out isValid, out isOverrideUser, out badAccount);
                    if (isValid == false)
                    {
                        if (isOverrideUser == false)
                        {
                            res += this.OpenMessageBox("Account#" + badAccount + " cannot accept checks.", CmdShowMessageBox.MessageBoxType.Stop);
                        }
                        else
                        {
                            // Same override flow as taking a payment; approval leads to
                            // ContinueToDistribute.
                            res += this.CallChildApplet("Welririx.Resources.SupervisorOverrideApplet", new EventDelegate(OnReturnFromSupervisorOverride_Distribute), "Account #" + badAccount + "cannot accept checks.", "Supervisor Override", m_ACCID_SUPERVISOROVERRIDE);
                        }
                    }
                    else
                    {
                        res += this.ContinueToDistribute();
                    }
                }
                else
                {
                    res += this.DisplayWindowMessage("Select at least one charge to distribute the payment.");
                }
            }
            else
            {
                res += this.DisplayWindowMessage("Select a payment to distribute.");
            }

            return res;
        }


        /// <summary>
        /// Makes the call to apply all selected charges to the overpayment selected.
        /// </summary>
        /// <returns></returns>
        public Result OnAddOverpayment()
        {
            // Same checks as OnDistributePayment, ending in ApplyOverpayment instead.
            Result res = Result.Success;
            ArrayList Charges = null;//store charge keys
            ArrayList Payments = null;//store payment keys
            bool isSelectedForPayment = false;
            res += this.SetSelectedCharges(out isSelectedForPayment);
            res += this.GetPaymentAndChargeGridKeys(out Payments, out Charges);
            if (Payments.Count > 0)
            {
                if (isSelectedForPayment)
                {
                    bool isValid = false;
                    bool isOverrideUser = false;
                    string badAccount = string.Empty;
                    IDrawerTransaction dt = ServerApplication.NewComponent("Welririx.Cashiering.DrawerTransaction", CurrentUser) as IDrawerTransaction;
                    dt.TransactionNumber = Convert.ToInt32(Payments[0]);
                    res += dt.LoadByKey();
                    res += this.ValidateChargesAcceptChecks(dt, out isValid, out isOverrideUser, out badAccount);
                    if (isValid == false)
                    {
                        if (isOverrideUser == false)
                        {
                            res += this.OpenMessageBox("Account#" + badAccount + " cannot accept checks.", CmdShowMessageBox.MessageBoxType.Stop);
                        }
                        else
                        {
                            res += this.CallChildApplet("Welririx.Resources.SupervisorOverrideApplet", new EventDelegate(OnReturnFromSupervisorOverride_Overpayment), "Account #" + badAccount + "cannot accept checks.", "Supervisor Override", m_ACCID_SUPERVISOROVERRIDE);
                        }
                    }
                    else
                    {
                        res += this.ContinueOverpayment();
                    }
                }
                else
                {
                    res += this.DisplayWindowMessage("Select at least one charge to distribute the overpayment.");
                }
            }
            else
            {
                res += this.DisplayWindowMessage("Select an overpayment to distribute.");
            }

            return res;
        }


        /// <summary>
        /// Clear the selected distributions for the selected payment.
        /// </summary>
        /// <returns></returns>
        public Result OnClearDistributions()
        {
            Result res = Result.Success;
            ArrayList Charges = null;//store charge keys
            ArrayList Payments = null;//store payment keys

            res += this.GetPaymentAndChargeGridKeys(out Payments, out Charges);


            // Clears distributions for every selected payment, not only the first.
            if (Payments.Count > 0)
            {
                foreach (int i in Payments)
                {
                    res += this.oRegisterTransaction.ClearDistributionsForPayment(i);
                }
            }
            else
            {
                res += this.DisplayWindowMessage("Select a payment to clear distribution for.");
            }
            // On success the page is refreshed and all charges are deselected.
            if (res.IsSuccess)
            {
                res += this.UpdatePageControls();
                decimal paymentAmount = new decimal(0.00);
                res += this.SetChargeGridBasedOnTenderSelection(CashDrawerTender.None, ref paymentAmount, false, null);
            }
            return res;
        }

        /// <summary>
        /// Opens the applet to edit payment distributions.
        /// </summary>
        /// <returns></returns>
        public Result OnEditDistributions()
        {
            Result res = Result.Success;
            // CurrentPage is set before the modal opens, so InitialLoad and PageUrl work on the
            // distributions page; OnEditDistributionsClosed sets it back.
            CurrentPage = _PAGE_DISTRIBUTIONS;
            res += this.OpenModalWindow(this.PagePath + "/Page/EditDistributions.aspx", 700, 536, "Edit Payment Distributions");

            return res;
        }

        public Result OnEditDistributionsClosed()
        {
            Result res = Result.Success;
            // Restores the register page before closing; the modal's callback
            // EditDistributionsCallback refreshes when passed true.
            this.CurrentPage = _PAGE_REGISTER;
            res += this.CloseModalView("EditDistributionsCallback", true);
            return res;
        }

        /// <summary>
        /// Refreshes the register after the distributions window closes when refresh is true.
        /// </summary>
        public Result EditDistributionsCallback(bool refresh)
        {
            Result res = Result.Success;
            if (refresh)
            {
                res += this.UpdatePageControls();
            }
            return res;
        }

        /// <summary>
        /// Saves each edited row of the distribution grid: it checks the new amount against the
        /// payment's free funds, updates the distribution and moves the charge's paid amount by the
        /// difference.
        /// </summary>
        public Result OnEditDistribution()
        {
            Result res = Result.Success;
            GridState distGrid = (GridState)GetControlValueContaining(IDC_DISTRIBUTION_GRID);

            if (distGrid != null)
            {
                foreach (GridState.GridRow row in distGrid.UpdatedRows)
                {
                    // Cell values are unboxed directly as decimal and int.
                    decimal dNewDistributionAmt = (decimal)row.Cells[IDC_DISTRIBUTION_GRID_DISTRIBUTION].Value;
                    int distributionKey = (int)row.Cells[IDC_DISTRIBUTION_GRID_INDEX].Value;

                    //Retrieve the distribution for the selected charge
                    IComponent oPayDist = null;
                    res = oRegisterTransaction.PaymentDistributions.FindByKey(distributionKey, ref oPayDist);

                    //retrieve charge for the distribution
                    IComponent oLineItemToUpdate = null;
                    res = oRegisterTransaction.Charges.FindByKey(((IPaymentDistribution)oPayDist).Charge.ChargeKey, ref oLineItemToUpdate);

                    // The break tests the charge lookup only, since each result is assigned rather
                    // than added. A missing charge ends the remaining rows, and the grid is still
                    // refreshed.
                    if (res.IsSuccess == false || res.IsNoDataFound == true)
                    {
                        break;
                    }

                    // Example: a 40.00 distribution edited to 55.00 gives a difference of 15.00,
                    // which must fit in the payment's free amount; the charge's paid amount then
                    // rises by 15.00.
                    decimal dDifferenceInDistro = dNewDistributionAmt - ((IPaymentDistribution)oPayDist).DistributionAmount;
                    if (VerifyDistributionAmount((IPaymentDistribution)oPayDist, dNewDistributionAmt, dDifferenceInDistro))
                    {
                        // Escrow distributions cannot be edited here; a localized message says so.
                        if (((IPaymentDistribution)oPayDist).DrawerTransaction.Tender != CashDrawerTender.Escrow)
                        {
                            ((IPaymentDistribution)oPayDist).DistributionAmount = dNewDistributionAmt;
                            res += ((IPaymentDistribution)oPayDist).Update();

                            ICharge charge = (ICharge)oLineItemToUpdate;
                            charge.PaymentAmount += dDifferenceInDistro;
                            res += charge.Update();
                        }
                        else
                        {
                            res += this.DisplayLocalizedWindowMessage("CannotModifyEscrow");
                        }
                    }
                }
                res += this.RefreshDistributionGrid();
            }

            return res;


        }

        private bool VerifyDistributionAmount(IPaymentDistribution distribution,
                                              decimal dDistributionAmount, decimal difference)
        {
            // Returns true when the new amount is positive and any increase fits in what the
            // payment has not applied.
            Result res = Result.Success;
            bool retValue = false;

            if (dDistributionAmount > 0)
            {
                IDrawerTransaction paymentInQuestion = distribution.DrawerTransaction;
                decimal avail = paymentInQuestion.TransactionAmount - paymentInQuestion.ApplyAmount;
                // Lowering a distribution passes; raising it needs avail of at least the increase.
                // Example: payment 100.00 with 90.00 applied gives avail 10.00, so +10.00 passes
                // and +10.01 fails.
                if (difference <= 0 || avail >= difference)
                {
                    retValue = true;
                }
                else
                {
                    res += this.DisplayLocalizedWindowMessage("NotEnoughFundsToDistribute");
                }
            }
            else
            {
                res += this.DisplayLocalizedWindowMessage("DistributionEqualToZero");
            }

            // A failed message result is thrown as a ResultException, which ends
            // OnEditDistribution's loop.
            if (!res.IsSuccess)
            {
                throw new ResultException(res);
            }
            return retValue;
        }

        /// <summary>
        /// Removes one deleted distribution from the collection and from storage and lowers its
        /// charge's paid amount by the removed amount.
        /// </summary>
        public Result OnRemoveDistribution()
        {
            Result res = Result.Success;

            GridState distGrid = (GridState)GetControlValueContaining(IDC_DISTRIBUTION_GRID);
            if (distGrid != null)
            {
                // Only the first deleted key is handled per call.
                if (distGrid.DeletedKeys.Count > 0)
                {
                    int distributionKey = Converter.CastToInt(distGrid.DeletedKeys[0]);
                    if (distributionKey > -1)
                    {
                        IComponent lPayDist = null;
                        res = oRegisterTransaction.PaymentDistributions.FindByKey(distributionKey, ref lPayDist);
                        if (lPayDist != null)
                        {
                            //retrieve charge for the distribution
                            IComponent lCharge = null;
                            res = oRegisterTransaction.Charges.FindByKey(((IPaymentDistribution)lPayDist).Charge.ChargeKey, ref lCharge);
                            if (lCharge != null)
                            {
                                //get the amount that was distributed earlier
                                decimal distributionAmt = ((IPaymentDistribution)lPayDist).DistributionAmount;


                                //remove the item from the collection
                                res += oRegisterTransaction.PaymentDistributions.RemoveByKey(distributionKey);

                                // After removal from the collection, the stored distribution is
                                // loaded by key and deleted.
                                IPaymentDistribution pd = ServerApplication.NewComponent("Welririx.Cashiering.PaymentDistribution", CurrentUser) as IPaymentDistribution;
                                pd.DistributionKey = distributionKey;
                                res += pd.LoadByKey();
                                res += pd.Delete();

                                if (res.IsSuccess)
                                {
                                    //update the charge table and reduce it by the old distribution amount
                                    ICharge charge = (ICharge)lCharge;
                                    // Example: removing a 25.00 distribution from a charge with
                                    // 60.00 paid leaves 35.00 paid.
                                    charge.PaymentAmount -= distributionAmt;
                                    res += charge.Update();
                                }
                            }
                        }
                    }

                    if (res.IsSuccess)
                    {
                        //refresh the grid
                        res = RefreshDistributionGrid();
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Reloads the distribution grid from the server when it is on the page.
        /// </summary>
        public Result RefreshDistributionGrid()
        {
            Result res = Result.Success;
            GridState distGrid = (GridState)GetControlValueContaining(IDC_DISTRIBUTION_GRID);
            if (distGrid != null)
            {
                res += distGrid.Refresh(true);
            }
            return res;
        }

        #endregion
        /// <summary>
        /// Populate the PaymentsGrid with viewing payment values. 
        /// </summary>
        /// <returns></returns>
        private Result LoadPaymentsGrid()
        {
            Result res = Result.Success;

            // Works with either the server Grid control or the posted GridState: a Grid gets the
            // table directly, otherwise the state is filled and refreshed.
            Grid grid = FindControl(_PAYMENTS_GRID) as Grid;
            GridState state = GetControlValueContaining(_PAYMENTS_GRID) as GridState;
            if (state != null || grid != null)
            {
                DataTable table = new DataTable("dtPayments");

                // OnVoidPayment and OnSelectPaymentFromGrid read the selected key as a transaction
                // number.
                table.Columns.Add(new DataColumn("gcTranNum", typeof(int)));
                table.Columns.Add(new DataColumn("gcStatus", typeof(string)));
                table.Columns.Add(new DataColumn("gcTender", typeof(string)));
                table.Columns.Add(new DataColumn("CheckCardNo", typeof(string)));
                table.Columns.Add(new DataColumn("gcTotalAmt", typeof(decimal)));
                table.Columns.Add(new DataColumn("gcAppliedAmt", typeof(decimal)));
                table.Columns.Add(new DataColumn("gcAvailableAmt", typeof(decimal)));

                foreach (IDrawerTransaction drawer in oRegisterTransaction.DrawerTransactions)
                {

                    bool isVoided = drawer.IsVoided;

                    // Only Transaction-type drawer entries are listed.
                    if (drawer.TransactionType == CashDrawerTranType.Transaction)
                    {
                        DataRow row = table.NewRow();
                        // Status starts as Approved and is replaced below for declined, failed or
                        // voided payments.
                        row["gcStatus"] = "Approved";
                        row["gcTranNum"] = drawer.TransactionNumber;
                        row["gcTender"] = Enum.GetName(typeof(CashDrawerTender), drawer.Tender);
                        if (drawer.Tender == CashDrawerTender.Check)
                        {
                            row["CheckCardNo"] = drawer.CheckNumber;
                        }
                        else if (drawer.Tender == CashDrawerTender.Credit || drawer.Tender == CashDrawerTender.Debit)
                        {
                            row["CheckCardNo"] = drawer.CardNumber;
                        }
                        else
                        {
                            row["CheckCardNo"] = "";
                        }

                        row["gcTotalAmt"] = drawer.TransactionAmount;
                        decimal appliedAmt = 0.00m;//the total of all earlier distributions for the PAYMENT.
                        // Applied is summed from the distributions linked to this payment's
                        // number. Example: distributions of 30.00 and 15.00 give 45.00.
                        foreach (IPaymentDistribution distribution in this.oRegisterTransaction.PaymentDistributions)
                        {
                            if (drawer.TransactionNumber == distribution.DrawerTransaction.TransactionNumber)
                            {
                                appliedAmt += distribution.DistributionAmount;
                            }
                        }
                        row["gcAppliedAmt"] = appliedAmt;
                        // Available is the payment less what it applied, change given included, as
                        // VerifyDistributionAmount reckons it. Example: 100.00 paid with 60.00
                        // distributed shows 40.00.
                        row["gcAvailableAmt"] = drawer.TransactionAmount - drawer.ApplyAmount;

                        //adjustements for credit card payments
                        if (drawer.PaymentServerTransaction.PaymentServerTransactionKey > 1)
                        {
                            // With a payment-server record, Declined and Failed take precedence
                            // over Voided; each zeroes the applied and available columns.
                            if (drawer.PaymentServerTransaction.TransactionStatus == TransactionStatus.Declined)
                            {
                                row["gcStatus"] = "Declined";
                                row["gcAppliedAmt"] = 0.00m;
                                row["gcAvailableAmt"] = 0.00m;
                            }
                            else if (drawer.PaymentServerTransaction.TransactionStatus == TransactionStatus.Failed)
                            {
                                row["gcStatus"] = "Failed";
                                row["gcAppliedAmt"] = 0.00m;
                                row["gcAvailableAmt"] = 0.00m;

                            }
                            else if (isVoided)
                            {
                                row["gcStatus"] = "Voided";
                                row["gcAppliedAmt"] = 0.00m;
                                row["gcAvailableAmt"] = 0.00m;
                            }

                        }
                        else if (isVoided == true)
                        {
                            row["gcStatus"] = "Voided";
                            row["gcAppliedAmt"] = 0.00m;
                            row["gcAvailableAmt"] = 0.00m;
                        }
                        table.Rows.Add(row);
                    }
                }
                // AcceptChanges marks all rows unchanged before the table is bound.
                table.AcceptChanges();
                if (grid != null)
                {

                    res += grid.AddData(table);

                }
                else
                {
                    res += state.AddData(table);
                    res += state.Refresh(true);
                }
            }
            return res;
        }

        /// <summary>
        /// Sets a reference to the payment and charge values.
        /// </summary>
        /// <param name="PaymentKeys"> The payments selected in the payments grid. Can be empty. </param>
        /// <param name="ChargeKeys"> The charges selected in the charge grid.  Can be empty.</param>
        /// <returns></returns>
        private Result GetPaymentAndChargeGridKeys(out ArrayList PaymentKeys, out ArrayList ChargeKeys)
        {
            Result res = Result.Success;

            GridState paymentGrid = GetControlValueContaining(_PAYMENTS_GRID) as GridState;
            GridState chargeGrid = GetControlValueContaining(_CHARGES_GRID) as GridState;

            // Both lists are always created, so callers get empty lists rather than null when a
            // grid is missing.
            PaymentKeys = new ArrayList();
            ChargeKeys = new ArrayList();

            if (paymentGrid != null)
            {
                // Keys follow Hashtable enumeration order, not the order of selection.
                Hashtable selectedList = paymentGrid.GetSelectedList();
                IDictionaryEnumerator enumPaymentKey = selectedList.GetEnumerator();
                while (enumPaymentKey.MoveNext())
                {
                    int paymentKey = Convert.ToInt32(enumPaymentKey.Key);
                    PaymentKeys.Add(enumPaymentKey.Key);
                }
            }

            if (chargeGrid != null)
            {
                Hashtable selectedList = chargeGrid.GetSelectedList();
                IDictionaryEnumerator enumChargeKey = selectedList.GetEnumerator();
                while (enumChargeKey.MoveNext())
                {
                    ChargeKeys.Add(enumChargeKey.Key);
                }
            }
            return res;
        }

        /// <summary>
        /// Builds a flag mask of the register functions this user may use now, from rights and the
        /// transaction's state; UpdateAvailableFunctionButtons turns it into button states.
        /// </summary>
        public short GetAvailableFunctions()
        {
            //find charge always available.
            int availableFunctions = (int)AvailableRegisterFunctions.FindCharge + (int)AvailableRegisterFunctions.Functions;

            //can suspend if suspend and resume access is allowed.
            int allowSuspend = Convert.ToInt32(this.CurrentUser.HaveAccRight("Cashiering/Register Groups/" + this.oCashDrawer.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Cash Register/Suspend and Resume"));
            // The right converts to 0 or 1 and multiplies the flag, so Suspend is added only with
            // the right.
            availableFunctions += (((int)AvailableRegisterFunctions.Suspend) * allowSuspend);

            // Numbers above 999 add Void and Payment, and Receipt when CheckTransactionBeforePay
            // succeeds. Otherwise LogOut is added, with NoSale and CashCheck by right. Example:
            // number 0 with all three rights gives 1 + 256 + 32 + 512 + 8 + 16 = 825.
            if (oRegisterTransaction.RegisterTransactionNumber > 999)
            {
                availableFunctions += ((int)AvailableRegisterFunctions.Void + (int)AvailableRegisterFunctions.Payment);
                Result res = Result.Success;
                res += oRegisterTransaction.CheckTransactionBeforePay();
                if (res.IsSuccess)
                {
                    availableFunctions += (int)AvailableRegisterFunctions.Receipt;
                }
            }
            else
            {
                int availableNoSale = Convert.ToInt32(this.CurrentUser.HaveAccRight("Cashiering/Register Groups/" + this.oCashDrawer.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Cash Register/No Sale"));
                int availableCashCheck = Convert.ToInt32(this.CurrentUser.HaveAccRight("Cashiering/Register Groups/" + this.oCashDrawer.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Cash Register/Cash Check"));
                availableFunctions += ((((int)AvailableRegisterFunctions.LogOut) + ((int)AvailableRegisterFunctions.NoSale * availableNoSale) + ((int)AvailableRegisterFunctions.CashCheck * availableCashCheck)));
            }

            // The largest possible sum is 959, which fits in a short.
            return (short)availableFunctions;
        }

        /// <summary>
        /// Enables and Disables the control buttons on the register form.
        /// </summary>
        /// <returns></returns>
        private Result UpdateAvailableFunctionButtons()
        {
            Result res = Result.Success;

            short enabledFunctions = this.GetAvailableFunctions();
            // Never 0, since FindCharge and Functions are always set.
            if (enabledFunctions > 0)
            {
                // Each test keeps one flag bit. Example with 825: 825 & 4 = 0 disables Receipt,
                // and 825 & 8 = 8 enables No Sale.
                if ((int)AvailableRegisterFunctions.Receipt == ((int)AvailableRegisterFunctions.Receipt & enabledFunctions))
                {
                    res += Page.AddCommand(new CmdSetControlAttribute("btnReceipt", "enabled", true));
                }
                else
                {
                    res += Page.AddCommand(new CmdSetControlAttribute("btnReceipt", "enabled", false));
                }

                if ((int)AvailableRegisterFunctions.NoSale == ((int)AvailableRegisterFunctions.NoSale & enabledFunctions))
                {
                    res += Page.AddCommand(new CmdSetControlAttribute("btnNoSale", "enabled", true));
                }
                else
                {
                    res += Page.AddCommand(new CmdSetControlAttribute("btnNoSale", "enabled", false));
                }

                if ((int)AvailableRegisterFunctions.Void == ((int)AvailableRegisterFunctions.Void & enabledFunctions))
                {
                    res += Page.AddCommand(new CmdSetControlAttribute("btnVoid", "enabled", true));
                }
                else
                {
                    res += Page.AddCommand(new CmdSetControlAttribute("btnVoid", "enabled", false));
                }

                if ((int)AvailableRegisterFunctions.Suspend == ((int)AvailableRegisterFunctions.Suspend & enabledFunctions))
                {
                    res += Page.AddCommand(new CmdSetControlAttribute("btnSuspend", "enabled", true));
                }
                else
                {
                    res += Page.AddCommand(new CmdSetControlAttribute("btnSuspend", "enabled", false));
                }

                if ((int)AvailableRegisterFunctions.CashCheck == ((int)AvailableRegisterFunctions.CashCheck & enabledFunctions))
                {
                    res += Page.AddCommand(new CmdSetControlAttribute("btnCashCheck", "enabled", true));
                }
                else
                {
                    res += Page.AddCommand(new CmdSetControlAttribute("btnCashCheck", "enabled", false));
                }
                // Log out uses a command that takes a disabled flag, so the boolean is inverted.
                if ((int)AvailableRegisterFunctions.LogOut == ((int)AvailableRegisterFunctions.LogOut & enabledFunctions))
                {
                    res += Page.AddCommand(new CmdSetInternalButtonDisabled("btnLogOut", false));
                }
                else
                {
                    res += Page.AddCommand(new CmdSetInternalButtonDisabled("btnLogOut", true));
                }
            }

            //sepereated payments and charges grid
            if (oRegisterTransaction.Charges.Count > 0 || oRegisterTransaction.DrawerTransactions.Count > 0)
            {
                //enable tab button.
                res += this.ToggleTab(RegisterTab.Payments, true);
            }
            else
            {
                //disable payments button
                res += this.ToggleTab(RegisterTab.Payments, false);
            }

            // The payment summary tab is shown only once the transaction has drawer entries.
            if (oRegisterTransaction.DrawerTransactions.Count > 0)
            {
                //enable tab button.
                res += this.ToggleTab(RegisterTab.PaymentSummary, true);
            }
            else
            {
                //disable payments button
                res += this.ToggleTab(RegisterTab.PaymentSummary, false);
            }
            return res;
        }


        private enum buttonSelected
        {
            InternalCharges = 1,
            ExternalCharges = 2,
            EscrowDeposits = 3,
            Donations = 4,
            Custom1 = 5,
            Custom2 = 6,
            Custom3 = 7,
            Custom4 = 8
        }

        /// <summary>
        /// Server rule triggered by the receipt button.
        /// </summary>
        /// <returns></returns>
        public Result onReceipt()
        {
            Result res = Result.Success;
            //Validate input control values , form contexts.
            if (base.ValidatePageControls())
            {
                #region Find contact
                //find payee
                this.oRegisterTransaction.Contact.Clear();
                // Key 1 is the starting value; onFinalizeReceipt compares against 1 to tell
                // whether a payer was chosen.
                this.oRegisterTransaction.Contact.ContactKey = 1;
                // The contact window opens when any charge is CDR., Billing., or has a setup
                // requiring a contact; otherwise finalization runs at once with key 1.
                if (this.IsShowContactWindow())
                {
                    res += this.CallChildApplet("Welririx.Cashiering.RegisterContactSelectionApplet", new EventDelegate(this.onFinalizeReceipt), this.oRegisterTransaction.Charges);
                }
                else
                {
                    res += this.onFinalizeReceipt(1);
                }
                #endregion
            }
            return res;
        }

        /// <summary>
        /// Method triggered when the contact selection window is closed. The parameter should contain an existing contact key from the contact selection applet.
        /// The parameter is optional, if the parameter is not supplied most fields will default to keep a transaction going. 
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public Result onFinalizeReceipt(params object[] args)
        {
            Result res = Result.Success;
            int contactKey = 1;
            if (args != null && args.Length > 0)
            {
                contactKey = System.Convert.ToInt32(args[0]);
                // A key of 1 or less leaves the contact as cleared.
                if (contactKey > 1)
                {
                    this.oRegisterTransaction.Contact.ContactKey = contactKey;
                }
            }

            #region Save payer & continue
            // A payer is mandatory only when some charge type starts with CDR.; without one an
            // Info result stops finalization.
            bool isRequiredContact = this.IsContactRequired();
            if (isRequiredContact && this.oRegisterTransaction.Contact.ContactKey == 1)
            {
                res += new Result(-1, ResultSeverity.Info, "Payer is required for this transaction");
            }
            if (res.IsSuccess)
            {
                //if a contact is found, or a contact is not required
                if (this.oRegisterTransaction.Contact.ContactKey > 1 || isRequiredContact == false)
                {
                    // Saves the contact and the transaction; FinishTransaction runs only if both
                    // succeeded.
                    res += this.oRegisterTransaction.Contact.LoadByKey();
                    res += this.oRegisterTransaction.Update();

                    if (res.IsSuccess)
                    {
                        res += this.oRegisterTransaction.FinishTransaction();
                    }

                    if (res.IsSuccess)
                    {
                        // Reloaded so the receipt text and the number reflect the finished
                        // transaction.
                        res += oRegisterTransaction.Load();
                        //print credit card slips if applicable
                        res += this.PrintSignatureSlips();

                        // One receipt print per configured copy; 0 copies prints none.
                        for (int i = 0; i < this.oCashDrawer.CashRegister.ReceiptCopies; i++)
                        {
                            res += this.SendToPOSPrinter(this.oRegisterTransaction.ReceiptDisplay_Text, false);
                        }

                        res += this.DisplayStatusMessage("Transaction #" + this.oRegisterTransaction.RegisterTransactionNumber.ToString() + " has completed");
                        // With the receipt applet, PrintReceipt resets the register itself before
                        // opening it.
                        if (this.oCashDrawer.CashRegister.IsShowReceiptApplet == true)
                        {
                            res += this.PrintReceipt();
                        }
                        else
                        {
                            res += this.ResetRegisterView(); //this clears register.
                        }
                    }
                }
            }
            #endregion
            return res;
        }

        /// <summary>
        /// Server rule triggered by Suspend Button OR Resume Button Click.
        /// </summary>
        /// <returns></returns>
        public Result OnSuspendResumTransaction()
        {
            Result res = Result.Success;
            // The same button suspends after a Yes/No prompt when the number is above 999, and
            // otherwise opens the resume picker.
            if (oRegisterTransaction.RegisterTransactionNumber > 999)
            {
                res += this.OpenMessageBox("Suspend current transaction?", new EventDelegate(this.OnSuspendReturn), CmdShowMessageBox.MessageBoxButton.YesNo);
            }
            else
            {
                //open or create a suspended transaction
                res += this.OnResumeTransaction();
            }
            return res;
        }

        /// <summary>
        /// The return from the suspend message while in a transaction and suspending.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public Result OnSuspendReturn(params object[] args)
        {
            Result res = Result.Success;
            // The answer is compared to YES without regard to case.
            if (args != null && args.Length > 0 && args[0].ToString().ToUpper() == "YES")
            {
                res += SuspendTransaction();
            }
            return res;
        }

        /// <summary>
        /// Suspends a transaction .
        /// </summary>
        /// <returns></returns>
        private Result SuspendTransaction()
        {
            Result res = Result.Success;
            // The number is read before the reset clears the transaction, so the message names the
            // suspended one.
            string transactionNumber = oRegisterTransaction.RegisterTransactionNumber.ToString();
            oRegisterTransaction.Suspend();
            res += ResetRegisterView();
            res += DisplayStatusMessage("Transaction #" + transactionNumber + " has been suspended");
            return res;
        }

        /// <summary>
        /// Server rule triggered from an initiated transaction.
        /// </summary>
        /// <returns></returns>
        public Result OnResumeTransaction()
        {
            Result res = Result.Success;
            res += CallChildApplet("Welririx.Cashiering.ResumeTransactionApplet", new EventDelegate(this.OnResumeTransactionReturn), null);
            return res;
        }

        /// <summary>
        /// Resumes the transaction whose number the resume applet returned in args[0]; no argument
        /// does nothing.
        /// </summary>
        public Result OnResumeTransactionReturn(params object[] args)
        {
            Result res = Result.Success;

            if (args != null && args.Length > 0)
            {
                res += this.ResumeTransaction(Convert.ToInt32(args[0]));
            }

            return res;
        }

        /// <summary>
        /// Actual resumption of transaction. 
        /// </summary>
        /// <returns></returns>
        private Result ResumeTransaction(int RegisterTransactionNumber)
        {
            Result res = Result.Success;

            // Resumes against the logged-in drawer, returns to the charges tab and refreshes.
            res += oRegisterTransaction.Resume(RegisterTransactionNumber, oCashDrawer);
            res += Page.AddCommand(new CmdSetCurrentTab(_TAB_PANE, "tpCharges"));
            res += this.UpdatePageControls();
            res += DisplayStatusMessage("Transaction #" + this.oRegisterTransaction.RegisterTransactionNumber.ToString() + " has been resumed");
            return res;
        }

        /// <summary>
        /// Clears the register for the next sale, unless the drawer was logged out elsewhere, in
        /// which case a stop message leads to ForceLogOut.
        /// </summary>
        private Result ResetRegisterView()
        {
            Result res = Result.Success;
            if (IsLoggedOut() == false)
            {
                // Clear is followed by explicit defaults: cashier and added-by from the current
                // user, times from the server clock, totals zeroed.
                res += oRegisterTransaction.Clear();
                this.oRegisterTransaction.IsCashInvolved = false;
                this.oRegisterTransaction.AddedBy = CurrentUser.Employee.EmployeeID;
                this.oRegisterTransaction.AddedDateTime = ServerApplication.GetDateNow();
                this.oRegisterTransaction.Cashier = CurrentUser.Employee;
                this.oRegisterTransaction.TransactionDateTime = ServerApplication.GetDateNow();
                this.oRegisterTransaction.TransactionType = CashRegTranType.Transaction;
                this.oRegisterTransaction.DisplayTotalDue = 0.00m;
                this.oRegisterTransaction.DisplayTotalPaid = 0.00m;
                oRegisterTransaction.AssociatedEmployee.EmployeeID = "";
                this.oRegisterTransaction.DisplayApplyAmount = 0.00m;
                this.oRegisterTransaction.DisplayTransactionBalance = 0.00m;

                //Refresh Transaction
                oRegisterTransaction.CashDrawer.CashDrawerKey = this.oCashDrawer.CashDrawerKey;
                // The transaction's drawer is reloaded from the logged-in drawer key.
                res += oRegisterTransaction.CashDrawer.LoadByKey();

                // The drawer transaction's check fields and comments are also blanked after Clear.
                res += oDrawerTransaction.Clear();
                oDrawerTransaction.TransactionAmount = 0m;
                oDrawerTransaction.CheckwriterID = "";
                oDrawerTransaction.CheckIssuingBank = "";
                oDrawerTransaction.CheckAccountholderName = "";
                oDrawerTransaction.CheckRoutingNoString = "";
                oDrawerTransaction.CheckAccountNoString = "";
                oDrawerTransaction.CheckNumber = "";
                oDrawerTransaction.Comments = "";

                res += Page.AddCommand(new CmdSetCurrentTab(_TAB_PANE, "tpCharges"));
                res += this.UpdatePageControls();

                res += SendToLineDisplay("Welcome");
            }
            else
            {
                res += this.SendToLineDisplay("Welcome");
                // The stop message names who last modified the drawer and when; its OK runs
                // ForceLogOut.
                OpenMessageBox(string.Format("Drawer has been force logged out by user {0} at {1}."
                                            , this.oCashDrawer.LastModifiedBy, this.oCashDrawer.LastModifiedDateTime.ToString())
                    ,CmdShowMessageBox.MessageBoxType.Stop, this.ForceLogOut,CmdShowMessageBox.MessageBoxButton.OK);
            }

            return res;
        }

        /// <summary>
        /// Determines if the register cash drawer was logged out.
        /// </summary>
        /// <returns>Returns true if Log Out detected.</returns>
        private bool IsLoggedOut()
        {
            // Reloads from storage so a logout made elsewhere is seen; any status other than
            // LoggedIn counts as logged out.
            this.oCashDrawer.LoadByKey();
            return (oCashDrawer.DrawerStatus != CashDrawerStatus.LoggedIn);
        }

        /// <summary>
        /// Closes the applet after a forced logout has been acknowledged.
        /// </summary>
        public Result ForceLogOut(params object[] args)
        {
            return this.DefaultCloseRule();
        }

        /// <summary>
        /// Shows or hides tabs on the register based off of the tab argument passed in.
        /// </summary>
        /// <param name="tab">RegisterTab</param>
        /// <param name="showTab">True shows, false hides.</param>
        /// <returns></returns>
        private Result ToggleTab(CashRegisterApplet.RegisterTab tab, bool showTab)
        {
            Result res = Result.Success;

            string content = string.Empty;

            switch (tab)
            {
                case CashRegisterApplet.RegisterTab.Payments:
                    content = "tpPayments";
                    break;
                case CashRegisterApplet.RegisterTab.PaymentSummary:
                    content = "tpViewPayments";
                    break;
                default:
                    break;
            }

            // An unmapped tab sends no command.
            if (content != string.Empty)
            {
                res += Page.AddCommand(new CmdShowTab(_TAB_PANE, content, showTab));
            }

            return res;
        }

        /// <summary>
        /// Calls the remote applet to actually print a receipt to the browser.
        /// Depending on whether the user selects receipt.
        /// </summary>
        /// <returns></returns>
        public Result PrintReceipt()
        {
            Result res = Result.Success;
            int transactionNo = this.oRegisterTransaction.RegisterTransactionNumber;
            bool printReceipt = this.oRegisterTransaction.PrintReceipt;

            // The register clears before the receipt applet opens, so the receipt works from the
            // saved number.
            res += ResetRegisterView(); //this clears register.

            // The receipt choice is the finished transaction's, read before the reset.
            if (printReceipt)
            {
                // The applet gets the number, true and the Transaction type; without printing, the
                // empty callback runs directly.
                res += this.CallChildApplet("Welririx.Cashiering.PrintReceiptApplet", new EventDelegate(this.OnReturnFromReceipt), transactionNo, true, CashRegTranType.Transaction);
            }
            else
            {
                res += this.OnReturnFromReceipt(1);
            }

            return res;
        }




        /// <summary>
        /// Applet callback method called after the receipt window closes.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public Result OnReturnFromReceipt(params object[] args)
        {
            // Nothing to do: PrintReceipt already reset the register.
            Result res = Result.Success;
            return res;
        }



        /// <summary>
        /// Refreshes server side applet state data, as well as browser state data.
        /// </summary>
        /// <returns></returns>
        public Result UpdatePageControls()
        {
            Result res = Result.Success;

            // The reload comes first, so buttons, grid and display read the stored transaction.
            res += oRegisterTransaction.Load();
            res += UpdateAvailableFunctionButtons();
            res += RefreshChargesGrid();
            // The payments grid is rebuilt only while its tab is current.
            if (CurrentSwapControl == _CONTROL_VIEWPAYMENTS)
            {
                res += this.LoadPaymentsGrid();
            }

            // Two lines for the display. Example: balance 12.50 and change 0 give "Amt Due:
            // $12.50" and "Change:  $0.00" in a US dollar culture.
            res += this.SendToLineDisplay(string.Format("{0}\n{1}", "Amt Due: " + oRegisterTransaction.DisplayTransactionBalance.ToString("C")
                                         , "Change:  " + oRegisterTransaction.Change.ToString("C")));

            return res;
        }

        /// <summary>
        /// This method checks to see if the transacation is for a contact to be selected to represent payee 
        /// </summary>
        /// <returns></returns>
        private Boolean IsContactRequired()
        {
            // True as soon as one charge type starts with CDR.
            Boolean t_Return = false;
            if (oRegisterTransaction != null)
            {
                foreach (ICharge objCharge in oRegisterTransaction.Charges)
                {
                    if (objCharge.ChargeSetup.ChargeType.StartsWith("CDR."))
                    {
                        t_Return = true;
                        break;
                    }
                }
            }
            return t_Return;
        }

        /// <summary>
        /// Wider than IsContactRequired: Billing. charges and setups requiring a contact open the
        /// window too, but only CDR. makes a payer mandatory.
        /// </summary>
        private Boolean IsShowContactWindow()
        {
            Boolean t_Return = false;
            if (oRegisterTransaction != null)
            {
                foreach (ICharge objCharge in oRegisterTransaction.Charges)
                {
                    if (objCharge.ChargeSetup.ChargeType.StartsWith("CDR.") || objCharge.ChargeSetup.ChargeType.StartsWith("Billing.") || objCharge.ChargeSetup.IsContactRequired)
                    {
                        t_Return = true;
                        break;
                    }
                }
            }
            return t_Return;
        }

        /// <summary>
        /// Server rule method triggered when no sale button is clicked.
        /// </summary>
        /// <returns> An Infinity Server Result Class.</returns>
        public Result onNoSale()
        {
            Result res = Result.Success;
            if (this.oRegisterTransaction != null)
            {

                // Points the transaction's drawer at the logged-in drawer key before loading it.
                this.oRegisterTransaction.CashDrawer.CashDrawerKey = this.oCashDrawer.CashDrawerKey;

                //used cached drawer
                res += this.oRegisterTransaction.CashDrawer.LoadByKey();

                // Records a NoSale-type register transaction against the drawer.
                res += oRegisterTransaction.AddNoSaleTransaction(CurrentUser, this.oCashDrawer, CashRegTranType.NoSale);
                // A failed recording stays in the result, so the register is not reset.
                res += this.OpenCashDrawer();
                // The messages show before the reset, so the number is the new No Sale
                // transaction.
                res += this.DisplayStatusMessage("No Sale Transaction #" + this.oRegisterTransaction.RegisterTransactionNumber.ToString() + " has completed");
                res += this.DisplayWindowMessage("No Sale: Close cash drawer when finished.");

                if (res.IsSuccess)
                {
                    res += this.ResetRegisterView();

                }
            }
            return res;
        }


        /// <summary>
        /// Initiates a cash check transaction.
        /// </summary>
        /// <returns></returns>
        public Result OnCashCheckClicked()
        {
            Result res = Result.Success;
            // Sets the cash check page so InitialLoad and the modal URL use it.
            this.CurrentPage = _PAGE_CASHCHECK;

            // Blanks the employee and check fields left from earlier use, then ties the drawer
            // transaction to this register and drawer.
            oRegisterTransaction.AssociatedEmployee.EmployeeID = "";
            oDrawerTransaction.TransactionAmount = 0m;
            oDrawerTransaction.CheckwriterID = "";
            oDrawerTransaction.CheckIssuingBank = "";
            oDrawerTransaction.CheckAccountholderName = "";
            oDrawerTransaction.CheckRoutingNoString = "";
            oDrawerTransaction.CheckAccountNoString = "";
            oDrawerTransaction.CheckNumber = "";
            oDrawerTransaction.Comments = "";

            oDrawerTransaction.CashRegister = oCashDrawer.CashRegister;
            oDrawerTransaction.CashDrawer = this.oCashDrawer;

            res += this.OpenModalWindow(this.PagePath + "/Page/" + CurrentPage, 720, 400, "Cash a Check");

            return res;
        }

        /// <summary>
        /// Cashes the check and evaluates the amount the employee whom cashed checks.
        /// </summary>
        /// <returns></returns>
        public Result OnCashACheck()
        {
            Result res = Result.Success;
            if (this.oRegisterTransaction != null)
            {
                decimal amount = new decimal(0);
                //find total amount of checks cashed from this drawer.
                res = oDrawerTransaction.AmountSums(((IReadOnlyComponent)CurrentUser).GetProvider(), oCashDrawer.CashDrawerKey, "C", ref amount);
                // Example: cash-in 200.00 and a sum of 50.00 give 250.00; a check of 250.00 is
                // refused, because the test is strictly greater.
                amount = oCashDrawer.CashInAmount + amount;
                // Checks cannot be cashed for the employee who is the drawer's cashier.
                if (oRegisterTransaction.AssociatedEmployee.EmployeeID.Equals(oCashDrawer.Cashier.EmployeeID) == false)
                {
                    if (amount > oDrawerTransaction.TransactionAmount)
                    {
                        // The check posts as a Check-tender exchange; on success the drawer opens
                        // and OK runs OnCashCheckConfirm.
                        oDrawerTransaction.Tender = CashDrawerTender.Check;
                        res = oRegisterTransaction.AddExchangeTenderTransaction(this.oDrawerTransaction);

                        if (res.IsSuccess)
                        {
                            res = this.OpenCashDrawer();
                            res += this.OpenMessageBox("Check Accepted. Close cash drawer when finished.", new EventDelegate(OnCashCheckConfirm), CmdShowMessageBox.MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        res += base.SetControlValueContaining("lblCheckCashed", "Register has insufficent funds to process this request.");
                        res += base.SetControlAttribute("lblCheckCashed", "IsVisible", true);
                    }
                }
                else
                {
                    res = new Result(21, ResultSeverity.Info, "Cash Register will not allow funds to be cashed from this Employee ID.");
                }
            }

            return res;
        }

        /// <summary>
        /// Second step of cashing a check where the success message has been evaluated.
        /// </summary>
        /// <returns> Ann Infinity Server Result Class.</returns>
        public Result OnCashCheckConfirm(params object[] args)
        {
            Result res = Result.Success;
            // Closes with refresh true, so returnFromCheckCashing resets the register.
            res += base.CloseModalView("returnFromCheckCashing", true);

            return res;
        }

        /// <summary>
        /// Triggers the close applet method.
        /// </summary>
        /// <returns> An Infinity Server Result Class</returns>
        public Result OnCloseCashCheck()
        {
            Result res = Result.Success;
            res += base.CloseModalView("returnFromCheckCashing", false);

            return res;
        }

        /// <summary>
        /// Callback after finishing cashing the check through the OnCloseCashCheck or OnCashCheckConfirm.
        /// </summary>
        /// <param name="refresh"></param>
        /// <returns></returns>
        public Result returnFromCheckCashing(bool refresh)
        {
            Result res = Result.Success;
            if (refresh)
            {
                // Reports completion and resets the register only when refresh is true.
                res += this.DisplayStatusMessage("Cash check completed with transaction #" + this.oRegisterTransaction.RegisterTransactionNumber.ToString() + " has completed");
                this.ResetRegisterView();
            }
            return res;
        }

        /// <summary>
        /// Method called after the Void confirmation dialog window.
        /// </summary>
        /// <param name="vals"> object array of return args. </param>
        /// <returns>An Infinity Server Result Class.</returns>
        public Result CheckCancelMsgResult(params object[] vals)
        {
            Result res = Result.Success;
            // Only OK cancels; No and Cancel leave the transaction as it is.
            if (vals.Length > 0 && vals[0].ToString() == CmdShowMessageBox.MessageBoxButton.OK.ToString())
            {
                res = this.CancelTransaction();
                if (res.IsSuccess)
                {
                    res += this.DisplayStatusMessage(base.LoadLocalString(_TRANS_CANCELED));
                    this.ResetRegisterView();
                }
            }
            return res;
        }

        /// <summary>
        /// Server rule method triggered by the action of pressing the void button.
        /// </summary>
        /// <returns>An Infinity Server Result Class.</returns>
        public Result onVoidTransaction()
        {
            Result res = Result.Success;
            try
            {
                // A transaction with no payment entries is cancelled outright after confirmation;
                // one with payments goes to the void page.
                if (this.CanCancelTransaction(this.oRegisterTransaction.RegisterTransactionNumber))
                {
                    res = this.OpenMessageBox(base.LoadLocalString(_TRANS_CANCEL_MSG), CmdShowMessageBox.MessageBoxType.Question, base.LoadLocalString(_TRANS_CANCEL_TITLE), "", new EventDelegate(this.CheckCancelMsgResult), CmdShowMessageBox.MessageBoxButton.OK, CmdShowMessageBox.MessageBoxButton.No, CmdShowMessageBox.MessageBoxButton.Cancel);
                }
                else if (this.oRegisterTransaction.IsVoided == false)
                {
                    // Only Transaction and VoidExchange types can be voided here; for Transaction,
                    // any change given is reported first.
                    if (this.oRegisterTransaction.TransactionType == CashRegTranType.Transaction ||
                        this.oRegisterTransaction.TransactionType == CashRegTranType.VoidExchange)
                    {
                        if (oRegisterTransaction.TransactionType == CashRegTranType.Transaction)
                        {
                            //notify of change due
                            res += this.CheckForChange(this.oRegisterTransaction.RegisterTransactionNumber);
                        }

                        if (res.IsSuccess)
                        {
                            string titleMessage = "Void Register Transaction #";
                            CurrentPage = _PAGE_VOID;
                            res += this.OpenModalWindow(this.PagePath + "/Page/" + CurrentPage, 720, 260, titleMessage + this.oRegisterTransaction.RegisterTransactionNumber);
                        }
                    }
                    else
                    {
                        string msg = "CannotVoid";
                        DisplayWindowMessage(msg);
                    }

                }
                else
                {
                    string msg = "AlreadyVoided";
                    DisplayWindowMessage(msg);
                }
            }
            catch (Exception e)
            {
                // Exceptions, including the ResultException from CanCancelTransaction, become an
                // error result.
                res += new Result(-1, ResultSeverity.Error, e);
            }

            return res;
        }

        /// <summary>
        /// Method closes the void window popup without changing the data.
        /// </summary>
        /// <returns></returns>
        public Result OnVoidClose()
        {
            Result res = Result.Success;
            // Closes with refresh false, so RefreshFromVoid leaves the register as it is.
            res = base.CloseModalView("RefreshFromVoid", false);
            return res;
        }

        /// <summary>
        /// After a void, reports it and resets the register when refresh is true.
        /// </summary>
        public Result RefreshFromVoid(bool refresh)
        {
            Result res = Result.Success;
            if (refresh)
            {
                res += this.DisplayStatusMessage("Transaction #" + this.oRegisterTransaction.RegisterTransactionNumber.ToString() + " has been voided");
                res += this.ResetRegisterView();
            }
            return res;
        }

        /// <summary>
        /// Method called when the void register transaction password fields are confirmed.
        /// </summary>
        /// <returns>An Infinity Server Result Class.</returns>
        public Result OnVoidComplete()
        {
            Result res = Result.Success;
            if (base.ValidatePageControls())
            {
                string userName = base.GetControlValue("ebUserName").ToString();
                string password = base.GetControlValue("ebPassword").ToString();
                bool isUserFound = false;
                bool isAuthorized = false;
                IAccessUser oUser;
                // A user component is created first; it is loaded either by the typed name or as
                // the current user.
                res = ServerApplication.NewUserComponent(((IReadOnlyComponent)this.CurrentUser).GetProvider(), out oUser);
                // A current user without the void right must sign in as another user: the name is
                // looked up, then the password compared. A current user with the right is
                // authorized without a password.
                if (this.CurrentUser.HaveAccRight("Cashiering/Register Groups/" + oRegisterTransaction.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Cash Register/Void Register Transaction") == false)
                {
                    if (userName != null && password != null && res.IsSuccess)
                    {
                        oUser.UserName = userName;
                        res += oUser.Load();
                        // NoDataFound on load means the name does not exist.
                        if (res.Code == Result.NoDataFound.Code)
                        {
                            res += this.Page.AddCommand(new CmdSetValidationMsg("ebUserName", userName + "is not a valid user name."));
                            isUserFound = false;
                        }
                        else
                        {
                            isUserFound = true;
                        }
                    }

                    if (res.IsSuccess)
                    {
                        if (isUserFound)
                        {
                            res += oUser.ComparePassword(password, ref isAuthorized);
                        }
                    }
                }
                else
                {
                    oUser.UserName = CurrentUser.UserName;
                    res += oUser.Load();
                    isAuthorized = true;
                }

                if (isAuthorized == true)
                {
                    //get the void reason
                    IVoidReason oVoidReason = ServerApplication.NewComponent("Welririx.Cashiering.VoidReason", CurrentUser) as IVoidReason;
                    oVoidReason.Code = base.GetControlValue("ebVoidReason") as String;
                    res += oVoidReason.Load();

                    if (oVoidReason.IsLoaded)
                    {
                        // The authorizing user must hold the void right for this register group.
                        if (oUser.HaveAccRight("Cashiering/Register Groups/" + oRegisterTransaction.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Cash Register/Void Register Transaction"))
                        {
                            //process void
                            res = this.VoidRegisterTransaction(oUser.UserKey, oVoidReason);
                            if (res.IsSuccess == true)
                            {
                                res = CloseModalView("RefreshFromVoid", true);
                            }
                        }
                        else
                        {
                            res += this.Page.AddCommand(new CmdSetValidationMsg("ebUserName", "Employee does not have sufficient access to void this transaction."));
                        }
                    }
                    else
                    {
                        res += this.Page.AddCommand(new CmdSetValidationMsg("ebVoidReason", "Invalid Void Reason Code."));
                    }
                }
                else
                {
                    res += this.Page.AddCommand(new CmdSetValidationMsg("ebPassword", "Password entered is not valid."));
                }


            }

            return res;
        }


        /// <summary>
        /// Method called when the void register transaction is confirmed.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public Result OnVoidRegTranConfirm(params object[] obj)
        {
            Result res = Result.Success;

            if (obj.Length > 0)
            {
                // Only Yes voids, using the reason code already on the transaction and the current
                // user's right.
                switch (Converter.CastToString(obj[0]))
                {
                    case "Yes":
                        bool IsAuthorized = CurrentUser.HasAccess("Cashiering/Register Groups/" + oRegisterTransaction.CashRegister.RegisterGroupSetupKey.RegisterGroup + "/Cash Register/Void Register Transaction");
                        if (IsAuthorized)
                        {
                            IVoidReason oVoidReason = ServerApplication.NewComponent("Welririx.Cashiering.VoidReason", CurrentUser) as IVoidReason;
                            oVoidReason.Code = oRegisterTransaction.VoidReason.Code;
                            res += oVoidReason.Load();
                            if (oVoidReason.IsLoaded)
                            {
                                res = this.VoidRegisterTransaction(CurrentUser.UserKey, oVoidReason);
                                if (res.IsSuccess == true)
                                {
                                    res = RefreshFromVoid(true);
                                }
                            }
                            else
                            {
                                res += this.Page.AddCommand(new CmdSetValidationMsg("ebVoidReason", "Invalid Void Reason Code."));
                            }
                        }
                        else
                        {
                            res += base.OpenMessageBox("You do not have sufficient access to void this transaction.");
                        }
                        break;
                    default:
                        break;
                }
            }
            return res;
        }

        /// <summary>
        /// The transaction requested to be voided is passed through base methods and tests.
        /// </summary>
        /// <param name="userKey"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        private Result VoidRegisterTransaction(int userKey, IVoidReason reason)
        {
            Result res = Result.Success;

            // Loads the transaction only when it is not loaded yet.
            if (!oRegisterTransaction.IsLoaded)
                res = this.oRegisterTransaction.LoadByKey();

            if (res.IsSuccess && !res.IsNoDataFound)
            {
                IAccessUser accessUser = (IAccessUser)NewComponent("Welririx.Core.AccessControl.AccessUser", CurrentUser);
                if (accessUser != null)
                {
                    accessUser.UserKey = userKey;
                    res = accessUser.LoadByKey();
                    if (res.IsSuccess && !res.IsNoDataFound)
                    {
                        // Paid amounts on every charge are zeroed and saved before the void.
                        foreach (ICharge charge in oRegisterTransaction.Charges)
                        {
                            charge.PaymentAmount = 0.00m;
                            res += charge.Update();
                        }

                        // Reloaded so the loop below sees current drawer entries.
                        res += oRegisterTransaction.LoadByKey();
                        //Determine if to auto open the drawer. 
                        foreach (IDrawerTransaction trans in oRegisterTransaction.DrawerTransactions)
                        {
                            // The drawer opens at most once; the loop stops at the first entry
                            // that opens it.
                            if (this.EvalCashDrawerOpen(trans) == true)
                            {
                                break;
                            }
                        }
                        res += oRegisterTransaction.VoidTransaction(accessUser, reason);


                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Executes the cancel transaction business method against the server code.
        /// </summary>
        /// <returns></returns>
        private Result CancelTransaction()
        {
            Result res = Result.Success;
            // Keys are copied first because DeleteCharge changes the collection being enumerated.
            List<int> removalKeys = new List<int>();

            foreach (ICharge c in oRegisterTransaction.Charges)
            {
                removalKeys.Add(c.ChargeKey);
            }
            foreach (int i in removalKeys)
            {
                res += oRegisterTransaction.DeleteCharge(i);
            }
            // The register transaction is deleted after all its charges.
            res += oRegisterTransaction.Delete();
            return res;
        }

        /// <summary>
        /// Sees if the current transaction can be cancelled, i.e. no payment transactions exist for it.
        /// </summary>
        /// <param name="iRegTran"></param>
        /// <returns></returns>
        private bool CanCancelTransaction(int iRegTran)
        {
            bool isNoDataFound = false;
            Result res = Result.Success;

            IDrawerTransactionCollection collectTransactions = ServerApplication.NewComponent<IDrawerTransactionCollection>(CurrentUser);

            if (collectTransactions != null)
            {
                DBOperativeCollection operatives = new DBOperativeCollection();
                // The type is filtered by the first letter of the enum name.
                string sTran = CashDrawerTranType.Transaction.ToString();
                string transType = sTran.Substring(0, 1);

                // Numbers of 1 or less add no filters.
                if (iRegTran > 1)
                {
                    operatives.Add(new IDOperativeByCommonID(
                        "Cashiering", "DrawerTransaction.RegisterTransaction.RegisterTransactionNumber", ComparisonOperator.Equal, iRegTran));
                    operatives.Add(new IDOperativeByCommonID("Cashiering",
                        "DrawerTransaction.TransactionType", ComparisonOperator.Equal, transType));
                }
                res = collectTransactions.Load(operatives);

                if (res.IsSuccess)
                {
                    // True only when no matching entry exists.
                    isNoDataFound = res.IsNoDataFound;
                }
                else
                {
                    throw new ResultException(res);
                }
            }
            return isNoDataFound;
        }

        /// <summary>
        /// Evaluates if any change was returned to the customer for the transaction.
        /// </summary>
        /// <param name="iRegTran"></param>
        /// <returns></returns>
        private Result CheckForChange(int iRegTran)
        {
            Result res = Result.Success;

            decimal changeRequired = 0.00m;

            IDrawerTransactionCollection collectTransactions = (IDrawerTransactionCollection)ServerApplication.NewComponent("Welririx.Cashiering.DrawerTransactionCollection",(IComponent)null, CurrentUser);

            if (collectTransactions != null)
            {
                DBOperativeCollection operatives = new DBOperativeCollection();
                // Filters on the first letter of ChangeFund.
                string sTran = CashDrawerTranType.ChangeFund.ToString();
                string transType = sTran.Substring(0, 1);

                if (iRegTran > 1)
                {
                    operatives.Add(new IDOperativeByCommonID(
                        "Cashiering", "DrawerTransaction.RegisterTransaction.RegisterTransactionNumber", ComparisonOperator.Equal, iRegTran));
                    operatives.Add(new IDOperativeByCommonID("Cashiering",
                        "DrawerTransaction.TransactionType", ComparisonOperator.Equal, transType));
                }
                res = collectTransactions.Load(operatives);

                if (res.IsSuccess && !res.IsNoDataFound)
                {
                    foreach (IDrawerTransaction d in collectTransactions)
                    {
                        changeRequired += d.TransactionAmount;
                    }
                    // Example: change entries of 2.50 and 1.00 give "A cash amount of $3.50 ...".
                    string msg = "A cash amount of $" + changeRequired + " was returned to the customer as change from this payment. A charge is needed if the change has not been recovered from the customer.";
                    res += this.OpenMessageBox(msg, CmdShowMessageBox.MessageBoxType.Info, (EventDelegate)null, CmdShowMessageBox.MessageBoxButton.OK);
                }
            }
            return res;
        }

        /// <summary>
        /// Server rule placeholder for suspend/resume.
        /// </summary>
        /// <returns>An Infinity Server Result class.</returns>
        public Result onSuspendResume()
        {
            // Returns Success and does nothing else.
            Result res = Result.Success;
            return res;
        }

        /// <summary>
        /// REG opens the register transaction search and DRWR the drawer transaction search for
        /// this drawer; neither registers a callback.
        /// </summary>
        public Result OnViewTransaction(params object[] keys)
        {
            Result res = Result.Success;
            if (this.oRegisterTransaction != null)
            {
                // The REG test checks for null and empty; the DRWR branch reads keys[0] directly.
                if (keys != null && keys.Length > 0 && keys[0].Equals("REG"))
                {
                    res += this.CallChildApplet("Welririx.Cashiering.SearchRegTransactionsApplet", null, oCashDrawer.CashDrawerKey);
                }
                else if (keys[0].Equals("DRWR"))
                {
                    res += this.CallChildApplet("Welririx.Cashiering.SearchDrawerTransactionApplet", null, this.oCashDrawer.CashDrawerKey);
                }
            }

            return res;
        }

        public Result OnLogOutClicked()
        {
            Result res = Result.Success;
            // Yes leads to ConfirmDefaultCloseRule.
            res += this.OpenMessageBox("Do you wish to log out of the Cash Register?",
                                    new EventDelegate(ConfirmDefaultCloseRule), CmdShowMessageBox.MessageBoxButton.YesNo);

            return res;
        }

        public Result ConfirmDefaultCloseRule(params object[] args)
        {
            Result res = Result.Success;
            if (args != null && args.Length > 0 && args[0].ToString().ToUpper() == "YES")
            {
                // Reloads the drawer, logs it out unless it already is, then closes.
                res = this.oCashDrawer.LoadByKey();
                if (res.IsSuccess == true)
                {
                    if (this.oCashDrawer.CurrentState.StateStatus != CashDrawerStatus.LogOut)
                    {
                        res = this.oCashDrawer.LogOut();
                    }
                    if (res.IsSuccess == true)
                    {
                        res += this.DefaultCloseRule();
                    }
                }
            }
            return res;
        }

        #endregion
        #region Device service


        /// <summary>
        /// Sends a command to the device client control using the Infinity CmdSendDeviceClientCommand.
        /// </summary>
        /// <param name="cmd">Device command to be processed</param>
        /// <param name="callbackMethod">Remote Method called after the device command finishes.</param>
        /// <returns></returns>
		private Result SendDeviceCommand(DeviceCommand cmd, string callbackMethod)
		{
			Result res = Result.Success;
            // Serializes the command and queues it for the browser device client, addressed by
            // this applet instance and class name; callers with no reply to handle pass
            // string.Empty.
            string cmdString = DeviceControlUtilities.Serialize(cmd);
			res += this.Page.AddCommand(new CmdSendDeviceClientCommand(VContext.InstanceId, "Welririx.Cashiering.CashRegisterApplet", callbackMethod, cmd.DeviceName, cmdString));
			return res;
		}

        /// <summary>
        /// Loads the browser device client for this instance; the named callback receives whether
        /// it loaded.
        /// </summary>
        private Result LoadDeviceClient(string CallBackMethod)
        {
            Result res = Result.Success;
            res += this.Page.AddCommand(new CmdLoadDeviceClient(VContext.InstanceId, VContext.Moniker.MonikerName, CallBackMethod));
            return res;
        }

        /// <summary>
        /// Initial reserved callback method for device client loading.
        /// </summary>
        /// <param name="isLoaded"></param>
        /// <returns></returns>
        public Result LoadControl_LoginCallback(bool isLoaded)
        {
            Result res = Result.Success;
            // The register opens either way; a load failure first shows a message whose OK opens
            // it.
            if (isLoaded)
            {
                res += this.OpenLoggedInRegister();
            }
            else
            {
                res += this.OpenMessageBox("Register cannot load hardware control.", AfterAlertNoHardwareControl, CmdShowMessageBox.MessageBoxButton.OK);
            }
            return res;
        }

        /// <summary>
        /// Opens the register once the missing-hardware message is acknowledged.
        /// </summary>
        public Result AfterAlertNoHardwareControl(params object[] args)
        {
            Result res = Result.Success;

            res += this.OpenLoggedInRegister();
            return res;
        }

        public Result ContinueRegisterValidation(bool isLoaded)
        {
            Result res = Result.Success;
            // Without the device client the machine cannot be checked, so the drawer is logged out
            // and the register closes after the message.
            if (isLoaded)
            {
                res += this.GetMachineInformation();
            }
            else
            {
                res += this.oCashDrawer.LogOut();
                res += this.OpenMessageBox("Register validation failed. Cannot log in register.", this.CloseRegisterAfterFailedValidation, CmdShowMessageBox.MessageBoxButton.OK);
            }
            return res;
        }

        /// <summary>
        /// Closes the applet after a failed validation is acknowledged.
        /// </summary>
        public Result CloseRegisterAfterFailedValidation(params object[] args)
        {
            Result res = Result.Success;
            res += this.DefaultCloseRule();
            return res;
        }

        /// <summary>
        /// Sends the same load command as LoadDeviceClient.
        /// </summary>
        private Result ReloadDeviceControl(string CallBackMethod)
        {
            Result res = Result.Success;
            res += this.Page.AddCommand(new CmdLoadDeviceClient(VContext.InstanceId, VContext.Moniker.MonikerName, CallBackMethod));
            return res;
        }

        private Result GetMachineInformation()
        {
            Result res = Result.Success;
            // Asks the device client for machine information; the reply goes to
            // GetMachineInfoReturn.
            Infor.Devices.DeviceCommand machineInfo = new DeviceCommand("MACHINE", "GetMachineInformation", null);
            res += this.SendDeviceCommand(machineInfo, "GetMachineInfoReturn");
            return res;
        }

        public Result GetMachineInfoReturn(string commandReturn)
        {
            Result res = Result.Success;

            object obj = DeviceControlUtilities.Deserialize(commandReturn);
            bool isSystemCorrect = false;
            if (obj is MachineInformationResponse)
            {
                MachineInformationResponse machineInfo = obj as MachineInformationResponse;
                // Name, CPU serial and MAC ID must all match the register's stored values; any
                // mismatch, or another reply type, logs the drawer out.
                if (machineInfo.MachineName == oCashDrawer.CashRegister.MachineName)
                {
                    if (machineInfo.CPUSerial == oCashDrawer.CashRegister.CPUSerial)
                    {
                        if (machineInfo.MACID == oCashDrawer.CashRegister.MacID)
                        {
                            isSystemCorrect = true;
                        }
                    }
                }
            }
            if (isSystemCorrect)
            {
                res += this.OpenLoggedInRegister();
            }
            else
            {
                res += oCashDrawer.LogOut();
                res += this.OpenMessageBox("Register validation failed. Cannot log in register.", this.CloseRegisterAfterFailedValidation, CmdShowMessageBox.MessageBoxButton.OK);

            }
            return res;
        }

        private Result OpenCashDrawer()
        {
            Result res = Result.Success;
            // Without a cash drawer setup nothing is sent, and Success is returned.
            IRegisterHardwareSetup cashDrawerHardware = oCashDrawer.CashRegister.GetHardwareSetup(POSHardwaretype.CashDrawer, true);
            if (cashDrawerHardware != null)
            {

                DeviceCommand dc = new DeviceCommand(cashDrawerHardware.DeviceName, "OpenDrawer", null);
                res += this.SendDeviceCommand(dc, string.Empty);
            }
            return res;
        }

        private Result SendToLineDisplay(string textToDisplay)
        {
            Result res = Result.Success;
            // Without a line display nothing is sent.
            IRegisterHardwareSetup display = oCashDrawer.CashRegister.GetHardwareSetup(POSHardwaretype.LineDisplay, true);
            if (display != null)
            {
                object[] param = new object[] { textToDisplay };
                DeviceCommand dc = new DeviceCommand(display.DeviceName, "DisplayString", param);
                res += this.SendDeviceCommand(dc, string.Empty);
            }
            return res;
        }

        /// <summary>
        /// Server rule triggered from clicking the get check read button.
        /// </summary>
        /// <returns></returns>
        public Result OnReadCheck()
        {
            Result res = Result.Success;
            // Reads a check only when the register has a Micr setup; the reply goes to
            // GetCheckReadReturn.
            IRegisterHardwareSetup micr = oCashDrawer.CashRegister.GetHardwareSetup(POSHardwaretype.Micr, true);
            if (micr != null)
            {
                Infor.Devices.DeviceCommand dc = new DeviceCommand(micr.DeviceName, "GetCheckRead", null);
                res += this.SendDeviceCommand(dc, "GetCheckReadReturn");
            }

            return res;
        }

        /// <summary>
        /// Retrieves the check values from the device response and sets them on the payment controls.
        /// </summary>
        /// <param name="commandReturn"></param>
        /// <returns></returns>
        public Result GetCheckReadReturn(string commandReturn)
        {
            Result res = Result.Success;
            object resp = DeviceControlUtilities.Deserialize(commandReturn);
            // Fills the check number, account and routing fields; other reply types are ignored.
            if (resp is MICRResponse)
            {
                MICRResponse micr = resp as MICRResponse;

                res += this.Page.AddCommand(new CmdSetControlValue(base.GetDecoratedName("ebPMCheckNo"), micr.CheckNumber));
                res += this.Page.AddCommand(new CmdSetControlValue(base.GetDecoratedName("ebAccount"), micr.AccountNumber));
                res += this.Page.AddCommand(new CmdSetControlValue(base.GetDecoratedName("ebRouting"), micr.RoutingNumber));

            }
            return res;
        }

        /// <summary>
        /// Starts a card read on the configured card reader.
        /// </summary>
        /// <returns></returns>
        public Result GetCardRead()
        {
            Result res = Result.Success;
            // Arms the card reader; the swipe arrives at GetCardReadReturn.
            IRegisterHardwareSetup cardRead = oCashDrawer.CashRegister.GetHardwareSetup(POSHardwaretype.CardReader, true);
            if (cardRead != null)
            {
                Infor.Devices.DeviceCommand dc = new DeviceCommand(cardRead.DeviceName, "GetCardRead", null);
                res += this.SendDeviceCommand(dc, "GetCardReadReturn");
            }
            return res;
        }

        public Result GetCardReadReturn(string commandReturn)
        {
            Result res = Result.Success;
            object obj = DeviceControlUtilities.Deserialize(commandReturn);

            // A null, non-response or unsuccessful reply gives the Info result asking to swipe
            // again.
            if (obj != null && obj is DeviceResponse && ((DeviceResponse)obj).IsSuccess)
            {
                // A swipe with no charges is ignored.
                if (oRegisterTransaction.Charges.Count > 0)
                {

                    MSRResponse card = (MSRResponse)obj;
                    // Credit is usable when at least one charge allows it and the register accepts
                    // credit.
                    bool availableCredit = oRegisterTransaction.Charges.Cast<ICharge>().Any(c => TenderAllowed(c.TenderType, CashieringTenderType.Credit)) 
                        && oRegisterTransaction.CashRegister.CreditSetup.IsTenderAllowed;
                    if (oRegisterTransaction.Charges.Count > 0)
                    {
                        if (availableCredit)
                        {
                            this.PendingCardResponse = card;
                            string accountNumber = PendingCardResponse.AccountNumber;
                            string cardHoldersName = PendingCardResponse.FirstName;
                            if (PendingCardResponse.MiddleInitial.Trim() != string.Empty)
                            {
                                cardHoldersName += " " + PendingCardResponse.MiddleInitial;
                            }
                            cardHoldersName += " " + PendingCardResponse.LastName;
                            // The reader's ExpDate is read as two year digits followed by two
                            // month digits. Example: "2612" becomes "12" + "/20" + "26" = "12/2026".
                            // The string must be at least 4 characters, or Substring throws.
                            string cardExpDate = PendingCardResponse.ExpDate.Substring(2, 2) + "/20" + PendingCardResponse.ExpDate.Substring(0, 2);


                            //set card type.
                            string sCardType = "VISA";
                            // Card type comes from prefix checks run in sequence, later ones
                            // overriding earlier ones. Example: a number starting 53 gets the
                            // third label, one starting 6011 the last.
                            string leadingDigits = accountNumber.Substring(0, 1);
                            if (leadingDigits == "4")
                            {
                                sCardType = "VISA";
                            }
                            leadingDigits = accountNumber.Substring(0, 2);
                            if (leadingDigits == "34" || leadingDigits == "37")
                            {
                                sCardType = "AMERICANEXPRESS";
                            }
                            if (leadingDigits == "51" || leadingDigits == "52" || leadingDigits == "53" || leadingDigits == "54" || leadingDigits == "55")
                            {
                                sCardType = "MASTERCARD";
                            }
                            if (accountNumber.StartsWith("6011"))
                            {
                                sCardType = "DISCOVER";
                            }

                            oDrawerTransaction.CardType = sCardType;
                            oDrawerTransaction.CardNumber = accountNumber;
                            oDrawerTransaction.CreditFormatedExp = cardExpDate;
                            oDrawerTransaction.CardholderName = cardHoldersName;
                            oDrawerTransaction.CardTrack1Data = PendingCardResponse.Track1data;
                            oDrawerTransaction.CardTrack2Data = PendingCardResponse.Track2data;
                            oDrawerTransaction.CardTrack3Data = PendingCardResponse.Track3data;
                            // Not on the payments tab: switch to it with the swipe left pending.
                            // On it with another tender: SetPaymentTenderType forces Credit.
                            // Already Credit: process now.
                            if (this.CurrentSwapControl != _CONTROL_PAYMENTS)
                            {
                                res += Page.AddCommand(new CmdSetCurrentTab(_TAB_PANE, "tpPayments"));
                            }
                            else if (oDrawerTransaction.Tender != CashDrawerTender.Credit)
                            {
                                res += this.SetPaymentTenderType();
                            }
                            else
                            {
                                res += this.ProcessPendingCardSlide();
                            }
                        }

                    }
                }
            }
            else
            {
                res += new Result(-1, ResultSeverity.Info, "Bad card read. Try setting ready to swipe again.");
            }
            return res;
        }

        public Result ProcessPendingCardSlide()
        {
            Result res = Result.Success;
            // Cleared first, so the swipe is handled once; Yes then runs OnTenderPay.
            this.PendingCardResponse = null;
            this.OpenMessageBox("Charge " + oDrawerTransaction.TransactionAmount.ToString("C") + " to account #" + oDrawerTransaction.CardNumber
                , CmdShowMessageBox.MessageBoxType.Question, this.OnConfirmChargeCard, CmdShowMessageBox.MessageBoxButton.YesNo);
            return res;
        }

        public Result OnConfirmChargeCard(params object[] args)
        {
            Result res = Result.Success;
            // Takes the payment only when the answer is YES, compared without regard to case.
            if (args != null && args.Length > 0 && args[0].ToString().ToUpper() == "YES")
            {
                res += this.OnTenderPay();
            }
            return res;
        }

        /// <summary>
        /// This method actually confirms that the user will accept this check for payment. 
        /// Prints the endorsement on the check.
        /// </summary>
        /// <returns></returns>
        public Result EndorseCurrentCheck()
        {
            Result res = Result.Success;
            // Endorsement text is the group endorsement, a blank line, then transaction and check
            // lines indented fourteen spaces; it prints in slip mode. Example: 1234.5 prints as
            // $1,234.50 in a comma-grouping culture.
            string endorsementMessage = this.oCashDrawer.CashRegister.RegisterGroupSetupKey.Endorsement + "\n\n";
            endorsementMessage += "              trn#" + this.oRegisterTransaction.RegisterTransactionNumber + "  " + oDrawerTransaction.TransactionDateTime.ToString() + "\n";
            endorsementMessage += "              chk#" + oDrawerTransaction.CheckNumber + " " + String.Format("{0:$#,##0.00}", Decimal.Round(oDrawerTransaction.TransactionAmount, 2)) + "\n";
            res += SendToPOSPrinter(endorsementMessage, true);
            return res;
        }

        /// <summary>
        /// Asks the user whether the current check should be endorsed.
        /// </summary>
        private Result PromptEndorsement()
        {
            // The answer goes to ConfirmEndorsement.
            Result res = Result.Success;
            res += this.OpenMessageBox("Endorse Check Number " + oDrawerTransaction.CheckNumber + "?", new EventDelegate(this.ConfirmEndorsement)
                , CmdShowMessageBox.MessageBoxButton.YesNo);
            return res;
        }

        /// <summary>
        /// The confirm event of endorsing the check that is currently selected for payment.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public Result ConfirmEndorsement(params object[] args)
        {
            Result res = Result.Success;
            // The form resets whatever the answer; only Yes prints.
            if (args != null && args.Length > 0 && args[0].ToString().ToUpper() == "YES")
            {
                res += this.EndorseCurrentCheck();
            }
            res += this.ResetAfterPayment();

            return res;
        }


        private Result PrintSignatureSlips()
        {
            Result res = Result.Success;
            // Prints slips only when the register is set to print signature slips.
            if (oCashDrawer.CashRegister.IsPrintSignatureSlip == true)
            {

                string slipText;
                foreach (IDrawerTransaction dt in this.oRegisterTransaction.DrawerTransactions)
                {
                    //print credit card slips if applicable
                    if (dt.TransactionType == CashDrawerTranType.Transaction
                        && dt.Tender == CashDrawerTender.Credit && dt.IsVoided == false)
                    {
                        // Slips print for non-voided credit payments with a payment-server key
                        // below 1000, or with a higher key and Accepted status; declined or failed
                        // ones print none.
                        if ((dt.PaymentServerTransaction.PaymentServerTransactionKey > 999 && dt.PaymentServerTransaction.TransactionStatus == TransactionStatus.Accepted)
                           || dt.PaymentServerTransaction.PaymentServerTransactionKey < 1000)
                        {
                            // Merchant copy first, then customer copy.
                            slipText = this.PrintSignatureSlips(dt, false);
                            res += this.SendToPOSPrinter(slipText, false);

                            slipText = this.PrintSignatureSlips(dt, true);
                            res += this.SendToPOSPrinter(slipText, false);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns a string that is formatted for the slip line printer.
        /// </summary>
        /// <param name="oDrawerTran"></param>
        /// <param name="isCustomerCopy"></param>
        /// <returns></returns>
        public string PrintSignatureSlips(IDrawerTransaction oDrawerTran, bool isCustomerCopy)
        {
            string returnVal = "\n\n";
            returnVal += oDrawerTran.CashRegister.RegisterGroupSetupKey.ReceiptHeader;
            returnVal += "\n\n";
            returnVal = returnVal + "  " + oDrawerTran.CardType + "\n";
            // Twelve X's precede the last four digits; numbers shorter than four characters skip
            // the number and the time line. Example: a number ending 1234 prints XXXXXXXXXXXX1234.
            if (oDrawerTran.CardNumber.Length >= 4)
            {
                returnVal = returnVal + "  XXXXXXXXXXXX" + oDrawerTran.CardNumber.Substring(oDrawerTran.CardNumber.Length - 4, 4) + "\n\n";
                returnVal = returnVal + "  " + oDrawerTran.TransactionDateTime.ToString() + "\n";
            }
            returnVal = returnVal + "  Register Transaction #: " + (oDrawerTran.RegisterTransaction).RegisterTransactionNumber.ToString() + "\n";
            returnVal = returnVal + "  Reference #: " + (oDrawerTran.PaymentServerTransaction).TransactionReferenceNumber.ToString() + "\n";
            returnVal = returnVal + "  Approval Code: " + oDrawerTran.CardAuthorization + "\n";
            returnVal = returnVal + "  Total: " + String.Format("{0:$#,##0.00}", Decimal.Round(oDrawerTran.TransactionAmount, 2)) + "\n\n";

            returnVal += "  Customer Signature \n\n\n\n";
            returnVal += "  __________________________________\n \n \n ";
            returnVal = returnVal + oDrawerTran.CashRegister.RegisterGroupSetupKey.ReceiptFooter + "\n";
            if (isCustomerCopy == true)
            {
                returnVal += "     *** Customer Copy ***";
            }
            else
            {
                returnVal += "     *** Merchant Copy ***";
            }

            return returnVal;
        }

        private Result SendToPOSPrinter(string textToPrint, bool IsSlipMode)
        {
            Result res = Result.Success;

            // Without a printer setup nothing is sent.
            IRegisterHardwareSetup printer = oCashDrawer.CashRegister.GetHardwareSetup(POSHardwaretype.Printer, true);
            if (printer != null)
            {
                Infor.Devices.PrinterMode pMode = PrinterMode.ReceiptMode;
                if (IsSlipMode)
                {
                    pMode = PrinterMode.SlipMode;
                }
                object[] param = new object[] { textToPrint, pMode };
                DeviceCommand dc = new DeviceCommand(printer.DeviceName, "SendToPrinter", param);
                res += this.SendDeviceCommand(dc, string.Empty);
            }

            return res;
        }

        /// <summary>
        /// Starts the barcode scanner service. Called on the register page load.
        /// </summary>
        /// <returns></returns>
        public Result StartBarcodeScanner()
        {
            Result res = Result.Success;
            // Opens the scanner; each scan arrives at OnScannerReturn.
            IRegisterHardwareSetup scanner = oCashDrawer.CashRegister.GetHardwareSetup(POSHardwaretype.Scanner, true);
            if (scanner != null)
            {
                DeviceCommand dc = new DeviceCommand(scanner.DeviceName, "OpenScanner", null);
                res += this.SendDeviceCommand(dc, "OnScannerReturn");
            }
            return res;
        }

        public Result OnScannerReturn(string commandReturn)
        {
            Result res = Result.Success;
            object obj = DeviceControlUtilities.Deserialize(commandReturn);

            if (obj != null && obj is DeviceResponse && ((DeviceResponse)obj).IsSuccess)
            {
                Infor.Devices.ScannerResponse response = obj as Infor.Devices.ScannerResponse;
                // Scans are handled only when the register's scanner handler key is above 1; the
                // handler gets the symbology, the scan data and the transaction, and a successful
                // handler refreshes the page.
                if (this.oCashDrawer.CashRegister.ScannerFormulaKey.HandlerKey > 1)
                {
                    object returnVal;
                    res += ServerApplication.InvokeSpecificEvent(this.oCashDrawer.CashRegister.ScannerFormulaKey.HandlerKey, CurrentUser, out returnVal, response.BarcodeSymbology, response.ScanData, this.oRegisterTransaction);
                    if (res.IsSuccess)
                    {
                        res += this.UpdatePageControls();
                    }
                }
            }
            return res;
        }

        #endregion
    }
}
