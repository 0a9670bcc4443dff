// Stand-in for the framework's page commands: what an applet asks its page to do on the next render.
using System.Web.UI;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
    public delegate Welririx.Core.Result EventDelegate(params object[] args);
}

namespace Welririx.UI.Web.Controls
{
    public enum ControlAttribute { Visible, Enabled, LabelText, Text }

    public abstract class PageCommand
    {
        public string ControlID { get; protected set; }
    }

    public class CmdSetControlValue : PageCommand
    {
        public object Value { get; private set; }
        public CmdSetControlValue(string controlId, object value) { ControlID = controlId; Value = value; }
    }

    public class CmdSetTextTemplateVisibility : PageCommand
    {
        public bool Visible { get; private set; }
        public CmdSetTextTemplateVisibility(string controlId, bool visible) { ControlID = controlId; Visible = visible; }
    }

    public class CmdInitInfoViewerGrid : PageCommand
    {
        public int Count { get; private set; }
        public string ColumnID { get; private set; }
        public CmdInitInfoViewerGrid(string gridId, int count, string columnId) { ControlID = gridId; Count = count; ColumnID = columnId; }
    }

    public class CmdSetValidationMsg : PageCommand
    {
        public string Message { get; private set; }
        public CmdSetValidationMsg(string controlId, string message) { ControlID = controlId; Message = message; }
    }

    public class CmdSetControlAttribute : PageCommand
    {
        public string Attribute { get; private set; }
        public object Value { get; private set; }
        public CmdSetControlAttribute(string controlId, ControlAttribute attribute, object value) : this(controlId, attribute.ToString(), value) { }
        public CmdSetControlAttribute(string controlId, string attribute, object value) { ControlID = controlId; Attribute = attribute; Value = value; }
    }

    public class CmdShowMessageBox : PageCommand
    {
        public enum MessageBoxType { Question, Error, Stop, Info, Information, Attention, Warning }
        public enum MessageBoxButton { OK, YesNo, No, Cancel, Yes }

        public string Message { get; private set; }
        public string Title { get; private set; }
        public MessageBoxType Type { get; private set; }
        public EventDelegate Callback { get; private set; }
        public string[] Buttons { get; private set; }

        public CmdShowMessageBox(string message, MessageBoxType type, string title, EventDelegate callback, params MessageBoxButton[] buttons)
        {
            Message = message;
            Type = type;
            Title = title;
            Callback = callback;
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            foreach (MessageBoxButton b in buttons ?? new MessageBoxButton[0])
            {
                if (b == MessageBoxButton.YesNo)
                    names.AddRange(new[] { "Yes", "No" });
                else
                    names.Add(b.ToString());
            }
            if (names.Count == 0)
                names.Add("OK");
            Buttons = names.ToArray();
        }
    }

    public class CmdSetCurrentTab : PageCommand
    {
        public string TabID { get; private set; }
        public CmdSetCurrentTab(string tabPaneId, string tabId) { ControlID = tabPaneId; TabID = tabId; }
    }

    public class CmdShowTab : PageCommand
    {
        public string TabID { get; private set; }
        public bool Show { get; private set; }
        public CmdShowTab(string tabPaneId, string tabId, bool show) { ControlID = tabPaneId; TabID = tabId; Show = show; }
    }

    public class CmdRenderScript : PageCommand
    {
        public string Script { get; private set; }
        public CmdRenderScript(string script) { Script = script; }
    }

    public class CmdSetViewTabTitle : PageCommand
    {
        public string Title { get; private set; }
        public CmdSetViewTabTitle(string title, object viewId) { Title = title; ControlID = viewId == null ? null : viewId.ToString(); }
    }

    public class CmdClearDropDownBox : PageCommand
    {
        public CmdClearDropDownBox(string controlId) { ControlID = controlId; }
    }

    public class CmdAddDropDownSelection : PageCommand
    {
        public string Text { get; private set; }
        public string Value { get; private set; }
        public CmdAddDropDownSelection(string controlId, string text, string value) { ControlID = controlId; Text = text; Value = value; }
    }

    public class CmdSetDropDownBoxSelectedValue : PageCommand
    {
        public string Value { get; private set; }
        public CmdSetDropDownBoxSelectedValue(string controlId, string value) { ControlID = controlId; Value = value; }
    }

    public class CmdSetPageLevelMsg : PageCommand
    {
        public string Message { get; private set; }
        public bool IsError { get; private set; }
        public CmdSetPageLevelMsg(string controlId, string message, bool isError) { ControlID = controlId; Message = message; IsError = isError; }
    }

    public class CmdSetInternalButtonDisabled : PageCommand
    {
        public bool Disabled { get; private set; }
        public CmdSetInternalButtonDisabled(string buttonId, bool disabled) { ControlID = buttonId; Disabled = disabled; }
    }

    public class CmdSetFocus : PageCommand
    {
        public CmdSetFocus(string controlId) { ControlID = controlId; }
    }

    public class CmdSwapView : PageCommand
    {
        public string Url { get; private set; }
        public Control Content { get; set; }
        public CmdSwapView(string containerId, string url) { ControlID = containerId; Url = url; }
    }

    public class CmdLoadDeviceClient : PageCommand
    {
        public string AppletID { get; private set; }
        public string Moniker { get; private set; }
        public string Callback { get; private set; }
        public CmdLoadDeviceClient(string appletId, string moniker, string callback) { AppletID = appletId; Moniker = moniker; Callback = callback; }
    }

    public class CmdSendDeviceClientCommand : PageCommand
    {
        public string AppletID { get; private set; }
        public string Moniker { get; private set; }
        public string Callback { get; private set; }
        public string DeviceName { get; private set; }
        public string Command { get; private set; }
        public CmdSendDeviceClientCommand(string appletId, string moniker, string callback, string deviceName, string command)
        {
            AppletID = appletId;
            Moniker = moniker;
            Callback = callback;
            DeviceName = deviceName;
            Command = command;
        }
    }
}
