// Register transactions: charges, payments and their distributions, suspend, resume, finish and void.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.PaymentServer;
using Welririx.Resources;

namespace Welririx.Cashiering
{
    public class RegisterTransaction : Component, IRegisterTransaction
    {
        /// <summary>
        /// Stored one-character status codes. Open is a single space, and the Status getter maps
        /// null or empty to it, so a new transaction reads as open.
        /// </summary>
        internal const string StatusOpen = " ";
        internal const string StatusSuspended = "S";
        internal const string StatusCompleted = "C";
        internal const string StatusVoided = "V";

        /// <summary>One live list: holders of Charges see it reloaded.</summary>
        private IChargeCollection charges;
        /// <summary>
        /// False makes the next read of Charges clear the same list object and refill it from the
        /// link rows; ResetChildren sets it back to false.
        /// </summary>
        private bool chargesLoaded;
        /// <summary>
        /// Null means load on the next read; ResetChildren nulls both caches.
        /// </summary>
        private DrawerTransactionCollection drawerTransactions;
        private PaymentDistributionCollection distributions;
        private string status;
        /// <summary>
        /// Not stored; a new object prints a receipt unless told otherwise.
        /// </summary>
        private bool printReceipt = true;
        protected override string KeyName { get { return "RegisterTransactionNumber"; } }

        public int RegisterTransactionNumber { get; set; }
        public ICashDrawer CashDrawer { get { return GetRelated<ICashDrawer>("CashDrawer"); } set { SetRelated("CashDrawer", value); } }
        public IContact Contact { get { return GetRelated<IContact>("Contact"); } set { SetRelated("Contact", value); } }
        public IEmployee Cashier { get { return GetRelated<IEmployee>("Cashier"); } set { SetRelated("Cashier", value); } }
        [NotStored]
        public IEmployee AssociatedEmployee { get { return GetRelated<IEmployee>("AssociatedEmployee"); } set { SetRelated("AssociatedEmployee", value); } }
        /// <summary>The associated employee (a check is cashed for) is kept by the ID typed in.</summary>
        public string AssociatedEmployeeID { get { return AssociatedEmployee.EmployeeID; } set { AssociatedEmployee.EmployeeID = value; } }
        public IVoidReason VoidReason { get { return GetRelated<IVoidReason>("VoidReason"); } set { SetRelated("VoidReason", value); } }
        public CashRegTranType TransactionType { get; set; }
        /// <summary>
        /// Running total of cash handed back. AddPayment adds each cash overage and nothing here
        /// lowers it.
        /// </summary>
        public decimal Change { get; set; }
        /// <summary>
        /// Set by cash payments and by exchange-tender transactions.
        /// </summary>
        public bool IsCashInvolved { get; set; }
        public string AddedBy { get; set; }
        public DateTime AddedDateTime { get; set; }
        public DateTime TransactionDateTime { get; set; }
        [NotStored]
        public decimal DisplayTotalDue { get; set; }
        [NotStored]
        public decimal DisplayTotalPaid { get; set; }
        [NotStored]
        public decimal DisplayApplyAmount { get; set; }
        [NotStored]
        public decimal DisplayTransactionBalance { get; set; }

        public string Status
        {
            get { return string.IsNullOrEmpty(status) ? StatusOpen : status; }
            set { status = value; }
        }

        [NotStored]
        public bool PrintReceipt
        {
            get { return printReceipt; }
            set { printReceipt = value; }
        }

        public bool IsVoided
        {
            get { return Status == StatusVoided; }
        }

        public ICashRegister CashRegister
        {
            get
            {
                // When no register is set (key 1 or less) and the drawer has a key above 1, uses
                // the drawer's register. The choice is stored, so later reads and the next save
                // see it.
                ICashRegister register = GetRelated<ICashRegister>("CashRegister");
                if (Converter.CastToInt(register.PrimaryKey) <= 1 && Converter.CastToInt(CashDrawer.PrimaryKey) > 1)
                {
                    register = CashDrawer.CashRegister;
                    SetRelated("CashRegister", register);
                }
                return register;
            }
            set { SetRelated("CashRegister", value); }
        }

