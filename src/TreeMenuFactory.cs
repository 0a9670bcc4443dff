/*
 * Builds the context menu for a cashiering setup tree node. createMenu picks a
 * MenuCommandCollection subclass from the node's type string, and each subclass fills in its own
 * commands in its constructor. Each command pairs a display label with a client handler name such
 * as onAddMerchantAccount. Node types not listed in the switch yield null, so callers must handle
 * a missing menu.
 */
using Welririx.UI.Web.Controls;
using Welririx.Core;
namespace Welririx.Cashiering
{
    /// <summary>
    /// Summary description for TreeMenuFactory.
    /// </summary>
    public class TreeMenuFactory
    {
        /// <summary>
        /// Values are grouped in numbered blocks per entity, 1 to 3 for payment servers, 5 to 7 for
        /// merchant accounts, 10 to 12 for external charges, 20 to 22 for register groups and 25 to
        /// 27 for registers, with gaps between blocks.
        /// </summary>
        protected enum treeActions
        {
            ___None___ = 0,
            Add_Payment_Server = 1,
            Edit_Payment_Server = 2,
            Expire_Payment_Server = 3,
            Add_Merchant_Account = 5,
            Edit_Merchant_Account = 6,
            Expire_Merchant_Account = 7,
            Add_External_Charge = 10,
            Edit_External_Charge = 11,
            Expire_External_Charge = 12,
            Add_Register_Group = 20,
            Edit_Register_Group = 21,
            Expire_RegisterGroup = 22,
            Add_Register = 25,
            Edit_Register = 26,
            Expire_Register = 27
        }

        /// <summary>
        /// Matching is exact and case-sensitive on nodeType; every case passes true for all three
        /// permission flags.
        /// </summary>
        public Welririx.UI.Web.Controls.MenuCommandCollection createMenu(string nodeType, System.Collections.Hashtable allowedActions)
        {
            MenuCommandCollection mnu = null;
            switch (nodeType)
            {
                case "nodeBillCharges":
                    mnu = new BillMenu(true, true, true);
                    break;

                case "nodeCDRCharges":
                    mnu = new CDRMenu(true, true, true);
                    break;

                case "nodeExternalCharges":
                    mnu = new ExtChMenu(true, true, true);
                    break;

                case "nodeRegisterGroups":
                    mnu = new RGMenu(true, true, true);
                    break;

                case "nodeRegister":
                    mnu = new CRMenu(true, true, true);
                    break;
                case "nodePaymentProcessing":
                    mnu = new PSMenu(true, true, true);
                    break;
                case "nodeMerchantAccount":
                    mnu = new MAMenu(true, true, true);
                    break;
            }
            return mnu;

        }



    }

    public class PSMenu : Welririx.UI.Web.Controls.MenuCommandCollection
    {
        /// <summary>
        /// The update flag gates the payment server edit and expire steps, and the create flag
        /// gates the Add Merchant Account command; bCanExpire is not consulted.
        /// </summary>
        public PSMenu(bool bCanCreate, bool bCanUpdate, bool bCanExpire)
        {
            if (bCanUpdate)
            {

                this.editPaymentServer();
                this.expirePaymentServer();
            }
            if (bCanCreate)
            {
                this.addMerchantAccount();
            }
        }
        private void addMerchantAccount()
        {
            this.Add(new MenuCommand("Add Merchant Account", "onAddMerchantAccount"));
        }

        private void editPaymentServer()
        {
        }
        private void expirePaymentServer()
        {
        }

    }

    public class MAMenu : Welririx.UI.Web.Controls.MenuCommandCollection
    {
        /// <summary>
        /// Adds Add Merchant Account whatever the three flags are.
        /// </summary>
        public MAMenu(bool bCanCreate, bool bCanUpdate, bool bCanExpire)
        {

            this.addMerchantAccount();
        }
        private void editMerchantAccount()
        {
        }
        private void deleteMerchantAccount()
        {
        }
        private void addMerchantAccount()
        {
            this.Add(new MenuCommand("Add Merchant Account", "onAddMerchantAccount"));

        }
        private void expireMerchantAccount()
        {

        }
    }

    public class BillMenu : Welririx.UI.Web.Controls.MenuCommandCollection
    {
        public BillMenu(bool bCanCreate, bool bCanUpdate, bool bCanExpire)
        {

        }
    }

    public class CDRMenu : Welririx.UI.Web.Controls.MenuCommandCollection
    {
        public CDRMenu(bool bCanCreate, bool bCanUpdate, bool bCanExpire)
        {

        }
    }

    public class ExtChMenu : Welririx.UI.Web.Controls.MenuCommandCollection
    {
        public ExtChMenu(bool bCanCreate, bool bCanUpdate, bool bCanExpire)
        {
            // Adds a single Add New Charge command, handled client-side by onAddNewChargeSetup,
            // whatever the flags are.
            this.Add(new MenuCommand("Add New Charge","onAddNewChargeSetup"));
        }

    }

    public class RGMenu : Welririx.UI.Web.Controls.MenuCommandCollection
    {
        public RGMenu(bool bCanCreate, bool bCanUpdate, bool bCanExpire)
        {
            // Adds a single Add Cash Register command, handled by onAddCashRegister, whatever the
            // flags are.
            this.Add(new MenuCommand("Add Cash Register", "onAddCashRegister"));
        }
    }
}
