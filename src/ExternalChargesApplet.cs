/*
 * Lets a cashier pick an external charge type, price it and add it to a register transaction.
 * SetDefaultValues sets the current page to SearchCharges.aspx and registers one Charge. InitView
 * opens that page, registers the caller's transaction and gives its Charges to the charge. Picking
 * a type in the misc charge popup writes the chosen key into ChargeType, reloads the setup and
 * runs OnChargeChange, which converts the charge and adjusts the quantity and title controls.
 * OnQuantityPriceChange recomputes subtotal, tax and total. OnAddCharge adds a copy of the charge
 * to the transaction and asks the parent to refresh its grid.
 */
using System;
using Welririx.Core;

namespace Welririx.Cashiering {
    public class ExternalChargesApplet : Welririx.UI.Web.ChildVisualApplet {
        private const string m_sCurrentPage          = "CurrentPage";
        private const string m_ControlPrefix         = "ControlPrefix";

        //Components
        private const string m_sProductFamily        = "ProductFamily";
        private const string m_sExternalCharge       = "Charge";
        private const string m_sRegisterTransaction  = "RegisterTransaction";

        //Main Member Varables
        private string m_PageURL = "";
        private string m_PropertyTabURL = "";

        //ext chg ctrl ids
        private const string IDC_EXTCHG_QUANTITY = "ebECQuantity";
        /// <summary>
        /// This ID and the quantity ID above are undecorated; GetDecoratedName turns them into the
        /// rendered names that OnChargeChange sets attributes on.
        /// </summary>
        private const string IDC_EXTCHG_TITLE = "ebIDTitle";

        //ACTION: Constructor for the class
        public ExternalChargesApplet() : base() {
        }

        protected override void CleanUpStateSettings() {
            base.CleanUpStateSettings();
            ClearStateValue(m_ControlPrefix);
            ClearStateValue(m_sCurrentPage);
        }

        /// <summary>
        /// The applet instance id followed by "_SOURCE", so each instance keeps its own popup
        /// source entry in the shared session.
        /// </summary>
        protected string SessionPopupSource {
            get { return this.VContext.InstanceId + "_SOURCE"; }
        }

        private string Prefix {
            get { return GetStateValue(m_ControlPrefix) as string; }
            set { SaveStateValue(m_ControlPrefix , value); }
        }

        protected string CurrentPage {
            get { return (string)(GetStateValue(m_sCurrentPage)); }
            set { SaveStateValue(m_sCurrentPage, value); }
        }

        protected override Result SetDefaultValues(){
            Result result = Result.Success;
            result =  base.SetDefaultValues();

            if(result.IsSuccess){

                // Kept in state, so InitView opens this same page for this applet's state.
                this.CurrentPage = "/Applets/ExternalCharges/SearchCharges.aspx";
                this.m_PageURL = this.PagePath + this.CurrentPage;

                //Build the Component List
                ICharge _objCharge = Welririx.Core.ServerApplication.NewComponent("Welririx.Cashiering.Charge", this.CurrentUser) as ICharge;
                this.CompList.Add(_objCharge, m_sExternalCharge);
            }

            return result;
        }

        //ACTION: If the applet is called with modal window. Create and register the engine.
        public Result InitView(IRegisterTransaction regTran){
            Result result = Result.Success;

            // Depends on SetDefaultValues having set CurrentPage first; the result returned is the
            // one from OpenWindow.
            result = base.OpenWindow(this.PagePath + this.CurrentPage, 550, 511);

            //add the transaction into the comp list
            this.CompList.Add(regTran, m_sRegisterTransaction);

            ICharge _charge = this.CompList.GetByID(m_sExternalCharge) as ICharge;
            _charge.SelectedCharges = regTran.Charges;

            return result;
        }
        

        protected override Result InitialLoad(){
            Result result = Result.Success;
            result = base.InitialLoad();
            return result;
        }

        public Result OnMiscChargePopup() {
            Result result = Result.Success;

            // Records which control opened the popup, so MiscChargePopupClosed can write the
            // chosen key back into it.
            VContext.Session[SessionPopupSource] = this.VContext.SourceID;
            result = this.CallChildApplet("Welririx.Cashiering.MiscChargePopupApplet", new Welririx.UI.Web.Events.EventDelegate(MiscChargePopupClosed), true);

            return result;
        }

        public Result MiscChargePopupClosed(params object[] info) {
            Result result = Result.Success;
            // Only a GridState as the first argument counts as a selection; any other return just
            // removes the session entry and reports success.
            if ((info != null) && (info.Length > 0) && (info[0] is Welririx.UI.Web.Controls.GridState)) {
                string source = (string)VContext.Session[SessionPopupSource];


                Welririx.UI.Web.Controls.GridState gs = info[0] as Welririx.UI.Web.Controls.GridState;
                ICharge charge = (ICharge)this.CompList.GetByID(m_sExternalCharge);
                if (charge != null) {
                    // The selected key becomes the charge type, and LoadByKey fetches the setup
                    // for it.
                    charge.ChargeSetup.ChargeType = Converter.CastToString(gs.SelectedKey);
                    result = charge.ChargeSetup.LoadByKey();
                }
                result += this.OnChargeChange();
                this.VContext.Session.Remove(SessionPopupSource);
                // The session entry is removed before returning; the value returned is the result
                // of writing the key into the recorded source control.
                return this.SetControlValue(source, Converter.CastToString(gs.SelectedKey));
            }
            this.VContext.Session.Remove(SessionPopupSource);
            return Result.Success;
        }

