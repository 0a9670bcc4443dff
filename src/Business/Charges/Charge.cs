// Charges of a register transaction, their internal (back office) links and collections.
using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Cashiering
{
    public class Charge : Component, ICharge
    {
        /// <summary>
        /// Charge types by which LoadSetup finds the setups of escrow deposits and donations.
        /// ChargeSetup.LoadByKey looks a setup up by ChargeType when one is set.
        /// </summary>
        private const string _ESCROW_CHARGETYPE = "EscrowAccount";
        private const string _DONATION_CHARGETYPE = "Billing.Donation";
        /// <summary>The viewer of the parent record of each internal charge type, opened by the charge's Detail.</summary>
        private static readonly Dictionary<string, string> _parentViewers = new Dictionary<string, string>
        {
            { "Billing.Account", "Welririx.Billing.AccountInformationViewerApplet" },
            { "CDR.Building", "Welririx.CDR.Building.BldgApplicationViewerApplet" },
            { "CDR.Case", "Welririx.CDR.CodeEnforcement.CaseViewerApplet" },
            { "CDR.License", "Welririx.CDR.BusinessLicense.LicApplicationViewerApplet" },
            { "CDR.Planning", "Welririx.CDR.Planning.PlanApplicationViewerApplet" },
            { "CDR.Project", "Welririx.CDR.Project.ProjApplicationViewerApplet" },
            { "CDR.Trade", "Welririx.CDR.TradeLicense.TradeLicenseViewerApplet" },
            { "CDR.Use", "Welririx.CDR.Use.UseApplicationViewerApplet" }
        };
        /// <summary>
        /// Backing field of SelectedCharges, the charges already on the transaction. CopyFrom and
        /// ConvertDonations hand the same collection object on to other charges, so they share one
        /// list.
        /// </summary>
        private IChargeCollection _selectedCharges;
        /// <summary>
        /// Cache of ChargeContacts, built on first read. Clear, CopyFrom and GetEscrowCharges set
        /// it back to null, so the next read rebuilds it from the current ChargeKey and escrow
        /// account.
        /// </summary>
        private IChargeContactLinkCollection _chargeContacts;

        /// <summary>
        /// Search_Name, Search_BillNumber, Search_ApplicationNumber, Search_GroupName and
        /// Search_Location are not set here. InitializeSearchComponents gives them the same
        /// default.
        /// </summary>
        public Charge()
        {
            ChargeDetails = NullDefault.StringDefault;
            ChargeID = NullDefault.StringDefault;
            Detail = NullDefault.StringDefault;
            Status = NullDefault.StringDefault;
            Product = NullDefault.StringDefault;
            Search_AccountNumber = NullDefault.StringDefault;
            Search_LocationType = NullDefault.StringDefault;
        }

        public int ChargeKey { get; set; }
        public decimal Subtotal { get; set; }
        public decimal Tax { get; set; }
        public decimal Total { get; set; }
        public double TaxRate { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal PaymentAmount { get; set; }
        public string ChargeDetails { get; set; }
        public string ChargeID { get; set; }
        public string Detail { get; set; }
        public string Status { get; set; }
        public string Product { get; set; }
        public int ParentKey { get; set; }
        public int BackOfficeRecordKey { get; set; }
        public short TenderType { get; set; }
        public bool IsSelectedForPayment { get; set; }
        public DateTime ChargedDateTime { get; set; }
        public int PaymentOrder { get; set; }
        /// <summary>
        /// These related components are read and written through the base class's GetRelated and
        /// SetRelated under these names, not held in fields of this class.
        /// </summary>
        public IChargeSetup ChargeSetup { get { return GetRelated<IChargeSetup>("ChargeSetup"); } set { SetRelated("ChargeSetup", value); } }
        public IExternalCharge ExternalCharge { get { return GetRelated<IExternalCharge>("ExternalCharge"); } set { SetRelated("ExternalCharge", value); } }
        public IInternalCharge InternalCharge { get { return GetRelated<IInternalCharge>("InternalCharge"); } set { SetRelated("InternalCharge", value); } }

        public IChargeCollection SelectedCharges
        {
            // Created empty on first read, with this charge's UserInfo, so Found and
            // ConvertDonations can use it without a null check. Setting null makes the next read
            // create a fresh empty list.
            get
            {
                if (_selectedCharges == null)
                {
                    _selectedCharges = new ChargeCollection();
                    _selectedCharges.UserInfo = UserInfo;
                }
                return _selectedCharges;
            }
            set { _selectedCharges = value; }
        }

        /// <summary>The stored contact links of the charge, and the holder of its escrow account.</summary>
        public IChargeContactLinkCollection ChargeContacts
        {
            get
            {
                if (_chargeContacts == null)
                {
                    ChargeContactLinkCollection links = new ChargeContactLinkCollection();
                    links.UserInfo = UserInfo;
                    // A key above 1 is treated as a stored charge. A new charge has no stored
                    // links to load and gets only the escrow holder, if there is one.
                    if (ChargeKey > 1)
                    {
                        links.LoadByCharge(ChargeKey);
                    }
                    // Each step of the chain is checked because any of them can be missing. The
                    // holder is added only when both the escrow account and its contact have keys
                    // above 1.
                    if (InternalCharge != null && InternalCharge.EscrowAccount != null && InternalCharge.EscrowAccount.EscrowAccountKey > 1
                        && InternalCharge.EscrowAccount.AccountHolder != null && InternalCharge.EscrowAccount.AccountHolder.ContactKey > 1)
                    {
                        // The new link is not written here. It exists only in this cached
                        // collection.
                        IChargeContactLink link = ServerApplication.NewComponent<IChargeContactLink>(UserInfo);
                        link.Contact = InternalCharge.EscrowAccount.AccountHolder;
                        // AddUnique skips the holder when a loaded link already points at the same
                        // ContactKey, so the holder appears once.
                        links.AddUnique(link);
                    }
                    _chargeContacts = links;
                }
                return _chargeContacts;
            }
        }

        /// <summary>
        /// Search criteria read by SearchInternalCharges, Has and AtAddress. An empty value sets no
        /// filter on that field.
        /// </summary>
        [NotStored]
        public string Search_AccountNumber { get; set; }
        [NotStored]
        public bool Search_INC_SpecificBillingCharges { get; set; }
        /// <summary>
        /// Parcel or Property picks which ID of the address AtAddress compares with
        /// Search_Location. Any other value turns that test off.
        /// </summary>
        [NotStored]
        public string Search_LocationType { get; set; }
        /// <summary>
        /// ALL passes both the Billing and the CDR test. ACCOUNT passes the Billing test. Any other
        /// family passes only a CDR fee whose type, upper-cased, is CDR. followed by the family
        /// name.
        /// </summary>
        [NotStored]
        public ProductFamily Search_Family { get; set; }
        [NotStored]
        public string Search_Name { get; set; }
        [NotStored]
        public string Search_BillNumber { get; set; }
        [NotStored]
        public string Search_ApplicationNumber { get; set; }
        [NotStored]
        public string Search_GroupName { get; set; }
        /// <summary>The parcel or property ID typed, by Search_LocationType.</summary>
        [NotStored]
        public string Search_Location { get; set; }

        /// <summary>Makes the charge one of the setup: price, tax rate, tenders and description, quantity 1, totals worked out.</summary>
        public Result ConvertExternalChargetoCharge(ref ICharge charge, IChargeSetup setup)
        {
            Result res = Result.Success;
            // Without a setup nothing is made, and charge is left as passed.
            if (setup == null)
            {
                return new Result(-1, ResultSeverity.Error, "No charge setup to convert.");
            }
            // The method works on the charge passed by reference, not on this instance. A null
            // charge is replaced by a new component, which the caller gets back.
            if (charge == null)
            {
                charge = ServerApplication.NewComponent<ICharge>(UserInfo);
            }
            charge.ChargeSetup = setup;
            charge.Quantity = 1;
            // The price is read through GetProperty and converted with Convert.ToDecimal, which
            // turns a null value into 0.
            charge.UnitPrice = Convert.ToDecimal(setup.GetProperty("UnitPrice"));
            charge.TenderType = setup.TenderAllowed;
            charge.ChargeDetails = setup.Description;
            charge.ChargedDateTime = ServerApplication.GetDateNow();
            // A setup that is not taxable keeps a rate of 0, so Tax becomes 0 and Total equals
            // Subtotal.
            charge.TaxRate = 0;
            if (setup.IsTaxable)
            {
                // A setup's own rate above 0 wins. A rate of 0 or less falls back to the
                // cashiering rate.
                if (setup.NonStandardTaxRate > 0)
                {
                    charge.TaxRate = setup.NonStandardTaxRate;
                }
                else
                {
                    // Loaded fresh on each call by the fixed key 1000. The load's result is added
                    // to res, and the rate is taken from the setup as it stands after the load.
                    ICashieringSetup cashieringSetup = ServerApplication.NewComponent<ICashieringSetup>(UserInfo);
                    cashieringSetup.CashieringSetupKey = 1000;
                    res += cashieringSetup.LoadByKey();
                    charge.TaxRate = cashieringSetup.TaxRate;
                }
            }
            // Quantity is 1 here, so Subtotal equals UnitPrice. Example: 19.99 at a rate of 0.0825
            // gives a tax of 1.649175, rounded to 1.65, and a total of 21.64.
            charge.Subtotal = charge.UnitPrice * (decimal)charge.Quantity;
            // The double rate is converted to decimal before multiplying. Decimal.Round uses
            // banker's rounding by default, so a tax of exactly 0.125 becomes 0.12, not 0.13.
            charge.Tax = Decimal.Round((decimal)charge.TaxRate * charge.Subtotal, 2);
            charge.Total = Decimal.Round(charge.Subtotal + charge.Tax, 2);
            return res;
        }

        public Result CopyFrom(ICharge source)
        {
            Result res = Result.Success;
            res += base.CopyFrom(source);
            // After the base copy, this charge shares the source's selected list object. The
            // contact cache is dropped so it is rebuilt for the copied ChargeKey and escrow
            // account.
            if (source != null)
            {
                _selectedCharges = source.SelectedCharges;
                _chargeContacts = null;
            }
            return res;
        }

        public override Result Clear()
        {
            Result res = Result.Success;
            res += base.Clear();
            // Reset here so contacts of the old charge are not served after a clear. This method
            // does not touch SelectedCharges.
            _chargeContacts = null;
            return res;
        }

        /// <summary>Writes the charge, after its back office link when it has one.</summary>
        public override Result Update()
        {
            Result res = Result.Success;
            // The as-cast gives null for an IInternalCharge of another class, and such a link is
            // not written.
            InternalCharge internalCharge = InternalCharge as InternalCharge;
            // The internal charge is written first, and only when it points at a back office
            // record. The charge itself is written only when every step so far succeeded, so a
            // failed link write leaves the charge unsaved.
            if (internalCharge != null && internalCharge.HasLinks)
            {
                res += internalCharge.Update();
            }
            if (res.IsSuccess)
            {
                res += base.Update();
            }
            return res;
        }

        public Result InitializeSearchComponents()
        {
            // Resets every search criterion, including those the constructor leaves unset, so each
            // filter of SearchInternalCharges starts off. This always returns success.
            Search_AccountNumber = NullDefault.StringDefault;
            Search_INC_SpecificBillingCharges = false;
            Search_LocationType = NullDefault.StringDefault;
            // ALL sets no family filter.
            Search_Family = ProductFamily.ALL;
            Search_Name = Search_BillNumber = Search_ApplicationNumber = Search_GroupName = Search_Location = NullDefault.StringDefault;
            return Result.Success;
        }

        /// <summary>Loads the charge setup of that charge type; an error when there is none.</summary>
        private Result LoadSetup(string chargeType, out IChargeSetup setup)
        {
            // The setup is returned through out even when it is not loaded, so callers test
            // IsLoaded. In that case the load's own result is replaced by an error naming the
            // type.
            setup = ServerApplication.NewComponent<IChargeSetup>(UserInfo);
            // Setting ChargeType makes ChargeSetup.LoadByKey look the setup up by type.
            setup.ChargeType = chargeType;
            Result res = setup.LoadByKey();
            return setup.IsLoaded ? res : new Result(-1, ResultSeverity.Error, "No charge setup " + chargeType + ".");
        }

        /// <summary>Makes this a deposit charge into the escrow account of that key (no amount yet).</summary>
        public Result GetEscrowCharges(int escrowAccountKey)
        {
            Result res = Result.Success;
            Welririx.Resources.IEscrowAccount account = ServerApplication.NewComponent<Welririx.Resources.IEscrowAccount>(UserInfo);
            account.EscrowAccountKey = escrowAccountKey;
            res += account.LoadByKey();
            // An account that does not load ends the call with an error before this charge is
            // changed.
            if (!account.IsLoaded)
            {
                return new Result(-1, ResultSeverity.Error, "Escrow account not found.");
            }
            IChargeSetup setup;
            res += LoadSetup(_ESCROW_CHARGETYPE, out setup);
            // LoadSetup has already put an error into res, and it is returned with the charge
            // unchanged.
            if (!setup.IsLoaded)
            {
                return res;
            }
            // Converted in place: this is passed through a local and, not being null, comes back
            // as the same instance.
            ICharge self = this;
            res += ConvertExternalChargetoCharge(ref self, setup);
            // Linking the account makes HasLinks true when its key is above 1, so Update writes
            // the internal charge before the charge.
            InternalCharge.EscrowAccount = account;
            ParentKey = escrowAccountKey;
            BackOfficeRecordKey = escrowAccountKey;
            // The details read as the setup description, a dash, then the account number.
            ChargeDetails = setup.Description + " - " + account.AccountNumber;
            Detail = "Welririx.Resources.Escrow.EscrowInformationViewerApplet";
            // The amounts the conversion worked out are cleared. No deposit amount is set here.
            UnitPrice = 0;
            Subtotal = 0;
            Tax = 0;
            Total = 0;
            // The escrow holder may have changed, so the contact cache is dropped. The next read
            // of ChargeContacts then adds the new holder.
            _chargeContacts = null;
            return res;
        }

        /// <summary>A new donation charge for the Billing account of that key (no amount yet).</summary>
        public Result ConvertDonations(int accountKey, ref ICharge charge)
        {
            Result res = Result.Success;
            Welririx.Billing.IAccount account = ServerApplication.NewComponent<Welririx.Billing.IAccount>(UserInfo);
            account.AccountKey = accountKey;
            res += account.LoadByKey();
            if (!account.IsLoaded)
            {
                return new Result(-1, ResultSeverity.Error, "Billing account not found.");
            }
            IChargeSetup setup;
            res += LoadSetup(_DONATION_CHARGETYPE, out setup);
            if (!setup.IsLoaded)
            {
                return res;
            }
            // Any charge the caller passed is dropped, so the conversion always creates a new one.
            // This instance is not changed, except that SelectedCharges is created if it was null.
            charge = null;
            res += ConvertExternalChargetoCharge(ref charge, setup);
            charge.InternalCharge.Account = account;
            // The new charge shares this charge's selected list, so duplicate checks and totals
            // see the same transaction.
            charge.SelectedCharges = SelectedCharges;
            charge.ParentKey = accountKey;
            charge.BackOfficeRecordKey = accountKey;
            charge.Product = "Donation";
            charge.ChargeDetails = setup.Description + " - " + account.Number;
            charge.Detail = "Welririx.Billing.AccountInformationViewerApplet";
            charge.UnitPrice = 0;
            charge.Subtotal = 0;
            charge.Tax = 0;
            charge.Total = 0;
            return res;
        }

        /// <summary>Readies the charge as a template for new external charges.</summary>
        public Result SetupExternalCharge()
        {
            Result res = Result.Success;
            // The selected list is saved and put back, so the template keeps the transaction's
            // charges whatever Clear does to the field.
            IChargeCollection selected = _selectedCharges;
            res += Clear();
            _selectedCharges = selected;
            // Only quantity, date and search criteria are set. No setup or price is chosen here.
            Quantity = 1;
            ChargedDateTime = ServerApplication.GetDateNow();
            res += InitializeSearchComponents();
            return res;
        }

        /// <summary>The open Billing line items and unpaid CDR fees of the family that meet every filled criterion, less those already selected; each is stored, as the charge viewer reloads it by key.</summary>
        public Result SearchInternalCharges(Dictionary<string, string> addressKeyValues, ref IChargeCollection results)
        {
            Result res = Result.Success;
            // results must not be null. It is emptied first, so the call replaces an earlier
            // result instead of adding to it.
            res += results.Clear();
            // Billing line items need an effective Billing.Account setup. Without one, the Billing
            // part is skipped and only CDR fees can be found.
            IChargeSetup setup = FindSetup("Billing.Account");
            // Application number and group name are CDR criteria, so typing either leaves Billing
            // out. These fields are read with Length and must be set first, as
            // InitializeSearchComponents does.
            if (setup != null && (Search_Family == ProductFamily.ALL || Search_Family == ProductFamily.ACCOUNT)
                && Search_ApplicationNumber.Length == 0 && Search_GroupName.Length == 0)
            {
                Welririx.Billing.BillLineItemCollection items = new Welririx.Billing.BillLineItemCollection();
                items.Load();
                foreach (Welririx.Billing.BillLineItem item in items)
                {
                    Welririx.Billing.Account account = (Welririx.Billing.Account)item.Bill.Account;
                    // Unpaid items only. The account number matches as a case-insensitive
                    // substring of the number or as exact equality with the legacy number. An
                    // empty criterion always passes Has.
                    if (!item.IsPaid && Has(account.Name, Search_Name) && Has(item.Bill.BillNumber, Search_BillNumber)
                        && (Has(account.Number, Search_AccountNumber) || account.LegacyAccountNumber == Search_AccountNumber) && AtAddress(account.Address, addressKeyValues))
                    {
                        // The ID is the account number, and the details join the bill number and
                        // the item description. The parent key is the account and the record key
                        // the line item; IsDuplicateCharge compares both.
                        ICharge c = Found(setup, item.Amount, account.Number, item.Bill.BillNumber + " " + item.Description, account.AccountKey, item.BillLineItemKey);
                        if (c != null)
                        {
                            c.InternalCharge.Account = account;
                            c.InternalCharge.Bill = item.Bill;
                            // Each charge is stored before it is added. A null from Found, meaning
                            // a duplicate of a selected charge, is neither stored nor listed.
                            res += c.Update();
                            res += results.Add(c);
                        }
                    }
                }
            }
            // Fees are loaded whatever the family filter. The type test below decides for each
            // fee.
            Welririx.CDR.ApplicationFeeCollection fees = new Welririx.CDR.ApplicationFeeCollection();
            fees.Load();
            foreach (Welririx.CDR.ApplicationFee fee in fees)
            {
                Welririx.CDR.Application app = (Welririx.CDR.Application)fee.Application;
                // CodeEnforcement maps to CDR.Case and TradeLicense to CDR.Trade. Other families
                // use their enum name, so a family named Building gives CDR.Building, which
                // matches Search_Family BUILDING as CDR.BUILDING.
                string type = "CDR." + (app.CDRProductFamily == Welririx.CDR.CDRProductFamily.CodeEnforcement ? "Case" : app.CDRProductFamily == Welririx.CDR.CDRProductFamily.TradeLicense ? "Trade" : app.CDRProductFamily.ToString());
                setup = FindSetup(type);
                // Account and bill numbers are Billing criteria, so typing either excludes every
                // fee. A fee whose type has no effective setup is skipped.
                if (setup != null && !fee.IsPaid && (Search_Family == ProductFamily.ALL || type.ToUpper() == "CDR." + Search_Family)
                    && Search_AccountNumber.Length == 0 && Search_BillNumber.Length == 0 && Has(app.ApplicantName, Search_Name)
                    && Has(app.ApplicationNumber, Search_ApplicationNumber) && Has(app.ApplicationGroup.ApplicationGroupName, Search_GroupName) && AtAddress(app.Address, addressKeyValues))
                {
                    // The parent key is the family application key and the record key the fee key.
                    ICharge c = Found(setup, fee.Amount, app.ApplicationNumber, app.ApplicationNumber + " " + fee.Description, app.CDRProductFamilyApplicationKey, fee.ApplicationFeeKey);
                    if (c != null)
                    {
                        c.InternalCharge.Application = app;
                        res += c.Update();
                        res += results.Add(c);
                    }
                }
            }
            return res;
        }

        private IChargeSetup FindSetup(string chargeType)
        {
            // Unlike LoadSetup, this gives null rather than an error for a type with no setup, and
            // also for a setup that is not effective. The load's result is ignored.
            IChargeSetup setup = ServerApplication.NewComponent<IChargeSetup>(UserInfo);
            setup.ChargeType = chargeType;
            setup.LoadByKey();
            return setup.IsLoaded && setup.IsEffective ? setup : null;
        }

        private static bool Has(string value, string part)
        {
            // An empty criterion matches anything. Otherwise the trimmed criterion must appear
            // anywhere in the value, ignoring case, with a null value counted as empty. Example:
            // Has of Oak Street and " oak " is true, and a criterion of spaces only trims to empty
            // and matches all.
            return string.IsNullOrEmpty(part) || (value ?? "").IndexOf(part.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>True when the address meets each address criterion and, for a parcel or property search, is on that parcel or property.</summary>
        private bool AtAddress(Welririx.Property.IAddress address, Dictionary<string, string> criteria)
        {
            // Each key names an address property read through GetProperty, and its text must start
            // with the given value, ignoring case. Example: key City with value spr passes
            // Springfield. The first miss returns false, and a null dictionary sets no criteria.
            foreach (KeyValuePair<string, string> c in criteria ?? new Dictionary<string, string>())
            {
                if (!Converter.CastToString(address.GetProperty(c.Key)).StartsWith(c.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            // Only Parcel and Property set a location test. Any other type, or a null ID, passes,
            // and a null Search_Location counts as empty and so matches any ID.
            string location = Search_LocationType == "Parcel" ? address.PropertyInformation.Parcel.ParcelID
                : Search_LocationType == "Property" ? address.PropertyInformation.PropertyID : null;
            return location == null || location.StartsWith(Search_Location ?? "", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A charge of the setup for the back office record, naming the viewer of its parent, selected as its row starts; null when already on the transaction.</summary>
        private ICharge Found(IChargeSetup setup, decimal amount, string id, string details, int parentKey, int recordKey)
        {
            ICharge c = null;
            // A new charge is made from the setup. The back office amount then replaces the
            // computed price and totals, and Tax is set to 0 even for a taxable setup.
            ConvertExternalChargetoCharge(ref c, setup);
            c.UnitPrice = c.Subtotal = c.Total = amount;
            c.Tax = 0;
            c.ChargeID = id;
            c.ChargeDetails = details;
            c.Product = setup.ChargeType;
            // Every charge type passed here must have an entry in _parentViewers, or the indexer
            // throws KeyNotFoundException.
            c.Detail = _parentViewers[setup.ChargeType];
            c.ParentKey = parentKey;
            c.BackOfficeRecordKey = recordKey;
            // Found charges start selected, so CalculateSelectedChargeTotal counts them.
            c.IsSelectedForPayment = true;
            // The charge is checked against the transaction's selected charges. A duplicate
            // returns null, and the caller skips it.
            return SelectedCharges.IsDuplicateCharge(c) ? null : c;
        }
    }

    public class InternalCharge : Component, IInternalCharge
    {
        public InternalCharge()
        {
            AccountNumber = NullDefault.StringDefault;
        }

        public int InternalChargeKey { get; set; }
        public string AccountNumber { get; set; }
        public Welririx.Billing.IAccount Account { get { return GetRelated<Welririx.Billing.IAccount>("Account"); } set { SetRelated("Account", value); } }
        public Welririx.Resources.IEscrowAccount EscrowAccount { get { return GetRelated<Welririx.Resources.IEscrowAccount>("EscrowAccount"); } set { SetRelated("EscrowAccount", value); } }
        public Welririx.CDR.IApplication Application { get { return GetRelated<Welririx.CDR.IApplication>("Application"); } set { SetRelated("Application", value); } }
        public Welririx.Billing.IBill Bill { get { return GetRelated<Welririx.Billing.IBill>("Bill"); } set { SetRelated("Bill", value); } }
        public Welririx.Billing.IAdjustment AdjustmentKey { get { return GetRelated<Welririx.Billing.IAdjustment>("AdjustmentKey"); } set { SetRelated("AdjustmentKey", value); } }
        public Welririx.Billing.IDepositAdjustment DepositAdjKey { get { return GetRelated<Welririx.Billing.IDepositAdjustment>("DepositAdjKey"); } set { SetRelated("DepositAdjKey", value); } }
        public Welririx.Billing.IOneoffCharge OneOffKey { get { return GetRelated<Welririx.Billing.IOneoffCharge>("OneOffKey"); } set { SetRelated("OneOffKey", value); } }

        /// <summary>True when it points at any back office record.</summary>
        internal bool HasLinks
        {
            get
            {
                // A key above 1 counts as a record, as does a non-empty account number. A related
                // component counts when its PrimaryKey converts to an int above 1; a missing
                // component passes null to the converter. Any single match is enough.
                return InternalChargeKey > 1 || AccountNumber.Length > 0
                    || Converter.CastToInt(Account == null ? null : Account.PrimaryKey) > 1
                    || Converter.CastToInt(EscrowAccount == null ? null : EscrowAccount.PrimaryKey) > 1
                    || Converter.CastToInt(Application == null ? null : Application.PrimaryKey) > 1
                    || Converter.CastToInt(Bill == null ? null : Bill.PrimaryKey) > 1
                    || Converter.CastToInt(AdjustmentKey == null ? null : AdjustmentKey.PrimaryKey) > 1
                    || Converter.CastToInt(DepositAdjKey == null ? null : DepositAdjKey.PrimaryKey) > 1
                    || Converter.CastToInt(OneOffKey == null ? null : OneOffKey.PrimaryKey) > 1;
            }
        }
    }

    public class ChargeCollection : ComponentCollection<Charge>, IChargeCollection
    {
        public Result Add(ICharge charge)
        {
            return base.Add(charge);
        }

        /// <summary>The same charge, or a charge of the same type for the same back office record.</summary>
        public bool IsDuplicateCharge(ICharge charge)
        {
            // Null is never a duplicate.
            if (charge == null)
            {
                return false;
            }
            foreach (ICharge c in this)
            {
                // Same instance, or the same stored key when the key is above 1. New charges,
                // whose keys are not above 1, are never matched by key.
                if (c == charge || (charge.ChargeKey > 1 && c.ChargeKey == charge.ChargeKey))
                {
                    return true;
                }
                // For a back office charge, both keys and the setup's charge type must all match.
                // Example: a selected Billing.Account charge with parent 12 and record 57 makes a
                // later hit on line item 57 of account 12 a duplicate, while a CDR charge with the
                // same keys is not.
                if ((charge.ParentKey > 1 || charge.BackOfficeRecordKey > 1) && c.ParentKey == charge.ParentKey
                    && c.BackOfficeRecordKey == charge.BackOfficeRecordKey && c.ChargeSetup.ChargeType == charge.ChargeSetup.ChargeType)
                {
                    return true;
                }
            }
            return false;
        }

        public Result GetChargeContacts(ref Welririx.Resources.IContactCollection contacts)
        {
            Result res = Result.Success;
            // A null collection is replaced by a new one. Otherwise contacts are added to what it
            // already holds.
            if (contacts == null)
            {
                contacts = ServerApplication.NewComponent<Welririx.Resources.IContactCollection>(UserInfo);
            }
            foreach (ICharge c in this)
            {
                // Reading ChargeContacts builds each charge's cache, loading stored links and
                // adding the escrow holder.
                foreach (IChargeContactLink link in c.ChargeContacts)
                {
                    // Contacts without a key above 1 are skipped. The rest are added through the
                    // contact collection's AddUnique.
                    if (link.Contact != null && link.Contact.ContactKey > 1)
                    {
                        res += contacts.AddUnique(link.Contact);
                    }
                }
            }
            return res;
        }

        public Result GetChargeContacts(out IChargeContactLinkCollection links)
        {
            Result res = Result.Success;
            // Always a fresh collection. Links from all charges are merged, one per contact key,
            // and every link without a contact is kept, since AddUnique cannot compare it.
            links = new ChargeContactLinkCollection();
            links.UserInfo = UserInfo;
            foreach (ICharge c in this)
            {
                foreach (IChargeContactLink link in c.ChargeContacts)
                {
                    res += links.AddUnique(link);
                }
            }
            return res;
        }

        public decimal CalculateSelectedChargeTotal()
        {
            // Sums Total, not PaymentAmount, of the selected charges. An empty list or no
            // selection gives 0. Example: totals of 10.75 selected, 5.00 not selected and 2.25
            // selected give 13.00.
            decimal total = 0;
            foreach (ICharge c in this)
            {
                if (c.IsSelectedForPayment)
                {
                    total += c.Total;
                }
            }
            return total;
        }
    }

    public class ChargeContactLink : Component, IChargeContactLink
    {
        public int ChargeContactLinkKey { get; set; }
        public int ChargeKey { get; set; }
        public bool IsRespAccountHolder { get; set; }
        public Welririx.Resources.IContact Contact { get { return GetRelated<Welririx.Resources.IContact>("Contact"); } set { SetRelated("Contact", value); } }
    }

    public class ChargeContactLinkCollection : ComponentCollection<ChargeContactLink>, IChargeContactLinkCollection
    {
        internal Result LoadByCharge(int chargeKey)
        {
            // Filters on the link's ChargeKey. Charge.ChargeContacts calls this only for keys
            // above 1.
            return LoadWhere(l => l.ChargeKey == chargeKey);
        }

        /// <summary>Adds the link unless one to the same contact is listed.</summary>
        public Result AddUnique(IChargeContactLink link)
        {
            // Matching is by ContactKey, and only when both contacts are set, so a link without a
            // contact is always added. A repeat returns success without adding.
            foreach (IChargeContactLink l in this)
            {
                if (l.Contact != null && link.Contact != null && l.Contact.ContactKey == link.Contact.ContactKey)
                {
                    return Result.Success;
                }
            }
            return base.Add(link);
        }
    }
}
