/*
 * xUnit tests of how the register logs a cashier in to a cash drawer and out again. Each test
 * starts on a fresh data copy, drives the applets through TestData or AppletHost, and checks the
 * top window's URL, the message box text, and the drawer state read back from the store. Drawer
 * 1000 logs straight in, 1001 needs a count-in, and 1002 is held by another cashier. Closing all
 * five seeded drawers leaves none to pick.
 */
using System.Linq;
using Welririx.Cashiering;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Cashiering.Tests
{
    public class RegisterLoginTests
    {
        public RegisterLoginTests() { TestData.Fresh(); }

        /// <summary>
        /// Loads a new instance by key, so the status is what the rules saved, not what an applet
        /// holds in memory.
        /// </summary>
        private static CashDrawer Drawer(int key)
        {
            CashDrawer drawer = new CashDrawer { CashDrawerKey = key };
            drawer.LoadByKey();
            return drawer;
        }

        [Fact]
        public void StartShowsWelcomeThatRaisesTheLogIn()
        {
            // Unlike TestData.StartRegister, this does not raise LogInRegister, so the Welcome
            // page stays on top.
            VisualApplet register = AppletHost.Start("Welririx.Cashiering.CashRegisterApplet", TestData.User("cashier"));
            Assert.Equal("/Cashiering/Page/Welcome.aspx", AppletHost.Top.Url);
            register.RunInitialLoad();
            // The Welcome page's script is what raises LogInRegister in a browser, and the next
            // call stands in for it.
            Assert.Contains(register.Commands.OfType<CmdRenderScript>(), c => c.Script.Contains("LogInRegister"));

            register.CallRule("LogInRegister");
            Assert.Equal("/Cashiering/Applets/Login/LoginUser.aspx", AppletHost.Top.Url);
        }

        [Fact]
        public void AvailableDrawerLogsInAndOpensTheRegister()
        {
            VisualApplet register = TestData.StartRegister("cashier");
            TestData.PickRow("grdDrawerLookup", 1000, "OnZoomAction");

            Assert.Equal("/Cashiering/Page/CashRegisterMain.aspx", AppletHost.Top.Url);
            CashDrawer drawer = Drawer(1000);
            Assert.Equal(CashDrawerStatus.LoggedIn, drawer.DrawerStatus);
            Assert.Equal("E100", drawer.Cashier.EmployeeID);

            register.RunInitialLoad();
            // After the initial load, btnNoSale's attribute is set true and btnReceipt's false.
            Assert.Contains(register.Commands.OfType<CmdSetControlAttribute>(), c => c.ControlID == "btnNoSale" && (bool)c.Value);
            Assert.Contains(register.Commands.OfType<CmdSetControlAttribute>(), c => c.ControlID == "btnReceipt" && !(bool)c.Value);
            // No view is rendered here: the charge setups outnumber its Selection_ buttons (none).
            Assert.True(register.CallRule("Rule_swpCharges").IsSuccess);
        }

        [Fact]
        public void CountedInDrawerIsCountedInThenLoggedIn()
        {
            TestData.StartRegister("cashier");
            TestData.PickRow("grdDrawerLookup", 1001, "OnZoomAction");

            VisualApplet countIn = TestData.Top;
            Assert.Equal("/Cashiering/Applets/Login/CountIn.aspx", AppletHost.Top.Url);
            // The amount entered on the count-in window is saved on the drawer along with its
            // logged-in status.
            countIn.SetComponentProperty("CashDrawer.CashInAmount", 125.50m);
            countIn.CallRule("OnCountIn");

            CashDrawer drawer = Drawer(1001);
            Assert.Equal(CashDrawerStatus.LoggedIn, drawer.DrawerStatus);
            Assert.Equal(125.50m, drawer.CashInAmount);
            Assert.Equal("/Cashiering/Page/CashRegisterMain.aspx", AppletHost.Top.Url);
        }

        [Fact]
        public void LoginRefusalsShowTheirMessages()
        {
            TestData.StartRegister("cashier");
            // Picking a drawer that another cashier holds is refused and leaves its status as it
            // was.
            TestData.PickRow("grdDrawerLookup", 1002, "OnZoomAction");
            Assert.Equal("This drawer is in use by another cashier.", TestData.BoxMessage);
            Assert.Equal(CashDrawerStatus.LoggedIn, Drawer(1002).DrawerStatus);

            TestData.Fresh();
            // The clerk user has no employee, so the refusal comes at start, before any drawer
            // lookup.
            TestData.StartRegister("clerk");
            Assert.Equal("Your user has no employee: a cash drawer needs one.", TestData.BoxMessage);

            TestData.Fresh();
            foreach (int key in new[] { 1000, 1001, 1002, 1003, 1004 })
            {
                CashDrawer drawer = Drawer(key);
                drawer.DrawerStatus = CashDrawerStatus.Closed;
                drawer.Update();
            }
            TestData.StartRegister("cashier");
            Assert.Equal("No cash drawer is available to you.", TestData.BoxMessage);
        }

        [Fact]
        public void OpenRegisterLogIsResumedAndLogOutClosesIt()
        {
            TestData.StartRegister("cashier");
            TestData.PickRow("grdDrawerLookup", 1000, "OnZoomAction");

            // Reset drops the applets but keeps the data, so the next start finds the open
            // register log and asks to resume it.
            AppletHost.Reset();
            VisualApplet register = TestData.StartRegister("cashier");
            Assert.StartsWith("Casey Cashier is still logged in to register REG-01", TestData.BoxMessage);
            TestData.Answer("Yes");
            Assert.Equal("/Cashiering/Page/CashRegisterMain.aspx", AppletHost.Top.Url);

            // Once the log-out is confirmed, no window is left, the drawer is no longer logged in,
            // and every log for drawer 1000 has a stop time set.
            register.CallRule("OnLogOutClicked");
            TestData.Answer("Yes");
            Assert.Null(AppletHost.Top);
            CashDrawer drawer = Drawer(1000);
            Assert.NotEqual(CashDrawerStatus.LoggedIn, drawer.DrawerStatus);
            RegisterLogCollection logs = new RegisterLogCollection();
            logs.Load();
            Assert.All(logs.Cast<RegisterLog>().Where(l => l.CashDrawerKey.CashDrawerKey == 1000), l => Assert.NotEqual(System.DateTime.MinValue, l.StopDateTime));
        }
    }
}
