/*
 * Shows one external charge in a viewer window and links out to related records. SetDefaultValues
 * registers the charge, charge collection and contact collection by moniker. The three properties
 * fetch those components from CompList once and cache them. InitView loads the charge by the
 * caller's key, adds it to the collection, gathers its contacts and opens
 * ExternalChargeViewer.aspx. InitialLoad shows the billing account number under a license, and the
 * click-through handlers open account, escrow or application viewers from keys on the loaded
 * charge.
 */
using Welririx.Core;

namespace Welririx.Cashiering
{
    public class ExternalChargeViewerApplet: Welririx.UI.Web.ChildVisualApplet
    {
        //Monikers
        private const string sMonExternalCharge = "Welririx.Cashiering.Charge";
        private const string sMonExternalChargeCollection = "Welririx.Cashiering.ChargeCollection";
        private const string sMonContactCollection = "Welririx.Resources.ContactCollection";

        //Components
        private const string sExternalCharge = "Charge";
        private const string sExternalChargeCollection = "ChargeCollection";
        private const string sContactCollection = "ContactCollection";

        private ICharge _charge;
        private IChargeCollection _chargeCollection;
        private Welririx.Resources.IContactCollection _contactCollection;

        /// <summary>
        /// Resolved from CompList on first read and then held in _charge; a later replacement of
        /// the CompList entry is not seen unless the setter is used. The other two properties work
        /// the same way.
        /// </summary>
        public ICharge Charge {
            get { 
                if (_charge == null) {
                    _charge = this.CompList.GetByID(sExternalCharge) as ICharge;
                }
                return _charge; 
            }
            set { _charge = value; }
        }
        public IChargeCollection ChargeCollection {
            get { 
                if (_chargeCollection == null) {
                    _chargeCollection = this.CompList.GetByID(sExternalChargeCollection) as IChargeCollection;
                }
                return _chargeCollection; 
            }
            set { _chargeCollection = value; }
        }
        public Welririx.Resources.IContactCollection ContactCollection {
            get { 
                if (_contactCollection == null) {
                    _contactCollection = this.CompList.GetByID(sContactCollection) as Welririx.Resources.IContactCollection;
                }
                return _contactCollection; 
            }
            set { _contactCollection = value; }
        }
        public ExternalChargeViewerApplet() {
        }
        /// <summary>
        /// Only the key is taken from oCharge; the charge shown is this applet's own Charge, loaded
        /// fresh by that key.
        /// </summary>
        public Result InitView( ICharge oCharge )
        {
            Result result = Result.Success;

            Charge.ChargeKey = oCharge.ChargeKey;
            result += Charge.LoadByKey();

            // The loaded charge goes into the collection so GetChargeContacts can gather contacts
            // for it.
            result += ChargeCollection.Add(Charge);

            if (oCharge != null) {
                Welririx.Resources.IContactCollection _contacts = this.CompList.GetByID(sContactCollection) as Welririx.Resources.IContactCollection;
                if (_contacts != null) {
                    // _contacts is passed by ref, so the call may fill or replace it; the window
                    // opens only when the contact collection is found in CompList.
                    result += ChargeCollection.GetChargeContacts(ref _contacts);
                    result += this.OpenWindow(this.PagePath + "/Applets/ExternalCharges/ExternalChargeViewer.aspx", 650, 486);
                }
            }
            return result;
        }

        public override Result DefaultSaveRule() {
            Result result = Result.Success;
            // DefaultCloseRule runs whatever Update returned, and both results are combined.
            result += Charge.Update();
            result += DefaultCloseRule();
            return result;
        }

        protected override Result SetDefaultValues() {
            Result result = Result.Success;
            result += base.SetDefaultValues();
            // These Add calls take a moniker string plus an ID, where the other applets here pass
            // an instance made with NewComponent.
            this.CompList.Add(sMonExternalCharge, sExternalCharge);
            this.CompList.Add(sMonExternalChargeCollection, sExternalChargeCollection);
            this.CompList.Add(sMonContactCollection, sContactCollection);
            return result;
        }

        protected override void CleanUpStateSettings() {
            base.CleanUpStateSettings();
            // Drops every registered component after base cleanup; the cached property fields are
            // not touched.
            this.CompList.Clear();
        }

