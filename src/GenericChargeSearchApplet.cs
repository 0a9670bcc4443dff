/*
 * Lets a cashier find unpaid external charges and turn selected ones into charges on a register
 * transaction. InitView(chargeSetup, regTran) stores both objects in CompList under the ids the
 * lazy properties read back. It then builds an agency-specific search page path from the agency
 * configuration XML, or closes the applet if no path results. PerformSearch limits the base search
 * to unpaid rows, and SelectRecord turns each selected grid key into a Charge, runs any
 * conversion-formula handler on it, adds it to the transaction and drops its row from the grid.
 * Results from each step are summed into one Result.
 */
namespace Welririx.Cashiering
{
    using System;
    using System.Collections;
    using System.Data;

    using Welririx.CS;
    using Welririx.Core;
    using Welririx.Core.Audit;
    using Welririx.Core.Business;
    using Welririx.Core.Data;
    using Welririx.IS.Agency;
    using Welririx.UI.Web.Controls;
    using Welririx.Search;


    /// <summary>
    /// Summary description for GenericChargeSearchApplet.
    /// </summary>
    public class GenericChargeSearchApplet : Welririx.Search.SearchApplet
    {
        //const Definitions 
        const string sChargeSetup = "ChargeSetup";
        /// <summary>
        /// Both constants are CompList ids: InitView writes under them and the two properties read
        /// under them, so the pair must stay matched.
        /// </summary>
        const string sRegTran = "RegisterTransaction";

        //Class Variables
        private IChargeSetup _setup = null;
        /// <summary>
        /// Cached by the property on first read; stays null until then or until the setter assigns
        /// it.
        /// </summary>
        private IRegisterTransaction _currentTransaction = null;

        #region Properties
     
        protected IChargeSetup oChargeSetup
        {
            get
            {
                // CompList is consulted only while the cache is empty; a missing entry or failed
                // cast leaves it null, so the next get looks again.
                if (_setup == null)
                    _setup = CompList.GetByID(sChargeSetup) as IChargeSetup;
                return _setup;
            }
            set
            {
                _setup = value;
            }
        }

        /// <summary>
        /// Gets or sets the register transaction that is currently being processed
        /// </summary>
        protected IRegisterTransaction oRegisterTransaction
        {
            get
            {
                    // Same lazy lookup as oChargeSetup, against the entry InitView registers from
                    // its regTran argument.
                    if (_currentTransaction == null)
                        _currentTransaction = CompList.GetByID(sRegTran) as IRegisterTransaction;
                return _currentTransaction;
            }
            set { _currentTransaction = value; }
        }

        #endregion

        #region Constructor

        public GenericChargeSearchApplet()
        {
 
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Calls up to the base to set the default values.
        /// </summary>
        /// <returns></returns>
        protected override Result SetDefaultValues() 
        {
            Result result = Result.Success;

            result = base.SetDefaultValues();
            
            return result;
        }
        /// <summary>
        /// Loads the agency specific swap page.
        /// </summary>
        /// <returns></returns>
        public override Result InitView()
        {
            return base.InitView(true, false, PagePath + "/Applets/ExternalCharges/AgencySpecificSwap.ascx");
        }
        public Result InitView(IChargeSetup chargeSetup, IRegisterTransaction regTran)
        {
            Result result = Result.Success;
            // Registering here is what lets oChargeSetup and oRegisterTransaction return these
            // objects later, including inside SelectRecord.
            CompList.Add(chargeSetup, sChargeSetup);
            CompList.Add(regTran, sRegTran);
            string pagepath = string.Empty;
            result += DiscoverPagePath(chargeSetup, out pagepath);
            // A path exists only for setups whose search detail type key is above 1 and that have
            // a matching agency config entry; any other case, or a failed lookup, closes the
            // applet instead of showing a view.
            if (result.IsSuccess && pagepath != string.Empty)
                result += base.InitView(false, false, pagepath);
            else
                result += CloseApplet(true);   
            return result;
        }

        /// <summary>
        /// This method is called before the search is performed, allowing you to set the value
        /// of any controls before the search.  It is also called when the search form is loaded.
        /// </summary>
        /// <returns>Success or failure.</returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result = base.InitialLoad();

            return result;
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
        }