        /// <summary>
        /// Keeps one collection object for the transaction's life and refills it in place.
        /// Refilling loads the link rows for this number (charge key 0 means all), then loads each
        /// charge by key and adds only those that loaded; a charge that fails to load is skipped.
        /// An unsaved transaction gets an empty list.
        /// </summary>
        public IChargeCollection Charges
        {
            get
            {
                if (charges == null)
                {
                    charges = ServerApplication.NewComponent<IChargeCollection>(UserInfo);
                }
                if (!chargesLoaded)
                {
                    // Set before loading, so the load runs at most once until the next
                    // ResetChildren, even when it fails.
                    chargesLoaded = true;
                    charges.Clear();
                    RegisterTransactionChargeCollection links = new RegisterTransactionChargeCollection();
                    links.UserInfo = UserInfo;
                    if (HasKey && links.LoadFor(RegisterTransactionNumber, 0).IsSuccess)
                    {
                        foreach (RegisterTransactionCharge link in links)
                        {
                            ICharge charge = ServerApplication.NewComponent<ICharge>(UserInfo);
                            charge.ChargeKey = link.ChargeKey;
                            if (charge.LoadByKey().IsSuccess && charge.IsLoaded)
                            {
                                charges.Add(charge);
                            }
                        }
                    }
                }
                return charges;
            }
        }

        public IDrawerTransactionCollection DrawerTransactions
        {
            get
            {
                // Loads this transaction's entries once. A number of 1 or less caches an empty
                // list that new entries are then added to, until Update on a first save drops it.
                if (drawerTransactions == null)
                {
                    drawerTransactions = new DrawerTransactionCollection();
                    drawerTransactions.UserInfo = UserInfo;
                    int number = RegisterTransactionNumber;
                    if (number > 1)
                    {
                        drawerTransactions.LoadFor(t => t.RegisterTransactionNumberValue == number);
                    }
                }
                return drawerTransactions;
            }
        }

        public IPaymentDistributionCollection PaymentDistributions
        {
            get
            {
                if (distributions == null)
                {
                    distributions = new PaymentDistributionCollection();
                    distributions.UserInfo = UserInfo;
                    int number = RegisterTransactionNumber;
                    if (number > 1)
                    {
                        // Matches distributions through their drawer entry's transaction number;
                        // the cast requires each related entry to be a DrawerTransaction.
                        distributions.LoadFor(d => ((DrawerTransaction)d.DrawerTransaction).RegisterTransactionNumberValue == number);
                    }
                }
                return distributions;
            }
        }

        public string ReceiptDisplay_Text
        {
            get
            {
                // Builds the receipt in this order: group header, number with short date and time,
                // one line per charge, subtotal, tax and total, one line per payment entry,
                // change, then footer. Amounts use the current culture's "C" format. The total
                // line is subtotal plus tax, not the sum of the charge totals. Example: charges of
                // 10 + 0.80 tax and 5 + 0.40 tax print Sub-Total 15, Tax 1.20 and Total 16.20.
                StringBuilder text = new StringBuilder();
                IRegisterGroupSetup group = CashRegister.RegisterGroupSetupKey;
                text.AppendLine(group.ReceiptHeader);
                text.AppendLine("Transaction #" + RegisterTransactionNumber + "  " + TransactionDateTime.ToString("g"));
                decimal subtotal = 0, tax = 0;
                foreach (ICharge charge in Charges)
                {
                    text.AppendLine(charge.ChargeDetails + "  " + charge.Total.ToString("C"));
                    subtotal += charge.Subtotal;
                    tax += charge.Tax;
                }
                text.AppendLine("Sub-Total  " + subtotal.ToString("C"));
                text.AppendLine("Tax  " + tax.ToString("C"));
                text.AppendLine("Total  " + (subtotal + tax).ToString("C"));
                foreach (IDrawerTransaction payment in DrawerTransactions)
                {
                    // IsPayment drops change funds, cash outs and void mirrors; a voided payment
                    // still prints, prefixed "Voided".
                    if (payment.IsPayment)
                    {
                        text.AppendLine((payment.IsVoided ? "Voided " : "") + payment.Tender + "  " + payment.TransactionAmount.ToString("C"));
                    }
                }
                text.AppendLine("Change  " + Change.ToString("C"));
                text.AppendLine(group.ReceiptFooter);
                return text.ToString();
            }
        }

        public override Result LoadByKey()
        {
            // Children are reset first, so the totals below come from the loaded transaction's own
            // charges and entries.
            ResetChildren();
            Result res = base.LoadByKey();
            if (res.IsSuccess && IsLoaded)
            {
                RecalcTotals();
            }
            return res;
        }

        public override Result Clear()
        {
            ResetChildren();
            // A null status reads back as open; the display totals are zeroed because they are not
            // stored.
            status = null;
            DisplayTotalDue = 0;
            DisplayTotalPaid = 0;
            DisplayApplyAmount = 0;
            DisplayTransactionBalance = 0;
            return base.Clear();
        }

