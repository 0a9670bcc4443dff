// Stand-in for the Billing account, escrow account and CDR application viewers that Cashiering opens: each shows its record's fields and closes back.
using System.Data;
using System.Reflection;
using Welririx.CDR;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
    public abstract class RecordViewerApplet : ChildVisualApplet
    {
        protected abstract Component Find(int key);

        public Result InitView(int key)
        {
            Component record = Find(key);
            if (record == null || !record.IsLoaded)
                return new Result(-1L, ResultSeverity.Error, "No record " + key);
            DataTable t = new DataTable();
            t.Columns.Add("Field");
            t.Columns.Add("Value");
            foreach (PropertyInfo p in DataStore.StoredProperties(record.GetType()))
            {
                object v = p.GetValue(record, null);
                t.Rows.Add(p.Name, v is IComponent ? ((IComponent)v).PrimaryKey : v);
            }
            GridState gs = new GridState { KeyColumn = "Field" };
            gs.AddData(t);
            VContext.ControlValues["gdFields"] = gs;
            return OpenModalWindow("/Platform/RecordViewer.aspx", record.GetType().Name + " " + key);
        }
    }
}

namespace Welririx.Billing
{
    public class AccountInformationViewerApplet : Welririx.UI.Web.RecordViewerApplet
    {
        protected override Component Find(int key)
        {
            Account a = new Account { AccountKey = key };
            a.LoadByKey();
            return a;
        }
    }
}

namespace Welririx.Resources.Escrow
{
    public class EscrowInformationViewerApplet : Welririx.UI.Web.RecordViewerApplet
    {
        protected override Component Find(int key)
        {
            EscrowAccount a = new EscrowAccount { EscrowAccountKey = key };
            a.LoadByKey();
            return a;
        }
    }
}

namespace Welririx.CDR
{
    /// <summary>Shows the application of the family whose family application key is given.</summary>
    public abstract class ApplicationViewerApplet : Welririx.UI.Web.RecordViewerApplet
    {
        protected abstract CDRProductFamily Family { get; }

        protected override Component Find(int key)
        {
            ComponentCollection<Application> apps = new ComponentCollection<Application>();
            DBOperativeCollection ops = new DBOperativeCollection();
            ops.Add(new IDOperativeByCommonID("CDR", "Application.CDRProductFamilyApplicationKey", ComparisonOperator.Equal, key));
            ops.Add(new IDOperativeByCommonID("CDR", "Application.CDRProductFamily", ComparisonOperator.Equal, Family));
            apps.Load(ops);
            return apps.Count == 0 ? null : (Component)apps[0];
        }
    }

    namespace Building { public class BldgApplicationViewerApplet : ApplicationViewerApplet { protected override CDRProductFamily Family { get { return CDRProductFamily.Building; } } } }
    namespace BusinessLicense { public class LicApplicationViewerApplet : ApplicationViewerApplet { protected override CDRProductFamily Family { get { return CDRProductFamily.License; } } } }
    namespace CodeEnforcement { public class CaseViewerApplet : ApplicationViewerApplet { protected override CDRProductFamily Family { get { return CDRProductFamily.CodeEnforcement; } } } }
    namespace Planning { public class PlanApplicationViewerApplet : ApplicationViewerApplet { protected override CDRProductFamily Family { get { return CDRProductFamily.Planning; } } } }
    namespace Project { public class ProjApplicationViewerApplet : ApplicationViewerApplet { protected override CDRProductFamily Family { get { return CDRProductFamily.Project; } } } }
    namespace TradeLicense { public class TradeLicenseViewerApplet : ApplicationViewerApplet { protected override CDRProductFamily Family { get { return CDRProductFamily.TradeLicense; } } } }
    namespace Use { public class UseApplicationViewerApplet : ApplicationViewerApplet { protected override CDRProductFamily Family { get { return CDRProductFamily.Use; } } } }
}
