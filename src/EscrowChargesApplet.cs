/*
 * Runs the escrow deposit popup of the cash register. SetDefaultValues registers a Charge and a
 * ChargeCollection in CompList. InitView opens EscrowCharges.aspx, registers the caller's register
 * transaction and gives its Charges to the charge as SelectedCharges, which is what the duplicate
 * check in OnAddCharge compares against. Choosing a contractor goes through a child escrow
 * accounts popup. Its return loads escrow charges into the shared charge and shows the room left
 * on the account. OnAddCharge adds a copy of that charge to the transaction and resets the fields
 * through DefaultClearRule.
 */
using System;
using Welririx.Core;

namespace Welririx.Cashiering {
    public class EscrowChargesApplet : Welririx.UI.Web.ChildVisualApplet {
        /// <summary>
        /// State keys behind the CurrentPage and Prefix properties, dropped again in
        /// CleanUpStateSettings.
        /// </summary>
        private const string m_sCurrentPage = "CurrentPage";
        private const string m_ControlPrefix      = "ControlPrefix";

        //Components
        private const string m_sExternalCharge   = "Charge";
        private const string m_sChargeGridState  = "ChargeGridState";


        private const string m_sExternalChargeCollection = "ChargeCollection";
        /// <summary>
        /// ID under which InitView registers the caller's transaction and under which REGTRAN looks
        /// it up.
        /// </summary>
        private const string m_sRegisterTransaction = "RegisterTransaction";

        //Main Member Varables
        private string m_PageURL = "";
        private string m_PropertyTabURL = "";

        /// <summary>
        /// Backing field for REGTRAN; it stays null until a read finds the transaction in CompList.
        /// </summary>
        private IRegisterTransaction _regTransaction;

        public EscrowChargesApplet() {
        }

        protected override void CleanUpStateSettings() {
            base.CleanUpStateSettings();
            ClearStateValue(m_ControlPrefix);
            ClearStateValue(m_sCurrentPage);

            ClearStateValue(m_sExternalCharge);
        }

        protected string SessionPopupSource {
            get { return this.VContext.InstanceId + "_SOURCE"; }
        }

        /// <summary>
        /// Cached after the first read from CompList, so it holds the transaction registered by
        /// InitView for the rest of this instance.
        /// </summary>
        private IRegisterTransaction REGTRAN {
            get {
                if (_regTransaction == null) {
                    _regTransaction = CompList.GetByID(m_sRegisterTransaction) as IRegisterTransaction;
                }
                return _regTransaction;
            }
            set { _regTransaction = value; }
        }

        private string Prefix {
            get { return GetStateValue(m_ControlPrefix) as string; }
            set { SaveStateValue(m_ControlPrefix, value); }
        }

        protected string CurrentPage {
            get { return (string)(GetStateValue(m_sCurrentPage)); }
            set { SaveStateValue(m_sCurrentPage, value); }
        }

        /// <summary>
        /// result is overwritten by the base call, so the components are created only when the base
        /// defaults succeed; a failed base result comes back with nothing added.
        /// </summary>
        protected override Result SetDefaultValues() {
            Result result = Result.Success;
            result = base.SetDefaultValues();

            if (result.IsSuccess) {
                //Build the Component List
                ICharge objCharge = Welririx.Core.ServerApplication.NewComponent("Welririx.Cashiering.Charge", this.CurrentUser) as ICharge;
                IChargeCollection objCharges = Welririx.Core.ServerApplication.NewComponent("Welririx.Cashiering.ChargeCollection", this.CurrentUser) as IChargeCollection;

                this.CompList.Add(objCharge, m_sExternalCharge);
                this.CompList.Add(objCharges, m_sExternalChargeCollection);
            }
            return result;
        }

        //ACTION: If the applet is called with modal window. Create and register the engine.
        public Result InitView(IRegisterTransaction regTran) {
            Result result = Result.Success;

            // The returned result is the one from OpenWindow, since the later steps add nothing to
            // it.
            result = base.OpenWindow(this.PagePath + "/Applets/Escrow/EscrowCharges.aspx", 550, 511);

            this.CompList.Add(regTran, m_sRegisterTransaction);

            ICharge _charge = this.CompList.GetByID(m_sExternalCharge) as ICharge;
            // REGTRAN is read right after the transaction is registered, so it resolves to the
            // transaction just added unless it was cached earlier.
            _charge.SelectedCharges = REGTRAN.Charges;

            return result;
        }

        protected override Result InitialLoad() {
            Result result = Result.Success;
            result += this.Page.AddCommand(new Welririx.UI.Web.Controls.CmdInitInfoViewerGrid("gdChargesGrid", 1, "gcPlaceholder"));
            result += base.InitialLoad();
            return result;
        }

