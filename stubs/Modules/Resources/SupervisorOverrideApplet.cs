// Stand-in for the supervisor override: a second user's name and password with the access right asked for; answers true or false.
using System;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Resources
{
    public class SupervisorOverrideApplet : ChildVisualApplet
    {
        public Result InitView(string message, string title, int accessId)
        {
            SaveStateValue("Message", message);
            SaveStateValue("AccessID", accessId);
            return OpenModalWindow(PagePath + "/SupervisorOverride.aspx", 500, 260, title);
        }

        protected override Result InitialLoad()
        {
            return SetControlValue("lblMessage", GetStateValue("Message"));
        }

        public Result OnOverride()
        {
            AccessUser user = new AccessUser();
            user.UserName = Convert.ToString(GetControlValue("ebUserName"));
            bool match = false;
            if (user.Load().IsSuccess && user.IsLoaded)
            {
                user.ComparePassword(Convert.ToString(GetControlValue("ebPassword")), ref match);
            }
            if (match && user.HasAccess((int)GetStateValue("AccessID")))
            {
                return CloseModalView(true, true);
            }
            return Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName("ebPassword"), "This user name and password give no override right."));
        }

        public Result OnCancel()
        {
            return CloseModalView(true, false);
        }
    }
}
