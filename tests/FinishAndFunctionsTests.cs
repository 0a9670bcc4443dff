/*
 * Covers what the register does to finish, suspend, void and cash transactions. The constructor
 * resets data and opens drawer 1000 as "cashier", and each test then resumes stored transactions
 * by number. Tran reloads a transaction from storage, so the assertions check saved state and not
 * the copy held by the applet. Popup pages are driven by setting control values and calling their
 * rules, and message boxes are answered through TestData.
 */
using System.Data;
using System.Linq;
using Infor.Devices;
using InforDevices.Common;
using Welririx.Cashiering;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;


namespace Cashiering.Tests
{
    public class FinishAndFunctionsTests
    {
        private readonly VisualApplet register;

        public FinishAndFunctionsTests()
        {
            TestData.Fresh();
            register = TestData.StartRegister("cashier");
            TestData.PickRow("grdDrawerLookup", 1000, "OnZoomAction");
        }

        private static RegisterTransaction Tran(int number)
        {
            // Loads by RegisterTransactionNumber. The caller checks IsLoaded when the transaction
            // may have been deleted.
            RegisterTransaction t = new RegisterTransaction { RegisterTransactionNumber = number };
            t.LoadByKey();
            return t;
        }

        /// <summary>Picks a row in a grid of the top applet as its page would.</summary>
        private static VisualApplet Pick(string grid, int key)
        {
            DataTable t = new DataTable();
            t.Columns.Add("Key", typeof(int));
            t.Rows.Add(key);
            GridState state = new GridState { KeyColumn = "Key" };
            state.AddData(t);
            // The single row is selected, because the select and load rules act on selected rows.
            state.SelectRowByKey(key, true);
            TestData.Top.VContext.ControlValues[grid] = state;
            return TestData.Top;
        }

        [Fact]
        public void PaidTransactionIsFinishedWithAPayerAndItsReceiptShown()
        {
            // Transaction 1001 is resumed with its charges. Taking a receipt first requires a
            // payer to be chosen on the SelectPayer page.
            register.CallRule("OnResumeTransactionReturn", 1001);
            register.CallRule("onReceipt");
            Assert.Equal("/Cashiering/Applets/Contacts/SelectPayer.aspx", AppletHost.Top.Url);
            Pick("gcContactGrid", 1001).CallRule("DefaultSelectRule");
            // Choosing contact 1001 shows a message about an unpaid fine, and the transaction is
            // still finished.
            Assert.StartsWith("Unpaid fine on record. Ask for proof of payment.", TestData.BoxMessage);

            RegisterTransaction done = Tran(1001);
            // Finishing sets status "C", marks the related application fee paid and records the
            // payer on the transaction.
            Assert.Equal("C", done.Status);
            Welririx.CDR.ApplicationFee fee = new Welririx.CDR.ApplicationFee { ApplicationFeeKey = 4005 };
            fee.LoadByKey();
            Assert.True(fee.IsPaid);
            Assert.Equal(1001, done.Contact.ContactKey);
            // The stored receipt text includes the change due, formatted in the current currency.
            Assert.Contains("Change  " + 10m.ToString("C"), done.ReceiptDisplay_Text);

            VisualApplet receipt = TestData.Top;
            Assert.Equal("/Cashiering/Applets/Receipt/PrintReceipt.aspx", AppletHost.Top.Url);
            // The receipt page and its group box are built by hand so the initial load has a
            // container for its labels.
            PrintReceipt page = new PrintReceipt { Applet = receipt };
            GroupBox box = new GroupBox { ID = "grpMainPage" };
            page.Controls.Add(box);
            receipt.VContext.Page = page;
            receipt.RunInitialLoad();
            string[] text = box.Controls.OfType<Label>().Select(l => l.ID + "=" + l.Text).ToArray();
            // Labels show the 50.00 total, the cash tender, 10.00 change and the footer, with
            // amounts in a fixed two-decimal format rather than currency format.
            Assert.Contains("lblTotalAmount=50.00", text);
            Assert.Contains("lblTender_15=Recieved Cash", text);
            Assert.Contains("lblSubtotalChange=10.00", text);
            Assert.Contains("lblFooter=Thank you for your payment.", text);

            // Closing the receipt returns to the register page.
            receipt.CallRule("OnReceiptClose");
            Assert.Equal("/Cashiering/Page/CashRegisterMain.aspx", AppletHost.Top.Url);
        }

