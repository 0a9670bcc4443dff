// Stand-in for the Property module's address search applets, giving their criteria to Cashiering's internal charge search.
using System;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.Property
{
    public class AddressBaseBrowserSearchApplet : ChildVisualApplet
    {
        protected const string AddressID = "Address";
        private static readonly string[] SearchFields = { "StreetNumber", "StreetName", "City", "ZipCode" };

        protected internal IAddress oAddress
        {
            get { return CompList.GetByID(AddressID) as IAddress; }
        }

        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;
            res += base.SetDefaultValues();
            res += CompList.Add("Welririx.Property.Address", AddressID);
            return res;
        }

        /// <summary>One StartsWith criterion per filled address field, into the nested list when nested.</summary>
        public Result GetSearchParams(DBOperativeCollection opList, DBOperativeCollection nestedList, bool nested)
        {
            Result res = Result.Success;
            if (oAddress == null)
            {
                return res;
            }
            foreach (string field in SearchFields)
            {
                string value = Converter.CastToString(oAddress.GetProperty(field)).Trim();
                if (value.Length > 0)
                {
                    (nested ? nestedList : opList).Add(new IDOperativeByCommonID("Property", "Address." + field, ComparisonOperator.StartsWith, value));
                }
            }
            return res;
        }

        /// <summary>Loads the address of the key; a key of 1 or less clears the picker.</summary>
        public Result LoadPrimaryKey(int key)
        {
            Result res = Result.Success;
            res += oAddress.Clear();
            if (key > 1)
            {
                oAddress.AddressKey = key;
                res += oAddress.LoadByKey();
            }
            return res;
        }
    }

    public class AddressSearchApplet : AddressBaseBrowserSearchApplet
    {
    }

    /// <summary>The address search fields (ebStreetName, ...): starts the page applet's address search child and hands it what was posted.</summary>
    public class AddressSearchControl : System.Web.UI.UserControl
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            VisualApplet parent = ((Welririx.UI.Web.Controls.Page)Page).Applet;
            const string moniker = "Welririx.Property.AddressSearchApplet";
            if (parent == null)
                return;
            if (parent.FindChild(moniker) == null)
                parent.AddChildAppletEx(null, moniker, ID, null, new object[0]);
            AddressSearchApplet child = AppletHost.Get(parent.FindChild(moniker).AppletID) as AddressSearchApplet;
            foreach (Welririx.UI.Web.Controls.EditBox box in Controls.OfType<Welririx.UI.Web.Controls.EditBox>())
            {
                string v = Request.Form[box.ClientID];
                if (IsPostBack && v != null)
                    typeof(Address).GetProperty(box.ID.Substring(2)).SetValue(child.oAddress, v, null);
            }
        }
    }
}