        public override Result Delete()
        {
            Result res = Result.Success;
            // Deletes this transaction's charge link rows before the transaction record, then
            // resets the caches.
            RegisterTransactionChargeCollection links = new RegisterTransactionChargeCollection();
            if (HasKey && links.LoadFor(RegisterTransactionNumber, 0).IsSuccess)
            {
                foreach (RegisterTransactionCharge link in links)
                {
                    res += link.Delete();
                }
            }
            res += base.Delete();
            ResetChildren();
            return res;
        }

        public Result AddCharge(ICharge charge)
        {
            Result res = Result.Success;
            IChargeCollection list = Charges;
            // An unsaved transaction is stamped and saved first, so it has a number for the link
            // row. Update resets the children, so the next read of Charges reloads from the links
            // into the same list.
            if (!HasKey)
            {
                StampNew();
                res += Update();
                charges = list;
            }
            if (!charge.IsLoaded)
            {
                charge.PrimaryKey = 0;
            }
            res += charge.Update();
            // The link row and list entry are added only if the saves so far succeeded; the totals
            // are then recomputed.
            if (res.IsSuccess)
            {
                RegisterTransactionCharge link = new RegisterTransactionCharge();
                link.RegisterTransactionNumber = RegisterTransactionNumber;
                link.ChargeKey = charge.ChargeKey;
                res += link.Update();
                res += list.Add(charge);
                RecalcTotals();
            }
            return res;
        }

        /// <summary>A transaction stored for the first time is rung up by its drawer's cashier, at the drawer's register.</summary>
        private void StampNew()
        {
            if (Converter.CastToInt(Cashier.PrimaryKey) <= 1)
            {
                Cashier = CashDrawer.Cashier;
            }
            // A TransactionDateTime still at the default marks a record that was never stamped.
            // AddedBy and both dates are then set together from server time.
            if (TransactionDateTime == NullDefault.DateTimeDefault)
            {
                AddedBy = Cashier.EmployeeID;
                AddedDateTime = TransactionDateTime = ServerApplication.GetDateNow();
            }
            if (Converter.CastToInt(CashRegister.PrimaryKey) <= 1)
            {
                CashRegister = CashDrawer.CashRegister;
            }
        }

        public Result DeleteCharge(int chargeKey)
        {
            Result res = Result.Success;
            IComponent charge = null;
            Charges.FindByKey(chargeKey, ref charge);
            // A key not in Charges does nothing. Otherwise the charge leaves the list, its link
            // rows for this transaction and the charge record are deleted, and the totals are
            // recomputed.
            if (charge != null)
            {
                res += Charges.RemoveByKey(chargeKey);
                RegisterTransactionChargeCollection links = new RegisterTransactionChargeCollection();
                if (links.LoadFor(RegisterTransactionNumber, chargeKey).IsSuccess)
                {
                    foreach (RegisterTransactionCharge link in links)
                    {
                        res += link.Delete();
                    }
                }
                res += charge.Delete();
                RecalcTotals();
            }
            return res;
        }