        [Fact]
        public void CdrChargesNeedAPayer()
        {
            register.CallRule("OnResumeTransactionReturn", 1001);
            register.CallRule("onReceipt");
            // Closing the payer popup without a choice is refused, and the transaction keeps
            // status " ".
            Assert.Equal("Payer is required for this transaction", TestData.Top.CallRule("DefaultCloseRule").Description);
            Assert.Equal(" ", Tran(1001).Status);
        }

        [Fact]
        public void TransactionIsSuspendedThenResumedAndTheRegisterShowsIt()
        {
            register.RunInitialLoad();
            register.CallRule("OnResumeTransactionReturn", 1000);
            Assert.Equal(" ", Tran(1000).Status);
            // With a transaction open, this rule asks for confirmation before it suspends; the
            // "Yes" answer sets status "S".
            register.CallRule("OnSuspendResumTransaction");
            TestData.Answer("Yes");
            Assert.Equal("S", Tran(1000).Status);

            // With nothing open, the same rule opens the resume list.
            register.CallRule("OnSuspendResumTransaction");
            Assert.EndsWith("ResumeTransaction.ascx", System.Web.HttpUtility.UrlDecode(AppletHost.Top.Url));
            Pick("grdTrans", 1000).CallRule("DefaultLoadRule");
            Assert.Equal(" ", Tran(1000).Status);
            // Resuming puts status " " back and ties the transaction to the current drawer.
            Assert.Equal(1000, Tran(1000).CashDrawer.CashDrawerKey);

            // The browser comes back to the register's window: its first load does not run again.
            register.RunInitialLoad();
            // The status label names the resumed transaction, and the display shows its 5.38
            // amount due with zero change.
            Assert.Equal("Transaction #1000 has been resumed", register.GetControlValue("lblStatus"));
            DeviceCommand shown = register.Commands.OfType<CmdSendDeviceClientCommand>().Select(c => (DeviceCommand)DeviceControlUtilities.Deserialize(c.Command)).Last(c => c.CommandName == "DisplayString");
            Assert.Equal("Amt Due: " + 5.38m.ToString("C") + "\nChange:  " + 0m.ToString("C"), shown.Parameters[0]);
        }

        [Fact]
        public void NoSaleIsRecorded()
        {
            register.CallRule("onNoSale");
            Assert.Equal("No Sale: Close cash drawer when finished.", TestData.BoxMessage);
            RegisterTransactionCollection all = new RegisterTransactionCollection();
            all.Load();
            // A no-sale is saved as a NoSale transaction with status "C", after a message telling
            // the cashier to close the drawer.
            Assert.Contains(all.Cast<RegisterTransaction>(), t => t.TransactionType == CashRegTranType.NoSale && t.Status == "C");
        }

