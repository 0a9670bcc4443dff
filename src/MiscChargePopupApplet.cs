/*
 * Drives a popup where the user picks a miscellaneous charge for a register transaction and enters
 * its values, across two pages: a search grid of charge setups and a values form. A caller starts
 * it through an InitView overload, either with a charge group code (search page) or with an
 * existing charge (values page). The chosen page path is kept in state as CurrentPage, so
 * InitialLoad on a later request knows which controls to prepare. Shared components live in
 * CompList under fixed ids and are cached lazily by the properties. Button handlers write the
 * charge and notify the parent through CallParentDelegate.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
#endregion Using Directives


namespace Welririx.Cashiering
{
    public class MiscChargePopupApplet : Welririx.UI.Web.ChildVisualApplet
    {
        #region Constants
        /// <summary>
        /// Page paths are appended to PagePath; they also serve as the values compared against
        /// CurrentPage in InitialLoad.
        /// </summary>
        private const string _page_Search = "/Applets/ExternalCharges/SearchCharges.aspx";
        private const string _page_Values = "/Applets/ExternalCharges/ChargeValues.aspx";

        private const string _control_idTitle = "ebIdTitle";
        private const string _control_Quantity = "ebQuantity";
        private const string _control_SearchGrid = "gdSearch";

        /// <summary>
        /// State key holding the active page path between requests; CleanUpStateSettings clears it.
        /// </summary>
        private const string _session_CurrentPage = "CurrentPage";

        /// <summary>
        /// Ids under which components are registered in CompList and later fetched by the lazy
        /// properties.
        /// </summary>
        private const string _complist_ChargeSetupCollection = "ChargeSetupCollection";
        private const string _complist_RegisterTransaction = "RegisterTransaction";
        private const string _complist_ChargeGroup = "ChargeGroup";
        private const string _complist_Charge = "Charge";

        private const string _err_SelectChargeType = "SelectChargeType";
        #endregion Constants

        #region Data Structures
        #endregion Data Structures

        #region Private Members
        /// <summary>
        /// Caches for the CompList lookups; a setter replaces only the cache, so code that swaps a
        /// component also re-adds it to CompList (see OnClickAdd).
        /// </summary>
        private IRegisterTransaction _currentTransaction;
        private IChargeGroup _chargeGroup;
        private ICharge _charge;

        private IChargeSetupCollection _chargeSetupCollection;
        #endregion Private Members

        #region Public Properties

        #endregion Public Properties

        #region Protected Properties

        #endregion Protected Properties

        #region Exposed Services Methods

        #endregion Exposed Services Methods

        #region Protected Members

        #endregion Protected Members

        #region Private Stuff

        // Movement //
        protected string CurrentPage
        {
            get { return GetStateValue<string>(_session_CurrentPage); }
            set { SaveStateValue(_session_CurrentPage, value); }
        }

        // Properties //

        protected IChargeSetupCollection ChargeSetupCollection
        {
            get
            {
                // Fetched once per applet instance; the "as" cast leaves the cache null if the
                // registered object has another type, so the lookup repeats on the next access.
                if (_chargeSetupCollection == null)
                {
                    _chargeSetupCollection = this.CompList.GetByID(_complist_ChargeSetupCollection) as IChargeSetupCollection;
                }
                return _chargeSetupCollection;
            }
            set
            {
                _chargeSetupCollection = value;
            }
        }

        protected IRegisterTransaction RegisterTransaction
        {
            get
            {
                if (_currentTransaction == null)
                {
                    _currentTransaction = this.CompList.GetById<IRegisterTransaction>(_complist_RegisterTransaction);
                }
                return _currentTransaction;
            }
            set
            {
                _currentTransaction = value;
            }
        }

        protected IChargeGroup ChargeGroup
        {
            get
            {
                // The ChargeGroup entry is registered in SetDefaultValues, so this getter relies
                // on that having run before InitView sets the code.
                if (_chargeGroup == null)
                {
                    _chargeGroup = this.CompList.GetByID(_complist_ChargeGroup) as IChargeGroup;
                }
                return _chargeGroup;
            }
            set
            {
                _chargeGroup = value;
            }
        }

        protected ICharge Charge
        {
            get
            {
                if (_charge == null)
                {
                    _charge = this.CompList.GetById<ICharge>(_complist_Charge);
                }
                return _charge;
            }
            set
            {
                _charge = value;
            }
        }

        // Screen Methods //
        /// <summary>
        /// Loads the Charge Group and opens the search page in a window
        /// </summary>
        public Result InitView(string ChargeGroupCode, IRegisterTransaction currentTransaction)
        {
            var result = Result.Success;
            // Get the Charge Group
            ChargeGroup.Code = ChargeGroupCode;
            // Load is driven by the Code set just above; IsLoaded decides whether the popup opens
            // at all.
            result += this.ChargeGroup.Load();
            if (this.ChargeGroup.IsLoaded)
            {
                // The transaction and a fresh Charge component are registered only after the group
                // loads, so a failed load leaves them out.
                CompList.Add(currentTransaction, _complist_RegisterTransaction);

                CompList.Add("Welririx.Cashiering.Charge", _complist_Charge);

                CurrentPage = _page_Search;
                // Opens at a fixed size of 600 by 336.
                result += this.OpenWindow(this.PagePath + _page_Search, 600, 336);
            }
            else
            {
                // On failure an error result with code -1 is returned and the applet is closed
                // instead of shown.
                result += new Result(-1, ResultSeverity.Error, "Charge Group could not be loaded.");
                result += CloseApplet(false);
            }
            return result;
        }

        public Result InitView(ICharge chargeToEdit, IRegisterTransaction currentTransaction)
        {
            var result = Result.Success;

            // Edit path: the supplied charge itself becomes the Charge component, and the search
            // page is skipped.
            CompList.Add(currentTransaction, _complist_RegisterTransaction);
            CompList.Add(chargeToEdit, _complist_Charge);

            CurrentPage = _page_Values;
            result += this.OpenWindow(this.PagePath + _page_Values, 600, 336);

            return result;
        }

        // Life Cycle Methods //

        protected override Result InitialLoad()
        {
            var result = Result.Success;

            result += base.InitialLoad();
            // CurrentPage is read from state, so this branch reflects whichever page InitView,
            // OnClickNext or OnClickPrevious last chose.
            if (CurrentPage == _page_Values)
            {
                // ID/Title Box
                var titleEB = this.FindControl<EditBox>(_control_idTitle);
                // The label changes only when the setup's title has non-whitespace text; otherwise
                // the control keeps its own label.
                if (this.Charge.ChargeSetup.TitleText.Trim() != string.Empty) { titleEB.LabelText = this.Charge.ChargeSetup.TitleText; }

                // Quantity Box
                var quantityEB = this.FindControl<EditBox>(_control_Quantity);
                // For setups not sold by quantity, the quantity is forced to 1 and the box is
                // locked, so totals use a single unit.
                if (!this.Charge.ChargeSetup.IsSoldByQuantity)
                {
                    this.Charge.Quantity = 1;
                    quantityEB.Enabled = false;
                }

                // Value Navigation Bar Values
                var navigationBar = this.FindControl<NavigationBar>("nbChargeValues");
                // The query is deferred, so each FirstOrDefault below scans the bar's current
                // items, after the earlier removals.
                var items = navigationBar.Items.Cast<UI.Web.Controls.Button>();
                // A key above 1 marks a stored charge, so only Save remains; adding is left for
                // new charges.
                if (this.Charge.ChargeKey > 1)
                    // We're editing an existing charge
                {
                    navigationBar.Items.Remove(items.FirstOrDefault(x => x.ID == "btnPrevious"));
                    navigationBar.Items.Remove(items.FirstOrDefault(x => x.ID == "btnAdd"));
                    navigationBar.Items.Remove(items.FirstOrDefault(x => x.ID == "btnAddClose"));
                }
                else if (this.Charge.ChargeSetup.IsDisplayExternal)
                    // We're adding an external display charge
                {
                    // External display charges keep AddClose but lose Add and Save.
                    navigationBar.Items.Remove(items.FirstOrDefault(x => x.ID == "btnPrevious"));
                    navigationBar.Items.Remove(items.FirstOrDefault(x => x.ID == "btnAdd"));
                    navigationBar.Items.Remove(items.FirstOrDefault(x => x.ID == "btnSave"));
                }
                else
                    // We're adding a standard charge
                {
                    // New standard charges keep Previous, Add and AddClose.
                    navigationBar.Items.Remove(items.FirstOrDefault(x => x.ID == "btnSave"));
                }
            }
            else if (CurrentPage == _page_Search)
            {
                var grid = this.FindControl<Grid>(_control_SearchGrid);
                // Perform the Search
                result += this.PerformSearch();
                // Update the grid
                grid.AddData(this.ChargeSetupCollection);
                // Preselecting by ChargeType lets a user who comes back with Previous see the type
                // chosen before.
                if (this.Charge.ChargeSetup.IsLoaded) // If we're editing, select the current ChargeType
                    grid.State.SelectRowByKey(this.Charge.ChargeSetup.ChargeType, true);
            }

            return result;
        }

        protected override Result SetDefaultValues()
        {
            var result = Result.Success;

            // The base result replaces the initial Success rather than being combined with it.
            result = base.SetDefaultValues();

            // Set up the local components
            CompList.Add("Welririx.Cashiering.ChargeSetupCollection", _complist_ChargeSetupCollection);
            // Both components are registered by type name here, before any InitView call reads
            // them.
            CompList.Add("Welririx.Cashiering.ChargeGroup", _complist_ChargeGroup);

            return result;
        }

        protected override void CleanUpStateSettings()
        {
            // The page key is cleared before the base cleanup runs.
            this.ClearStateValue(_session_CurrentPage);
            base.CleanUpStateSettings();
        }

        public Result PerformSearch()
        {
            var result = Result.Success;

            var chargeSetupCollectionToExclude = new DBOperativeCollection();

            // A separate collection loads every setup in the group only to find which types must
            // be hidden; the grid collection is loaded last with the combined conditions.
            var ChargeSetupCollectionToCheck =
                ServerApplication.NewComponent("Welririx.Cashiering.ChargeSetupCollection", this.CurrentUser) as
                IChargeSetupCollection;

            var chargeGroupFilter = new DBOperativeCollection();
            chargeGroupFilter.Add(new IDOperativeByCommonID("Cashiering", "ChargeSetup.ChargeGroup.Code",
                ComparisonOperator.EqualTo,
                this.ChargeGroup.Code));

            result += ChargeSetupCollectionToCheck.Load(chargeGroupFilter);

            foreach (IChargeSetup chargeType in ChargeSetupCollectionToCheck)
            {
                // A type is hidden when it is not effective or the user lacks its access id.
                // Example: group types A (effective, allowed) and B (not effective) yield one
                // NotEqualTo condition for B, so B is left out.
                if (!chargeType.IsEffective || (this.CurrentUser.HasAccess(chargeType.AccessID) == false))
                {
                    chargeSetupCollectionToExclude.Add(new IDOperativeByCommonID("Cashiering",
                        "ChargeSetup.ChargeType",
                        ComparisonOperator.NotEqualTo,
                        chargeType.ChargeType));
                }
            }

            // Alongside the per-type exclusions go the group condition, three prefix exclusions on
            // the type, and a condition that IsDisplayExternal equals "N".
            chargeSetupCollectionToExclude.Add(new IDOperativeByCommonID("Cashiering",
                "ChargeSetup.ChargeGroup.Code",
                ComparisonOperator.EqualTo,
                this.ChargeGroup.Code));
            chargeSetupCollectionToExclude.Add(new IDOperativeByCommonID("Cashiering",
                "ChargeSetup.ChargeType",
                ComparisonOperator.NotStartsWith,
                "CDR.%"));
            chargeSetupCollectionToExclude.Add(new IDOperativeByCommonID("Cashiering",
                "ChargeSetup.ChargeType",
                ComparisonOperator.NotStartsWith,
                "Billing.%"));
            chargeSetupCollectionToExclude.Add(new IDOperativeByCommonID("Cashiering",
                "ChargeSetup.ChargeType",
                ComparisonOperator.NotStartsWith,
                "EscrowAccount%"));
            chargeSetupCollectionToExclude.Add(new IDOperativeByCommonID("Cashiering",
                "ChargeSetup.IsDisplayExternal",
                ComparisonOperator.EqualTo,
                "N"));
            // Loads the grid's collection with the conditions; this is the collection InitialLoad
            // feeds to the grid.
            result += ChargeSetupCollection.Load(chargeSetupCollectionToExclude);

            return result;
        }

        /// <summary>
        /// A child search applet calls this after it adds charges; the register refreshes its page.
        /// </summary>
        public Result UpdatePageControls()
        {
            return CallParentDelegate("UpdatePageControls");
        }

        public Result ReturnFromCustomSearch(params object[] args)
        {
            Result result = Result.Success;

            // The args are not read; the parent is asked to refresh its charges grid, and that
            // result replaces the initial Success.
            result = CallParentDelegate("RefreshChargesGrid");

            return result;
        }

        public void CalculateChargeAmount()
        {
            // Details are refreshed first so the text matches the current setup and ChargeID.
            this.Charge.ChargeDetails = GetChargeDetails();
            // TaxRate is cast to decimal so the money stays in decimal arithmetic.
            // Example: unit price 12.50 × quantity 3 = 37.50, at a rate of 0.08 the tax is 3.00,
            // and the total is 40.50. TaxRate is therefore a fraction, not a percent.
            this.Charge.Subtotal = (this.Charge.UnitPrice * this.Charge.Quantity);
            // Decimal.Round with two places uses banker's rounding, so a tax of 0.125 becomes 0.12
            // and 0.135 becomes 0.14.
            this.Charge.Tax = Decimal.Round(this.Charge.Subtotal * (decimal)this.Charge.TaxRate, 2);
            this.Charge.Total = this.Charge.Subtotal + this.Charge.Tax;
        }

        public Result OnClickAdd()
        {
            this.Charge.ChargeDetails = GetChargeDetails();
            // The charge is added to the transaction first; the parent is notified only if that
            // succeeds.
            var result = this.RegisterTransaction.AddCharge(this.Charge);
            if (result.IsSuccess)
            {
                result += this.CallParentDelegate("UpdatePageControls");
            }
            // Checked again so a failed parent refresh also stops the reset below.
            if (result.IsSuccess)
            {
                // The setup is kept before Charge is replaced, so the new blank charge is prepared
                // from the same setup and the user can add another of that type.
                var tempChargeSetup = this.Charge.ChargeSetup;
                this.Charge = ServerApplication.NewComponent<ICharge>();
                // Re-registered so later requests get the new charge from CompList, not the one
                // already added.
                CompList.Add(this.Charge, _complist_Charge);
                ICharge tempCharge = this.Charge;
                result += this.Charge.ConvertExternalChargetoCharge(ref tempCharge, tempChargeSetup);
            }
            return result;
        }

        public Result OnClickAddClose()
        {
            var result = OnClickAdd();
            if (result.IsSuccess)
            {
                // The popup closes only after a successful add.
                result += DefaultCloseRule();
            }
            return result;
        }

        public Result OnClickSave()
        {
            this.Charge.ChargeDetails = GetChargeDetails();
            // Save updates the stored charge in place instead of adding it to the transaction.
            var result = this.Charge.Update();
            if (result.IsSuccess)
            {
                result += this.CallParentDelegate("UpdatePageControls");
            }
            if (result.IsSuccess)
            {
                result += DefaultCloseRule();
            }
            return result;
        }

        private string GetChargeDetails()
        {
            // Example: description "Parking" with ChargeID "A12" gives "Parking - A12"; a blank or
            // whitespace ChargeID gives just "Parking". The test trims the ID but the untrimmed ID
            // is appended.
            return string.Format("{0}{1}",
                this.Charge.ChargeSetup.Description,
                !string.IsNullOrEmpty(this.Charge.ChargeID.Trim())
                ? " - " + this.Charge.ChargeID
                : string.Empty);
        }

        public Result OnClickNext(params object[] args)
        {
            Result result = Result.Success;
            // The selection comes from the posted grid state, not from the collection.
            var state = GetControlValueContaining(_control_SearchGrid) as GridState;
            if (state.SelectedKey != null)
            {
                // Choosing a different type clears the charge so values from the old type are not
                // carried over; picking the same type again keeps them.
                if (this.Charge.ChargeSetup.ChargeType != (state.SelectedKey).ToString())
                {
                    this.Charge.Clear();
                }

                this.Charge.ChargeSetup.ChargeType = (state.SelectedKey).ToString();
                result += this.Charge.ChargeSetup.LoadByKey();

                // Setups with a search detail key above 1 hand off to a child search applet, which
                // calls ReturnFromCustomSearch when done; others go straight to the values page.
                if (this.Charge.ChargeSetup.SearchDetail.CashieringDetailTypeKey > 1)
                {
                    result += CallChildApplet("Welririx.Cashiering.GenericChargeSearchApplet",
                    new UI.Web.Events.EventDelegate(ReturnFromCustomSearch),
                        this.Charge.ChargeSetup,
                        this.RegisterTransaction);
                }
                else
                {
                    var tempCharge = this.Charge;
                    // The charge is prepared from its newly loaded setup before the values page
                    // opens.
                    result += this.Charge.ConvertExternalChargetoCharge(ref tempCharge, tempCharge.ChargeSetup);
                    this.CurrentPage = _page_Values;
                    result += SetViewPage(this.PagePath + _page_Values);
                }
            }
            else
                result += OpenMessageBox(LoadLocalString(_err_SelectChargeType));

            return result;
        }

        public Result OnClickPrevious(params object[] args)
        {
            Result result = Result.Success;
            // CurrentPage is set before switching pages so InitialLoad runs the search branch.
            this.CurrentPage = _page_Search;
            result += this.SetViewPage(this.PagePath + _page_Search);

            return result;
        }
        #endregion Private Stuff
    }
}