        /// <summary>
        /// Steps, in order: sum the amount due over the payable charges; reject an overage unless
        /// the payment is cash or overpaying is allowed; withdraw escrow; save a new transaction;
        /// authorize a card; record the drawer entry; and only for an accepted payment, distribute
        /// it. Cash left after distribution becomes change, recorded as a CashOut entry right after
        /// the payment, which ChangeGiven reads later. Example: 45 due and 50 cash: 45 is
        /// distributed, Change rises by 5 and a 5 cash out is added.
        /// </summary>
        public Result AddPayment(ref IDrawerTransaction payment, bool applyExtraAsOverpayment)
        {
            Result res = Result.Success;
            decimal due = 0;
            foreach (ICharge charge in PayableCharges())
            {
                // Math.Max keeps an overpaid charge from lowering what others owe. Example: totals
                // 30 and 20 with payments 35 and 0 give 20 due, not 15.
                due += Math.Max(0, charge.Total - charge.PaymentAmount);
            }
            // Cash may exceed the amount due because the rest is handed back as change.
            if (payment.TransactionAmount > due && !applyExtraAsOverpayment && payment.Tender != CashDrawerTender.Cash)
            {
                return new Result(-1, ResultSeverity.Error, "The payment is more than the amount due of " + due.ToString("C") + ".");
            }
            // Escrow is withdrawn before anything is saved, so a short balance stops the payment
            // before any drawer entry exists.
            if (payment.Tender == CashDrawerTender.Escrow)
            {
                res += MoveEscrow(payment, -payment.TransactionAmount);
                if (res.HasFailed)
                {
                    return res;
                }
            }
            // The transaction must have its number before entries link to it.
            if (!HasKey)
            {
                res += Update();
            }
            // Authorizing before the entry is recorded lets the entry be saved with its server
            // answer and declined state.
            if (payment.Tender == CashDrawerTender.Credit || payment.Tender == CashDrawerTender.Debit)
            {
                res += Authorize(payment);
            }
            res += AddDrawerEntry(payment, CashDrawerTranType.Transaction, payment.Tender, payment.TransactionAmount);
            // A declined card keeps its drawer entry but gets no distributions, no change, no
            // total update and no final save.
            if (!payment.IsPayment)
            {
                return res;
            }
            // Starts at the full amount; Distribute lowers it by what it applies, leaving the rest
            // here.
            decimal extra = payment.TransactionAmount;
            res += Distribute(payment, ref extra, applyExtraAsOverpayment);
            if (payment.Tender == CashDrawerTender.Cash)
            {
                IsCashInvolved = true;
                if (extra > 0)
                {
                    Change += extra;
                    res += AddDrawerEntry(NewEntry(), CashDrawerTranType.CashOut, CashDrawerTender.Cash, extra);
                }
            }
            RecalcTotals();
            res += Update();
            return res;
        }

        public Result CheckTransactionBeforePay()
        {
            // Fails when there are no charges or when any charge is paid below its total; a charge
            // paid above its total passes.
            if (Charges.Count == 0)
            {
                return new Result(-1, ResultSeverity.Error, "The transaction has no charges.");
            }
            foreach (ICharge charge in Charges)
            {
                if (charge.PaymentAmount < charge.Total)
                {
                    return new Result(-1, ResultSeverity.Error, "The transaction has an unpaid balance.");
                }
            }
            return Result.Success;
        }

        public Result ReversePayment(IRegisterTransaction regTran, int transactionNumber, IAccessUser user)
        {
            Result res = Result.Success;
            IDrawerTransaction payment = FindPayment(transactionNumber);
            // An unknown number or an already voided entry gives an error. Otherwise the entry is
            // voided, the totals are recomputed and the transaction is saved.
            if (payment == null || payment.IsVoided)
            {
                return new Result(-1, ResultSeverity.Error, "Payment #" + transactionNumber + " cannot be voided.");
            }
            res += VoidEntry(payment);
            RecalcTotals();
            res += Update();
            return res;
        }

        public Result ReApplyPayment(int paymentTransactionNumber)
        {
            Result res = Result.Success;
            IDrawerTransaction payment = FindPayment(paymentTransactionNumber);
            // What is left is the amount minus the non-void distributions and the change given; a
            // missing, voided or non-payment entry counts as 0. Example: 100 paid, 70 applied and
            // no change leaves 30.
            decimal left = payment == null || payment.IsVoided || !payment.IsPayment ? 0 : payment.TransactionAmount - Applied(paymentTransactionNumber) - ChangeGiven(payment);
            if (left <= 0)
            {
                return new Result(-1, ResultSeverity.Info, "The payment has nothing left to apply.");
            }
            // Without overpay, any amount the open charges cannot take stays unapplied. The
            // transaction record is not saved here; distributions and charges are saved as they
            // are added.
            res += Distribute(payment, ref left, false);
            RecalcTotals();
            return res;
        }

        public Result ApplyOverpayment(int paymentTransactionNumber)
        {
            Result res = Result.Success;
            IDrawerTransaction payment = FindPayment(paymentTransactionNumber);
            decimal left = payment == null || payment.IsVoided || !payment.IsPayment ? 0 : payment.TransactionAmount - Applied(paymentTransactionNumber) - ChangeGiven(payment);
            List<ICharge> payable = PayableCharges();
            if (left <= 0 || payable.Count == 0)
            {
                return new Result(-1, ResultSeverity.Info, "The payment has nothing left to apply.");
            }
            // All of the remainder goes on the first payable charge, while Distribute puts
            // overpayment on the last. That charge's PaymentAmount can end above its Total.
            res += AddDistribution(payment, payable[0], left, CashieringTransactionType.OverPayment);
            RecalcTotals();
            return res;
        }

