// Stand-in for the Resources module's contact control: enters a new contact in the container its parent names.
using System;
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.Resources
{
    public class ContactControlApplet : ChildVisualApplet
    {
        int key;

        public object PrimaryKey { get { return key; } }

        VisualApplet Parent { get { return AppletHost.Get(ParentDelegate.AppletID); } }

        public Result InitView(bool unused, bool unused2)
        {
            return Parent.SwapView(Parent.FindChild(MonikerName).ContainerID, PagePath + "/ContactControl.ascx");
        }

        public Result OnValidate()
        {
            Contact c = new Contact { UserInfo = CurrentUser };
            c.FirstName = Convert.ToString(Parent.GetControlValue("ebFirstName"));
            c.LastName = Convert.ToString(Parent.GetControlValue("ebLastName"));
            c.Company = Convert.ToString(Parent.GetControlValue("ebCompany"));
            c.Position = Convert.ToString(Parent.GetControlValue("ebPosition"));
            if (c.LastName.Trim().Length == 0)
                return new Result(-1, ResultSeverity.Error, "Enter the contact's last name.");
            Identity id = new Identity { UserInfo = CurrentUser };
            Result res = id.Update();
            c.Identity = id;
            res += c.Update();
            key = c.ContactKey;
            return res;
        }
    }
}