        [Fact]
        public void CheckIsCashedWithinTheDrawerFundsAndNotByItsCashier()
        {
            register.CallRule("OnCashCheckClicked");
            Assert.Equal("/Cashiering/Page/ExchangeTender.aspx", AppletHost.Top.Url);
            register.SetComponentProperty("RegisterTransaction.AssociatedEmployee.EmployeeID", "E100");
            register.SetComponentProperty("DrawerTransaction.TransactionAmount", 20m);
            // E100 is the cashier's own ID, so cashing the check for that employee gives result
            // code 21.
            Assert.Equal(21, register.CallRule("OnCashACheck").Code);

            register.SetComponentProperty("RegisterTransaction.AssociatedEmployee.EmployeeID", "E200");
            register.SetComponentProperty("DrawerTransaction.TransactionAmount", 500m);
            register.CallRule("OnCashACheck");
            // 500.00 is more than the drawer holds, so a message is set in a control and nothing
            // is cashed.
            Assert.Contains(register.Commands.OfType<CmdSetControlValue>(), c => (string)c.Value == "Register has insufficent funds to process this request.");

            register.SetComponentProperty("DrawerTransaction.TransactionAmount", 20m);
            register.CallRule("OnCashACheck");
            // The accepted 20.00 exchange shows a message box, and once it is answered the
            // register page returns.
            TestData.Answer("OK");
            Assert.Equal("/Cashiering/Page/CashRegisterMain.aspx", AppletHost.Top.Url);
            DrawerTransactionCollection entries = new DrawerTransactionCollection();
            entries.Load();
            // The exchange writes two drawer entries: a 20.00 check taken in at drawer 1000 and a
            // 20.00 cash-out.
            Assert.Contains(entries.Cast<DrawerTransaction>(), e => e.Tender == CashDrawerTender.Check && e.TransactionAmount == 20m && e.CashDrawer.CashDrawerKey == 1000);
            Assert.Contains(entries.Cast<DrawerTransaction>(), e => e.TransactionType == CashDrawerTranType.CashOut && e.TransactionAmount == 20m);
            RegisterTransactionCollection all = new RegisterTransactionCollection();
            all.Load();
            RegisterTransaction cashed = all.Cast<RegisterTransaction>().Single(t => t.TransactionType == CashRegTranType.VoidExchange);
            // The VoidExchange transaction records the check's employee, E200, along with the
            // cashier, the user who added it and the register.
            Assert.Equal(new[] { "E200", "E100", "E100", "REG-01" }, new[] { cashed.AssociatedEmployee.EmployeeID, cashed.Cashier.EmployeeID, cashed.AddedBy, cashed.CashRegister.RegisterID });
        }

        [Fact]
        public void UnpaidTransactionIsCancelledAndPaidOneVoided()
        {
            register.CallRule("OnResumeTransactionReturn", 1000);
            register.CallRule("onVoidTransaction");
            TestData.Answer("OK");
            // A transaction with no payment is removed entirely along with its charge, after one
            // OK answer.
            Assert.False(Tran(1000).IsLoaded);
            Assert.True(new Charge { ChargeKey = 1000 }.LoadByKey().IsNoDataFound);

            register.CallRule("OnResumeTransactionReturn", 1002);
            register.CallRule("onVoidTransaction");
            // A paid transaction opens the void page, which needs a supervisor's login.
            Assert.Equal("/Cashiering/Page/VoidRegTransaction.aspx", AppletHost.Top.Url);
            // Each try gives a user name, password and the control expected to show the error: a
            // wrong password flags the password, and the cashier's own login flags the user name.
            foreach (string[] tryout in new[] { new[] { "supervisor", "wrong", "ebPassword" }, new[] { "cashier", "cashier", "ebUserName" } })
            {
                register.VContext.ControlValues["ebUserName"] = tryout[0];
                register.VContext.ControlValues["ebPassword"] = tryout[1];
                register.VContext.ControlValues["ebVoidReason"] = "ERR";
                register.CallRule("OnVoidComplete");
                Assert.Contains(register.Commands.OfType<CmdSetValidationMsg>(), c => c.ControlID == tryout[2]);
                Assert.False(Tran(1002).IsVoided);
            }
            register.VContext.ControlValues["ebUserName"] = "supervisor";
            register.VContext.ControlValues["ebPassword"] = "supervisor";
            // The void reason "ERR" set in the loop remains in place for this call.
            register.CallRule("OnVoidComplete");
            RegisterTransaction voided = Tran(1002);
            Assert.True(voided.IsVoided);
            Assert.Equal("ERR", voided.VoidReason.Code);
            // Voiding sets the charge's payment amount to zero and keeps the charge.
            Assert.Equal(0m, voided.Charges.Cast<Charge>().Single().PaymentAmount);
            Assert.Equal("/Cashiering/Page/CashRegisterMain.aspx", AppletHost.Top.Url);
        }

        [Fact]
        public void DrawerTransactionListsOpen()
        {
            // "REG" and "DRWR" open the register and drawer transaction searches. QuitSearch
            // closes the first search before the second is opened.
            register.CallRule("OnViewTransaction", "REG");
            Assert.Contains("SearchRegTransactionsApplet.ascx", System.Web.HttpUtility.UrlDecode(AppletHost.Top.Url));
            TestData.Top.CallRule("QuitSearch");
            register.CallRule("OnViewTransaction", "DRWR");
            Assert.Contains("SearchDrawerTransactionApplet.ascx", System.Web.HttpUtility.UrlDecode(AppletHost.Top.Url));
        }
    }
}
