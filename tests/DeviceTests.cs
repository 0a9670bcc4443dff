/*
 * Tests the register's device traffic. Rules queue CmdSendDeviceClientCommand objects on the
 * applet, and the tests deserialize them to check device names and parameters. Device replies go
 * back the other way: a response object is serialized and passed to the matching return rule. The
 * tests cover the customer display, scanner, printer, drawer, card and check readers, and the
 * machine check done at log-in. Open runs the initial load, so the start-up commands are queued
 * before any assertion.
 */
using System.Linq;
using Infor.Devices;
using InforDevices.Common;
using Welririx.Cashiering;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;
using Register = Welririx.Cashiering.CashRegisterApplet;

namespace Cashiering.Tests
{
    public class DeviceTests
    {
        public DeviceTests() { TestData.Fresh(); }

        static Register Open(int drawer)
        {
            Register register = TestData.StartRegister("cashier");
            TestData.PickRow("grdDrawerLookup", drawer, "OnZoomAction");
            register.RunInitialLoad();
            return register;
        }

        static DeviceCommand Sent(VisualApplet a, string command)
        {
            // Returns the last queued command with that name, or null when there is none, so a
            // later command of the same name takes the place of an earlier one.
            return a.Commands.OfType<CmdSendDeviceClientCommand>().Select(c => (DeviceCommand)DeviceControlUtilities.Deserialize(c.Command)).LastOrDefault(c => c.CommandName == command);
        }

        static string Reply(DeviceResponse r) { return DeviceControlUtilities.Serialize(r); }

        static IDrawerTransaction Payment(VisualApplet a) { return (IDrawerTransaction)a.CompList.GetByID("DrawerTransaction"); }

        static Register Scan(Register register)
        {
            // Clears earlier commands so that Sent finds only what the scan and later rules queue.
            register.Commands.Clear();
            register.CallRule("OnScannerReturn", Reply(new ScannerResponse { IsSuccess = true, BarcodeSymbology = "UPC-A", ScanData = "012345678905" }));
            return register;
        }

        static Welririx.Core.Result Swipe(VisualApplet a, string number, bool ok = true)
        {
            // ExpDate is given as year then month, "2812", which the payment shows as "12/2028".
            return a.CallRule("GetCardReadReturn", Reply(new MSRResponse { IsSuccess = ok, AccountNumber = number, FirstName = "JANE", MiddleInitial = "", LastName = "DOE", ExpDate = "2812" }));
        }

        [Fact]
        public void DisplayDrawerAndPrinterShowWhatTheRegisterSends()
        {
            Register register = Open(1000);
            // The initial load sends "Welcome" to the display and opens the scanner named in the
            // drawer's setup.
            Assert.Equal("Welcome", Sent(register, "DisplayString").Parameters[0]);
            Assert.Equal("Scanner 1", Sent(register, "OpenScanner").DeviceName);
            Scan(register);
            // After a scan the display shows the amount due and the change on two lines, joined by
            // a newline, with each amount in the current currency format.
            Assert.Equal("Amt Due: " + 25m.ToString("C") + "\nChange:  " + 0m.ToString("C"), Sent(register, "DisplayString").Parameters[0]);

            Payment(register).CheckNumber = "1001";
            // Confirming endorsement prints in slip mode, and the slip text includes the check
            // number set on the DrawerTransaction.
            register.CallRule("ConfirmEndorsement", "Yes");
            DeviceCommand slip = Sent(register, "SendToPrinter");
            Assert.Equal(new object[] { "Receipt Printer 1", PrinterMode.SlipMode }, new[] { slip.DeviceName, slip.Parameters[1] });
            Assert.Contains("chk#1001", (string)slip.Parameters[0]);

            // A no-sale opens the drawer's own drawer device.
            register.CallRule("onNoSale");
            Assert.Equal("Drawer 1", Sent(register, "OpenDrawer").DeviceName);
        }

        [Fact]
        public void SwipedCardAsksToChargeItAndCheckReadFillsTheCheck()
        {
            Register register = Scan(Open(1000));
            Swipe(register, "5500000000000004");
            // A good swipe switches the register to the payments tab and fills the card type, name
            // and expiry from the reply; an empty middle initial leaves a single space in the
            // name.
            Assert.Contains(register.Commands.OfType<CmdSetCurrentTab>(), c => c.TabID == "tpPayments");
            Assert.Equal(new[] { "MASTERCARD", "JANE DOE", "12/2028" }, new[] { Payment(register).CardType, Payment(register).CardholderName, Payment(register).CreditFormatedExp });
            // Opening the payments tab with a card pending asks whether to charge it to the full
            // account number.
            register.CallRule("onPaymentsTabSelect");
            Assert.Matches("^Charge .+ to account #5500000000000004$", TestData.BoxMessage);

            register.CallRule("OnReadCheck");
            Assert.Equal("Check Reader 1", Sent(register, "GetCheckRead").DeviceName);
            register.CallRule("GetCheckReadReturn", Reply(new MICRResponse { IsSuccess = true, RoutingNumber = "123456789", AccountNumber = "000123456789", CheckNumber = "1001" }));
            // The last three values set are the check number, the account number and the routing
            // number, in that order.
            Assert.Equal(new object[] { "1001", "000123456789", "123456789" }, register.Commands.OfType<CmdSetControlValue>().Select(c => c.Value).Skip(register.Commands.OfType<CmdSetControlValue>().Count() - 3));
        }

        [Theory]
        [InlineData("4111111111111111", "VISA")]
        [InlineData("378282246310005", "AMERICANEXPRESS")]
        [InlineData("6011111111111117", "DISCOVER")]
        [InlineData("3530111333300000", "VISA")]
        public void CardTypeComesFromTheNumberPrefix(string number, string type)
        {
            Register register = Scan(Open(1000));
            Swipe(register, number);
            Assert.Equal(type, Payment(register).CardType);
        }

        [Fact]
        public void BadCardReadAsksToSwipeAgain()
        {
            Register register = Scan(Open(1000));
            Assert.Equal("Bad card read. Try setting ready to swipe again.", Swipe(register, "", false).Description);
            // A failed read leaves no card pending, so the payments tab will not prompt to charge
            // one.
            Assert.Null(register.PendingCardResponse);
        }

        [Fact]
        public void RegisterValidatedForAnotherMachineRefusesTheLogIn()
        {
            // One machine reply is reused for both drawers; only the drawer's setup decides
            // whether it matches.
            string here = Reply(new MachineInformationResponse { IsSuccess = true, MachineName = "vm", CPUSerial = "0x41-0x1-0xd40-1", MACID = "02FC00000001" });
            Register register = Open(1003);
            // Drawer 1003 asks the machine device for its identity before log-in completes.
            Assert.Equal("MACHINE", Sent(register, "GetMachineInformation").DeviceName);
            register.CallRule("GetMachineInfoReturn", here);
            Assert.Equal("/Cashiering/Page/CashRegisterMain.aspx", AppletHost.Top.Url);

            // Fresh resets the data, so drawer 1004 starts without the log-in made for 1003.
            TestData.Fresh();
            register = Open(1004);
            register.CallRule("GetMachineInfoReturn", here);
            Assert.Equal("Register validation failed. Cannot log in register.", TestData.BoxMessage);
            CashDrawer drawer = new CashDrawer { CashDrawerKey = 1004 };
            drawer.LoadByKey();
            // After a failed validation the drawer is left in a status other than logged in.
            Assert.NotEqual(CashDrawerStatus.LoggedIn, drawer.DrawerStatus);
        }
    }
}