        /// <summary>
        /// Resets the entry boxes: contractor and escrow number to empty, and balance, deposit and
        /// maximum payment to 0.00, after initializing search components on a newly created charge.
        /// </summary>
        public override Result DefaultClearRule() {
            Result result = Result.Success;

            //Reset Components to their null state
            ICharge _charge = this.CompList.GetByID(m_sExternalCharge) as ICharge;
            IChargeCollection _charges = this.CompList.GetByID(m_sExternalChargeCollection) as IChargeCollection;

            _charge = Welririx.Core.ServerApplication.NewComponent("Welririx.Cashiering.Charge", this.CurrentUser) as ICharge;
            result += _charge.InitializeSearchComponents();

            result += SetControlValue("ebECContractor", string.Empty);
            result += SetControlValue("ebECEscrowNo", string.Empty);
            result += SetControlValue("ebECEscrowBal", 0.00M);
            result += SetControlValue("ebECDeposit", 0.00M);
            result += SetControlValue("ebECMaxPayment", 0.00M);

            return result;
        }

        public Result OnAddCharge() {
            Result result = Result.Success;
            ICharge _charge = this.CompList.GetByID(m_sExternalCharge) as ICharge;
            ICharge LocalCharge = NewComponent("Welririx.Cashiering.Charge", this.CurrentUser) as ICharge;

            // An empty AccountNumber means no escrow matched the contractor; only a validation
            // message on ebECContractor is queued and the fields are not reset.
            if (_charge.InternalCharge.EscrowAccount.AccountNumber != string.Empty) {
                // Only do add if the charge balance is greater than zero
                if (_charge.Total > 0.00M) {
                    // The copy, not the shared charge, goes into the transaction, because the
                    // shared charge is cleared a few lines below.
                    result += LocalCharge.CopyFrom(_charge);

                    // Check for duplicate charge for escrow deposits
                    if (!_charge.SelectedCharges.IsDuplicateCharge(LocalCharge)) {
                        // A charge that SelectedCharges reports as a duplicate is dropped without
                        // a message, but the parent update and the clear below still run.
                        result += REGTRAN.AddCharge(LocalCharge);
                    }

                    result += CallParentDelegate("UpdatePageControls");
                    _charge.Clear();
                }
                else {
                    // A total of 0.00 or less keeps the entry and flags ebECDeposit instead.
                    result += Page.AddCommand(new Welririx.UI.Web.Controls.CmdSetValidationMsg("ebECDeposit", "Amount must be greater than 0."));
                }

                // Runs after both the add and the rejected-amount path, so the fields reset in
                // either case once an escrow account is present.
                result += DefaultClearRule();
            }
            else {
                result += Page.AddCommand(new Welririx.UI.Web.Controls.CmdSetValidationMsg("ebECContractor", "No escrows match the currently selected contractor."));
            }
            return result;
        }

        public Result OnContractorEntry() {
            Result result = Result.Success;
            result = base.CallChildApplet("Welririx.Resources.Escrow.EscrowAccountsPopupApplet", OnContractorEntryReturn, true);
            return result;
        }

        public Result OnContractorEntryReturn(params object[] objs) {
            Result result = Result.Success;

            // The popup hands back its GridState as the first argument; its SelectedKey is cast to
            // int and passed to GetEscrowCharges.
            int newID = (int)((Welririx.UI.Web.Controls.GridState)(objs[0])).SelectedKey;
            ICharge _charge = this.CompList.GetByID(m_sExternalCharge) as ICharge;

            if (_charge != null) {
                result += _charge.GetEscrowCharges(newID);
            }

            // With a maximum of 500.00 and a total of 120.00, 380.00 goes into ebECEscrowBal. A
            // total of 600.00 gives a negative difference and leaves the box unchanged, as does a
            // negative maximum.
            if (_charge.InternalCharge.EscrowAccount.MaximumAccountBalanceValue >= 0.00M &&
                (_charge.InternalCharge.EscrowAccount.MaximumAccountBalanceValue - _charge.Total) >= 0.00M) {
                decimal amountToDeposit = _charge.InternalCharge.EscrowAccount.MaximumAccountBalanceValue - _charge.Total;
                result += SetControlValue("ebECEscrowBal", amountToDeposit);
            }

            return result;
        }
    }

    /// <summary>
    /// Code-behind for EscrowCharges.aspx, the page InitView opens; its fields bind to the page's
    /// controls of the same names.
    /// </summary>
    public class EscrowCharges : Welririx.UI.Web.Controls.Page {
        protected Welririx.UI.Web.Controls.GroupArea GROUPAREA1;
        protected Welririx.UI.Web.Controls.UserControlContainer uccSearch;
        protected Welririx.UI.Web.Controls.Label lblProcessed;
        protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;

        private void Page_Load(object sender, System.EventArgs e) {
        }

        protected override void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent hooks Page_Load to Load before the base Init work runs.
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
