// Stand-in for the framework's page: finds its applet by apid, posts values back, calls the rule, applies the queued commands.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Welririx.UI.Web.Controls
{
    public class Page : System.Web.UI.Page
    {
        readonly List<KeyValuePair<string, Control>> contents = new List<KeyValuePair<string, Control>>();
        readonly StringBuilder extra = new StringBuilder();
        bool returning;

        static decimal ToDecimal(string v)
        {
            decimal d;
            return decimal.TryParse(v, System.Globalization.NumberStyles.Any, null, out d) ? d : 0m;
        }

        public VisualApplet Applet { get; set; }
        /// <summary>Each request renders the whole view anew, so to a view's own code no request is a postback.</summary>
        public new bool IsPostBack { get { return false; } }
        public string HeaderTitle { get; set; }
        public string ViewId { get { return Applet == null ? null : Applet.InstanceId; } }
        public IAccessUser CurrentUser { get { return Applet == null ? null : Applet.CurrentUser; } }

        public string ViewPage
        {
            get { return Applet != null && Applet.ViewUrl != null ? Applet.ViewUrl : HttpContext.Current == null ? "" : Request.AppRelativeCurrentExecutionFilePath.TrimStart('~'); }
        }

        public Result AddCommand(PageCommand cmd)
        {
            Result res = Result.Success;
            if (Applet == null)
                return res;
            Applet.Commands.Add(cmd);
            CmdSetCurrentTab t = cmd as CmdSetCurrentTab;
            TabPane pane = t == null || HttpContext.Current == null || HttpContext.Current.CurrentHandler != this ? null : FindAnyControl(t.ControlID) as TabPane;
            TabPage tab = AskedTab(pane, t);
            if (tab != null && tab.ID != pane.CurrentTab)
            {
                // A tab a rule makes current is filled and selected at once, as a click on it would be.
                string source = Applet.VContext.SourceID;
                res += FillTab(pane, tab) + (string.IsNullOrEmpty(tab.RuleId) ? Result.Success : Applet.CallRule(tab.RuleId));
                Applet.VContext.SourceID = source;
            }
            return res;
        }

        static TabPage AskedTab(TabPane pane, CmdSetCurrentTab t)
        {
            return pane == null || t == null ? null : pane.Pages.FirstOrDefault(x => x.ID == t.TabID || x.Title == t.TabID);
        }

        public Control FindAnyControl(string id)
        {
            if (id == null || !HasControls())
                return null;
            return All(this).FirstOrDefault(c => c.ID != null && (c.ClientID == id || c.ID == id))
                ?? All(this).FirstOrDefault(c => c.ID != null && c.ClientID.EndsWith("_" + id))
                ?? (id.Contains("_") ? FindAnyControl(id.Substring(id.LastIndexOf('_') + 1)) : null);
        }

        static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                    yield return d;
            }
        }

        /// <summary>Checks the required controls of the source's form context: the user control holding it (with the ones swapped into it), or the page's own controls.</summary>
        public bool ValidateControls()
        {
            bool ok = true;
            Control source = FindAnyControl(Applet.VContext.SourceID);
            UserControl form = source == null ? null : FormOf(source);
            foreach (BoundControl c in All(this).OfType<BoundControl>().Where(x => x.Required && x.Visible && x.Enabled && (form == null ? FormOf(x) == null : IsIn(x, form))))
            {
                if (string.IsNullOrEmpty(Convert.ToString(Applet.VContext.ControlValues[c.ClientID])))
                {
                    ok = false;
                    AddCommand(new CmdSetValidationMsg(c.ClientID, c.ValidationMessage ?? "Required"));
                }
            }
            return ok;
        }

        static UserControl FormOf(Control c)
        {
            for (Control p = c.Parent; p != null; p = p.Parent)
                if (p is UserControl)
                    return (UserControl)p;
            return null;
        }

        static bool IsIn(Control c, Control ancestor)
        {
            for (Control p = c; p != null; p = p.Parent)
                if (p == ancestor)
                    return true;
            return false;
        }

        public Control LoadContent(string containerId, string url)
        {
            if (HttpContext.Current == null || !HasControls())
                return null;
            Control box = FindAnyControl(containerId);
            if (box == null)
                return null;
            box.Controls.Clear();
            Control c = LoadControl("~" + AppletHost.NormalizeUrl("/" + url));
            c.ID = "sw" + Math.Abs(url.GetHashCode() % 10000);
            box.Controls.Add(c);
            BindGrids(c, false);
            contents.RemoveAll(x => x.Key == box.ClientID);
            contents.Add(new KeyValuePair<string, Control>(box.ClientID, c));
            foreach (KeyValuePair<string, string> s in Applet.Swaps.ToList())
            {
                Control inner = s.Key == containerId ? null : FindAnyControl(s.Key);
                if (inner != null && All(c).Contains(inner))
                    LoadContent(s.Key, s.Value);
            }
            return c;
        }

        string Apid { get { return Request.QueryString["apid"] ?? Request.Form["apid"] ?? Session["Redirect-apid"] as string; } }

        string Here { get { return Request.AppRelativeCurrentExecutionFilePath.TrimStart('~'); } }

        /// <summary>The applet's window that shows this page.</summary>
        AppletWindow Window
        {
            get
            {
                VisualApplet a = Applet ?? AppletHost.Get(Apid);
                return a == null ? null : AppletHost.State.Windows.LastOrDefault(w => w.AppletID == a.InstanceId && string.Equals(w.Url.Split('?')[0], Here, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>The browser coming back to a window already shown posts back its last state: no first load, the controls as they were.</summary>
        protected override NameValueCollection DeterminePostBackMode()
        {
            NameValueCollection form = base.DeterminePostBackMode();
            AppletWindow w = form == null ? Window : null;
            returning = w != null && w.PageState != null;
            // Any non-null collection makes ASP.NET's IsPostBack true. So base.IsPostBack is true
            // for a returning window even though the browser posted nothing.
            return returning ? Request.QueryString : form;
        }

        /// <summary>
        /// Unlike ASP.NET's own page, which reads view state from the posted hidden field, a
        /// returning window gets back the state last saved on that window.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return returning ? Window.PageState : base.LoadPageStateFromPersistenceMedium();
        }

        /// <summary>
        /// The base call still writes the hidden field as ASP.NET does. The same state is also kept
        /// on the window, so a later return to it can restore the controls as last rendered.
        /// </summary>
        protected override void SavePageStateToPersistenceMedium(object state)
        {
            base.SavePageStateToPersistenceMedium(state);
            AppletWindow w = Window;
            if (w != null)
                w.PageState = state;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            string apid = Apid;
            Applet = AppletHost.Get(apid);
            if (Applet == null)
            {
                Response.Redirect("~/Default.aspx", false);
                Context.ApplicationInstance.CompleteRequest();
                return;
            }
            Session["Redirect-apid"] = apid;
            Applet.VContext.Page = this;
            foreach (KeyValuePair<string, string> s in Applet.Swaps.OrderBy(x => x.Key.Length).ToList())
                LoadContent(s.Key, s.Value);
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            if (Applet == null)
                return;
            VisualContext ctx = Applet.VContext;
            foreach (BoundControl c in All(this).OfType<BoundControl>().Where(x => !string.IsNullOrEmpty(x.Bind)))
                ctx.Binds[c.ClientID] = c.Bind;
            BindGrids(this, false);
            foreach (BoundControl c in All(this).OfType<BoundControl>().Where(x => !x.Visible && x.Value != null))
                ctx.ControlValues[c.ClientID] = c.Value;
            Result res = Result.Success;
            if (!base.IsPostBack)
            {
                res += Applet.RunInitialLoad();
                Control first = All(Form ?? (Control)this).FirstOrDefault(c => c.ID != null && !(c is LiteralControl));
                if (first != null)
                    res += Applet.RunInitialLoad(first.ClientID);
                foreach (KeyValuePair<string, Control> c in contents.ToList())
                {
                    Control inner = All(c.Value).FirstOrDefault(x => x.ID != null);
                    if (inner != null)
                        res += Applet.RunInitialLoad(inner.ClientID);
                }
                foreach (TabPane pane in All(this).OfType<TabPane>().ToList())
                {
                    // A tab made current while another window was in front is also selected now.
                    TabPage asked = AskedTab(pane, Applet.Commands.OfType<CmdSetCurrentTab>().LastOrDefault(x => FindAnyControl(x.ControlID) == pane));
                    pane.CurrentTab = asked != null ? asked.ID : ctx.ControlValues[pane.ClientID] as string ?? pane.CurrentTab;
                    res += FillTab(pane, pane.Pages.FirstOrDefault(x => x.ID == pane.CurrentTab) ?? pane.Pages.FirstOrDefault(x => x.Shown));
                    if (asked != null && !string.IsNullOrEmpty(asked.RuleId))
                        res += Applet.CallRule(asked.RuleId);
                }
            }
            else if (!returning)
                res += PostBack(ctx);
            foreach (CmdSetCurrentTab t in Applet.Commands.OfType<CmdSetCurrentTab>().ToList())
            {
                TabPane pane = FindAnyControl(t.ControlID) as TabPane;
                TabPage p = pane == null ? null : pane.Pages.FirstOrDefault(x => x.ID == t.TabID || x.Title == t.TabID);
                if (p != null && p.ID != pane.CurrentTab)
                    res += FillTab(pane, p) + (string.IsNullOrEmpty(p.RuleId) ? Result.Success : Applet.CallRule(p.RuleId));
            }
            res += DeviceClient.Run();
            VisualApplet front = AppletHost.Top == null ? null : AppletHost.Get(AppletHost.Top.AppletID);
            if (res.HasFailed || (res.Severity != ResultSeverity.OK && !res.IsNoDataFound && res.Description.Length > 0))
                (front ?? Applet).Commands.Add(new CmdSetPageLevelMsg(null, res.Description, res.HasFailed));
        }

        Result PostBack(VisualContext ctx)
        {
            List<BoundControl> changedControls = new List<BoundControl>();
            foreach (BoundControl c in All(this).OfType<BoundControl>())
            {
                string v = Request.Form[c.ClientID];
                Grid g = c as Grid;
                if (g != null)
                {
                    GridState s = g.State;
                    string sel = Request.Form[c.ClientID + "$sel"];
                    s.ClearSelection();
                    foreach (string k in (sel ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        s.SelectRowByKey(k, true);
                    s.UpdatedRows.Clear();
                    foreach (GridState.GridRow r in s.Rows().ToList())
                    {
                        System.Data.DataRow row = s.FindRow(r.Key);
                        bool changed = false;
                        foreach (GridColumn col in g.Columns.Where(x => x.Editable))
                        {
                            string nv = Request.Form[c.ClientID + "$" + r.Key + "$" + col.ID];
                            if (nv != null && nv != Convert.ToString(row[col.ID]))
                            {
                                row[col.ID] = row.Table.Columns[col.ID].DataType == typeof(decimal) || row[col.ID] is decimal ? (object)ToDecimal(nv) : nv;
                                changed = true;
                            }
                        }
                        if (changed)
                            s.UpdatedRows.Add(s.ToGridRow(row));
                    }
                    continue;
                }
                if (v == null || !c.Visible || !c.Enabled)
                    continue;
                object val = v;
                if (c is CheckBox)
                    val = Request.Form.GetValues(c.ClientID).Contains("true");
                else if (c is EditBox && ((EditBox)c).FormatType == EditBox.TextFormats.Decimal)
                    val = ToDecimal(v);
                if (!string.IsNullOrEmpty(c.ChangeRuleId) && ctx.Rendered.ContainsKey(c.ClientID) && Convert.ToString(ctx.Rendered[c.ClientID]) != (c is CheckBox ? val.ToString().ToLowerInvariant() : v))
                    changedControls.Add(c);
                c.Value = val;
                ctx.ControlValues[c.ClientID] = val;
                if (!string.IsNullOrEmpty(c.Bind) && c.Bind.Contains("."))
                {
                    try { Applet.SetComponentProperty(c.Bind, val); }
                    catch (Exception) { }
                }
            }
            string rule = Request.Form["__wxrule"];
            string source = Request.Form["__wxsource"];
            string param = Request.Form["__wxparam"];
            Result res = Result.Success;
            foreach (BoundControl c in changedControls.Where(x => x.ChangeRuleId != rule || x.ClientID != source))
            {
                // A change whose own post the browser dropped (a click came first) runs before the posted rule.
                ctx.SourceID = c.ClientID;
                res += Applet.CallRule(c.ChangeRuleId);
            }
            ctx.SourceID = source;
            if (string.IsNullOrEmpty(rule))
                return res;
            return res + PostRule(ctx, rule, source, param);
        }

        Result PostRule(VisualContext ctx, string rule, string source, string param)
        {
            if (rule == "__box")
                return Applet.AnswerMessageBox(param);
            if (rule == "__device")
                return DeviceClient.Reply(source, param);
            TabPane tabs = FindAnyControl(source) as TabPane;
            TabPage tab = tabs == null ? null : tabs.Pages.FirstOrDefault(x => x.ID == param);
            if (tab != null)
                return FillTab(tabs, tab) + Applet.CallRule(rule);
            Grid grid = FindAnyControl(source) as Grid;
            GridState gs = grid != null ? grid.State : ctx.ControlValues[source ?? ""] as GridState;
            if (gs != null && !string.IsNullOrEmpty(param))
            {
                if (Request.Form["__wxparam2"] == "del")
                    gs.DeletedKeys.Add(gs.KeyOf(gs.FindRow(param)));
                else
                    gs.SelectRowByKey(param, true);
            }
            Button b = FindAnyControl(source) as Button;
            if (b != null && b.ValidatesPageControls && !Applet.ValidatePageControls())
                return Result.Success;
            return string.IsNullOrEmpty(param) ? Applet.CallRule(rule) : Applet.CallRule(rule, param);
        }

        /// <summary>Makes the tab current and runs its content rule, which fills it, with the tab pane as the source.</summary>
        Result FillTab(TabPane pane, TabPage tab)
        {
            if (tab == null)
                return Result.Success;
            pane.CurrentTab = tab.ID;
            Applet.VContext.ControlValues[pane.ClientID] = tab.ID;
            Applet.VContext.SourceID = pane.ClientID;
            Result res = string.IsNullOrEmpty(tab.ContentRuleId) ? Result.Success : Applet.CallRule(tab.ContentRuleId, tab.ID);
            Applet.Commands.RemoveAll(c => c is CmdSetCurrentTab && ((CmdSetCurrentTab)c).TabID == tab.ID && FindAnyControl(c.ControlID) == pane);
            return res;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Applet == null)
                return;
            AppletWindow top = AppletHost.Top;
            if (top == null)
            {
                Response.Redirect("~/Default.aspx", false);
                return;
            }
            if (top.AppletID != Applet.InstanceId || !string.Equals(top.Url.Split('?')[0], Here, StringComparison.OrdinalIgnoreCase))
            {
                VisualApplet front = AppletHost.Get(top.AppletID);
                if (Applet.PendingMessageBox != null && Applet.Commands.Remove(Applet.PendingMessageBox) && front != null)
                    front.Commands.Add(Applet.PendingMessageBox);
                Response.Redirect("~" + top.Url + (top.Url.Contains("?") ? "&" : "?") + "apid=" + top.AppletID, false);
                return;
            }
            if (HeaderTitle != null)
                Title = HeaderTitle;
            VisualContext ctx = Applet.VContext;
            foreach (BoundControl c in All(this).OfType<BoundControl>().Where(x => !(x is Grid)))
            {
                object comp = string.IsNullOrEmpty(c.Bind) || !c.Bind.Contains(".") ? null : Applet.CompList.GetByID(c.Bind.Split('.')[0]);
                if (comp != null)
                    c.Value = ControlBinder.Eval(comp, c.Bind.Substring(c.Bind.IndexOf('.') + 1), false);
                else if (ctx.ControlValues.ContainsKey(c.ClientID))
                    c.Value = ctx.ControlValues[c.ClientID];
            }
            BindGrids(this, !base.IsPostBack || returning);
            List<PageCommand> cmds = Applet.Commands.ToList();
            Applet.Commands.Clear();
            foreach (PageCommand cmd in cmds)
                Apply(cmd);
            DeviceClient.Render(Applet, extra);
            if (Form != null)
                Form.Controls.Add(new LiteralControl(extra.ToString()));
            ClientScript.RegisterHiddenField("apid", Applet.InstanceId);
            ClientScript.RegisterHiddenField("__wxrule", "");
            ClientScript.RegisterHiddenField("__wxsource", "");
            ClientScript.RegisterHiddenField("__wxparam", "");
            ClientScript.RegisterHiddenField("__wxparam2", "");
            ClientScript.RegisterClientScriptBlock(GetType(), "wx", "function wxRule(r,s,p,q){if(!r)return;var f=document.forms[0];f.__wxrule.value=r;f.__wxsource.value=s||'';f.__wxparam.value=p||'';f.__wxparam2.value=q||'';f.submit();}function queueEvent(r,s,p){window.addEventListener('load',function(){if(!document.querySelector('.msgbox'))wxRule(r,s,p);});}var cview=window;", true);
        }

        /// <summary>Gives the bound grids their source and fills those without rows (or all of them).</summary>
        void BindGrids(Control root, bool refresh)
        {
            foreach (Grid g in All(root).OfType<Grid>().Where(x => !string.IsNullOrEmpty(x.Bind)))
            {
                Grid grid = g;
                string[] p = g.Bind.Split(new[] { '.' }, 2);
                grid.State.Source = () => grid.ToTable((p.Length > 1 ? ControlBinder.Eval(Applet.CompList.GetByID(p[0]), p[1], false) : Applet.CompList.GetByID(p[0])) as System.Collections.IEnumerable);
                if (grid.State.Data == null || refresh)
                    grid.State.Refresh(true);
            }
        }

        void Apply(PageCommand cmd)
        {
            Control c = cmd.ControlID == null ? null : FindAnyControl(cmd.ControlID);
            BoundControl b = c as BoundControl;
            if (cmd is CmdSetControlValue && b != null)
                b.Value = ((CmdSetControlValue)cmd).Value;
            else if (cmd is CmdSetControlValue && c is GroupBox)
                ((GroupBox)c).GroupBoxTitle = Convert.ToString(((CmdSetControlValue)cmd).Value);
            else if (cmd is CmdSetControlAttribute && c != null)
            {
                CmdSetControlAttribute a = (CmdSetControlAttribute)cmd;
                string name = a.Attribute.ToLowerInvariant();
                if (name == "visible" || name == "isvisible")
                    c.Visible = Convert.ToBoolean(a.Value);
                else if (name == "enabled" && c is WebControl)
                    ((WebControl)c).Enabled = Convert.ToBoolean(a.Value);
                else if (name == "labeltext" && b != null)
                    b.LabelText = Convert.ToString(a.Value);
            }
            else if (cmd is CmdSetInternalButtonDisabled && c is WebControl)
                ((WebControl)c).Enabled = !((CmdSetInternalButtonDisabled)cmd).Disabled;
            else if (cmd is CmdSetTextTemplateVisibility && c != null)
                c.Visible = ((CmdSetTextTemplateVisibility)cmd).Visible;
            else if (cmd is CmdSetValidationMsg && b != null)
                b.ValidationMessage = ((CmdSetValidationMsg)cmd).Message;
            else if (cmd is CmdSetValidationMsg || cmd is CmdSetPageLevelMsg)
                extra.Append("<div class=\"message\">" + HttpUtility.HtmlEncode(cmd is CmdSetValidationMsg ? ((CmdSetValidationMsg)cmd).Message : ((CmdSetPageLevelMsg)cmd).Message) + "</div>");
            else if (cmd is CmdClearDropDownBox && c is DropDownBox)
                ((DropDownBox)c).Items.Clear();
            else if (cmd is CmdAddDropDownSelection && c is DropDownBox)
                ((DropDownBox)c).AddItem(new DropDownItem(((CmdAddDropDownSelection)cmd).Text, ((CmdAddDropDownSelection)cmd).Value, null));
            else if (cmd is CmdSetDropDownBoxSelectedValue && c is DropDownBox)
                ((DropDownBox)c).SelectedValue = ((CmdSetDropDownBoxSelectedValue)cmd).Value;
            else if (cmd is CmdSetCurrentTab && c is TabPane)
            {
                TabPage p = ((TabPane)c).Pages.FirstOrDefault(x => x.Title == ((CmdSetCurrentTab)cmd).TabID);
                Applet.VContext.ControlValues[c.ClientID] = ((TabPane)c).CurrentTab = p == null ? ((CmdSetCurrentTab)cmd).TabID : p.ID;
            }
            else if (cmd is CmdShowTab && c is TabPane)
            {
                TabPage p = ((TabPane)c).Pages.FirstOrDefault(x => x.ID == ((CmdShowTab)cmd).TabID);
                if (p != null)
                    p.Shown = ((CmdShowTab)cmd).Show;
            }
            else if (cmd is CmdSetViewTabTitle)
                HeaderTitle = Title = ((CmdSetViewTabTitle)cmd).Title;
            else if (cmd is CmdSetFocus && c != null)
                extra.Append("<script>var e=document.getElementById('" + c.ClientID + "');if(e)e.focus();</script>");
            else if (cmd is CmdRenderScript)
                extra.Append("<script>try{" + ((CmdRenderScript)cmd).Script + "}catch(x){}</script>");
            else if (cmd is CmdShowMessageBox)
            {
                CmdShowMessageBox m = (CmdShowMessageBox)cmd;
                extra.Append("<div class=\"msgbox\"><b>" + HttpUtility.HtmlEncode(m.Title ?? m.Type.ToString()) + "</b><p>" + HttpUtility.HtmlEncode(m.Message).Replace("\n", "<br/>") + "</p>");
                foreach (string btn in m.Buttons)
                    extra.Append("<button type=\"button\" onclick=\"wxRule('__box','','" + btn + "')\">" + btn + "</button> ");
                extra.Append("</div>");
            }
        }
    }

    public class InfoViewerPage : Page
    {
    }
}