        public Result ClearDistributionsForPayment(int paymentTransactionNumber)
        {
            // Deletes the payment's distributions rather than voiding them, and gives their
            // amounts back to the charges. The drawer entry stays, so ReApplyPayment can spread it
            // again.
            Result res = RemoveDistributions(paymentTransactionNumber, false);
            RecalcTotals();
            return res;
        }

        public Result FinishTransaction()
        {
            Result res = Result.Success;
            // Completes the transaction at server time without checking the balance;
            // CheckTransactionBeforePay is a separate call.
            Status = StatusCompleted;
            TransactionDateTime = ServerApplication.GetDateNow();
            foreach (ICharge charge in Charges)
            {
                // Only charges paid in full mark their source record paid; partly paid charges are
                // left alone.
                if (charge.PaymentAmount >= charge.Total)
                {
                    res += MarkSourcePaid(charge);
                }
            }
            return res + Update();
        }

        /// <summary>Marks the record a charge paid in full was raised from: its external charge, Billing line item or CDR fee.</summary>
        private Result MarkSourcePaid(ICharge charge)
        {
            // The cast requires the charge's ExternalCharge to be an ExternalCharge.
            ExternalCharge external = (ExternalCharge)charge.ExternalCharge;
            // Both candidates are keyed by BackOfficeRecordKey; only the one matching the charge
            // type is loaded.
            Welririx.Billing.BillLineItem item = new Welririx.Billing.BillLineItem { BillLineItemKey = charge.BackOfficeRecordKey };
            Welririx.CDR.ApplicationFee fee = new Welririx.CDR.ApplicationFee { ApplicationFeeKey = charge.BackOfficeRecordKey };
            string type = charge.ChargeSetup.ChargeType;
            // An external charge with a key above 1 takes precedence. Otherwise a
            // "Billing.Account" type marks the bill line item, and a type starting with "CDR."
            // marks the application fee. Any other type, or a record that does not load, changes
            // nothing and gives Success.
            if (Converter.CastToInt(external.PrimaryKey) > 1)
            {
                external.Paid = true;
                return external.Update();
            }
            if (type == "Billing.Account" && item.LoadByKey().IsSuccess && item.IsLoaded)
            {
                item.IsPaid = true;
                return item.Update();
            }
            if (type.StartsWith("CDR.") && fee.LoadByKey().IsSuccess && fee.IsLoaded)
            {
                fee.IsPaid = true;
                return fee.Update();
            }
            return Result.Success;
        }

        public Result Suspend()
        {
            // Only a saved transaction can be suspended; it keeps its entries and distributions.
            if (!HasKey)
            {
                return new Result(-1, ResultSeverity.Error, "There is no transaction to suspend.");
            }
            Status = StatusSuspended;
            return Update();
        }

        public Result Resume(int registerTransactionNumber, ICashDrawer drawer)
        {
            // Clears this object and loads the given number. Only a transaction stored as
            // suspended is reopened, moved to the given drawer and that drawer's register, and
            // saved. Any other status leaves the loaded data in this object and adds an error to
            // the load result.
            Result res = Clear();
            RegisterTransactionNumber = registerTransactionNumber;
            res += LoadByKey();
            if (!IsLoaded || Status != StatusSuspended)
            {
                return res + new Result(-1, ResultSeverity.Error, "Transaction #" + registerTransactionNumber + " is not suspended.");
            }
            Status = StatusOpen;
            CashDrawer = drawer;
            CashRegister = drawer.CashRegister;
            res += Update();
            return res;
        }

        public Result AddNoSaleTransaction(IAccessUser user, ICashDrawer drawer, CashRegTranType type)
        {
            // Only an unsaved object qualifies. It is stored as a completed transaction of the
            // given type, with no charges or drawer entries, stamped with the user's employee at
            // server time.
            if (HasKey)
            {
                return new Result(-1, ResultSeverity.Error, "A no sale cannot be added to a transaction with charges.");
            }
            CashDrawer = drawer;
            CashRegister = drawer.CashRegister;
            Cashier = user.Employee;
            AddedBy = user.Employee.EmployeeID;
            AddedDateTime = ServerApplication.GetDateNow();
            TransactionDateTime = AddedDateTime;
            TransactionType = type;
            Status = StatusCompleted;
            return Update();
        }

