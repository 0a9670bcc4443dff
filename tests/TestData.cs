using System;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Cashiering.Tests
{
    /// <summary>Points the store at a fresh copy of the data the program starts with and drives applets as a page would.</summary>
    public static class TestData
    {
        public static void Fresh()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cashiering-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data")))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            ServerApplication.DataDirectory = dir;
            AppletHost.Reset();
        }

        public static IAccessUser User(string name)
        {
            AccessUser user = new AccessUser { UserName = name };
            user.Load();
            return user;
        }

        /// <summary>The applet of the window the browser would show.</summary>
        public static VisualApplet Top { get { return AppletHost.Get(AppletHost.Top.AppletID); } }

        /// <summary>Starts the register as the start page does and raises LogInRegister as its Welcome page does.</summary>
        public static Welririx.Cashiering.CashRegisterApplet StartRegister(string user)
        {
            Welririx.Cashiering.CashRegisterApplet register = (Welririx.Cashiering.CashRegisterApplet)AppletHost.Start("Welririx.Cashiering.CashRegisterApplet", User(user));
            register.CallRule("LogInRegister");
            return register;
        }

        /// <summary>Shows the top window's grid as its page would on first load, and picks a row.</summary>
        public static VisualApplet PickRow(string grid, object key, string rule)
        {
            VisualApplet applet = Top;
            GridState state = applet.VContext.ControlValues[grid] as GridState;
            if (state == null)
            {
                applet.VContext.ControlValues[grid] = state = new GridState();
                applet.RunInitialLoad();
            }
            state.SelectRowByKey(key, true);
            applet.CallRule(rule);
            LoadDevices();
            return applet;
        }

        /// <summary>Answers the device client loads the register asked for, as its page does.</summary>
        public static void LoadDevices()
        {
            foreach (VisualApplet a in AppletHost.State.Applets.Values.ToList())
                foreach (CmdLoadDeviceClient c in a.Commands.OfType<CmdLoadDeviceClient>().ToList())
                {
                    a.Commands.Remove(c);
                    a.CallRule(c.Callback, true);
                }
        }

        public static string BoxMessage { get { return Top.PendingMessageBox == null ? null : Top.PendingMessageBox.Message; } }

        public static void Answer(string button)
        {
            Top.AnswerMessageBox(button);
            LoadDevices();
        }
    }
}
