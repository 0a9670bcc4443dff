// Stand-in for the framework's search applets: a search form, a result grid and the generic search window.
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Search
{
    public class SearchApplet : ChildVisualApplet
    {
        public const string EditBoxGridName = "searchEditBoxGridName";

        protected virtual string SearchPageUrl { get { return PagePath + "/Applets/Search/SearchExternalCharges.aspx"; } }

        public Result InitView(bool modal, bool searchOnLoad, string pageUrl)
        {
            SaveStateValue("SearchApplet_SearchOnLoad", searchOnLoad);
            string url = SearchPageUrl + "?Path=" + HttpUtility.UrlEncode("~" + AppletHost.NormalizeUrl("/" + pageUrl));
            return modal ? OpenModalWindow(url, "Lookup Form") : OpenWindow(url, 0, 0);
        }

        protected override Result InitialLoad()
        {
            Result res = base.InitialLoad();
            if (GetStateValue<bool>("SearchApplet_SearchOnLoad"))
                res += PerformSearch();
            return res;
        }

        protected GridState SearchGrid
        {
            get
            {
                string id = GridId();
                return id == null ? null : GetControlValueContaining(id) as GridState;
            }
        }

        string GridId()
        {
            object id = GetControlValueContaining(EditBoxGridName);
            EditBox box = id == null ? FindControl(EditBoxGridName) as EditBox : null;
            if (box != null)
                VContext.ControlValues[box.ClientID] = id = box.Text;
            return id == null ? null : id.ToString();
        }

        public virtual Result PerformSearch() { return PerformSearch(new DBOperativeCollection(), false); }

        public Result PerformSearch(DBOperativeCollection ops, bool unused)
        {
            Result res = Result.Success;
            string gridId = GridId();
            Grid grid = gridId == null ? null : FindControl(gridId) as Grid;
            if (grid == null || string.IsNullOrEmpty(grid.Moniker))
                return new Result(32019, ResultSeverity.Error, "No search grid");
            string family = Moniker.GetFamilyName(grid.Moniker);
            foreach (DictionaryEntry e in VContext.ControlValues)
            {
                string bind = VContext.Binds[e.Key] as string;
                string v = e.Value as string;
                if (bind != null && !string.IsNullOrEmpty(v) && e.Key.ToString().Contains("Search"))
                    ops.Add(new IDOperativeByCommonID(family, bind, ComparisonOperator.StartsWith, v));
            }
            IComponentCollection coll = ServerApplication.NewComponent(grid.Moniker + "Collection", CurrentUser) as IComponentCollection;
            if (coll == null)
                return new Result(32020, ResultSeverity.Error, "No collection for " + grid.Moniker);
            res += coll.Load(ops);
            res += grid.AddData(coll);
            return res;
        }

        public virtual Result ClearForm()
        {
            Result res = Result.Success;
            foreach (string k in VContext.ControlValues.Keys.Cast<object>().Select(x => x.ToString()).Where(x => x.Contains("Search")).ToList())
            {
                if (VContext.ControlValues[k] is string)
                    res += SetControlValue(k, string.Empty);
            }
            return res;
        }

        public virtual Result SelectRecord()
        {
            GridState gs = SearchGrid;
            if (gs == null || gs.SelectedKey == null)
                return OpenMessageBox("Select a record.");
            return CloseApplet(true, gs);
        }

        public Result QuitSearch() { return CloseApplet(false); }
    }

    public class GenericSearchApplet : SearchApplet
    {
        public const string GridID = "gdGenericSearch";

        public Result InitView(string moniker, string returnBind)
        {
            return Show(moniker, returnBind, null, returnBind);
        }

        /// <summary>Lists the records of the moniker that pass the filter, by key, in the columns (binds) given; returns the grid and returnBind.</summary>
        protected Result Show(string moniker, string returnBind, Func<object, bool> filter, params string[] columns)
        {
            Result res = Result.Success;
            SaveStateValue("GenericSearch_Return", returnBind);
            IComponentCollection coll = NewComponent(moniker + "Collection") as IComponentCollection;
            if (coll == null)
                return new Result(32020, ResultSeverity.Error, "No collection for " + moniker);
            res += coll.Load();
            DataTable t = new DataTable();
            t.Columns.Add("Key", typeof(object));
            foreach (string c in columns)
                t.Columns.Add(c, typeof(object));
            foreach (object o in coll)
                if (filter == null || filter(o))
                    t.Rows.Add(new object[] { ((IComponent)o).PrimaryKey }.Concat(columns.Select(c => ControlBinder.Eval(o, c, true))).ToArray());
            GridState gs = new GridState { KeyColumn = "Key" };
            gs.AddData(t);
            VContext.ControlValues[GridID] = gs;
            VContext.ControlValues[EditBoxGridName] = GridID;
            res += OpenModalWindow("/Platform/GenericSearch.aspx", "Search");
            return res;
        }

        public override Result PerformSearch() { return Result.Success; }

        public override Result SelectRecord()
        {
            GridState gs = SearchGrid;
            if (gs == null || gs.SelectedKey == null)
                return OpenMessageBox("Select a record.");
            return CloseApplet(true, gs, GetStateValue("GenericSearch_Return"));
        }
    }

    public class GenericSearchPage : Page
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Form == null)
                return;
            Form.Controls.Add(new Grid { ID = GenericSearchApplet.GridID });
            Form.Controls.Add(new Welririx.UI.Web.Controls.Button { ID = "btnSelect", ButtonText = "Select", ClickRuleId = "SelectRecord" });
            Form.Controls.Add(new Welririx.UI.Web.Controls.Button { ID = "btnClose", ButtonText = "Close", ClickRuleId = "QuitSearch" });
        }
    }
}