        public Result AddExchangeTenderTransaction(IDrawerTransaction exchange)
        {
            Result res = Result.Success;
            // Requires an unsaved object and an amount above zero.
            if (HasKey || exchange.TransactionAmount <= 0)
            {
                return new Result(-1, ResultSeverity.Error, "A check is cashed on an empty transaction for an amount above zero.");
            }
            // StampNew runs while TransactionDateTime is still the default, so it fills AddedBy
            // and AddedDateTime.
            StampNew();
            TransactionType = CashRegTranType.VoidExchange;
            TransactionDateTime = ServerApplication.GetDateNow();
            IsCashInvolved = true;
            Status = StatusCompleted;
            // Records the tender taken in and an equal cash out. Example: a 200 check gives a 200
            // Transaction entry and a 200 CashOut, so IsOverCashAmount counts 200 less cash.
            res += Update();
            res += AddDrawerEntry(exchange, CashDrawerTranType.Transaction, exchange.Tender, exchange.TransactionAmount);
            res += AddDrawerEntry(NewEntry(), CashDrawerTranType.CashOut, CashDrawerTender.Cash, exchange.TransactionAmount);
            RecalcTotals();
            return res;
        }

        public Result VoidTransaction(IAccessUser authorizer, IVoidReason reason)
        {
            Result res = Result.Success;
            // ToList takes a copy, because VoidEntry adds void mirrors to DrawerTransactions
            // during the loop. Void mirrors are skipped, so each live entry is voided once and its
            // distributions are marked void.
            foreach (IDrawerTransaction entry in DrawerTransactions.Cast<IDrawerTransaction>().ToList())
            {
                if (!entry.IsVoided && entry.TransactionType != CashDrawerTranType.Void)
                {
                    res += VoidEntry(entry);
                }
            }
            Status = StatusVoided;
            VoidReason = reason;
            RecalcTotals();
            res += Update();
            return res;
        }

        public override Result Update()
        {
            // Read before base.Update, which gives a new record its key.
            bool isNew = !HasKey;
            Result res = base.Update();
            if (isNew)
            {
                // Children cached under no number are dropped, so they reload under the new
                // number.
                ResetChildren();
            }
            return res;
        }

        private DrawerTransaction NewEntry()
        {
            DrawerTransaction entry = new DrawerTransaction();
            entry.UserInfo = UserInfo;
            return entry;
        }

        private Result AddDrawerEntry(IDrawerTransaction entry, CashDrawerTranType type, CashDrawerTender tender, decimal amount)
        {
            // Read before the save, so a first load of the cache cannot pick up the new row and
            // then have it added a second time.
            IDrawerTransactionCollection entries = DrawerTransactions;
            entry.RegisterTransaction = this;
            entry.CashDrawer = CashDrawer;
            entry.CashRegister = CashRegister;
            entry.TransactionType = type;
            entry.Tender = tender;
            entry.TransactionAmount = amount;
            entry.TransactionDateTime = ServerApplication.GetDateNow();
            // Overwrites the caller's flags, so every entry passed in is stored as live with these
            // values.
            entry.IsVoided = false;
            Result res = entry.Update();
            res += entries.Add(entry);
            return res;
        }

        private Result VoidEntry(IDrawerTransaction entry)
        {
            // Order: the distributions are voided and their amounts returned to the charges,
            // escrow is refunded, the entry is flagged voided and saved, then a Void mirror is
            // recorded. The mirror has the same tender and amount and copies the check number,
            // card number and escrow account.
            Result res = RemoveDistributions(entry.TransactionNumber, true);
            // Only escrow payment entries return money to the account.
            if (entry.Tender == CashDrawerTender.Escrow && entry.TransactionType == CashDrawerTranType.Transaction)
            {
                res += MoveEscrow(entry, entry.TransactionAmount);
            }
            entry.IsVoided = true;
            res += entry.Update();
            DrawerTransaction mirror = NewEntry();
            mirror.CheckNumber = entry.CheckNumber;
            mirror.CardNumber = entry.CardNumber;
            mirror.EscrowAccount = entry.EscrowAccount;
            res += AddDrawerEntry(mirror, CashDrawerTranType.Void, entry.Tender, entry.TransactionAmount);
            return res;
        }

        /// <summary>Adds amount to the payment's escrow account balance; a withdrawal may not go below the account's minimum.</summary>
        private Result MoveEscrow(IDrawerTransaction payment, decimal amount)
        {
            EscrowAccount account = payment.EscrowAccount as EscrowAccount;
            decimal balance = 0;
            Result res = account == null ? Result.NoDataFound : account.GetAccountBalance(ref balance);
            // Tests the balance after the move against the minimum. Example: balance 100, minimum
            // 25 and a withdrawal of 80 leave 20, which is below 25, so the move is refused; the
            // message offers 100 − 25 = 75.
            if (account == null || !account.IsLoaded || balance + amount < account.MinimumAccountBalanceValue)
            {
                return new Result(-1, ResultSeverity.Error, "The escrow account can pay at most " + Math.Max(0, balance - account.MinimumAccountBalanceValue).ToString("C") + ".");
            }
            // A deposit, such as a void refund, has no upper check; the new balance is the balance
            // just read plus the amount.
            account.AccountBalance = balance + amount;
            res += account.Update();
            return res;
        }

