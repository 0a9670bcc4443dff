// Stand-in for the suite's applet framework: applets, their context and the host that keeps them in the session.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Web;
using Control = System.Web.UI.Control;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
    public class AppletMoniker
    {
        public string MonikerName { get; set; }
    }

    public class VisualDelegate
    {
        public string AppletID { get; set; }
        public string Moniker { get; set; }
        public string Bind { get; set; }
        public string ContainerID { get; set; }
        public EventDelegate Callback { get; set; }
    }

    public class AppletWindow
    {
        public string AppletID;
        public string Url;
        public string Title;
        public bool Modal;
        public int Width;
        public int Height;
        /// <summary>The view's first load has run: a return to the window shows it as it was.</summary>
        public bool Loaded;
        /// <summary>The page's view state at its last render, restored when the browser comes back.</summary>
        public object PageState;
    }

    public class VisualContext
    {
        public VisualContext() { ControlValues = new Hashtable(); }

        public VisualContext(string id, Page ui, object unused, string appletId, string moniker, object data) : this()
        {
            InstanceId = appletId ?? id;
            Page = ui;
            Moniker = new AppletMoniker { MonikerName = moniker };
            Data = data;
        }

        public string InstanceId { get; set; }
        public string SourceID { get; set; }
        public AppletMoniker Moniker { get; set; }
        public object Data { get; set; }
        public Page Page { get; set; }
        public Hashtable ControlValues { get; set; }
        public Hashtable Binds { get; } = new Hashtable();
        public Hashtable Rendered { get; } = new Hashtable();
        public string WindowAppletID { get { return InstanceId; } }
        public string AppPath { get { return HttpRuntime.AppDomainAppVirtualPath ?? ""; } }
        public Hashtable Session { get { return AppletHost.State.Values; } }
    }

    public static class AppletHost
    {
        public class HostState
        {
            public Dictionary<string, VisualApplet> Applets = new Dictionary<string, VisualApplet>();
            public List<AppletWindow> Windows = new List<AppletWindow>();
            public Hashtable Values = new Hashtable();
            public int Next;
        }

        static HostState local = new HostState();

        public static HostState State
        {
            get
            {
                HttpContext ctx = HttpContext.Current;
                if (ctx == null || ctx.Session == null)
                    return local;
                HostState s = ctx.Session["Welririx.AppletHost"] as HostState;
                if (s == null)
                    ctx.Session["Welririx.AppletHost"] = s = new HostState();
                return s;
            }
        }

        public static void Reset() { local = new HostState(); }

        public static VisualApplet Get(string id)
        {
            VisualApplet a;
            return id != null && State.Applets.TryGetValue(id, out a) ? a : null;
        }

        public static AppletWindow Top { get { return State.Windows.LastOrDefault(); } }

        public static string NormalizeUrl(string url)
        {
            if (url == null)
                return null;
            while (url.Contains("//"))
                url = url.Replace("//", "/");
            return url;
        }

        internal static void Register(VisualApplet a, string moniker, IAccessUser user, VisualDelegate parent)
        {
            HostState s = State;
            a.InstanceId = "ap" + (++s.Next);
            a.MonikerName = moniker;
            a.CurrentUser = user;
            a.CompList.UserInfo = user;
            a.ParentDelegate = parent;
            a.VContext = new VisualContext { InstanceId = a.InstanceId, Moniker = new AppletMoniker { MonikerName = moniker } };
            s.Applets[a.InstanceId] = a;
        }

        public static VisualApplet Start(string moniker, IAccessUser user, params object[] args)
        {
            VisualApplet a = ServerApplication.CreateInstance(moniker) as VisualApplet;
            if (a == null)
                throw new ResultException(new Result(-1L, ResultSeverity.Error, "No applet " + moniker));
            Register(a, moniker, user, null);
            Result res = a.Start(args);
            if (res.HasFailed)
                throw new ResultException(res);
            return a;
        }

        internal static void Remove(VisualApplet a)
        {
            HostState s = State;
            s.Applets.Remove(a.InstanceId);
            s.Windows.RemoveAll(w => w.AppletID == a.InstanceId);
            foreach (VisualDelegate d in a.ChildDelegates.ToList())
            {
                VisualApplet c = Get(d.AppletID);
                if (c != null)
                    Remove(c);
            }
        }
    }

    public class VisualApplet
    {
        readonly Hashtable state = new Hashtable();
        Page page;

        public string InstanceId { get; internal set; }
        public string MonikerName { get; internal set; }
        public VisualContext VContext { get; set; }
        public IAccessUser CurrentUser { get; set; }
        public ComponentList CompList { get; } = new ComponentList();
        public List<PageCommand> Commands { get; } = new List<PageCommand>();
        public VisualDelegate ParentDelegate { get; internal set; }
        public List<VisualDelegate> ChildDelegates { get; } = new List<VisualDelegate>();
        public Dictionary<string, string> Swaps { get; } = new Dictionary<string, string>();
        public CmdShowMessageBox PendingMessageBox
        {
            get { return AppletHost.State.Values["__box"] as CmdShowMessageBox; }
            private set { AppletHost.State.Values["__box"] = value; }
        }
        public string ViewUrl { get; private set; }
        public bool PerformToWindow { get; set; }
        public Control FirstFocusControl { get; set; }

        public Page Page
        {
            get
            {
                if (VContext != null && VContext.Page != null)
                    return VContext.Page;
                VisualApplet parent = ParentDelegate == null ? null : AppletHost.Get(ParentDelegate.AppletID);
                if (parent != null && !AppletHost.State.Windows.Any(w => w.AppletID == InstanceId))
                    return parent.Page;
                return page ?? (page = new Page { Applet = this });
            }
        }

        public string PagePath
        {
            get
            {
                string[] parts = GetType().Namespace.Split('.');
                return parts.Length > 1 ? "/" + parts[1] : "";
            }
        }

        protected virtual string PageUrl { get { return ViewUrl; } }

        internal Result Start(object[] args)
        {
            Result res = Result.Success;
            res += SetDefaultValues();
            res += CallMethod("InitView", args);
            return res;
        }

        protected virtual Result SetDefaultValues() { return Result.Success; }
        public virtual Result InitView() { return Result.Success; }
        protected virtual Result InitialLoad() { return Result.Success; }
        protected virtual Result InitialLoad(string id) { return Result.Success; }
        protected virtual void CleanUpStateSettings() { }
        public virtual Result DefaultCloseRule() { return CloseApplet(true); }
        public virtual Result DefaultClearRule() { return Result.Success; }
        public virtual Result DefaultSaveRule() { return Result.Success; }
        public virtual Result DefaultSelectRule() { return Result.Success; }
        public virtual Result DefaultLoadRule() { return Result.Success; }

        /// <summary>Runs the view's first load once, when its window is first shown.</summary>
        public Result RunInitialLoad()
        {
            AppletWindow w = AppletHost.State.Windows.LastOrDefault(x => x.AppletID == InstanceId);
            if (w != null && w.Loaded)
                return Result.Success;
            if (w != null)
                w.Loaded = true;
            return InitialLoad();
        }

        public Result RunInitialLoad(string id) { return InitialLoad(id); }

        // Rules by name
        public Result CallRule(string rule, params object[] args) { return CallMethod(rule, args); }

        Result CallMethod(string name, object[] args)
        {
            args = args ?? new object[0];
            MethodInfo m = null;
            object[] call = null;
            int best = 999;
            foreach (MethodInfo mi in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(x => x.Name == name))
            {
                ParameterInfo[] ps = mi.GetParameters();
                object[] fit = null;
                int rank = 999;
                if (mi.ContainsGenericParameters)
                    continue;
                if (ps.Length == 1 && ps[0].ParameterType == typeof(object[]))
                {
                    rank = 100;
                    fit = new object[] { args };
                }
                else if (ps.Length == args.Length && TryFit(ps, args, out fit, out rank))
                {
                }
                else if (ps.Length == 0)
                {
                    rank = 200;
                    fit = new object[0];
                }
                else if (ps.Length == 1 && args.Length == 0)
                {
                    rank = 300;
                    fit = new object[] { Default(ps[0].ParameterType) };
                }
                if (rank < best)
                {
                    best = rank;
                    m = mi;
                    call = fit;
                }
            }
            if (m == null)
                return new Result(-1L, ResultSeverity.Error, "Unknown rule " + name + " on " + GetType().Name);
            try
            {
                return m.Invoke(this, call) as Result ?? Result.Success;
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static object Default(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }

        static bool TryFit(ParameterInfo[] ps, object[] args, out object[] fit, out int conversions)
        {
            fit = new object[ps.Length];
            conversions = 0;
            for (int i = 0; i < ps.Length; i++)
            {
                Type t = ps[i].ParameterType;
                object v = args[i];
                if (v == null || t.IsInstanceOfType(v))
                {
                    fit[i] = v ?? Default(t);
                    continue;
                }
                conversions++;
                if (t == typeof(string))
                    fit[i] = v.ToString();
                else if (t.IsEnum && v is string)
                    fit[i] = Enum.Parse(t, (string)v, true);
                else if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                {
                    try { fit[i] = Convert.ChangeType(v, t); }
                    catch (Exception) { return false; }
                }
                else
                    return false;
            }
            return true;
        }

        public static Result CallEventProc(string appletId, string moniker, string rule, object data, object unused, Page page, object unused2, params object[] args)
        {
            VisualApplet a = AppletHost.Get(appletId);
            if (a == null)
                return new Result(-1L, ResultSeverity.Error, "No applet " + appletId);
            return a.CallRule(rule, args);
        }

        public static Result GetAppletInstance(out VisualApplet applet, VisualContext ctx)
        {
            applet = AppletHost.Get(ctx.InstanceId);
            if (applet == null)
                return new Result(-1L, ResultSeverity.Error, "No applet " + ctx.InstanceId);
            if (ctx.Page != null)
                applet.VContext.Page = ctx.Page;
            applet.VContext.Data = ctx.Data;
            return Result.Success;
        }

        // State
        public object GetStateValue(string key) { return state[key]; }
        public T GetStateValue<T>(string key) { return state[key] is T ? (T)state[key] : default(T); }
        public void SaveStateValue(string key, object value) { state[key] = value; }
        public void ClearStateValue(string key) { state.Remove(key); }

        // Components
        public object NewComponent(string moniker, IAccessUser user) { return ServerApplication.NewComponent(moniker, user); }
        public object NewComponent(string moniker) { return ServerApplication.NewComponent(moniker, CurrentUser); }
        public T NewComponent<T>() { return ServerApplication.NewComponent<T>(CurrentUser); }

        public void SetComponentProperty(string bind, object value)
        {
            int i = bind.IndexOf('.');
            object target = CompList.GetByID(bind.Substring(0, i));
            string[] path = bind.Substring(i + 1).Split('.');
            for (int p = 0; target != null && p < path.Length - 1; p++)
                target = target.GetType().GetProperty(path[p]).GetValue(target, null);
            PropertyInfo pi = target == null ? null : target.GetType().GetProperty(path[path.Length - 1]);
            if (pi != null && pi.CanWrite)
                pi.SetValue(target, value == null || pi.PropertyType.IsInstanceOfType(value) ? value : pi.PropertyType.IsEnum ? Enum.Parse(pi.PropertyType, value.ToString()) : Convert.ChangeType(value, pi.PropertyType), null);
        }

        public object GetDelegateProperty(VisualDelegate del, string name)
        {
            VisualApplet a = AppletHost.Get(del.AppletID);
            PropertyInfo pi = a == null ? null : a.GetType().GetProperty(name);
            return pi == null ? null : pi.GetValue(a, null);
        }

        // Strings
        public string LoadLocalString(string id, params string[] args) { return ServerApplication.Strings.LoadLocalString(id, this, args); }
        public Result LoadLocalString(ref string text, string id) { return ServerApplication.Strings.LoadLocalString(ref text, this, id); }

        // Controls
        string KeyFor(string id)
        {
            if (id == null)
                return null;
            Hashtable cv = VContext.ControlValues;
            if (cv.ContainsKey(id))
                return id;
            return cv.Keys.Cast<object>().Select(k => k.ToString()).OrderBy(k => k.Length).FirstOrDefault(k => k.EndsWith("_" + id));
        }

        string KeyContaining(string part)
        {
            if (part == null)
                return null;
            return VContext.ControlValues.Keys.Cast<object>().Select(k => k.ToString()).OrderBy(k => k.Length).ThenBy(k => k, StringComparer.Ordinal).FirstOrDefault(k => k.Contains(part));
        }

        public object GetControlValue(string id)
        {
            string k = KeyFor(id);
            return k == null ? null : VContext.ControlValues[k];
        }

        public object GetControlValueContaining(string part)
        {
            string k = KeyContaining(part);
            return k == null ? null : VContext.ControlValues[k];
        }

        public object GetControlValContaining(string part) { return GetControlValueContaining(part); }

        public Result SetControlValue(string id, object value)
        {
            string k = KeyFor(id) ?? id;
            VContext.ControlValues[k] = value;
            return Page.AddCommand(new CmdSetControlValue(k, value));
        }

        public Result SetControlValueContaining(string part, object value)
        {
            string k = KeyContaining(part) ?? GetDecoratedName(part);
            VContext.ControlValues[k] = value;
            return Page.AddCommand(new CmdSetControlValue(k, value));
        }

        public Result SetControlAttribute(string id, ControlAttribute attribute, object value)
        {
            return Page.AddCommand(new CmdSetControlAttribute(id, attribute, value));
        }

        public Result SetControlAttribute(string id, string attribute, object value)
        {
            return Page.AddCommand(new CmdSetControlAttribute(id, attribute, value));
        }

        public Result EnableControl(string id, bool enabled) { return SetControlAttribute(id, ControlAttribute.Enabled, enabled); }

        public string GetDecoratedName(string id)
        {
            if (id == null)
                return null;
            Control c = FindControl(id);
            if (c != null)
                return c.ClientID;
            return KeyFor(id) ?? id;
        }

        public Control FindControl(string id) { return Page.FindAnyControl(id); }
        public T FindControl<T>(string id) where T : Control { return FindControl(id) as T; }

        public bool ValidatePageControls() { return Page.ValidateControls(); }

        public Result SwapView(string containerId, string url)
        {
            CmdSwapView cmd;
            return SwapView(containerId, url, out cmd);
        }

        public Result SwapView(string containerId, string url, out CmdSwapView cmd)
        {
            Swaps[containerId] = url;
            cmd = new CmdSwapView(containerId, url);
            cmd.Content = Page.LoadContent(containerId, url);
            return Page.AddCommand(cmd);
        }

        public Result FillTab(string tabPaneId, string tabId, string url)
        {
            Result res = Result.Success;
            TabPane pane = FindControl(tabPaneId) as TabPane;
            foreach (TabPage p in pane == null ? new TabPage[0] : pane.Pages.Where(x => x.ID != tabId && x.Controls.Count > 0))
            {
                Hashtable aside = new Hashtable();
                SetAside(p, aside);
                SaveStateValue(p.ID + "$values", aside);
                Swaps.Remove(p.ID);
                p.Controls.Clear();
            }
            foreach (DictionaryEntry e in GetStateValue(tabId + "$values") as Hashtable ?? new Hashtable())
                VContext.ControlValues[e.Key] = e.Value;
            Swaps[tabId] = url;
            Page.LoadContent(tabId, url);
            res += Page.AddCommand(new CmdSetCurrentTab(tabPaneId, tabId));
            return res;
        }

        /// <summary>Sets aside the values of a tab's content that is no longer shown; they and what was swapped into it come back with it.</summary>
        void SetAside(Control c, Hashtable aside)
        {
            foreach (Control d in c.Controls)
            {
                if (VContext.ControlValues.ContainsKey(d.ClientID))
                    aside[d.ClientID] = VContext.ControlValues[d.ClientID];
                VContext.ControlValues.Remove(d.ClientID);
                SetAside(d, aside);
            }
        }

        // Windows
        void Push(string url, string title, bool modal, int w, int h)
        {
            ViewUrl = AppletHost.NormalizeUrl(url);
            AppletHost.State.Windows.Add(new AppletWindow { AppletID = InstanceId, Url = ViewUrl, Title = title, Modal = modal, Width = w, Height = h });
        }

        public Result OpenWindow(string url, int width, int height)
        {
            Push(url, null, false, width, height);
            return Result.Success;
        }

        public Result OpenModalWindow(string url, int width, int height, string title)
        {
            Push(url, title, true, width, height);
            return Result.Success;
        }

        public Result OpenModalWindow(string url, string title) { return OpenModalWindow(url, 0, 0, title); }

        public Result SetViewPage(string url)
        {
            AppletWindow w = AppletHost.State.Windows.LastOrDefault(x => x.AppletID == InstanceId);
            if (w == null)
                Push(url, null, false, 0, 0);
            else
            {
                w.Url = ViewUrl = AppletHost.NormalizeUrl(url);
                w.Loaded = false;
                w.PageState = null;
            }
            return Result.Success;
        }

        void PopWindow()
        {
            List<AppletWindow> ws = AppletHost.State.Windows;
            int i = ws.FindLastIndex(x => x.AppletID == InstanceId);
            if (i >= 0)
                ws.RemoveAt(i);
            AppletWindow w = ws.LastOrDefault(x => x.AppletID == InstanceId);
            ViewUrl = w == null ? null : w.Url;
        }

        public Result CloseModalView(string ruleName, params object[] values)
        {
            PopWindow();
            return CallRule(ruleName, values);
        }

        public Result CloseModalView(bool notify, params object[] values) { return CloseApplet(notify, values); }
        public Result CloseModalView(params object[] values) { return CloseApplet(true, values); }
        public Result CloseView() { return CloseApplet(true); }

        public Result CloseApplet(bool notify, params object[] values)
        {
            Result res = Result.Success;
            CleanUpStateSettings();
            AppletHost.Remove(this);
            ViewUrl = null;
            VisualApplet parent = ParentDelegate == null ? null : AppletHost.Get(ParentDelegate.AppletID);
            if (parent != null)
                parent.ChildDelegates.RemoveAll(d => d.AppletID == InstanceId);
            if (notify && ParentDelegate != null && ParentDelegate.Callback != null)
                res += ParentDelegate.Callback(values ?? new object[0]);
            return res;
        }

        // Children
        public Result CallChildApplet(string moniker, EventDelegate callback, params object[] args)
        {
            return AddChild(moniker, callback, null, null, args);
        }

        public Result CallChildApplet(VisualDelegate child, string ruleName, params object[] args)
        {
            VisualApplet a = child == null ? null : AppletHost.Get(child.AppletID);
            return a == null ? new Result(-1L, ResultSeverity.Error, "No child applet") : a.CallRule(ruleName, args);
        }

        public Result AddChildAppletEx(object unused, string moniker, string containerId, string bind, object[] args)
        {
            return AddChild(moniker, null, containerId, bind, args);
        }

        Result AddChild(string moniker, EventDelegate callback, string containerId, string bind, object[] args)
        {
            VisualApplet child = ServerApplication.CreateInstance(moniker) as VisualApplet;
            if (child == null)
                return new Result(-1L, ResultSeverity.Error, "No applet " + moniker);
            AppletHost.Register(child, moniker, CurrentUser, new VisualDelegate { AppletID = InstanceId, Moniker = MonikerName, Callback = callback });
            ChildDelegates.Add(new VisualDelegate { AppletID = child.InstanceId, Moniker = moniker, Bind = bind, ContainerID = containerId });
            return child.Start(args);
        }

        public VisualDelegate FindChild(string moniker)
        {
            return ChildDelegates.FirstOrDefault(d => d.Moniker == moniker && AppletHost.Get(d.AppletID) != null);
        }

        public void RemoveChild(string appletId)
        {
            VisualApplet a = AppletHost.Get(appletId);
            if (a != null)
                AppletHost.Remove(a);
            ChildDelegates.RemoveAll(d => d.AppletID == appletId);
        }

        public Result CallParentDelegate(string ruleName, params object[] args)
        {
            VisualApplet p = ParentDelegate == null ? null : AppletHost.Get(ParentDelegate.AppletID);
            return p == null ? new Result(-1L, ResultSeverity.Error, "No parent applet") : p.CallRule(ruleName, args);
        }

        public Result OpenGenericSearchWindow(EventDelegate onClose, bool modal, bool single, string moniker, string returnBind)
        {
            return CallChildApplet("Welririx.Search.GenericSearchApplet", onClose, moniker, returnBind);
        }

        // Message boxes
        public Result OpenMessageBox(string msg) { return Box(msg, CmdShowMessageBox.MessageBoxType.Information, null, null, null); }
        public Result OpenMessageBox(string msg, EventDelegate callback, params CmdShowMessageBox.MessageBoxButton[] buttons) { return Box(msg, CmdShowMessageBox.MessageBoxType.Information, null, callback, buttons); }
        public Result OpenMessageBox(string msg, CmdShowMessageBox.MessageBoxType type) { return Box(msg, type, null, null, null); }
        public Result OpenMessageBox(string msg, CmdShowMessageBox.MessageBoxType type, EventDelegate callback, params CmdShowMessageBox.MessageBoxButton[] buttons) { return Box(msg, type, null, callback, buttons); }
        public Result OpenMessageBox(string msg, CmdShowMessageBox.MessageBoxType type, string title, string unused, EventDelegate callback, params CmdShowMessageBox.MessageBoxButton[] buttons) { return Box(msg, type, title, callback, buttons); }
        public Result OpenMessageBox(string msg, CmdShowMessageBox.MessageBoxType type, string title, object unused, int width, int height, bool unused2, EventDelegate callback, params CmdShowMessageBox.MessageBoxButton[] buttons) { return Box(msg, type, title, callback, buttons); }

        Result Box(string msg, CmdShowMessageBox.MessageBoxType type, string title, EventDelegate callback, CmdShowMessageBox.MessageBoxButton[] buttons)
        {
            PendingMessageBox = new CmdShowMessageBox(msg, type, title, callback, buttons);
            return Page.AddCommand(PendingMessageBox);
        }

        public Result AnswerMessageBox(string button)
        {
            CmdShowMessageBox box = PendingMessageBox;
            PendingMessageBox = null;
            return box == null || box.Callback == null ? Result.Success : box.Callback(button);
        }
    }

    public class ChildVisualApplet : VisualApplet
    {
    }

    public class InfoViewerApplet : VisualApplet
    {
    }
}
