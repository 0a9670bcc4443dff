/*
 * Drives the cash register through its charge rules after a drawer is opened. Each test adds,
 * finds, changes or removes charges through popups and then reads the RegisterTransaction's charge
 * collection. Popups are reached through TestData.Top, and grid picks are made by placing
 * GridState objects in an applet's control values before its rule runs. The tests also cover the
 * tree-menu rule names and the billing adapter's rebuild from a grid table. The constructor calls
 * TestData.Fresh, so each test begins from the same data.
 */
using System.Data;
using System.Linq;
using Welririx.Billing;
using Welririx.Cashiering;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;


namespace Cashiering.Tests
{
    public class ChargesTests
    {
        public ChargesTests() { TestData.Fresh(); }

        /// <summary>
        /// Starts a session as "cashier" and zooms into drawer 1000 from the drawer lookup grid,
        /// which leaves the register page on top with a RegisterTransaction component.
        /// </summary>
        private static VisualApplet Register()
        {
            VisualApplet register = TestData.StartRegister("cashier");
            TestData.PickRow("grdDrawerLookup", 1000, "OnZoomAction");
            return register;
        }

        private static ICharge[] Charges(VisualApplet register)
        {
            // Copies the current charges into an array, so later rules do not change what a caller
            // already holds.
            return ((IRegisterTransaction)register.CompList.GetByID("RegisterTransaction")).Charges.Cast<ICharge>().ToArray();
        }

        /// <summary>
        /// Builds a one-column grid state keyed on that column, with one row per key and none
        /// selected; tests select rows themselves or leave them unselected to test the empty case.
        /// </summary>
        private static GridState Rows(string column, params object[] keys)
        {
            DataTable t = new DataTable();
            t.Columns.Add(column, typeof(object));
            foreach (object k in keys)
                t.Rows.Add(k);
            GridState s = new GridState { KeyColumn = column };
            s.AddData(t);
            return s;
        }

        /// <summary>
        /// Adds one COPIES menu charge through its popup and returns the newest charge, which is
        /// read after the popup has closed.
        /// </summary>
        private static ICharge AddCopies(VisualApplet register, int quantity)
        {
            register.CallRule("OnChargeSelection", "CHARGE_MISC.COPIES");
            VisualApplet popup = TestData.Top;
            popup.SetComponentProperty("Charge.Quantity", quantity);
            popup.CallRule("CalculateChargeAmount");
            popup.CallRule("OnClickAddClose");
            return Charges(register).Last();
        }

        [Fact]
        public void MenuChargeIsTaxedAtTheSetupRateAndAddIsNotRepeated()
        {
            VisualApplet register = Register();
            register.CallRule("OnChargeSelection", "CHARGE_MISC.COPIES");
            // A menu charge opens the ChargeValues popup, where quantity and price are entered
            // before the amount is calculated.
            Assert.Equal("/Cashiering/Applets/ExternalCharges/ChargeValues.aspx", AppletHost.Top.Url);
            VisualApplet popup = TestData.Top;
            popup.SetComponentProperty("Charge.Quantity", 3);
            popup.CallRule("CalculateChargeAmount");
            // OnClickAdd keeps the popup open, so the price change below starts a second charge in
            // the same popup.
            popup.CallRule("OnClickAdd");
            popup.SetComponentProperty("Charge.UnitPrice", 10.01m);
            popup.CallRule("CalculateChargeAmount");
            popup.CallRule("OnClickAddClose");

            ICharge[] charges = Charges(register);
            // The first charge is 3 × 10.00 taxed at 7.5%. The second is 10.01 × 1.075 = 10.76075,
            // rounded to 10.76, so it is priced as a single unit.
            Assert.Equal(new[] { 30.00m, 2.25m, 32.25m, 10.76m }, new[] { charges[0].Subtotal, charges[0].Tax, charges[0].Total, charges[1].Total });
            // Distinct keys show that the second add created a new charge and did not save over
            // the first.
            Assert.NotEqual(charges[0].ChargeKey, charges[1].ChargeKey);
            Assert.Equal("/Cashiering/Page/CashRegisterMain.aspx", AppletHost.Top.Url);
        }