        /// <summary>Asks the card processor for the payment and keeps its answer as the payment's server transaction.</summary>
        private Result Authorize(IDrawerTransaction payment)
        {
            // A debit card with no expiry is sent with DateTime.MaxValue; any other payment sends
            // its date unchanged.
            DateTime expires = payment.Tender == CashDrawerTender.Debit && payment.CardExpirationDate == DateTime.MinValue ? DateTime.MaxValue : payment.CardExpirationDate;
            CardAuthorization answer = CardProcessor.Authorize(payment.CardNumber, expires, payment.TransactionAmount);
            PaymentServerTransaction server = new PaymentServerTransaction();
            server.UserInfo = UserInfo;
            // Anything not approved is stored as Declined, which makes IsDeclined true and
            // IsPayment false for the entry.
            server.TransactionStatus = answer.IsApproved ? TransactionStatus.Accepted : TransactionStatus.Declined;
            server.ResponseCode = answer.ResponseCode;
            server.ResponseMessage = answer.ResponseMessage;
            server.TransactionReferenceNumber = answer.ReferenceNumber;
            payment.CardAuthorization = answer.ApprovalCode ?? "";
            payment.PaymentServerTransaction = server;
            // Only the server record is saved here; the payment entry is saved with it next, in
            // AddDrawerEntry.
            return server.Update();
        }

        /// <summary>
        /// Returns null when the number is not among this transaction's drawer entries.
        /// </summary>
        private IDrawerTransaction FindPayment(int transactionNumber)
        {
            IDrawerTransaction payment;
            DrawerTransactions.FindByKey(transactionNumber, out payment);
            return payment;
        }

        private List<ICharge> PayableCharges()
        {
            // Charges ordered by PaymentOrder, then by key. If any are selected for payment, only
            // those are payable; otherwise all are. Distribute fills them in this order.
            List<ICharge> all = Charges.Cast<ICharge>().OrderBy(c => c.PaymentOrder).ThenBy(c => c.ChargeKey).ToList();
            List<ICharge> selected = all.Where(c => c.IsSelectedForPayment).ToList();
            return selected.Count > 0 ? selected : all;
        }

        /// <summary>The change a payment gave back: the cash out entered right after it.</summary>
        internal decimal ChangeGiven(IDrawerTransaction payment)
        {
            // Looks only at the next-numbered entry of this transaction. A CashOut there counts as
            // change; any other entry means none. Example: payment #41 followed by a 5 cash out
            // #42 gives change of 5.
            IDrawerTransaction next = DrawerTransactions.Cast<IDrawerTransaction>().Where(e => e.TransactionNumber > payment.TransactionNumber).OrderBy(e => e.TransactionNumber).FirstOrDefault();
            return next != null && next.TransactionType == CashDrawerTranType.CashOut ? next.TransactionAmount : 0;
        }

        private decimal Applied(int transactionNumber)
        {
            // Sums the non-void distributions of this transaction that belong to one payment.
            decimal applied = 0;
            foreach (IPaymentDistribution dist in PaymentDistributions)
            {
                if (dist.Status != TransactionStatus.Void && dist.DrawerTransaction.TransactionNumber == transactionNumber)
                {
                    applied += dist.DistributionAmount;
                }
            }
            return applied;
        }

        /// <summary>
        /// Greedy fill in payable order, giving each charge min(open, amount left). Example: 50
        /// against open amounts 30 and 15 applies 30, then 15, leaving 5. With overpay, that 5 goes
        /// on the last charge as an OverPayment and amount becomes 0; without it, the 5 is returned
        /// to the caller.
        /// </summary>
        private Result Distribute(IDrawerTransaction payment, ref decimal amount, bool overpay)
        {
            Result res = Result.Success;
            List<ICharge> payable = PayableCharges();
            foreach (ICharge charge in payable)
            {
                // AddDistribution raises PaymentAmount, so a charge already filled shows nothing
                // open.
                decimal open = charge.Total - charge.PaymentAmount;
                if (amount > 0 && open > 0)
                {
                    decimal apply = Math.Min(open, amount);
                    res += AddDistribution(payment, charge, apply, CashieringTransactionType.Payment);
                    amount -= apply;
                }
            }
            if (amount > 0 && overpay && payable.Count > 0)
            {
                res += AddDistribution(payment, payable[payable.Count - 1], amount, CashieringTransactionType.OverPayment);
                amount = 0;
            }
            return res;
        }

