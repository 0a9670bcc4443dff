/*
 * xUnit tests that drive the register applet through its payment rules the way the payments page
 * would. Each test gets a fresh copy of the data store, logs in, turns charge setups into charges
 * on the register transaction, and then sets component properties and calls rules in the order the
 * page raises them. Results are read back from the transaction after reloading it, from control
 * values such as the status label, and from the commands the applet queued. TestData swaps the
 * data directory and the applet host for the whole process, so tests run one at a time and each
 * opens its own register.
 */
using System.Collections;
using System.Linq;
using Welririx.Cashiering;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;


namespace Cashiering.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// Open sets this and tran, and every helper below reads them, so each test must call Open
        /// before anything else.
        /// </summary>
        Welririx.Cashiering.CashRegisterApplet reg;
        IRegisterTransaction tran;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts on its own copy of the
        /// data.
        /// </summary>
        public PaymentTests() { TestData.Fresh(); }

        /// <summary>Logs in to REG-02 (or the supervisor's REG-03), adds charges of those setups as the register does and opens the payments tab.</summary>
        void Open(bool supervisor, params int[] setups)
        {
            reg = TestData.StartRegister(supervisor ? "supervisor" : "cashier");
            // The supervisor path answers Yes to the box that login raises. The cashier path picks
            // drawer 1001, which needs a count-in, and confirms that window.
            if (supervisor)
                TestData.Answer("Yes");
            else
            {
                TestData.PickRow("grdDrawerLookup", 1001, "OnZoomAction");
                TestData.Top.CallRule("OnCountIn");
            }
            reg.RunInitialLoad();
            tran = (IRegisterTransaction)reg.CompList.GetByID("RegisterTransaction");
            foreach (int key in setups)
            {
                // Each key is loaded as a setup and converted into a new charge through the ref
                // variable, then added to the transaction in the order given. That order is the
                // index later passed to Paid.
                ChargeSetup setup = new ChargeSetup { ChargeSetupKey = key };
                setup.LoadByKey();
                ICharge charge = new Charge();
                charge.ConvertExternalChargetoCharge(ref charge, setup);
                tran.AddCharge(charge);
            }
            // The charges grid must be in the control values before the tab rule runs. Select also
            // reads it back by this key column.
            Fill(reg, "gdChargesGrid", tran.Charges, "gcChargeKey");
            reg.CallRule("onPaymentsTabSelect");
        }

        /// <summary>
        /// Returns the same object it stores under the control id. Rows that a rule later writes
        /// into that state can then be read through the caller's reference, as the payments view
        /// does after starting from an empty array.
        /// </summary>
        static GridState Fill(VisualApplet a, string id, IEnumerable items, string key)
        {
            GridState s = new GridState { KeyColumn = key };
            s.AddData(new Grid { KeyColumn = key }.ToTable(items));
            a.VContext.ControlValues[id] = s;
            return s;
        }

        /// <summary>
        /// The tender is set before OnPaymentMethodSelect, and the amount only after it, because
        /// that rule proposes its own amount. The cash test sees it propose 58.45, and setting the
        /// amount first would let that proposal replace it.
        /// </summary>
        void Pay(CashDrawerTender tender, decimal amount)
        {
            reg.SetComponentProperty("DrawerTransaction.Tender", tender);
            reg.CallRule("OnPaymentMethodSelect");
            reg.SetComponentProperty("DrawerTransaction.TransactionAmount", amount);
            reg.CallRule("OnTenderPay");
        }

        /// <summary>
        /// Selects the second charge and the first payment row, which is what the distribute and
        /// overpay rules apply from and to.
        /// </summary>
        void Select(GridState payments)
        {
            ((GridState)reg.VContext.ControlValues["gdChargesGrid"]).SelectRowByKey(tran.Charges.Cast<ICharge>().ElementAt(1).ChargeKey, true);
            payments.SelectRowByKey(payments.Rows().First().Key, true);
        }

        string Status { get { return (string)reg.VContext.ControlValues["lblStatus"]; } }
        /// <summary>
        /// Reloads the transaction first, so the amount is the one the rules stored rather than the
        /// one held in memory.
        /// </summary>
        decimal Paid(int i) { tran.Load(); return tran.Charges.Cast<ICharge>().ElementAt(i).PaymentAmount; }
        /// <summary>
        /// Validation and page-level messages are joined with "|", so a single Contains matches
        /// either kind.
        /// </summary>
        string Messages { get { return string.Join("|", reg.Commands.OfType<CmdSetValidationMsg>().Select(c => c.Message).Concat(reg.Commands.OfType<CmdSetPageLevelMsg>().Select(c => c.Message))); } }

        [Fact]
        public void TendersOfferedFollowTheChargesAndTheRegister()
        {
            // A cashier paying only setup 1501 is offered three tenders, and the amount due is
            // 13.44.
            Open(false, 1501);
            Assert.Equal(new[] { "Check", "Credit", "Cash" }, reg.Commands.OfType<CmdAddDropDownSelection>().Select(c => c.Value));
            Assert.Equal(13.44m, tran.DisplayTotalDue);

            TestData.Fresh();
            // The second login runs on freshly reset data. The supervisor's register adds Escrow
            // and Miscellaneous to the list.
            Open(true, 1500);
            Assert.Equal(new[] { "Check", "Credit", "Cash", "Escrow", "Miscellaneous" }, reg.Commands.OfType<CmdAddDropDownSelection>().Select(c => c.Value));
        }

        [Fact]
        public void CashPaysTwoChargesGivesChangeAndKeepsToTheRoundingRule()
        {
            // The two charges total 45 + 13.44 = 58.44. The cash rule proposes 58.45 and rejects
            // the exact 58.44 as a cash amount.
            Open(false, 1500, 1501);
            reg.SetComponentProperty("DrawerTransaction.Tender", CashDrawerTender.Cash);
            reg.CallRule("OnPaymentMethodSelect");
            Assert.Equal(58.45m, reg.CompList.GetById<IDrawerTransaction>("DrawerTransaction").TransactionAmount);
            reg.SetComponentProperty("DrawerTransaction.TransactionAmount", 58.44m);
            reg.CallRule("OnCashPaymentAmountChange");
            Assert.Contains("is not a valid cash amount", Messages);

            // 60 in cash covers both charges in full, and the change is 60 − 58.44 = 1.56, leaving
            // a zero balance.
            Pay(CashDrawerTender.Cash, 60m);
            Assert.Contains("accepted", Status);
            Assert.Equal(45m, Paid(0));
            Assert.Equal(13.44m, Paid(1));
            Assert.Equal(1.56m, tran.Change);
            Assert.Equal(0m, tran.DisplayTransactionBalance);
            Assert.True(tran.CheckTransactionBeforePay().IsSuccess);

            // The change handed back is not left on the payment to apply again.
            GridState payments = Fill(reg, "gdPayments", new object[0], "gcTranNum");
            reg.CallRule("Rule_swpViewPayments");
            reg.CallRule("onViewPaymentsTabSelect");
            // With the change handed back, the payment has nothing left to apply, so the overpay
            // rule below leaves charge 1 at 13.44.
            Assert.Equal(0m, payments.Rows().First().Cells["gcAvailableAmt"].Value);
            Select(payments);
            reg.CallRule("OnAddOverpayment");
            Assert.Equal(13.44m, Paid(1));
        }

        [Fact]
        public void CardsAreCheckedAuthorisedOrDeclinedAndCashPaysTheRest()
        {
            Open(false, 1500, 1501);
            // The expiry date is read from the control value. A date already past is refused with
            // a validation message before any authorisation.
            reg.VContext.ControlValues["ebPMExpirationDate"] = "01/2020";
            reg.SetComponentProperty("DrawerTransaction.CardNumber", "4111-1111-1111-1111");
            Pay(CashDrawerTender.Credit, 30m);
            Assert.Contains("already passed", Messages);

            reg.VContext.ControlValues["ebPMExpirationDate"] = "12/2099";
            // A different card number with a valid date is declined, and nothing is applied.
            reg.SetComponentProperty("DrawerTransaction.CardNumber", "4111111111111112");
            Pay(CashDrawerTender.Credit, 30m);
            Assert.Contains("declined", Status);
            Assert.Equal(0m, Paid(0));

            reg.SetComponentProperty("DrawerTransaction.CardNumber", "4111-1111-1111-1111");
            Pay(CashDrawerTender.Credit, 30m);
            Assert.Contains("accepted", Status);

            // After the 30 card payment, 58.44 − 30 = 28.44 remains. Cash of 28.45 pays it, giving
            // 0.01 change.
            Pay(CashDrawerTender.Cash, 28.45m);
            Assert.Equal(new[] { 45m, 13.44m }, new[] { Paid(0), Paid(1) });
            Assert.Equal(0.01m, tran.Change);
        }

        [Fact]
        public void SupervisorOverrideTakesTheCheckAndRefusesAWrongPassword()
        {
            Open(false, 1500);
            reg.SetComponentProperty("DrawerTransaction.Tender", CashDrawerTender.Check);
            reg.CallRule("OnPaymentMethodSelect");
            // Behind HasLicense("Billing"), which stays false: OnTenderPay opens the override for an account that refuses checks.
            reg.CallChildApplet("Welririx.Resources.SupervisorOverrideApplet", new Welririx.UI.Web.Events.EventDelegate(reg.OnReturnFromSupervisorOverride_TakePayment),
                "Account # A-1 cannot accept checks.", "Supervisor Override", 36328);
            // The override box is now the top window, and credentials are entered there.
            VisualApplet box = TestData.Top;
            box.VContext.ControlValues["ebUserName"] = "supervisor";
            box.VContext.ControlValues["ebPassword"] = "wrong";
            // A wrong password puts a validation message on the password box and takes no payment.
            box.CallRule("OnOverride");
            Assert.Contains(box.Commands.OfType<CmdSetValidationMsg>(), c => c.ControlID == "ebPassword");
            Assert.Equal(0m, Paid(0));
            box.VContext.ControlValues["ebPassword"] = "supervisor";
            // Valid credentials return through the callback, which takes the 45 check payment.
            box.CallRule("OnOverride");
            Assert.Equal(45m, Paid(0));
            Assert.Contains("accepted", Status);
        }

        [Fact]
        public void EscrowPaysWithinItsBalanceOncePerAccount()
        {
            Open(true, 1500);
            // Linking contact 1500 to the first charge and reloading makes that contact's escrow
            // accounts the ones the popup offers.
            Contact holder = new Contact { ContactKey = 1500 };
            new ChargeContactLink { ChargeKey = tran.Charges.Cast<ICharge>().First().ChargeKey, Contact = holder }.Update();
            tran.Load();
            reg.SetComponentProperty("DrawerTransaction.Tender", CashDrawerTender.Escrow);
            reg.CallRule("OnPaymentMethodSelect");
            // Account 1501 is refused for too little balance, the first try on 1500 pays 45, and
            // the second try on 1500 is refused because only one escrow payment is allowed. The
            // 155 left on 1500 means it held 200 before the payment.
            foreach (int account in new[] { 1501, 1500, 1500 })
            {
                reg.CallRule("OnEscrowAccountPopup");
                VisualApplet popup = TestData.Top;
                // The popup's grid is filled from its own account collection before the row is
                // selected.
                Fill(popup, "gdAccounts", (IEnumerable)popup.CompList.GetByID("EscrowAccountCollection"), "gcAccountKey").SelectRowByKey(account, true);
                popup.CallRule("OnSelectAccount");
                reg.SetComponentProperty("DrawerTransaction.TransactionAmount", 45m);
                reg.CallRule("OnTenderPay");
            }
            Assert.Contains("not enough balance", Messages);
            Assert.Contains("Only one escrow payment", Messages);
            Assert.Equal(45m, Paid(0));
            EscrowAccount escrow = new EscrowAccount { EscrowAccountKey = 1500 };
            escrow.LoadByKey();
            Assert.Equal(155m, escrow.AccountBalance);
        }

        [Fact]
        public void PaymentsViewClearsAppliesOverpaysEditsAndReverses()
        {
            Open(false, 1500, 1501);
            // The 20 check goes first to charge 0.
            Pay(CashDrawerTender.Check, 20m);
            reg.SetComponentProperty("DrawerTransaction.CheckNumber", "101");
            Assert.Equal(20m, Paid(0));
            GridState payments = Fill(reg, "gdPayments", new object[0], "gcTranNum");
            reg.CallRule("Rule_swpViewPayments");
            reg.CallRule("onViewPaymentsTabSelect");
            payments.SelectRowByKey(payments.Rows().First().Key, true);
            reg.CallRule("OnSelectPaymentFromGrid");

            // Clearing takes the whole 20 off the charge. Distributing then pays charge 1 its
            // 13.44, and the overpayment adds the remaining 6.56 to reach 20.
            reg.CallRule("OnClearDistributions");
            Assert.Equal(0m, Paid(0));
            Select(payments);
            reg.CallRule("OnDistributePayment");
            Assert.Equal(13.44m, Paid(1));
            Select(payments);
            reg.CallRule("OnAddOverpayment");
            Assert.Equal(20m, Paid(1));

            reg.CallRule("OnEditDistributions");
            IPaymentDistribution first = tran.PaymentDistributions.Cast<IPaymentDistribution>().First();
            GridState dists = Fill(reg, "gdDistributionGrid", tran.PaymentDistributions, "gcDistIndex");
            // The edited row carries only the new amount and the key matched against the
            // distribution grid's key column.
            GridState.GridRow row = new GridState.GridRow();
            row.Cells.Add(new GridState.GridCell { ColumnID = "gcDistDistribution", Value = 14m });
            row.Cells.Add(new GridState.GridCell { ColumnID = "gcDistIndex", Value = first.DistributionKey });
            dists.UpdatedRows.Add(row);
            reg.CallRule("OnEditDistribution");
            // 14 on the first distribution asks for more than the payment has left, and the box
            // must be answered before the next edit.
            Assert.Equal("The payment has not enough funds left to distribute.", TestData.BoxMessage);
            TestData.Answer("OK");
            row.Cells["gcDistDistribution"].Value = 10m;
            reg.CallRule("OnEditDistribution");
            // The asserted 16.56 is the new 10 plus the 6.56 overpayment.
            Assert.Equal(16.56m, Paid(1));
            reg.CallRule("OnEditDistributionsClosed");

            payments.SelectRowByKey(payments.Rows().First().Key, true);
            // Voiding the payment takes all of it off the charges, and the balance returns to the
            // full 58.44.
            reg.CallRule("OnVoidPayment");
            Assert.Contains("has been voided", Status);
            Assert.Equal(0m, Paid(1));
            Assert.Equal(58.44m, tran.DisplayTransactionBalance);
        }
    }
}