        public override Result DefaultClearRule(){
            Result result = Result.Success;

            ICharge _charge = this.CompList.GetByID(m_sExternalCharge) as ICharge;
            // Clears the charge, then re-initializes its search components for a new search.
            _charge.Clear();

            result += _charge.InitializeSearchComponents();

            return result;
        }

        public Result OnAddCharge(){

            Result result = Result.Success;
            ICharge _charge = this.CompList.GetByID(m_sExternalCharge) as ICharge;

            IRegisterTransaction _regTran = this.CompList.GetByID(m_sRegisterTransaction) as IRegisterTransaction;

            // State check - confirm the charge was selected from the charge search screen
            if (_charge.ChargeSetup.ChargeType != null) {

                // Reached only when ChargeType is non-null, which is taken as a charge having been
                // chosen; otherwise nothing happens. The copy keeps the active charge's details
                // intact.
                ICharge chargeCopy = Welririx.Core.ServerApplication.NewComponent<ICharge>();
                //create a local copy of the charge being added, as to not erase the details of the active charge
                chargeCopy.CopyFrom(_charge);
                // The copy's setup is reloaded by key before it is added to the transaction.
                result += chargeCopy.ChargeSetup.LoadByKey();        // added for Tax Only ext charge type

                result += _regTran.AddCharge(chargeCopy);

                //throw a redirect to the confirmation popups
                string STRPAGE = System.IO.Path.Combine(this.PagePath, "");

                // Opens a modal window titled Charge Values at PagePath, after which the parent
                // refreshes its charges grid.
                result += this.OpenModalWindow(STRPAGE, "Charge Values");

                result += this.CallParentDelegate("RefreshChargesGrid");
            }
            return result;
        }

        public void AddChargeToTransaction(params object[] args) {

        }

        /// <summary>
        /// Recomputes in three steps, and tax and total are skipped once a control update has
        /// failed. Example: quantity 3 at 4.50 gives a subtotal of 13.50, a rate of 0.0825 gives
        /// 1.11375 rounded to 1.11, and the total is 14.61. Escrow deposits skip all of it.
        /// </summary>
        public Result OnQuantityPriceChange() {
            Result result = Result.Success;
            ICharge _charge = this.CompList.GetByID(m_sExternalCharge) as ICharge;

            if (_charge != null) {

                //there is no quantity, tax, or total for escrow deposit
                if (!_charge.ChargeSetup.IsEscrowDeposit) {

                    if (_charge.ChargeSetup.IsSoldByQuantity) {
                        _charge.Subtotal = _charge.Quantity * _charge.UnitPrice;

                        string subTotalControlName = this.GetDecoratedName("ebECSubTotal");
                        if (subTotalControlName != null) {
                            result += this.SetControlValue(subTotalControlName, _charge.Subtotal);
                        }
                    }
                    else {
                        // Without quantity the unit price is the subtotal, and no subtotal box is
                        // updated.
                        _charge.Subtotal = _charge.UnitPrice;
                    }

                    if (result.IsSuccess) {
                        if (_charge.ChargeSetup.IsTaxable) {
                            // Math.Round to two places rounds midpoints to even, so 0.125 becomes
                            // 0.12.
                            _charge.Tax = System.Math.Round((decimal)_charge.TaxRate * _charge.Subtotal, 2);
                        }
                        else {
                            _charge.Tax = 0M;
                        }

                        // When GetDecoratedName returns null, the value is kept on the charge but
                        // no control is set.
                        string taxControlName = this.GetDecoratedName("ebECTaxAmt");
                        if (taxControlName != null) {
                            result += this.SetControlValue(taxControlName, _charge.Tax);
                        }
                    }

                    if (result.IsSuccess) {
                        _charge.Total = System.Math.Round(_charge.Subtotal + _charge.Tax, 2);

                        string totalDueControlName = this.GetDecoratedName("ebECTotalDue");
                        if (totalDueControlName != null) {
                            result += this.SetControlValue(totalDueControlName, _charge.Total);
                        }
                    }



                }
            }
            return result;
        }

        public Result OnChargeChange() {
            Result result = Result.Success;
            bool isQtyVisible = false;

            ICharge _charge = (ICharge)this.CompList.GetByID(m_sExternalCharge);

            if (_charge != null) {
                // The setup is loaded only if it is not already loaded; a failed or empty load
                // sends the charge to Clear in the else branch.
                if (!_charge.ChargeSetup.IsLoaded) {
                    result = _charge.ChargeSetup.LoadByKey();
                }

                if (result.IsSuccess && !result.IsNoDataFound) {

                    // One specific charge type also creates an enhanced extension component over
                    // this charge before conversion.
                    if (_charge.ChargeSetup.ChargeType == "Shaggy")
                    {
                        Welririx.Core.ServerApplication.NewEnhancedComponent("Welririx8.CashieringExtensions.DogPermits", _charge, this.CurrentUser);
                    }

                    // Converts the charge in place from its own setup, passed by ref.
                    result += _charge.ConvertExternalChargetoCharge(ref _charge, _charge.ChargeSetup);

                    if (_charge.ChargeSetup.IsSoldByQuantity) {
                        isQtyVisible = true;
                    }

                    // The quantity box is visible only for sold-by-quantity types, and the title
                    // label takes the setup's TitleText.
                    result += this.SetControlAttribute(this.GetDecoratedName(ExternalChargesApplet.IDC_EXTCHG_QUANTITY), "Visible", isQtyVisible);
                    result += this.SetControlAttribute(this.GetDecoratedName(ExternalChargesApplet.IDC_EXTCHG_TITLE), "LabelText", _charge.ChargeSetup.TitleText);
                }
                else {
                    result += _charge.Clear();
                }
            }

            return result;

        }
    }//end class
}//end namespace