        private Result AddDistribution(IDrawerTransaction payment, ICharge charge, decimal amount, CashieringTransactionType type)
        {
            // Read before the save for the same reason as in AddDrawerEntry.
            IPaymentDistributionCollection dists = PaymentDistributions;
            PaymentDistribution dist = new PaymentDistribution();
            dist.UserInfo = UserInfo;
            dist.Charge = charge;
            dist.DrawerTransaction = payment;
            dist.DistributionAmount = amount;
            dist.Status = TransactionStatus.Active;
            dist.TransactionType = type;
            Result res = dist.Update();
            res += dists.Add(dist);
            // The charge total is not checked here, so an overpayment shows as PaymentAmount above
            // Total.
            charge.PaymentAmount += amount;
            res += charge.Update();
            return res;
        }

        /// <summary>Takes the payment's distributions off its charges, deleting them or marking them void.</summary>
        private Result RemoveDistributions(int transactionNumber, bool markVoid)
        {
            Result res = Result.Success;
            // ToList takes a copy, because the delete branch removes items from
            // PaymentDistributions during the loop.
            foreach (IPaymentDistribution dist in PaymentDistributions.Cast<IPaymentDistribution>().ToList())
            {
                if (dist.Status == TransactionStatus.Void || dist.DrawerTransaction.TransactionNumber != transactionNumber)
                {
                    continue;
                }
                ICharge charge;
                // Looks the charge up in this transaction's Charges; a charge no longer in that
                // list does not get the amount back.
                Charges.FindByKey(dist.Charge.ChargeKey, out charge);
                if (charge != null)
                {
                    // Floors at 0: a charge paid 20 with a distribution of 25 ends at 0.
                    charge.PaymentAmount = Math.Max(0, charge.PaymentAmount - dist.DistributionAmount);
                    res += charge.Update();
                }
                if (markVoid)
                {
                    dist.Status = TransactionStatus.Void;
                    res += dist.Update();
                }
                else
                {
                    res += dist.Delete();
                    res += PaymentDistributions.RemoveByKey(dist.DistributionKey);
                }
            }
            return res;
        }

        /// <summary>
        /// Forces the next read of each child collection to reload. The charges object itself is
        /// kept and refilled in place.
        /// </summary>
        private void ResetChildren()
        {
            chargesLoaded = false;
            drawerTransactions = null;
            distributions = null;
        }

        private void RecalcTotals()
        {
            // Due is the sum of charge totals, paid is the non-voided payment entries, and applied
            // is the non-void distributions.
            decimal due = 0, paid = 0, applied = 0;
            foreach (ICharge charge in Charges)
            {
                due += charge.Total;
            }
            foreach (IDrawerTransaction payment in DrawerTransactions)
            {
                if (payment.IsPayment && !payment.IsVoided)
                {
                    paid += payment.TransactionAmount;
                }
            }
            foreach (IPaymentDistribution dist in PaymentDistributions)
            {
                if (dist.Status != TransactionStatus.Void)
                {
                    applied += dist.DistributionAmount;
                }
            }
            DisplayTotalDue = due;
            DisplayTotalPaid = paid;
            DisplayApplyAmount = applied;
            // Floored at 0: due 80 and paid 50 give 30; due 80 and paid 100 give 0.
            DisplayTransactionBalance = Math.Max(0, due - paid);
        }
    }

    public class RegisterTransactionCollection : ComponentCollection<RegisterTransaction>
    {
    }

    /// <summary>
    /// A link row joining a register transaction number to a charge key.
    /// </summary>
    public class RegisterTransactionCharge : Component
    {
        public int RegisterTransactionChargeKey { get; set; }
        public int RegisterTransactionNumber { get; set; }
        public int ChargeKey { get; set; }
    }

    public class RegisterTransactionChargeCollection : ComponentCollection<RegisterTransactionCharge>
    {
        internal Result LoadFor(int registerTransactionNumber, int chargeKey)
        {
            // A chargeKey below 1 matches every link of the transaction; otherwise only that
            // charge's links match.
            return LoadWhere(l => l.RegisterTransactionNumber == registerTransactionNumber && (chargeKey < 1 || l.ChargeKey == chargeKey));
        }
    }
}