        [Fact]
        public void GroupChargeIsPickedFromTheEffectiveSetupsOfItsGroup()
        {
            VisualApplet register = Register();
            register.CallRule("OnChargeSelection", "GROUP_PERMITS");
            VisualApplet popup = TestData.Top;
            popup.CallRule("PerformSearch");
            IChargeSetupCollection found = (IChargeSetupCollection)popup.CompList.GetByID("ChargeSetupCollection");
            // Searching a group lists its setups in this order: DOG, YARD, RENEW.
            Assert.Equal(new[] { "PERMIT.DOG", "PERMIT.YARD", "PERMIT.RENEW" }, found.Cast<IChargeSetup>().Select(s => s.ChargeType));

            GridState grid = Rows("gridColumn1", "PERMIT.DOG", "PERMIT.YARD");
            popup.VContext.ControlValues["gdSearch"] = grid;
            // Two rows are shown but none is selected, so Next is refused with a message box,
            // which must be answered before the test continues.
            popup.CallRule("OnClickNext");
            Assert.Equal("Select a charge type.", TestData.BoxMessage);
            TestData.Answer("OK");
            grid.SelectRowByKey("PERMIT.YARD", true);
            popup.CallRule("OnClickNext");
            // Previous returns to the SearchCharges page, and Next goes forward again with YARD
            // still selected.
            popup.CallRule("OnClickPrevious");
            Assert.Equal("/Cashiering/Applets/ExternalCharges/SearchCharges.aspx", AppletHost.Top.Url);
            popup.CallRule("OnClickNext");
            popup.CallRule("OnClickAddClose");
            // Only one charge exists, showing that the step back and forth did not add a second
            // one.
            Assert.Equal(5.00m, Charges(register).Single().Total);
        }

        /// <summary>Gives the top search applet its swapped-in view's grid, as the search host page does, and searches.</summary>
        private static GridState SearchExternalCharges()
        {
            VisualApplet search = TestData.Top;
            // The grid's ID, moniker and key column mirror the page markup, so the search applet
            // can fill it with ExternalCharge rows keyed by EXTCHGKEY.
            Grid grid = new Grid { ID = "gdExternalCharges", Moniker = "Welririx.Cashiering.ExternalCharge", KeyColumn = "EXTCHGKEY" };
            grid.Controls.Add(new GridColumn { ID = "EXTCHGKEY", Bind = "ExternalChargeKey" });
            search.VContext.Page = new Page { Applet = search };
            search.VContext.Page.Controls.Add(grid);
            // The applet finds its results grid through the name in this control value, so it must
            // hold the grid's ClientID.
            search.VContext.ControlValues["searchEditBoxGridName"] = grid.ClientID;
            search.CallRule("PerformSearch");
            return grid.State;
        }

        [Fact]
        public void UnpaidExternalChargesAreFoundAndSelected()
        {
            VisualApplet register = Register();
            register.CallRule("OnChargeSelection", "CHARGE_MISC.PARKING");
            // PARKING is an external charge type, so selection opens the ExternalChargeControl
            // search instead of the ChargeValues popup.
            Assert.Contains("Welririx_Cashiering_ExternalChargeControl.ascx", AppletHost.Top.Url);
            GridState found = SearchExternalCharges();
            Assert.Equal(3, found.Rows().Count());
            found.SelectRowByKey(1000, true);
            found.SelectRowByKey(1001, true);
            Assert.True(TestData.Top.CallRule("SelectRecord").IsSuccess);
            // Both selected external charges are added, and sorting makes the check independent of
            // the order in which they are added.
            Assert.Equal(new[] { 26.25m, 42.00m }, Charges(register).Select(c => c.Total).OrderBy(t => t));
            // Added rows leave the search grid, so one of the three rows found is left.
            Assert.Single(found.Rows());
            TestData.Top.CallRule("QuitSearch");

            register.CallRule("OnChargeSelection", "GROUP_PERMITS");
            // Choosing a type from a group leads to the same external-charge search, which is why
            // SearchExternalCharges is reused after Next.
            GridState types = Rows("gridColumn1", "PERMIT.RENEW");
            types.SelectRowByKey("PERMIT.RENEW", true);
            TestData.Top.VContext.ControlValues["gdSearch"] = types;
            TestData.Top.CallRule("OnClickNext");
            SearchExternalCharges().SelectRowByKey(1003, true);
            Assert.True(TestData.Top.CallRule("SelectRecord").IsSuccess);
            Assert.Equal(30.00m, Charges(register).Last().Total);
        }

