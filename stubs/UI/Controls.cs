// Stand-in for the framework's web controls: plain HTML, values and binding handled by Welririx.UI.Web.Controls.Page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using Page = Welririx.UI.Web.Controls.Page;
using System.Web.UI.WebControls;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    public abstract class BoundControl : WebControl
    {
        protected BoundControl(HtmlTextWriterTag tag) : base(tag) { }
        public string Bind { get; set; }
        public string Moniker { get; set; }
        public string LabelText { get { return (string)ViewState["LabelText"]; } set { ViewState["LabelText"] = value; } }
        public string ChangeRuleId { get; set; }
        public string PopupRuleId { get; set; }
        public bool Required { get; set; }
        /// <summary>Shown with the response that set it only, as a message a later post clears.</summary>
        public string ValidationMessage { get; set; }
        public virtual object Value { get; set; }

        protected static string H(object v) { return HttpUtility.HtmlEncode(v == null ? "" : Convert.ToString(v)); }

        protected void RenderLabel(HtmlTextWriter w)
        {
            if (!string.IsNullOrEmpty(LabelText))
                w.Write("<label for=\"" + ClientID + "\">" + H(LabelText) + "</label> ");
        }

        /// <summary>Keeps the value a control with a change rule was shown with, so that the page sees it change.</summary>
        protected void Rendered(string value)
        {
            Page p = Page as Page;
            if (p != null && p.Applet != null && !string.IsNullOrEmpty(ChangeRuleId))
                p.Applet.VContext.Rendered[ClientID] = value;
        }

        protected void RenderMessage(HtmlTextWriter w)
        {
            if (!string.IsNullOrEmpty(ValidationMessage))
                w.Write(" <span class=\"validation\">" + H(ValidationMessage) + "</span>");
        }

        protected string Attrs(string rule)
        {
            string s = " id=\"" + ClientID + "\" name=\"" + ClientID + "\"" + (Enabled ? "" : " disabled");
            return string.IsNullOrEmpty(rule) ? s : s + " onchange=\"wxRule('" + rule + "','" + ClientID + "')\"";
        }
    }

    public class EditBox : BoundControl
    {
        public enum TextFormats { General, Decimal, Integer, Currency, Date, Password }

        public EditBox() : base(HtmlTextWriterTag.Span) { }
        public string Text { get { return Convert.ToString(Value); } set { Value = value; } }
        public bool PrintWhenNull { get; set; }
        public TextFormats FormatType { get; set; }
        public short DecimalPlaces { get; set; }
        public bool MultiLine { get; set; }

        protected override void Render(HtmlTextWriter w)
        {
            if (!Visible)
                return;
            RenderLabel(w);
            string v = Value is decimal ? ((decimal)Value).ToString("0.00") : H(Value);
            Rendered(Value is decimal ? v : Convert.ToString(Value));
            string popup = string.IsNullOrEmpty(PopupRuleId) ? "" : " <button type=\"button\" onclick=\"wxRule('" + PopupRuleId + "','" + ClientID + "')\">...</button>";
            if (MultiLine)
                w.Write("<textarea" + Attrs(ChangeRuleId) + ">" + v + "</textarea>");
            else
                w.Write("<input type=\"" + (FormatType == TextFormats.Password ? "password" : "text") + "\"" + Attrs(ChangeRuleId) + " value=\"" + v + "\"/>" + popup);
            RenderMessage(w);
        }
    }

    public class Label : EditBox
    {
        public bool AllowInternalLineBreak { get; set; }

        protected override void Render(HtmlTextWriter w)
        {
            if (!Visible)
                return;
            RenderLabel(w);
            object v = Value;
            decimal d;
            if (!(v is decimal) && FormatType == TextFormats.Decimal && decimal.TryParse(Convert.ToString(v), out d))
                v = d;
            string s = v is decimal ? ((decimal)v).ToString("N" + DecimalPlaces) : Convert.ToString(v);
            w.Write("<span id=\"" + ClientID + "\"" + (Style.Count > 0 ? " style=\"" + Style.Value + "\"" : "") + ">" + (AllowInternalLineBreak ? H(s).Replace("\n", "<br/>") : s) + "</span>");
        }
    }

    public class HTMLComments : EditBox
    {
        public HTMLComments() { MultiLine = true; }
    }

    public class CheckBox : BoundControl
    {
        public CheckBox() : base(HtmlTextWriterTag.Span) { }
        public bool PrintWhenUnchecked { get; set; }
        public bool Checked { get { return Value is bool ? (bool)Value : string.Equals(Convert.ToString(Value), "true", StringComparison.OrdinalIgnoreCase); } set { Value = value; } }

        protected override void Render(HtmlTextWriter w)
        {
            if (!Visible)
                return;
            Rendered(Checked ? "true" : "false");
            w.Write("<input type=\"hidden\" name=\"" + ClientID + "\" value=\"false\"/><input type=\"checkbox\" value=\"true\"" + Attrs(ChangeRuleId) + (Checked ? " checked" : "") + "/>");
            RenderLabel(w);
            RenderMessage(w);
        }
    }

    public class RadioButtonArray : BoundControl
    {
        public RadioButtonArray() : base(HtmlTextWriterTag.Span) { }
        public string Options { get; set; }
        /// <summary>The markup's Value (which the parser leaves among the attributes, the name being hidden) is the first choice.</summary>
        public new string Value { get { return Convert.ToString(base.Value ?? Attributes["Value"]); } set { base.Value = value; } }

        protected override void Render(HtmlTextWriter w)
        {
            if (!Visible)
                return;
            RenderLabel(w);
            foreach (string o in (Options ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = o.Split('=');
                w.Write("<label><input type=\"radio\" name=\"" + ClientID + "\" value=\"" + H(p[0]) + "\"" + (p[0] == Value ? " checked" : "") + (string.IsNullOrEmpty(ChangeRuleId) ? "" : " onclick=\"wxRule('" + ChangeRuleId + "','" + ClientID + "')\"") + "/>" + H(p[p.Length - 1]) + "</label> ");
            }
        }
    }

    public class DropDownItem
    {
        public DropDownItem(string text, string value, object tag) { Text = text; Value = value; Tag = tag; }
        public string Text { get; set; }
        public string Value { get; set; }
        public object Tag { get; set; }
    }

    public class DropDownBox : BoundControl
    {
        public DropDownBox() : base(HtmlTextWriterTag.Span) { }
        readonly List<DropDownItem> items = new List<DropDownItem>();

        /// <summary>The items, kept in the applet's state so that a GET back to the page shows them too.</summary>
        public List<DropDownItem> Items
        {
            get
            {
                Page p = Page as Page;
                if (p == null || p.Applet == null)
                    return items;
                List<DropDownItem> l = p.Applet.GetStateValue(ClientID + "$items") as List<DropDownItem>;
                if (l == null)
                    p.Applet.SaveStateValue(ClientID + "$items", l = new List<DropDownItem>(items));
                return l;
            }
        }
        public string ListBindEnum { get; set; }

        string options;
        bool filling;

        /// <summary>Markup items: "value=text,..." (or "value,...").</summary>
        public string Options
        {
            set { options = value; Items.AddRange(MarkupItems()); }
        }
        public string SelectedValue { get { return Convert.ToString(Value); } set { Value = value; } }

        IEnumerable<DropDownItem> MarkupItems()
        {
            return (options ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(o => new DropDownItem(o.Split('=').Last(), o.Split('=')[0], null));
        }

        /// <summary>The first item added in a request replaces those added before: the code fills the list anew, after the markup's items.</summary>
        public Result AddItem(DropDownItem item)
        {
            if (!filling)
            {
                filling = true;
                Items.Clear();
                Items.AddRange(MarkupItems());
            }
            Items.Add(item);
            return Result.Success;
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), Items.Select(i => new[] { i.Text, i.Value }).ToArray());
        }

        protected override void LoadViewState(object state)
        {
            Pair p = (Pair)state;
            base.LoadViewState(p.First);
            Items.Clear();
            Items.AddRange(((string[][])p.Second).Select(i => new DropDownItem(i[0], i[1], null)));
        }

        public Result SetItemsFromEnum(Type type, bool addBlank, bool isChar)
        {
            Items.Clear();
            if (addBlank)
                Items.Add(new DropDownItem("", "", null));
            foreach (object v in Enum.GetValues(type))
                Items.Add(new DropDownItem(v.ToString(), isChar ? ((char)Convert.ToInt32(v)).ToString() : v.ToString(), v));
            return Result.Success;
        }

        protected override void Render(HtmlTextWriter w)
        {
            if (!Visible)
                return;
            RenderLabel(w);
            DropDownItem shown = Items.FirstOrDefault(i => i.Value == SelectedValue) ?? Items.FirstOrDefault();
            Rendered(shown == null ? "" : shown.Value);
            w.Write("<select" + Attrs(ChangeRuleId) + ">");
            foreach (DropDownItem i in Items)
                w.Write("<option value=\"" + H(i.Value) + "\"" + (i.Value == SelectedValue ? " selected" : "") + ">" + H(i.Text) + "</option>");
            w.Write("</select>");
            RenderMessage(w);
        }
    }

    public class Button : WebControl
    {
        public enum PredefinedButtons { Custom, cmdSearch, cmdSelect, cmdPrint, cmdSpacer, cmdClear, cmdQuit, cmdClose, cmdSave, cmdOK, cmdCancel }

        public PredefinedButtons PredefinedType { get { object v = ViewState["PredefinedType"]; return v == null ? default(PredefinedButtons) : (PredefinedButtons)v; } set { ViewState["PredefinedType"] = value; } }
        public string InactiveImageUrl { get; set; }
        public int DisabledOpacity { get; set; }
        public string UpImageUrl { get; set; }
        public string DownImageUrl { get; set; }
        public string OverImageUrl { get; set; }
        public string FocussedOverImageUrl { get; set; }
        public string ButtonText { get { return (string)ViewState["ButtonText"]; } set { ViewState["ButtonText"] = value; } }
        public string ClickRuleId { get { return (string)ViewState["ClickRuleId"]; } set { ViewState["ClickRuleId"] = value; } }
        public string TooltipText { get { return (string)ViewState["TooltipText"]; } set { ViewState["TooltipText"] = value; } }
        public string ServerRuleParameter { get { return (string)ViewState["ServerRuleParameter"]; } set { ViewState["ServerRuleParameter"] = value; } }
        public bool ValidatesPageControls { get { object v = ViewState["ValidatesPageControls"]; return v == null ? default(bool) : (bool)v; } set { ViewState["ValidatesPageControls"] = value; } }

        protected override void Render(HtmlTextWriter w)
        {
            if (!Visible || PredefinedType == PredefinedButtons.cmdSpacer)
                return;
            string text = ButtonText ?? (PredefinedType == PredefinedButtons.Custom ? ID : PredefinedType.ToString().Substring(3));
            string rule = ClickRuleId ?? (PredefinedType == PredefinedButtons.cmdQuit ? "QuitSearch" : null);
            w.Write("<button type=\"button\" id=\"" + ClientID + "\"" + (Enabled && rule != null ? "" : " disabled") + (TooltipText == null ? "" : " title=\"" + HttpUtility.HtmlAttributeEncode(TooltipText) + "\"")
                + " onclick=\"wxRule('" + rule + "','" + ClientID + "','" + HttpUtility.JavaScriptStringEncode(ServerRuleParameter ?? "") + "')\">" + HttpUtility.HtmlEncode(text) + "</button> ");
        }
    }

    [ParseChildren(false), PersistChildren(true)]
    public class GroupControl : WebControl
    {
        public GroupControl() : base(HtmlTextWriterTag.Div) { }
        public string Title { get { return (string)ViewState["Title"]; } set { ViewState["Title"] = value; } }

        /// <summary>A box of set height grows to hold the lowest line placed in it by position (a receipt's lines).</summary>
        protected override void AddAttributesToRender(HtmlTextWriter w)
        {
            int bottom = Controls.OfType<WebControl>().Select(c => c.Style["TOP"] == null ? 0 : (int)Unit.Parse(c.Style["TOP"]).Value + 24).DefaultIfEmpty(0).Max();
            if (Style["height"] != null && bottom > Unit.Parse(Style["height"]).Value)
                Style["height"] = bottom + "px";
            base.AddAttributesToRender(w);
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            if (!string.IsNullOrEmpty(Title))
                w.Write("<h3>" + HttpUtility.HtmlEncode(Title) + "</h3>");
            base.RenderContents(w);
        }
    }

    public class GroupBox : GroupControl
    {
        public string GroupBoxTitle { get { return Title; } set { Title = value; } }
    }

    public class GroupArea : GroupControl { }
    public class TextTemplate : GroupControl { }
    /// <summary>Its content's view state goes by ID: content swapped in while the window was not in front gets none of the content it replaced.</summary>
    [ViewStateModeById]
    public class UserControlContainer : GroupControl { }
    public class SearchGridLayout : GroupControl { }
    public class SearchRange : GroupControl { }

    public class NavigationBar : GroupControl
    {
        public ArrayList Items { get; } = new ArrayList();

        public Result AddButton(Button b)
        {
            Controls.Add(b);
            return Result.Success;
        }

        protected override void AddedControl(Control control, int index)
        {
            base.AddedControl(control, index);
            if (control is Button && !Items.Contains(control))
                Items.Add(control);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            string gone = (string)ViewState["gone"] ?? ",";
            foreach (Control c in Controls)
                if (c is Button && (!Items.Contains(c) || gone.Contains("," + c.ID + ",")))
                {
                    Items.Remove(c);
                    gone += gone.Contains("," + c.ID + ",") ? "" : c.ID + ",";
                }
            ViewState["gone"] = gone;
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            foreach (Control c in Controls)
                if (!(c is Button) || Items.Contains(c))
                    c.RenderControl(w);
        }
    }

    [ViewStateModeById]
    public class TabPage : GroupControl
    {
        public string RuleId { get; set; }
        public bool Shown { get { object v = ViewState["Shown"]; return v == null ? true : (bool)v; } set { ViewState["Shown"] = value; } }
        public string ContentRuleId { get; set; }

        protected override void RenderContents(HtmlTextWriter w)
        {
            RenderChildren(w);
        }

        public Result LoadContent(string url)
        {
            Page p = Page as Page;
            if (p != null && p.Applet != null)
                p.LoadContent(ClientID, p.Applet.Swaps[ClientID] = url);
            return Result.Success;
        }
    }

    public class TabPane : GroupControl
    {
        public string CurrentTab { get { return (string)ViewState["CurrentTab"]; } set { ViewState["CurrentTab"] = value; } }
        public IEnumerable<TabPage> Pages { get { return Controls.OfType<TabPage>(); } }

        protected override void RenderContents(HtmlTextWriter w)
        {
            TabPage cur = Pages.FirstOrDefault(p => p.ID == CurrentTab) ?? Pages.FirstOrDefault(p => p.Shown);
            w.Write("<div class=\"tabs\">");
            foreach (TabPage p in Pages.Where(x => x.Shown))
                w.Write("<button type=\"button\"" + (p == cur ? " class=\"current\"" : "") + " onclick=\"wxRule('" + (p.RuleId ?? "") + "','" + ClientID + "','" + p.ID + "')\">" + HttpUtility.HtmlEncode(p.Title ?? p.ID) + "</button>");
            w.Write("</div>");
            if (cur != null)
                cur.RenderControl(w);
        }
    }

    public class GridColumn : Control
    {
        public string Bind { get; set; }
        public string HeaderText { get; set; }
        public bool HideAlways { get; set; }
        public bool Editable { get; set; }
    }

    [ParseChildren(false), PersistChildren(true)]
    public class Grid : BoundControl
    {
        GridState local;

        public Grid() : base(HtmlTextWriterTag.Div) { }
        public string KeyColumn { get; set; }
        public bool SendSelectedRow { get; set; }
        public bool UseBindForId { get; set; }
        public bool MultiSelect { get; set; }
        public string SelectRuleId { get; set; }
        public string ZoomRuleId { get; set; }
        public string UpdateRuleId { get; set; }
        public string DeleteRuleId { get; set; }
        public string RowRules { get; set; }

        public GridColumnList Columns { get { return new GridColumnList(Controls.OfType<GridColumn>()); } }

        public class GridColumnList : IEnumerable<GridColumn>
        {
            readonly List<GridColumn> cols;
            public GridColumnList(IEnumerable<GridColumn> c) { cols = c.ToList(); }
            public GridColumn this[string id] { get { return cols.FirstOrDefault(c => c.ID == id); } }
            public IEnumerator<GridColumn> GetEnumerator() { return cols.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        }

        public GridState State
        {
            get
            {
                Page p = Page as Page;
                VisualApplet a = p == null ? null : p.Applet;
                GridState s = a == null ? local : a.VContext.ControlValues[ClientID] as GridState;
                if (s == null)
                {
                    s = new GridState { KeyColumn = KeyColumn };
                    if (a == null)
                        local = s;
                    else
                        a.VContext.ControlValues[ClientID] = s;
                }
                return s;
            }
        }

        public Result ExpandColumns() { return Result.Success; }

        public Result AddData(object data) { return AddData(data, true); }

        public Result AddData(object data, bool clear)
        {
            DataTable t = data as DataTable ?? ToTable(data as IEnumerable);
            State.KeyColumn = KeyColumn ?? State.KeyColumn;
            return State.AddData(t);
        }

        public DataTable ToTable(IEnumerable items)
        {
            DataTable t = new DataTable();
            List<GridColumn> cols = Columns.ToList();
            string key = KeyColumn ?? "Key";
            t.Columns.Add(key, typeof(object));
            foreach (GridColumn c in cols.Where(c => c.ID != key))
                t.Columns.Add(c.ID, typeof(object));
            foreach (object item in items ?? new object[0])
            {
                DataRow r = t.NewRow();
                Welririx.Core.Business.IComponent comp = item as Welririx.Core.Business.IComponent;
                r[key] = comp == null ? null : comp.PrimaryKey;
                foreach (GridColumn c in cols)
                {
                    object v = ControlBinder.Eval(item, c.Bind, true);
                    if (v != null)
                        r[c.ID] = v;
                }
                t.Rows.Add(r);
            }
            return t;
        }

        protected override void Render(HtmlTextWriter w)
        {
            if (!Visible)
                return;
            GridState s = State;
            List<GridColumn> cols = Columns.Where(c => !c.HideAlways).ToList();
            if (cols.Count == 0 && s.Data != null)
                cols = s.Data.Table.Columns.Cast<DataColumn>().Where(c => c.ColumnName != s.KeyColumn).Select(c => new GridColumn { ID = c.ColumnName }).ToList();
            w.Write("<table class=\"grid\" id=\"" + ClientID + "\"><tr><th></th>");
            foreach (GridColumn c in cols)
                w.Write("<th>" + H(c.HeaderText ?? c.ID) + "</th>");
            w.Write("</tr>");
            Hashtable sel = s.GetSelectedList();
            foreach (GridState.GridRow r in s.Rows())
            {
                string k = H(r.Key);
                w.Write("<tr><td><input type=\"" + (MultiSelect ? "checkbox" : "radio") + "\" name=\"" + ClientID + "$sel\" value=\"" + k + "\"" + (sel.ContainsKey(r.Key) ? " checked" : "")
                    + (string.IsNullOrEmpty(SelectRuleId) ? "" : " onclick=\"wxRule('" + SelectRuleId + "','" + ClientID + "')\"") + "/>");
                if (!string.IsNullOrEmpty(ZoomRuleId))
                    w.Write("<button type=\"button\" onclick=\"wxRule('" + ZoomRuleId + "','" + ClientID + "','" + k + "')\">&gt;</button>");
                foreach (string rr in (RowRules ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    w.Write("<button type=\"button\" onclick=\"wxRule('" + rr.Split('=')[1] + "','" + ClientID + "','" + k + "')\">" + H(rr.Split('=')[0]) + "</button>");
                if (!string.IsNullOrEmpty(DeleteRuleId))
                    w.Write("<button type=\"button\" onclick=\"wxRule('" + DeleteRuleId + "','" + ClientID + "','" + k + "','del')\">x</button>");
                w.Write("</td>");
                foreach (GridColumn c in cols)
                {
                    GridState.GridCell cell = r.Cells[c.ID];
                    object v = cell == null ? null : cell.Value;
                    string text = v is decimal ? ((decimal)v).ToString("0.00") : H(v is DBNull || (v is DateTime && (DateTime)v == DateTime.MinValue) ? null : v);
                    w.Write(c.Editable ? "<td><input name=\"" + ClientID + "$" + k + "$" + c.ID + "\" value=\"" + text + "\"/></td>" : "<td>" + text + "</td>");
                }
                w.Write("</tr>");
            }
            w.Write("</table>");
            if (!string.IsNullOrEmpty(UpdateRuleId))
                w.Write("<button type=\"button\" onclick=\"wxRule('" + UpdateRuleId + "','" + ClientID + "')\">Update</button>");
        }
    }

    public static class ControlBinder
    {
        public static object Eval(object target, string path, bool skipTypeName)
        {
            if (target == null || string.IsNullOrEmpty(path))
                return null;
            string[] parts = path.Split('.');
            int i = skipTypeName && parts.Length > 1 && target.GetType().GetProperty(parts[0]) == null ? 1 : 0;
            for (; target != null && i < parts.Length; i++)
            {
                System.Reflection.PropertyInfo pi = target.GetType().GetProperty(parts[i]);
                target = pi == null ? null : pi.GetValue(target, null);
            }
            return target;
        }
    }

    public class MenuCommand
    {
        public MenuCommand(string caption, string ruleName) { Caption = caption; RuleName = ruleName; }
        public string Caption { get; set; }
        public string RuleName { get; set; }
    }

    public class MenuCommandCollection : List<MenuCommand>
    {
    }
}
