// Stand-in for the Billing module's components that Cashiering calls, working on the store's data.
using System;
using Welririx.Billing.BillingCommon;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Resources;
using Welririx.Search;

namespace Welririx.Billing
{
    /// <summary>
    /// Billing entities built on Component, with keys, fields and related objects kept through
    /// GetRelated and SetRelated. Account.Load gets the matching accounts into a collection, takes
    /// the first one's key and reloads by that key, and clears itself on failure or when nothing
    /// matches. The alert collection keeps an account's alerts whose dates cover now, where a
    /// MinValue expiry means no end. The popup applets search by number prefix.
    /// </summary>
    public class Account : Component, IAccount
    {
        public int AccountKey { get; set; }
        public string Number { get; set; }
        public string LegacyAccountNumber { get; set; }
        public bool IsAcceptChecks { get; set; }
        public bool IsAllowCheckOverrides { get; set; }
        public string Name { get; set; }
        public Welririx.Property.IAddress Address { get { return GetRelated<Welririx.Property.IAddress>("Address"); } set { SetRelated("Address", value); } }

        public Result LoadByID()
        {
            return LoadBy("Number", Number);
        }

        public Result Load(DBOperativeCollection where)
        {
            ComponentCollection<Account> found = new ComponentCollection<Account>();
            Result res = found.Load(where);
            if (res.HasFailed || found.Count == 0)
            {
                Clear();
                return res;
            }
            PrimaryKey = ((Account)found[0]).AccountKey;
            return LoadByKey();
        }
    }

    public class BillType : Component, IBillType
    {
        public int BillTypeKey { get; set; }
        public string Code { get; set; }
        public PaymentApplicationRule PaymentApplicationRule { get; set; }
        string IBillType.BillType { get { return Code; } }
    }

    public class Bill : Component, IBill
    {
        public int BillKey { get; set; }
        public string BillNumber { get; set; }
        public IAccount Account { get { return GetRelated<IAccount>("Account"); } set { SetRelated("Account", value); } }
        public IBillType BillType { get { return GetRelated<IBillType>("BillType"); } set { SetRelated("BillType", value); } }
    }

    public class Adjustment : Component, IAdjustment
    {
        public int AdjustmentKey { get; set; }
        public IBillType BillType { get { return GetRelated<IBillType>("BillType"); } set { SetRelated("BillType", value); } }
    }

    public class DepositAdjustment : Component, IDepositAdjustment
    {
        public int DepositAdjustmentKey { get; set; }
        public IBillType BillType { get { return GetRelated<IBillType>("BillType"); } set { SetRelated("BillType", value); } }
    }

    public class OneoffCharge : Component, IOneoffCharge
    {
        public int OneoffChargeKey { get; set; }
        public IBillType BillType { get { return GetRelated<IBillType>("BillType"); } set { SetRelated("BillType", value); } }
    }

    public class LineItemSetup : Component, ILineItemSetup
    {
        private const string DonationCode = "DONATION";

        public int LineItemSetupKey { get; set; }
        public string Code { get; set; }
        public LineItemSetupOneOffOption OneOffTypeIndicator { get; set; }

        public Result LoadDonationOneoffChargeLineItemSetup()
        {
            return LoadBy("Code", DonationCode);
        }
    }

    public class AccountAlert : Component, IAccountAlert
    {
        public int AccountAlertKey { get; set; }
        public IAlertDefinition AlertDefinition { get { return GetRelated<IAlertDefinition>("AlertDefinition"); } set { SetRelated("AlertDefinition", value); } }
        public AlertType AccountAlertType { get; set; }
        public string AppendedAlertText { get; set; }
        public IAccount Account { get { return GetRelated<IAccount>("Account"); } set { SetRelated("Account", value); } }
        public string Comments { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ExpireDate { get; set; }
    }

    public class AccountAlertCollection : ComponentCollection<AccountAlert>, IAccountAlertCollection
    {
        public Result LoadCasheringAccountAlerts(int accountKey)
        {
            DateTime now = ServerApplication.GetDateNow();
            return LoadWhere(a => a.Account.AccountKey == accountKey && a.EffectiveDate <= now && (a.ExpireDate == DateTime.MinValue || a.ExpireDate >= now));
        }
    }

    public class AccountCollection : ComponentCollection<Account>
    {
    }

    public class BillCollection : ComponentCollection<Bill>
    {
    }

    public class BillLineItem : Component
    {
        public int BillLineItemKey { get; set; }
        public Bill Bill { get { return GetRelated<Bill>("Bill"); } set { SetRelated("Bill", value); } }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public bool IsPaid { get; set; }
    }

    public class BillLineItemCollection : ComponentCollection<BillLineItem>
    {
    }

    /// <summary>Picks an account whose number starts with the filter.</summary>
    public class AccountNumberPopupApplet : GenericSearchApplet
    {
        public Result InitView(string filter)
        {
            return Show("Welririx.Billing.Account", "Account.Number", a => ((Account)a).Number.StartsWith(filter ?? ""), "Account.Number", "Account.Name");
        }
    }

    /// <summary>Picks a bill whose number starts with the filter.</summary>
    public class TransactionLookupBillNumberPopupApplet : GenericSearchApplet
    {
        public Result InitView(string filter)
        {
            return Show("Welririx.Billing.Bill", "Bill.BillNumber", b => ((Bill)b).BillNumber.StartsWith(filter ?? ""), "Bill.BillNumber", "Account.Number");
        }
    }
}
