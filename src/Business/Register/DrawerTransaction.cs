// Drawer transactions (payments, change, cash outs, voids), their distributions to charges and card processor records.
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Resources;

namespace Welririx.Cashiering
{
    /// <summary>
    /// One movement of money through a drawer, keyed by TransactionNumber. RegisterTransaction
    /// records payments, cash outs and void mirrors as these entries.
    /// </summary>
    public class DrawerTransaction : Component, IDrawerTransaction
    {
        /// <summary>
        /// Cached distributions of this entry. Only an entry with a number above 1 caches them;
        /// LoadByKey and Clear reset the cache.
        /// </summary>
        private PaymentDistributionCollection distributions;
        protected override string KeyName { get { return "TransactionNumber"; } }

        public int TransactionNumber { get; set; }
        public IRegisterTransaction RegisterTransaction { get { return GetRelated<IRegisterTransaction>("RegisterTransaction"); } set { SetRelated("RegisterTransaction", value); } }
        public ICashDrawer CashDrawer { get { return GetRelated<ICashDrawer>("CashDrawer"); } set { SetRelated("CashDrawer", value); } }
        public ICashRegister CashRegister { get { return GetRelated<ICashRegister>("CashRegister"); } set { SetRelated("CashRegister", value); } }
        public IEscrowAccount EscrowAccount { get { return GetRelated<IEscrowAccount>("EscrowAccount"); } set { SetRelated("EscrowAccount", value); } }
        public IPaymentServerTransaction PaymentServerTransaction { get { return GetRelated<IPaymentServerTransaction>("PaymentServerTransaction"); } set { SetRelated("PaymentServerTransaction", value); } }
        public CashDrawerTranType TransactionType { get; set; }
        public CashDrawerTender Tender { get; set; }
        public decimal TransactionAmount { get; set; }
        public DateTime TransactionDateTime { get; set; }
        public bool IsVoided { get; set; }
        public string CheckNumber { get; set; }
        public string CheckwriterID { get; set; }
        public string CheckIssuingBank { get; set; }
        public string CheckAccountholderName { get; set; }
        public string CheckRoutingNoString { get; set; }
        public string CheckAccountNoString { get; set; }
        public string Comments { get; set; }
        public string CardNumber { get; set; }
        public string CardType { get; set; }
        public string CardholderName { get; set; }
        public string CardAuthorization { get; set; }
        /// <summary>
        /// The card expiry and track data are not persisted. They live only in memory, and CopyFrom
        /// sets them explicitly.
        /// </summary>
        [NotStored]
        public DateTime CardExpirationDate { get; set; }
        [NotStored]
        public string CreditFormatedExp { get; set; }
        [NotStored]
        public string CardTrack1Data { get; set; }
        [NotStored]
        public string CardTrack2Data { get; set; }
        [NotStored]
        public string CardTrack3Data { get; set; }

        /// <summary>
        /// True for a Transaction-type entry that has a tender and was not declined. Change funds,
        /// cash outs and void mirrors are never payments. A voided entry can still be a payment, so
        /// callers check IsVoided themselves.
        /// </summary>
        public bool IsPayment
        {
            get { return TransactionType == CashDrawerTranType.Transaction && Tender != CashDrawerTender.None && !IsDeclined; }
        }

        public bool IsDeclined
        {
            // An entry can be declined only when its server transaction has a key above 1. Once
            // that record exists, any status other than Accepted, such as Pending or Declined,
            // counts as declined.
            get { return Converter.CastToInt(PaymentServerTransaction.PrimaryKey) > 1 && PaymentServerTransaction.TransactionStatus != TransactionStatus.Accepted; }
        }

        /// <summary>What the payment has used: its distributions and the change it gave back.</summary>
        public decimal ApplyAmount
        {
            get
            {
                // Sums the non-void distributions, then adds the change the owning
                // RegisterTransaction reports. The cast requires the related transaction to be a
                // RegisterTransaction. Example: 60 and 30 distributed plus 10 change gives 100.
                decimal applied = 0;
                foreach (IPaymentDistribution dist in PaymentDistributions)
                {
                    if (dist.Status != TransactionStatus.Void)
                    {
                        applied += dist.DistributionAmount;
                    }
                }
                return applied + ((RegisterTransaction)RegisterTransaction).ChangeGiven(this);
            }
        }

        public IPaymentDistributionCollection PaymentDistributions
        {
            get
            {
                if (distributions != null)
                {
                    return distributions;
                }
                PaymentDistributionCollection list = new PaymentDistributionCollection();
                list.UserInfo = UserInfo;
                // Copied to a local so the predicate compares against a fixed number.
                int number = TransactionNumber;
                // An entry with a number of 1 or less gets a new empty, uncached list on each
                // read. A stored entry loads its distributions once and keeps them.
                if (number > 1)
                {
                    list.LoadFor(d => Converter.CastToInt(d.DrawerTransaction.PrimaryKey) == number);
                    distributions = list;
                }
                return list;
            }
        }

