/*
 * Tests the internal-charge popups reached from the register's charge menu: searching billing and
 * CDR charges, handling an account number with no match, and adding escrow deposits and donations.
 * Each test opens drawer 1000 as "cashier", then reads the added charges through the Charges
 * property, which always returns the register transaction's live collection. Grid picks are made
 * with GridState objects placed in the popup's control values.
 */
using System.Collections;
using System.Linq;
using Welririx.Cashiering;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Cashiering.Tests
{
    public class InternalChargesTests
    {
        private readonly VisualApplet register;

        public InternalChargesTests()
        {
            TestData.Fresh();
            register = TestData.StartRegister("cashier");
            TestData.PickRow("grdDrawerLookup", 1000, "OnZoomAction");
        }

        /// <summary>
        /// Reads through to the component on each access, so it reflects charges added by rules
        /// called after the test starts.
        /// </summary>
        private IChargeCollection Charges { get { return ((IRegisterTransaction)register.CompList.GetByID("RegisterTransaction")).Charges; } }

        /// <summary>Opens the internal search with the results grid its page would show.</summary>
        private VisualApplet OpenSearch(out GridState results)
        {
            register.CallRule("OnChargeSelection", "INTERNAL");
            VisualApplet search = TestData.Top;
            Grid grid = new Grid { KeyColumn = "ApNumber" };
            grid.Controls.Add(new GridColumn { ID = "ApNumber", Bind = "ChargeKey" });
            // Source rebuilds the table from ChargeCollection each time it is read, so the results
            // grid follows the rows the rules add or remove.
            results = new GridState { KeyColumn = "ApNumber", Source = () => grid.ToTable(search.CompList.GetByID("ChargeCollection") as IEnumerable) };
            search.VContext.ControlValues["gdResults"] = results;
            // Sets the location choice to "Address", as the page does.
            search.VContext.ControlValues["ddbLocationSelection"] = "Address";
            return search;
        }

        [Fact]
        public void SearchByNameFindsBillingAndCdrChargesAndAddsTheTwoSelected()
        {
            GridState results;
            VisualApplet search = OpenSearch(out results);
            search.VContext.ControlValues["ebLName"] = "rivers";
            // The name is set both as a control value and on the Charge component, as the page
            // would post it.
            search.SetComponentProperty("Charge.Search_Name", "rivers");
            Assert.True(search.CallRule("OnSearchCharge").IsSuccess);
            IChargeCollection found = (IChargeCollection)search.CompList.GetByID("ChargeCollection");
            Assert.Equal(new[] { "Billing.Account", "Billing.Account", "CDR.Building", "CDR.Building" }, found.Cast<ICharge>().Select(c => c.ChargeSetup.ChargeType));
            // After a search every result row is selected, and the label shows the total of all
            // four, 285.75.
            Assert.Equal(4, results.SelectedRows.Count);
            Assert.Equal(285.75m, search.VContext.ControlValues["lSelectedAmount"]);

            search.CallRule("OnDeselectAllCharges");
            results.SelectRowByKey(((ICharge)found[1]).ChargeKey, true);
            results.SelectRowByKey(((ICharge)found[2]).ChargeKey, true);
            search.CallRule("OnRowSelect");
            // Rows 1 and 2 come to 168.25, which is 18.25 + 150.00.
            Assert.Equal(168.25m, search.VContext.ControlValues["lSelectedAmount"]);

            search.CallRule("OnAddCharge");
            Assert.Equal(new[] { 18.25m, 150m }, Charges.Cast<ICharge>().Select(c => c.Total).OrderBy(t => t));
            // Added charges leave the results, so two are left, and searching again does not bring
            // them back.
            Assert.Equal(2, found.Count);
            search.CallRule("OnSearchCharge");
            Assert.Equal(2, found.Count);
        }

        [Fact]
        public void EmptySearchAndUnmatchedAccountAreAnswered()
        {
            GridState results;
            VisualApplet search = OpenSearch(out results);
            // A search with no parameters is refused with this description.
            Assert.Equal("Specify at least one search parameter.", search.CallRule("OnSearchCharge").Description);

            search.VContext.ControlValues["ebSearchAccountNumber"] = "999";
            search.CallRule("OnAccountNumberChange");
            Assert.Equal("No account has this number.", TestData.BoxMessage);
            TestData.Answer("OK");
            ICharge charge = (ICharge)search.CompList.GetByID("Charge");
            Assert.Equal("999", charge.InternalCharge.AccountNumber);
            // An account number with no match is kept on the charge, which is marked "UNMATC"
            // after the message is answered.
            Assert.Equal("UNMATC", charge.Status);
        }

        [Fact]
        public void EscrowDepositIsAddedOnce()
        {
            for (int i = 0; i < 2; i++)
            {
                register.CallRule("OnChargeSelection", "ESCROWDEPOSIT");
                // The same escrow account is picked each time; the second pick does not add a
                // second deposit.
                TestData.PickRow("gdGenericSearch", 4001, "SelectRecord");
            }
            ICharge deposit = Charges.Cast<ICharge>().Single();
            Assert.Equal("EscrowAccount", deposit.ChargeSetup.ChargeType);
            Assert.Equal("ESC-1001", deposit.InternalCharge.EscrowAccount.AccountNumber);
        }

        [Fact]
        public void DonationNeedsAnAmountAndIsAddedOncePerAccount()
        {
            register.CallRule("OnChargeSelection", "DONATION");
            VisualApplet donation = TestData.Top;
            // SourceID tells OnPopupWindowOpen which box opened the account search, so the picked
            // account is filled in there.
            donation.VContext.SourceID = "ebSearchAccountBillNumber";
            donation.CallRule("OnPopupWindowOpen");
            TestData.PickRow("gdGenericSearch", 4001, "SelectRecord");
            donation.VContext.ControlValues["rbaDonationChoice"] = "Single";
            donation.VContext.ControlValues["ebAmount"] = "";
            // An empty amount is refused with a validation message on the popup.
            donation.CallRule("OnAddDonation");
            Assert.Contains(donation.Commands.OfType<CmdSetValidationMsg>(), m => m.Message == "Value must be greater than 0.");

            donation.VContext.ControlValues["ebAmount"] = 25m;
            donation.CallRule("OnAddDonation");
            // The second add is for the same account and amount, and it is not added as a second
            // charge.
            donation.CallRule("OnAddDonation");
            ICharge gift = Charges.Cast<ICharge>().Single();
            Assert.Equal("Billing.Donation", gift.ChargeSetup.ChargeType);
            Assert.Equal(25m, gift.Total);
            Assert.Equal("100-200", gift.InternalCharge.Account.Number);
        }
    }
}
