// Stand-in for the POS device client: runs the applets' device commands on simulated devices shown in a panel of the page.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Infor.Devices;
using InforDevices.Common;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.UI.Web.Controls
{
    public static class DeviceClient
    {
        /// <summary>A device's state in the session: the applet and callback it answers, its hardware type and what it shows.</summary>
        class Device
        {
            public string AppletID, Callback, Type, Shown;
        }

        static Dictionary<string, Device> Devices
        {
            get
            {
                Dictionary<string, Device> d = AppletHost.State.Values["__devices"] as Dictionary<string, Device>;
                if (d == null)
                    AppletHost.State.Values["__devices"] = d = new Dictionary<string, Device>();
                return d;
            }
        }

        /// <summary>Takes the device commands the applets queued and runs them until none is left.</summary>
        public static Result Run()
        {
            Result res = Result.Success;
            PageCommand cmd;
            while ((cmd = AppletHost.State.Applets.Values.SelectMany(a => a.Commands).FirstOrDefault(c => c is CmdLoadDeviceClient || c is CmdSendDeviceClientCommand)) != null)
            {
                VisualApplet applet = AppletHost.State.Applets.Values.First(a => a.Commands.Contains(cmd));
                applet.Commands.Remove(cmd);
                CmdSendDeviceClientCommand send = cmd as CmdSendDeviceClientCommand;
                if (send == null)
                    res += applet.CallRule(((CmdLoadDeviceClient)cmd).Callback, true);
                else
                    res += Send(applet, send);
            }
            return res;
        }

        static Result Send(VisualApplet applet, CmdSendDeviceClientCommand send)
        {
            DeviceCommand dc = DeviceControlUtilities.Deserialize(send.Command) as DeviceCommand;
            if (dc == null)
                return Result.Success;
            if (dc.CommandName == "GetMachineInformation")
                return applet.CallRule(send.Callback, DeviceControlUtilities.Serialize(MachineInformation()));
            string type = null;
            lock (DataStore.Sync)
            {
                DataTable t = DataStore.Table("RegisterHardwareSetup");
                foreach (DataRow r in t.Rows)
                    if (t.Columns.Contains("DeviceName") && Convert.ToString(r["DeviceName"]) == dc.DeviceName)
                        type = Convert.ToString(r["HardwareType"]);
            }
            if (type == null)
                return Result.Success;
            Device d;
            if (!Devices.TryGetValue(dc.DeviceName, out d))
                Devices[dc.DeviceName] = d = new Device { Type = type };
            d.AppletID = applet.InstanceId;
            d.Callback = send.Callback;
            object[] p = dc.Parameters ?? new object[0];
            if (dc.CommandName == "OpenDrawer")
                d.Shown = "Opened " + DateTime.Now.ToLongTimeString();
            else if (dc.CommandName == "DisplayString")
                d.Shown = Convert.ToString(p[0]);
            else if (dc.CommandName == "SendToPrinter")
            {
                string text = "[" + p[1] + "] " + DateTime.Now + "\n" + p[0] + "\n\n";
                File.AppendAllText(Path.Combine(ServerApplication.DataDirectory, "printer.log"), text);
                d.Shown = (d.Shown + text).Substring(Math.Max(0, (d.Shown + text).Length - 3000));
            }
            else
                d.Shown = null;
            return Result.Success;
        }

        static MachineInformationResponse MachineInformation()
        {
            string[] keys = { "vendor_id", "cpu family", "model", "stepping", "CPU implementer", "CPU variant", "CPU part", "CPU revision" };
            string cpu = File.Exists("/proc/cpuinfo") ? string.Join("-", File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.None)[0].Split('\n')
                .Select(l => l.Split(':')).Where(l => l.Length == 2 && keys.Contains(l[0].Trim())).Select(l => l[1].Trim())) : Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6);
            return new MachineInformationResponse { IsSuccess = true, MachineName = Environment.MachineName, CPUSerial = cpu ?? "", MACID = nic == null ? "" : nic.GetPhysicalAddress().ToString() };
        }

        /// <summary>A tester's input on a card reader, check reader or scanner: its reply goes to the device's callback.</summary>
        public static Result Reply(string deviceName, string input)
        {
            Device d;
            VisualApplet applet;
            if (deviceName == null || !Devices.TryGetValue(deviceName, out d) || string.IsNullOrEmpty(d.Callback) || (applet = AppletHost.Get(d.AppletID)) == null)
                return Result.Success;
            input = (input ?? "").Trim();
            DeviceResponse reply;
            string callback = d.Callback;
            if (d.Type == "CardReader")
            {
                Match t1 = Regex.Match(input, @"%B(\d{12,19})\^([^/^]*)/?([^ ^]*) ?([^ ^]?)[^^]*\^(\d{4})");
                Match t2 = Regex.Match(input, @";(\d{12,19})=(\d{4})");
                string[] tracks = input.Split('?');
                reply = new MSRResponse
                {
                    IsSuccess = t1.Success || t2.Success,
                    AccountNumber = t1.Success ? t1.Groups[1].Value : t2.Groups[1].Value,
                    LastName = t1.Groups[2].Value.Trim(), FirstName = t1.Groups[3].Value, MiddleInitial = t1.Groups[4].Value,
                    ExpDate = t1.Success ? t1.Groups[5].Value : t2.Groups[2].Value,
                    Track1data = t1.Success ? t1.Value : "", Track2data = t2.Success ? t2.Value : "", Track3data = tracks.Length > 3 ? tracks[2].Trim() : ""
                };
                d.Callback = null;
            }
            else if (d.Type == "Micr")
            {
                MatchCollection g = Regex.Matches(input, @"\d[\d-]*");
                bool ok = g.Count == 3 && g[0].Value.Length == 9;
                reply = new MICRResponse { IsSuccess = ok, RoutingNumber = ok ? g[0].Value : "", AccountNumber = ok ? g[1].Value : "", CheckNumber = ok ? g[2].Value : "" };
                d.Callback = null;
            }
            else
                reply = new ScannerResponse { IsSuccess = input.Length > 0, ScanData = input, BarcodeSymbology = !Regex.IsMatch(input, @"^\d+$") ? "Code 128" : input.Length == 12 ? "UPC-A" : input.Length == 13 ? "EAN-13" : input.Length == 8 ? "EAN-8" : "Interleaved 2 of 5" };
            return applet.CallRule(callback, DeviceControlUtilities.Serialize(reply));
        }

        /// <summary>The device panel of the applet's page: what each device shows, and an input for each device waiting to be read.</summary>
        public static void Render(VisualApplet applet, StringBuilder html)
        {
            List<KeyValuePair<string, Device>> mine = Devices.Where(x => x.Value.AppletID == applet.InstanceId).ToList();
            if (mine.Count == 0)
                return;
            html.Append("<fieldset class=\"devices\"><legend>Devices</legend>");
            foreach (KeyValuePair<string, Device> x in mine)
            {
                string id = "dev" + x.Value.Type, name = HttpUtility.HtmlEncode(x.Key), js = HttpUtility.JavaScriptStringEncode(x.Key);
                html.Append("<div><b>" + name + "</b> (" + x.Value.Type + ") ");
                if (x.Value.Type == "CardReader" || x.Value.Type == "Micr" || x.Value.Type == "Scanner")
                {
                    if (string.IsNullOrEmpty(x.Value.Callback))
                        html.Append("not ready");
                    else
                        html.Append("<input id=\"" + id + "\" size=\"60\" placeholder=\"" + (x.Value.Type == "CardReader" ? "%B4111111111111111^CARDHOLDER/JANE Q^2812101?;4111111111111111=2812101?" : x.Value.Type == "Micr" ? "T123456789T 000123456789U 1001" : "barcode")
                            + "\" /> <button type=\"button\" id=\"" + id + "b\" onclick=\"wxRule('__device','" + js + "',document.getElementById('" + id + "').value)\">" + (x.Value.Type == "CardReader" ? "Swipe" : x.Value.Type == "Micr" ? "Read" : "Scan") + "</button>");
                }
                else
                    html.Append("<pre id=\"" + id + "\">" + HttpUtility.HtmlEncode(x.Value.Shown) + "</pre>");
                html.Append("</div>");
            }
            html.Append("</fieldset>");
        }
    }
}