        /// <summary>
        /// The related drawer's key as an int, for load predicates such as the one in
        /// IsOverCashAmount.
        /// </summary>
        internal int CashDrawerKeyValue
        {
            get { return Converter.CastToInt(CashDrawer.PrimaryKey); }
        }

        internal int RegisterTransactionNumberValue
        {
            get { return Converter.CastToInt(RegisterTransaction.PrimaryKey); }
        }

        public override Result LoadByKey()
        {
            // Dropping the cache makes the next read load distributions for the newly loaded key.
            distributions = null;
            return base.LoadByKey();
        }

        public override Result Clear()
        {
            distributions = null;
            return base.Clear();
        }

        /// <summary>
        /// The base copy runs first; the five not-stored card fields are then set from the source
        /// explicitly.
        /// </summary>
        public Result CopyFrom(IDrawerTransaction source)
        {
            Result res = base.CopyFrom(source);
            CardExpirationDate = source.CardExpirationDate;
            CreditFormatedExp = source.CreditFormatedExp;
            CardTrack1Data = source.CardTrack1Data;
            CardTrack2Data = source.CardTrack2Data;
            CardTrack3Data = source.CardTrack3Data;
            return res;
        }

        /// <summary>Takes from amount the drawer's non-voided transactions of the one-letter type code (cash leaving the drawer).</summary>
        public Result AmountSums(object provider, int cashDrawerKey, string tranTypeCode, ref decimal amount)
        {
            DrawerTransactionCollection trans = new DrawerTransactionCollection();
            trans.UserInfo = UserInfo;
            // Matches on the first letter of the type name: "C" selects both ChangeFund and
            // CashOut, "T" selects Transaction and "V" selects Void. Every match is subtracted
            // whatever its tender. Example: amount 500 with cash outs of 20 and 30 ends at 450.
            Result res = trans.LoadFor(t => t.CashDrawerKeyValue == cashDrawerKey && !t.IsVoided
                && t.TransactionType.ToString().Substring(0, 1) == tranTypeCode);
            foreach (DrawerTransaction t in trans)
            {
                amount -= t.TransactionAmount;
            }
            // Finding no rows is not an error: NoDataFound becomes Success and leaves amount
            // unchanged.
            return res.IsNoDataFound ? Result.Success : res;
        }
    }

    public class DrawerTransactionCollection : ComponentCollection<DrawerTransaction>, IDrawerTransactionCollection
    {
        /// <summary>
        /// Typed Add for the interface; it forwards to the base collection.
        /// </summary>
        public Result Add(IDrawerTransaction item)
        {
            return base.Add(item);
        }

        internal Result LoadFor(Func<DrawerTransaction, bool> predicate)
        {
            return LoadWhere(predicate);
        }
    }

    /// <summary>
    /// The part of one payment applied to one charge. Void status keeps the record, but every sum
    /// in RegisterTransaction skips it.
    /// </summary>
    public class PaymentDistribution : Component, IPaymentDistribution
    {
        protected override string KeyName { get { return "DistributionKey"; } }

        public int DistributionKey { get; set; }
        public ICharge Charge { get { return GetRelated<ICharge>("Charge"); } set { SetRelated("Charge", value); } }
        public IDrawerTransaction DrawerTransaction { get { return GetRelated<IDrawerTransaction>("DrawerTransaction"); } set { SetRelated("DrawerTransaction", value); } }
        public decimal DistributionAmount { get; set; }
        public TransactionStatus Status { get; set; }
        public CashieringTransactionType TransactionType { get; set; }

        /// <summary>Copies the distribution; with copyKey its key too.</summary>
        public Result CopyFrom(IPaymentDistribution source, bool copyKey)
        {
            Result res = base.CopyFrom(source);
            if (copyKey)
            {
                DistributionKey = source.DistributionKey;
            }
            return res;
        }
    }

    public class PaymentDistributionCollection : ComponentCollection<PaymentDistribution>, IPaymentDistributionCollection
    {
        public Result Add(IPaymentDistribution item)
        {
            return base.Add(item);
        }

        internal Result LoadFor(Func<PaymentDistribution, bool> predicate)
        {
            return LoadWhere(predicate);
        }
    }

    /// <summary>
    /// The card processor's answer, written by RegisterTransaction.Authorize. IsDeclined reads its
    /// TransactionStatus.
    /// </summary>
    public class PaymentServerTransaction : Component, IPaymentServerTransaction
    {
        public int PaymentServerTransactionKey { get; set; }
        public TransactionStatus TransactionStatus { get; set; }
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public string TransactionReferenceNumber { get; set; }
    }

    public class VoidReason : Component, IVoidReason
    {
        public int VoidReasonKey { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Loads by Code rather than by key, so Code must be set before the call.
        /// </summary>
        public override Result Load()
        {
            return LoadBy("Code", Code);
        }
    }
}