        [Fact]
        public void ChargeIsChangedThenRemoved()
        {
            VisualApplet register = Register();
            ICharge charge = AddCopies(register, 1);
            // OnChangeCharge reopens the charge popup for an existing key; saving it updates that
            // charge and does not add a new one.
            register.CallRule("OnChangeCharge", charge.ChargeKey);
            VisualApplet popup = TestData.Top;
            popup.SetComponentProperty("Charge.Quantity", 2);
            popup.CallRule("CalculateChargeAmount");
            popup.CallRule("OnClickSave");
            // Two copies at 10.75 each (10.00 plus 7.5% tax) give 21.50.
            Assert.Equal(21.50m, Charges(register).Single().Total);

            GridState grid = new GridState();
            // Removal is read from the grid's deleted keys, not from its selected rows.
            grid.DeletedKeys.Add(charge.ChargeKey);
            register.VContext.ControlValues["gdChargesGrid"] = grid;
            register.CallRule("OnRemoveCharge");
            Assert.Empty(Charges(register));
            Charge gone = new Charge { ChargeKey = charge.ChargeKey };
            gone.LoadByKey();
            // The charge is deleted from storage as well as from the transaction.
            Assert.False(gone.IsLoaded);
        }

        [Fact]
        public void DetailsAreSavedAndTheirRecordsOpen()
        {
            VisualApplet register = Register();
            Account account = new Account { Number = "A-77" };
            account.Update();
            // The application and account are saved first, so the click-through rules can load
            // them by key.
            Welririx.CDR.Application app = new Welririx.CDR.Application { CDRProductFamily = Welririx.CDR.CDRProductFamily.Building, CDRProductFamilyApplicationKey = 77 };
            app.Update();
            // Detail names the viewer applet for the charge, and ParentKey points at the account
            // that OnZoomParentRecord opens.
            Charge charge = new Charge { Detail = "Welririx.Billing.AccountInformationViewerApplet", ParentKey = account.AccountKey };
            charge.InternalCharge.Account = account;
            charge.InternalCharge.Application = app;
            ((IRegisterTransaction)register.CompList.GetByID("RegisterTransaction")).AddCharge(charge);

            register.CallRule("OnZoomDetails", charge.ChargeKey);
            VisualApplet viewer = TestData.Top;
            Assert.Equal("/Cashiering/Applets/ExternalCharges/ExternalChargeViewer.aspx", AppletHost.Top.Url);
            // The application click-through opens the Building viewer that matches the
            // application's product family.
            viewer.CallRule("onAPClickThru");
            Assert.IsType<Welririx.CDR.Building.BldgApplicationViewerApplet>(TestData.Top);
            TestData.Top.CallRule("DefaultCloseRule");
            viewer.CallRule("onAcctClickThru");
            // The account click-through shows a fields grid in which one Value cell holds the
            // account number.
            Assert.Contains(((GridState)TestData.Top.VContext.ControlValues["gdFields"]).Rows(), r => "A-77".Equals(r.Cells["Value"].Value));
            TestData.Top.CallRule("DefaultCloseRule");
            viewer.SetComponentProperty("Charge.ChargeID", "X-1");
            // Saving in the viewer writes the new ChargeID to the charge held by the register.
            viewer.CallRule("DefaultSaveRule");
            Assert.Equal("X-1", Charges(register).Single().ChargeID);

            register.CallRule("OnZoomParentRecord", charge.ChargeKey);
            Assert.Equal("/Platform/RecordViewer.aspx", AppletHost.Top.Url);
            TestData.Top.CallRule("DefaultCloseRule");
            Assert.Equal("/Cashiering/Page/CashRegisterMain.aspx", AppletHost.Top.Url);
        }

        [Fact]
        public void ExternalChargesAppletTaxesRoundsAndAdds()
        {
            VisualApplet register = Register();
            // Opens the applet as a child that shares the register's RegisterTransaction, so
            // OnAddCharge adds to that transaction.
            register.CallChildApplet("Welririx.Cashiering.ExternalChargesApplet", null, register.CompList.GetByID("RegisterTransaction"));
            VisualApplet child = TestData.Top;
            child.SetComponentProperty("Charge.ChargeSetup.ChargeType", "PERMIT.DOG");
            child.CallRule("OnChargeChange");
            child.SetComponentProperty("Charge.Quantity", 3);
            child.SetComponentProperty("Charge.UnitPrice", 12.50m);
            child.CallRule("OnQuantityPriceChange");
            child.CallRule("OnAddCharge");
            ICharge added = Charges(register).Single();
            // 3 × 12.50 = 37.50; 37.50 × 0.075 = 2.8125, which rounds to 2.81; 37.50 + 2.81 =
            // 40.31.
            Assert.Equal(new[] { 37.50m, 2.81m, 40.31m }, new[] { added.Subtotal, added.Tax, added.Total });
        }