        protected override Result InitialLoad() {
            Result result = Result.Success;
            result += base.InitialLoad();

            ICharge _objcharge = this.CompList.GetByID(sExternalCharge) as ICharge;
            // Keys of 1 or less are treated as having no linked account, so nothing is loaded or
            // shown.
            if (_objcharge.InternalCharge.Account.AccountKey > 1) {
                // Either license is enough. The account is loaded, and if the combined result,
                // including base.InitialLoad, succeeds, its number goes into lblAccountNum and
                // ttAccount is made visible.
                if ((this.CurrentUser.HasLicense("Utility Billing")) ||
                    (this.CurrentUser.HasLicense("CDR Billing"))) {
                    Welririx.Billing.IAccount account = Welririx.Core.ServerApplication.NewComponent("Welririx.Billing.Account", this.CurrentUser) as Welririx.Billing.IAccount;
                    account.AccountKey = _objcharge.InternalCharge.Account.AccountKey;
                    result += account.LoadByKey();
                    if (result.IsSuccess) {
                        result += Page.AddCommand(new Welririx.UI.Web.Controls.CmdSetControlValue("lblAccountNum", account.Number));
                        result += Page.AddCommand(new Welririx.UI.Web.Controls.CmdSetTextTemplateVisibility("ttAccount", true));
                    }
                }
            }

            return result;
        }

        public Result onAcctClickThru() {
            Result result = Result.Success;

            ICharge _objcharge = this.CompList.GetByID(sExternalCharge) as ICharge;

            if (_objcharge.InternalCharge.Account.AccountKey > 1) {
                // The account key is passed to the account viewer, and no return delegate is
                // given.
                result += this.CallChildApplet("Welririx.Billing.AccountInformationViewerApplet", null, _objcharge.InternalCharge.Account.AccountKey);
            }
            return result;
        }
        
        public Result onAPClickThru() {
            Result result = Result.Success;

            ICharge _objcharge = this.CompList.GetByID(sExternalCharge) as ICharge;

            // An escrow-account charge with an escrow key above 1 opens the escrow viewer and
            // skips the application check. Otherwise an application key above 1 picks a viewer by
            // the application's product family.
            if (_objcharge.ChargeSetup.ChargeType == "EscrowAccount" && _objcharge.InternalCharge.EscrowAccount.EscrowAccountKey > 1)
            {
                result += this.CallChildApplet("Welririx.Resources.Escrow.EscrowInformationViewerApplet", null, _objcharge.InternalCharge.EscrowAccount.EscrowAccountKey);
            }
            else if (_objcharge.InternalCharge.Application.ApplicationKey > 1)
            {
                // The family is compared as an int, and each viewer gets the family-specific
                // application key, not ApplicationKey. A family not listed opens nothing.
                switch ((int)_objcharge.InternalCharge.Application.CDRProductFamily)
                {
                    case (int)Welririx.CDR.CDRProductFamily.Building:
                        result += this.CallChildApplet("Welririx.CDR.Building.BldgApplicationViewerApplet", null, _objcharge.InternalCharge.Application.CDRProductFamilyApplicationKey);
                        break;
                    case (int)Welririx.CDR.CDRProductFamily.License:
                        result += this.CallChildApplet("Welririx.CDR.BusinessLicense.LicApplicationViewerApplet", null, _objcharge.InternalCharge.Application.CDRProductFamilyApplicationKey);
                        break;
                    case (int)Welririx.CDR.CDRProductFamily.CodeEnforcement:
                        result += this.CallChildApplet("Welririx.CDR.CodeEnforcement.CaseViewerApplet", null, _objcharge.InternalCharge.Application.CDRProductFamilyApplicationKey);
                        break;
                    case (int)Welririx.CDR.CDRProductFamily.Planning:
                        result += this.CallChildApplet("Welririx.CDR.Planning.PlanApplicationViewerApplet", null, _objcharge.InternalCharge.Application.CDRProductFamilyApplicationKey);
                        break;
                    case (int)Welririx.CDR.CDRProductFamily.Project:
                        result += this.CallChildApplet("Welririx.CDR.Project.ProjApplicationViewerApplet", null, _objcharge.InternalCharge.Application.CDRProductFamilyApplicationKey);
                        break;
                    case (int)Welririx.CDR.CDRProductFamily.TradeLicense:
                        result += this.CallChildApplet("Welririx.CDR.TradeLicense.TradeLicenseViewerApplet", null, _objcharge.InternalCharge.Application.CDRProductFamilyApplicationKey);
                        break;
                    case (int)Welririx.CDR.CDRProductFamily.Use:
                        result += this.CallChildApplet("Welririx.CDR.Use.UseApplicationViewerApplet", null, _objcharge.InternalCharge.Application.CDRProductFamilyApplicationKey);
                        break;
                    default:
                        break;
                }
            }

            return result;
        }

        public Result OnClickParent(params object[] args) {
            Result result = Result.Success;

            ICharge _charge = this.CompList.GetByID(sExternalCharge) as ICharge;

            if (_charge.InternalCharge.Account.AccountKey > 1) {
                // The charge's Detail supplies the applet name, which is opened with the account
                // key when that key is above 1.
                result += this.CallChildApplet(_charge.Detail, null, _charge.InternalCharge.Account.AccountKey);
            }
            
            return result;
        }
    }
}