        public override Result PerformSearch()
        {
            Result result = Result.Success;
            DBOperativeCollection dbOps = new DBOperativeCollection();
            // Raw SQL fragment appended to the search criteria so rows whose PAID column is 'Y'
            // never reach the grid.
            dbOps.Add(new IDOpFreeForm("AND EXTERNALCHARGE.[PAID]<>'Y'"));// Provider specific
            result += base.PerformSearch(dbOps,false);
            return result;
        }
        public void Close()
        {
            CloseView();
        }
        public Result RegisterSearchClosed(params object[] key)
        {
            Result result = Result.Success;
            return result;
        }
        public override Result ClearForm()
        {
            Result result = Result.Success;
            result += base.ClearForm();
            // Keys containing _SearchEdit_ belong to edit boxes the search page renamed with the
            // SearchEdit_ prefix; they are gathered in one pass and cleared in a second, so the
            // ControlValues enumeration is finished before any value is set.
            IDictionaryEnumerator controlValues = VContext.ControlValues.GetEnumerator();
            ArrayList removeList = new ArrayList();
            while(controlValues.MoveNext())
            {
                if(controlValues.Key.ToString().Contains("_SearchEdit_"))
                {
                    removeList.Add(controlValues.Key.ToString());
                }
            }
            foreach(string key in removeList)
            {
                result += SetControlValueContaining(key,string.Empty);
            }
            // The hidden edit box named searchEditBoxGridName holds the grid's client ID, and that
            // ID is in turn the key of the GridState in the control values; if either lookup
            // yields nothing the grid is left as is.
            object val = GetControlValueContaining("searchEditBoxGridName");
            GridState gridstate = (val == null)?null:GetControlValueContaining(val.ToString()) as GridState;
            if(gridstate != null)
                gridstate.ClearData();

            return result;
        }
        public override Result SelectRecord()
        {
            Result result = Result.Success;
            //Get the current grid instance
            object val = GetControlValueContaining("searchEditBoxGridName");
            GridState gridstate = (val == null)?null:GetControlValueContaining(val.ToString()) as GridState;
            // The loaded cashiering setup supplies the fallback tax rate for taxable charges whose
            // setup has no rate of its own.
            ICashieringSetup setup = 
                ServerApplication.NewComponent("Welririx.Cashiering.CashieringSetup", CurrentUser) as ICashieringSetup;
           setup.CashieringSetupKey = 1000;
             result += setup.LoadByKey();
            int selectedRow = 1;
            if(gridstate != null)
            {
                Hashtable htResults = gridstate.GetSelectedList();
                IDictionaryEnumerator results = htResults.GetEnumerator();
                while(results.MoveNext())
                {
                    // Selected-list keys are external charge keys: the same value loads the
                    // ExternalCharge and finds its EXTCHGKEY row in the grid table.
                    selectedRow = Convert.ToInt32(results.Key);
                    IExternalCharge externalcharge = 
                        ServerApplication.NewComponent("Welririx.Cashiering.ExternalCharge", CurrentUser) as IExternalCharge;
                    ICharge charge = 
                        ServerApplication.NewComponent("Welririx.Cashiering.Charge", CurrentUser) as ICharge;
                    externalcharge.ExternalChargeKey = selectedRow;
                    externalcharge.LoadByKey();
                    charge.Quantity = 1;
                    charge.ChargedDateTime = DateTime.Now;
                    charge.UnitPrice = externalcharge.UnitPrice;
                    // A taxable setup's own NonStandardTaxRate wins when positive, otherwise the
                    // cashiering setup rate applies; a non-taxable setup leaves TaxRate as the new
                    // Charge already has it.
                    if(externalcharge.ChargeSetup.IsTaxable)
                    {
                        if(externalcharge.ChargeSetup.NonStandardTaxRate > 0)
                            charge.TaxRate = externalcharge.ChargeSetup.NonStandardTaxRate;
                        else
                            charge.TaxRate  = setup.TaxRate;
                    }
                    // Tax is rate times subtotal: with rate 0.05 and subtotal 40.00, Tax is 2.00
                    // and Total is 42.00.
                    charge.Tax = (decimal)charge.TaxRate * externalcharge.Subtotal;
                    charge.Subtotal = externalcharge.Subtotal;
                    charge.Total = charge.Tax + charge.Subtotal;
                    // A TenderType below 1 means the external charge carries none, so the charge
                    // setup's allowed tender is used instead.
                    if(externalcharge.TenderType < 1)
                    {
                        charge.TenderType = externalcharge.ChargeSetup.TenderAllowed;
                    }
                    else
                    {
                        charge.TenderType = externalcharge.TenderType;
                    }
                    charge.ChargeSetup = externalcharge.ChargeSetup;
                    charge.ChargeDetails = externalcharge.ChargeDetails;
                    charge.ExternalCharge = externalcharge;
                    // The conversion formula may alter the charge before it is added; a failure
                    // stops the loop, so charges already added stay on the transaction and the
                    // remaining selections are not processed.
                    result += InvokeConversionFormula(ref charge);
                    if (!result.IsSuccess)
                    {
                        break;
                    }
                    result += oRegisterTransaction.AddCharge(charge);
                    if (result.IsSuccess)
                    {
                        // Removing the added row and resyncing the view keeps the same external
                        // charge from being selected and added a second time from this grid.
                        DataRow[] rowToDelete = gridstate.Data.Table.Select("EXTCHGKEY=" + selectedRow.ToString());
                        gridstate.Data.Table.Rows.Remove(rowToDelete[0]);
                        gridstate.SynchronizeDataView(string.Empty);
                        gridstate.Refresh(true);
                    }
                }
                if (result.IsSuccess)
                {
                    // The parent is asked to refresh its controls only when the summed result is
                    // still a success after the loop.
                    result += CallParentDelegate("UpdatePageControls",null);
                }
            }
            return result;
        }
        /// <summary>
        /// Loads the ConversionFormula event defined for the Charge business object and runs each
        /// active handler whose key equals the charge setup's conversion formula handler, passing
        /// the charge as argument. A handler's return value is merged only when it is a Result. If
        /// the event fails to load, that load result is returned and no handler runs.
        /// </summary>
        private Result InvokeConversionFormula(ref ICharge oCharge)
        {
            Result returnResult = Result.Success;
            IWelririxEvent ihevent =
                (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent",
                                                             null,
                                                             CurrentUser);

            ihevent.ProductFamilyName =
                Welririx.Core.Business.Moniker.GetFamilyName("Welririx.Cashiering.Charge");
            ihevent.BusinessObjectName =
                Welririx.Core.Business.Moniker.GetCompName("Welririx.Cashiering.Charge");
            ihevent.Name = "ConversionFormula";

            returnResult = ihevent.Load();

            if (returnResult.IsSuccess &&
                ihevent.IsLoaded)
            {
                object retVal;
                foreach (IEventHandler handler in ihevent.AssociatedEvents)
                {
                    if (handler.Active &&
                        handler.HandlerKey == oCharge.ChargeSetup.ConversionFormula.HandlerKey)
                    {
                        retVal = null;
                        returnResult += ServerApplication.InvokeSpecificEvent(handler.HandlerKey,
                            CurrentUser, out retVal, oCharge);
                        if (retVal != null &&
                            retVal is Result)
                        {
                            returnResult += (Result)retVal;                           
                        }
                    }
                }
            }
            return returnResult;
        }
        /// <summary>
        /// PagePath stays empty unless the setup's search detail type key exceeds 1; in that case
        /// its ClassName is the moniker looked up in the agency config.
        /// </summary>
        private Result DiscoverPagePath(IChargeSetup setup,out string PagePath)
        {
            Result result = Result.Success;
            PagePath = string.Empty;
            if (setup.SearchDetail.CashieringDetailTypeKey > 1)
            {
                result += GetPagePathFromConfig(setup.SearchDetail.ClassName, out PagePath);
                
            
            }
            return result;
        }
        private Result GetPagePathFromConfig(string agencyMoniker, out string PagePath)
        {
            Result result = Result.Success;
            PagePath = string.Empty;
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // When the agency config file is absent, the newly created empty document is searched
            // instead.
            if (System.IO.File.Exists(Welririx.Core.AgencyUtils.AgencyConfig.PhysicalConfigPath +
                ServerApplication.SysConfig.GetConfigurationFileName("Agency")))
            {
                xmlDoc = Welririx.Core.AgencyUtils.AgencyConfig.OpenDocToRead();
            }
            if (xmlDoc != null)
            {
                // Get the configuration page file name from XML

                AgencyPageExtension ConfigAE =
                    new AgencyPageExtension();
                string moniker = string.Empty;
                string bus_objName = string.Empty;

                // For a moniker such as A.B.C the family part becomes A.B and the component name
                // comes from Moniker.GetCompName; without any dot both stay empty.
                if (agencyMoniker.IndexOf(".") > -1)
                {
                    moniker = agencyMoniker.Substring(0, agencyMoniker.LastIndexOf("."));
                    bus_objName = Moniker.GetCompName(agencyMoniker);
                }
                System.Xml.XmlNode ExtClassNode =
                    Welririx.Core.AgencyUtils.AgencyConfig.GetExtClassNode(xmlDoc, moniker,
                    bus_objName);

                if (ExtClassNode != null)
                {
                    string agencyConfigFileName =
                        ExtClassNode.Attributes["name"].Value;

                    string rootPath = string.Empty;
                    // Only the first two dot-separated parts are used, so the moniker needs at
                    // least one dot for monikerParts[1] to exist.
                    string[] monikerParts = agencyMoniker.Split('.');
                    if (ExtClassNode.Attributes["rootpath"] != null)
                    {
                        rootPath = ExtClassNode.Attributes["rootpath"].Value;
                    }
                    string AgencyRootWithQuest2005Path = ServerApplication.GetEnhancementDirectory();
                    // With parts A and B, config name X, rootpath R/ and enhancement directory E,
                    // the path is AppPath followed by /E/R/A_B_XControl.ascx.
                    PagePath =
                        string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}",
                            VContext.AppPath,
                            "/" + AgencyRootWithQuest2005Path + "/",
                            rootPath, monikerParts[0], "_",
                            monikerParts[1],
                            "_", agencyConfigFileName,
                            "Control.ascx"); 
                    }
                }
            return result;
        }
        #endregion
    }
}