        [Fact]
        public void EscrowDepositIsAddedOnce()
        {
            VisualApplet register = Register();
            Welririx.Resources.EscrowAccount escrow = new Welririx.Resources.EscrowAccount { AccountNumber = "E-9", MaximumAccountBalanceValue = 500m };
            escrow.Update();
            register.CallChildApplet("Welririx.Cashiering.EscrowChargesApplet", null, register.CompList.GetByID("RegisterTransaction"));
            VisualApplet child = TestData.Top;
            // The same escrow account is picked and added twice; a new grid state is built for
            // each pass.
            for (int i = 0; i < 2; i++)
            {
                GridState picked = Rows("Key", escrow.EscrowAccountKey);
                picked.SelectRowByKey(escrow.EscrowAccountKey, true);
                child.CallRule("OnContractorEntryReturn", picked);
                child.SetComponentProperty("Charge.Total", 50m);
                child.CallRule("OnAddCharge");
            }
            // Only one 50.00 deposit is kept after the second add.
            Assert.Equal(50m, Charges(register).Single().Total);
        }

        [Fact]
        public void TreeMenusNameTheirRules()
        {
            TreeMenuFactory factory = new TreeMenuFactory();
            // Each of these three nodes gives one menu item whose rule name is checked.
            Assert.Equal("onAddNewChargeSetup", factory.createMenu("nodeExternalCharges", null).Single().RuleName);
            Assert.Equal("onConfigureRegHW", factory.createMenu("nodeRegister", null).Single().RuleName);
            Assert.Equal("onAddMerchantAccount", factory.createMenu("nodePaymentProcessing", null).Single().RuleName);
            // A known node with no items gives an empty menu, while an unknown node gives null.
            Assert.Empty(factory.createMenu("nodeBillCharges", null));
            Assert.Null(factory.createMenu("nodeOther", null));
        }

        [Fact]
        public void BillingAccountAdapterChecksTheTableItRebuildsFrom()
        {
            BillingAccountAdapter adapter = new BillingAccountAdapter();
            Charge charge = new Charge { ParentKey = 1000, ChargeKey = 1001, Total = 9m };
            // Add succeeds for a charge that has a parent key and a total, before any rebuild.
            Assert.True(adapter.Add(charge).IsSuccess);
            ICharge rebuilt;
            // A table with no columns gives result code 21 and leaves rebuilt null.
            Assert.Equal(21, adapter.ReContructAccountCharges(new DataTable(), new DBOperativeCollection(), new DBOperativeCollection(), charge, out rebuilt).Code);
            Assert.Null(rebuilt);
            DataTable t = new DataTable();
            foreach (string c in "gcPaySpecificbill gcBillKey gcAllocatedAmount gcAdjustmentKey gcOneoffChargeKey gcDepositChargeKey gcDepositAdjustmentKey gcApplicationFeeKey gcPayOrder gcLineItemKey gcLineItemIndicator".Split(' '))
                t.Columns.Add(c);
            // A single empty row is filled only in its one-off charge key, which holds the account
            // number that the adapter rebuilds from.
            t.Rows.Add(t.NewRow());
            t.Rows[0]["gcOneoffChargeKey"] = "100-200";
            // Clear empties the adapter before the rebuild, so the result comes only from the
            // table.
            adapter.Clear();
            adapter.ReContructAccountCharges(t, new DBOperativeCollection(), new DBOperativeCollection(), charge, out rebuilt);
            Assert.Equal(9m, rebuilt.Total);
            // The rebuilt charge keeps the 9.00 total of the charge passed in, and the two charges
            // found for the account are attached as its selected charges.
            Assert.Equal(new[] { 18.25m, 42.50m }, charge.SelectedCharges.Cast<ICharge>().Select(c => c.Total).OrderBy(x => x));
        }
    }
}
