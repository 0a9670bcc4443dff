/*
 * Runs a popup search page where a cashier finds charges recorded elsewhere and adds chosen ones
 * to a register transaction. SetDefaultValues puts a search-criteria Charge and a result
 * ChargeCollection into the component list. InitView then registers the caller's transaction,
 * opens the window and seeds that Charge. Criteria come from the product-specific and location
 * sub-views and the address search child applet, and OnSearchCharge fills the shared
 * ChargeCollection that the grid shows. OnAddCharge checks each selected row against its parent
 * record and billing account, then copies it into the transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Cashiering
{
	/// <summary>
	/// <font color = blue><b>Purpose:&nbsp;&nbsp;</b></font>
	/// <BR>This applet is used to allow users to search and add Charges to Cash Register Transactions.
	/// </summary>
	public class SearchInternalChargesApplet : Welririx.UI.Web.ChildVisualApplet
	{
		/// <summary>
		/// Keys for values kept in applet state between requests; CleanUpStateSettings removes the
		/// entries stored under these keys.
		/// </summary>
		private const string m_sCurrentPage   = "CurrentPage";
		private const string m_ControlPrefix  = "ControlPrefix";

		/// <summary>
		/// The DropDown control ID for the Search Type 
		/// </summary>
		private const string DDB_SEARCHTYPE = "ddbSearchType";

		private const string m_sProductFamily	= "ProductFamily"; //this holds the product family representing the current selected search type.
		/// <summary>
		/// Component-list IDs for the search-criteria Charge and the ChargeCollection holding
		/// search results; each handler looks both up through CompList.GetByID with these IDs.
		/// </summary>
		private const string m_sExternalCharge	= "Charge";
		private const string m_sExternalChargeCollection = "ChargeCollection";
		private const string m_sExternalChargeCollectionZoomRecordKey = "ExternalChargeCollectionZoomRecordKey";
		private const string m_MODIFYPAYMENTALLOCATIONMoniker = "Welririx.Billing.ModifyPaymentAllocationApplet";
		/// <summary>
		/// Component-list ID under which InitView registers the caller's register transaction and
		/// where REGTRAN later finds it.
		/// </summary>
		private const string m_sRegisterTransaction = "RegisterTransaction";
		/// <summary>
		/// Local-string keys for the messages ChargeValidated shows when custom validation fails or
		/// a bill type rejects payment.
		/// </summary>
		private const string m_customValidateFailed = "CDRCustomValidateFailed";
		private const string m_invalidBillType = "InvalidBillType";

		/// <summary>
		/// Checkbox that RenderUIForProductFamilyDD enables only for the ACCOUNT and default
		/// families, and that SetupChargesDropDown shows only when ACCOUNT is offered with the
		/// further access right.
		/// </summary>
		private const string m_CTRL_cbSearchSpecific = "chkSearchSpecific";
		
		/// <summary>
		/// Cached register transaction, filled on first use by the REGTRAN property from the
		/// component list.
		/// </summary>
		private IRegisterTransaction m_RegTransaction;
		
		private string m_PageURL = "";
		private string m_PropertyTabURL = "";

		public SearchInternalChargesApplet() : base()
		{
		}

        /// <summary>
        /// Clears per-session state so a reopened search starts with no prefix, page, product
        /// family, search Charge entry or validation flag. The HasFailedValidation literal here has
        /// to match the key the HasFailedValidation property reads and writes.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            this.ClearStateValue(m_ControlPrefix);
            this.ClearStateValue(m_sCurrentPage);
            this.ClearStateValue(m_sProductFamily);
            this.ClearStateValue(m_sExternalCharge);
            this.ClearStateValue("HasFailedValidation");
        }

		private IRegisterTransaction REGTRAN
		{
			get
			{
				// Looks the transaction up only while the cache is null; InitView adds it under
				// this ID, so before that the lookup yields null and nothing is cached.
				if ( m_RegTransaction == null)
					m_RegTransaction = CompList.GetByID(m_sRegisterTransaction) as IRegisterTransaction;

				return m_RegTransaction;
			}
			set{ m_RegTransaction = value;}
		}

		/// <summary>
		/// Remembers which product family the user is searching.
		/// </summary>
		private ProductFamily oChargeFamily
		{
			get
			{
				// The cast needs a stored ProductFamily; SetDefaultValues stores ALL here before
				// any event handler reads it, and RenderUIForProductFamilyDD replaces it on each
				// family change.
				return (ProductFamily) GetStateValue(m_sProductFamily);
			}
			set
			{
				SaveStateValue(m_sProductFamily, value);
			}
		}


		private string Prefix
		{
			// Control-ID prefix of the hosting page, set by SetPrefix and prepended to sub-view
			// slot IDs such as uccProductSpecific and uccSearchLocation; null until
			// InitialLoad(id) receives a non-null id.
			get { return GetStateValue(m_ControlPrefix) as string; }
			set { SaveStateValue(m_ControlPrefix, value); }
		}
		
		/// <summary>
		/// Contains the link to the actual applet. This is needed for client-origin events.
		/// </summary>
		protected string CurrentPage
		{
			// Switches between the main search page and the popup page: OnPopupWindowOpen points
			// it at the popup page and OnPopupClosed points it back.
			get { return (string)GetStateValue(m_sCurrentPage); }
			set { SaveStateValue(m_sCurrentPage, value); }
		}

        public Result OnCommentsClicked(string ChgType, string KeyVal)
        {
            Result rslt = Result.Success;
            return rslt;
        }
		/// <summary>
		/// Sets up components for the ExternalCharge and ExternalChargeCollection.
		/// </summary>
		/// <returns></returns>
		protected override Result SetDefaultValues()
		{
			Result rslt = Result.Success;
			// Base defaults run first; when they fail the component setup below is skipped and the
			// base failure is returned.
			rslt = base.SetDefaultValues();
			if (rslt.IsSuccess)
			{
				CurrentPage = "/Applets/Search/SearchInternalCharges.aspx";
				m_PageURL = this.PagePath + CurrentPage;
				m_PropertyTabURL = this.PagePath + "/Applets/Search/Criteria.ascx";

				IChargeCollection charges;
				// Each session starts searching all families; InitialLoad may replace this with
				// the user's saved preference through RenderUIForProductFamilyDD.
				oChargeFamily = ProductFamily.ALL;
				
				// Two separate components: the single Charge carries search criteria and the
				// selected-charges filter, while the ChargeCollection receives OnSearchCharge
				// results and is what the grid, totals and add handlers read.
				ICharge oCharge = ServerApplication.NewComponent("Welririx.Cashiering.Charge", this.CurrentUser) as ICharge;
				charges = ServerApplication.NewComponent("Welririx.Cashiering.ChargeCollection", this.CurrentUser) as IChargeCollection;

				//Setup Charge. This component will be used for the search properties.
				rslt += oCharge.InitializeSearchComponents();

				//Add components to CompList
				this.CompList.Add(oCharge, m_sExternalCharge);
				// Both components are registered under fixed IDs, which every later handler uses
				// to find them again.
				this.CompList.Add(charges, m_sExternalChargeCollection);
			}

			return rslt;
		}


		/// <summary>
		/// Sets controls to their default values.
		/// </summary>
		/// <returns></returns>
		public Result ClearSearchCriteria()
		{	
			Result rslt = Result.Success;

			// Resets the location picker to Address and reloads the address sub-view so no
			// location input from the last search survives; DefaultClearRule then clears
			// components, edit boxes and grid only if both commands were queued successfully.
			rslt += Page.AddCommand(new CmdSetDropDownBoxSelectedValue(GetDecoratedName("ddbLocationSelection"), "Address"));
			//Make sure no Address user controls (used in Building, Fees) retains previous inputs
			rslt += this.SwapView(Prefix + "uccSearchLocation", this.PagePath + "/Applets/Search/SearchAddress.ascx");

            if (rslt.IsSuccess)
            {
                DefaultClearRule();
            }

			return rslt;
		}

		/// <summary>
		/// Popups SearchInternalCharges.aspx page with SearchInternalChargesApplet.
		/// </summary>
		/// <returns>Returns message result.</returns>
		public Result InitView(IRegisterTransaction regTran)
		{
			Result rslt = Result.Success;

			//Add RT to component list.
			this.CompList.Add(regTran, m_sRegisterTransaction);

			//Popup window
			rslt = this.OpenWindow(this.PagePath + CurrentPage, 920, 486);

			//Setup charge filter
			ICharge charge = CompList.GetByID(m_sExternalCharge) as ICharge;
			// Gives the search Charge the transaction's current charges; OnAddCharge refreshes
			// this after each add and uses its count to number the next added charge.
			charge.SelectedCharges = regTran.Charges;
			// Each newly opened window starts with the include-specific-billing-charges search
			// flag cleared.
			charge.Search_INC_SpecificBillingCharges = false;

			return rslt;
		}

		/// <summary>
		/// Fills all views and setup controls upon first time setup.
		/// </summary>
		/// <returns>Returns message result.</returns>
		protected override Result InitialLoad()
		{
			Result rslt = Result.Success;
			rslt = base.InitialLoad();
			// Clears any flag left from an earlier add so the first OnAddCloseCharge starts from a
			// passing state.
			HasFailedValidation = false;
			//Setup charges drop down.  If a different ProductFamily has been previously selected,
			//then load that ProductFamily in the UI after the selection box has been
			//loaded
			TabPane tpSearch = (TabPane)FindControl("tpSearch");
			// Every tab other than tpgResults gets the criteria control plus the SearchAll product
			// view, so a fresh load shows the all-families criteria until a saved family is
			// rendered below.
			foreach (TabPage page in tpSearch.Pages)
			{
				switch (page.ID)
				{
					case "tpgResults":
						rslt += page.LoadContent(this.PagePath + "/Applets/Search/ResultList.ascx");
						break;
					default:
						rslt += page.LoadContent(this.PagePath + "/Applets/Search/Criteria.ascx");
						rslt += this.SwapView(GetDecoratedName("uccProductSpecific"), this.PagePath + "/Applets/Search/SearchAll.ascx");
						break;
				}
			}

			Grid gResults = FindControl("gdResults") as Welririx.UI.Web.Controls.Grid;
			if (gResults != null)
			{
				// The account number column stays hidden unless the user holds either billing
				// license; if the grid or the column is absent nothing changes.
				GridColumn gcColumn = gResults.Columns["gcAccountNum"];

				if (gcColumn != null)
				{
					if (this.CurrentUser.HasLicense("CDR Billing") || this.CurrentUser.HasLicense("Billing"))
					{
						gcColumn.HideAlways = false;
					}
				}
			}

			//To prevent additional or erroneous events from being called, the selectboxes MUST be set up within a block of code.
			//Setup Product Family drop down
			#region Product Family DropDown
			object op = this.CurrentUser.Preferences["Welririx8", "Cashiering", "LastProductFamilySearched"];

			// A saved family renders its product view first, and only if that succeeds is the
			// dropdown filled with it selected; with no saved value the dropdown selects ALL and
			// the SearchAll view from the tab loop stays.
			if (op != null)
			{
				// The preference holds the value onChargesDDSelect wrote, so it unboxes straight
				// to ProductFamily.
				ProductFamily selectedValue = (ProductFamily)op;

				rslt += this.RenderUIForProductFamilyDD(selectedValue);
				if (rslt.IsSuccess)
				{
					rslt += SetupChargesDropDown(selectedValue);
				}
			}
			else
			{
				rslt += SetupChargesDropDown(ProductFamily.ALL);
			}

			#endregion

			return rslt;
		}

		protected override Result InitialLoad(string id)
		{
			Result rslt = Result.Success;
			// A null id leaves Prefix unchanged.
			if (id != null)
			{
				SetPrefix(id);
			}

			return rslt;
		}

		private void SetPrefix(string ctlValue)
		{
			//Indicates where the last _ is found.
			int index = ctlValue.LastIndexOf('_');
			// Prefix keeps everything up to and including the last underscore: ctl_tpSearch_ebName
			// gives ctl_tpSearch_. With no underscore LastIndexOf gives -1, so the substring
			// length is 0 and the prefix becomes an empty string.
			if (index < ctlValue.Length && ctlValue.Length > 0)
			{
				Prefix = ctlValue.Substring(0, index+1);
			}
		}

		/// <summary>
		/// This event occurs when a charge type is selected in the search type drop down.  It sets up the 
		/// dynamic selection UI and fills it appropriately.
		/// </summary>
		/// <param name="charges"></param>
		/// <returns></returns>
		public Result onChargesDDSelect(params object[] charges)
		{
			Result rslt = Result.Success;

			// Dropdown values are enum names written by SetupChargesDropDown, so Enum.Parse maps
			// them straight back: the item valued BUILDING yields ProductFamily.BUILDING.
			ProductFamily selectedValue = (ProductFamily)Enum.Parse(typeof(ProductFamily), GetControlValueContaining(DDB_SEARCHTYPE).ToString());

			rslt += this.RenderUIForProductFamilyDD(selectedValue);

			//Assuming the RenderUI completes successfully, we need to write to the Objectpref
			//to ensure that this is the last product family selected
			CurrentUser.Preferences.Set(selectedValue, "Welririx8", "Cashiering", "LastProductFamilySearched");
			rslt += CurrentUser.Preferences.Save();

			return rslt;
		}

		private Result RenderUIForProductFamilyDD(ProductFamily item)
		{
			Result rslt = Result.Success;

			// The checkbox is changed directly when found as a server control, otherwise through a
			// client command on its decorated ID. Every path starts it disabled, and only ACCOUNT
			// and the default case enable it again.
			CheckBox cbSearchSpecific = FindControl(m_CTRL_cbSearchSpecific) as CheckBox;
			if (cbSearchSpecific != null)
			{
				cbSearchSpecific.Enabled = false;
			}
			else
			{
				rslt += SetControlAttribute(GetDecoratedName(m_CTRL_cbSearchSpecific), "enabled", false);
			}
			string firstFocusId = String.Empty;
			// Filled by the SwapView overload with an out parameter so the new sub-view's content
			// can be searched for its first input.
			CmdSwapView swapView = null;
			//Setup the panel based upon which selection was made
			switch (item)
			{
				// Each family case swaps the uccProductSpecific slot to its own search control and
				// names the edit box that should get focus once the swap is done.
				case ProductFamily.ACCOUNT:
					//Allow search specific only for Accounts
					if (cbSearchSpecific != null)
					{
						cbSearchSpecific.Enabled = true;
					}
					else
					{
						rslt += SetControlAttribute(GetDecoratedName(m_CTRL_cbSearchSpecific), "enabled", true);
					}
					rslt += this.SwapView(this.Prefix + "uccProductSpecific",   this.PagePath + "/Applets/Search/SearchAccount.ascx", out swapView);
					firstFocusId ="ebSearchAccountNumber";
					break;
				case ProductFamily.BUILDING:
					rslt += this.SwapView(this.Prefix + "uccProductSpecific",   this.PagePath + "/Applets/Search/SearchBuilding.ascx", out swapView);
					firstFocusId ="ebSearchBuildingApplicationNumber";
					break;
				case ProductFamily.CASE:
					rslt += this.SwapView(this.Prefix + "uccProductSpecific",   this.PagePath + "/Applets/Search/SearchCase.ascx", out swapView);
					firstFocusId ="ebSearchCaseNumber";
					break;
				case ProductFamily.LICENSE:
					rslt += this.SwapView(this.Prefix + "uccProductSpecific",   this.PagePath + "/Applets/Search/SearchLicense.ascx", out swapView);
					firstFocusId ="ebSearchLicenseApplicationNumber";
					break;
				case ProductFamily.PROJECT:
					rslt += this.SwapView(this.Prefix + "uccProductSpecific",   this.PagePath + "/Applets/Search/SearchProject.ascx", out swapView); 
					firstFocusId ="ebSearchProjectApplicationNumber";
					break;
				case ProductFamily.PLANNING:
					rslt += this.SwapView(this.Prefix + "uccProductSpecific",   this.PagePath + "/Applets/Search/SearchPlanning.ascx", out swapView);
					firstFocusId ="ebSearchPlanningApplicationNumber";
					break;
				case ProductFamily.TRADE:
					rslt += this.SwapView(this.Prefix + "uccProductSpecific",   this.PagePath + "/Applets/Search/SearchTradeLicense.ascx", out swapView);
					firstFocusId ="ebSearchTradeLicenseNumber";
					break;
				case ProductFamily.USE:
					rslt += this.SwapView(this.Prefix + "uccProductSpecific",   this.PagePath + "/Applets/Search/SearchUse.ascx", out swapView);
					firstFocusId ="ebSearchUseApplicationNumber";
					break;
				// ALL and any unlisted value fall back to the all-families view; this SwapView has
				// no out parameter, so swapView stays null and focus goes straight to ebLName
				// instead of through the block after the switch.
				default:
					if (cbSearchSpecific != null)
					{
						cbSearchSpecific.Enabled = true;
					}
					else
					{
						rslt += SetControlAttribute(GetDecoratedName(m_CTRL_cbSearchSpecific), "enabled", true);
					}
					rslt += this.SwapView(this.Prefix + "uccProductSpecific",   this.PagePath + "/Applets/Search/SearchAll.ascx");
					rslt += Page.AddCommand(new CmdSetFocus(GetDecoratedName("ebLName")));
					break;
			}
			//This tells us to extract the control from the CmdSwapView
			if (firstFocusId != String.Empty && swapView != null)
			{
				// The focus target is found inside the swapped content, and the client focus
				// command is given its ClientID rather than its server ID.
				FirstFocusControl = swapView.Content.FindControl(firstFocusId);
				rslt += Page.AddCommand(new CmdSetFocus(FirstFocusControl.ClientID));
			}
			// Stored last so OnSearchCharge and OnGroupNamePopup use the family whose view is on
			// screen; it is stored even when a swap above failed.
			oChargeFamily = item;

			return rslt;
		}

		/// <summary>
		/// Block controls when when criteria is shown.
		/// </summary>
		/// <param name="objs"></param>
		/// <returns></returns>
		public Result OnCriteriaSelect(params object[] objs)
		{
			// On the criteria tab only Search is usable; OnResultsSelect applies the exact inverse
			// set of disabled states.
			Result rslt = Result.Success;

			//Disable Buttons
			rslt += Page.AddCommand(new CmdSetInternalButtonDisabled("bAddCharges", true));
			rslt += Page.AddCommand(new CmdSetInternalButtonDisabled("bAddCloseCharges", true));
			rslt += Page.AddCommand(new CmdSetInternalButtonDisabled("bSearchCharges", false));
			rslt += Page.AddCommand(new CmdSetInternalButtonDisabled("bSelectAllCharges", true));
			rslt += Page.AddCommand(new CmdSetInternalButtonDisabled("bDeselectAllCharges", true));
			
			return rslt;
		}

		/// <summary>
		/// Unblock controls when Results is shown.
		/// </summary>
		/// <param name="objs"></param>
		/// <returns></returns>
		public Result OnResultsSelect(params object[] objs)
		{
			// Mirror of OnCriteriaSelect: adding and selection buttons become usable and Search is
			// disabled while results are shown.
			Result rslt = Result.Success;
		
			//Enable Buttons
			rslt += Page.AddCommand(new CmdSetInternalButtonDisabled("bAddCharges", false));
			rslt += Page.AddCommand(new CmdSetInternalButtonDisabled("bAddCloseCharges", false));
			rslt += Page.AddCommand(new CmdSetInternalButtonDisabled("bSearchCharges", true));
			rslt += Page.AddCommand(new CmdSetInternalButtonDisabled("bSelectAllCharges", false));
			rslt += Page.AddCommand(new CmdSetInternalButtonDisabled("bDeselectAllCharges", false));
			return rslt;
		}

		/// <summary>
		/// This event occurs when the search button is clicked.  The method invokes a search in the database
		/// and retrieves any and all successfully found charges, then setting them to the ExternalCharges (ICharges)
		/// collection.
		/// </summary>  
		/// <returns></returns>
		public Result OnSearchCharge()
		{
			Result rslt = Result.Success;
			// Both components come from SetDefaultValues; if either lookup yields null the search
			// is skipped and Success is returned.
			ICharge oCharge = CompList.GetByID(m_sExternalCharge) as ICharge;
			IChargeCollection charges = CompList.GetByID(m_sExternalChargeCollection) as IChargeCollection;

			//Validate
			if (charges != null && oCharge != null)
			{
                // BuildDBAddress always assigns a dictionary, possibly empty, so its Count is
                // readable even when the address child applet is not found.
                Dictionary<string, string> addressKeyValues = null;

				// Make sure there are enough search criteria to complete a search
				rslt += BuildDBAddress(out addressKeyValues);
				// Passing the address entry count lets an address-only search pass validation when
				// no edit box has text.
				rslt += ValidateSearchPageCriteria(addressKeyValues.Count);

                if (rslt.IsSuccess)
                {
				    // Criteria are copied onto the search Charge only after validation, so a
				    // rejected search leaves the previous location type and family on it.
				    oCharge.Search_LocationType = GetControlValueContaining("ddbLocationSelection").ToString();
				    oCharge.Search_Family = oChargeFamily;

				    // Results land in the shared ChargeCollection passed by reference; the switch
				    // to the Results tab is queued whatever the search returned, but rows are
				    // pre-selected only when everything succeeded.
				    rslt += oCharge.SearchInternalCharges(addressKeyValues, ref charges);

				    rslt += Page.AddCommand(new CmdSetCurrentTab(GetDecoratedName("tpSearch"), "Results"));
				    if (rslt.IsSuccess)
				    {
					    // Pre-selecting every result also sets the selected-amount label to the
					    // collection's selected total through SetAllCharges.
					    OnSelectAllCharges();
				    }
                }				
			}

			return rslt;
		}


		/// <summary>
		/// Call the Address search Applet to retrieve any search criteria specified. If any search criteria
		/// is specified, the address column names and their values will be returned.
		/// </summary>
		/// <param name="addressKeyValues"></param>
		/// <returns></returns>
		private Result BuildDBAddress(out Dictionary<string,string> addressKeyValues)
		{
			Result rslt = Result.Success;
            VisualApplet applet = null;
			VisualDelegate adDel = null;
            // Created before any lookup, so callers get an empty map when the address child is not
            // found or its instance cannot be built.
            addressKeyValues = new Dictionary<string,string>();


			//Getting the address search applet
			adDel = FindChild("Welririx.Property.AddressSearchApplet");
			if (adDel != null)
			{
				// Move the data of the requesting applet into its target
                rslt = VisualApplet.GetAppletInstance(out applet, new VisualContext(
                    null, Page, // ID, UI
                    null, adDel.AppletID, adDel.Moniker, VContext.Data));

				// Sucessfully got address search applet
				if (rslt.IsSuccess && applet != null)
				{
					Property.AddressBaseBrowserSearchApplet addressApplet = 
						applet as Property.AddressBaseBrowserSearchApplet;

					DBOperativeCollection opList = new DBOperativeCollection();
                    DBOperativeCollection nestedList = new DBOperativeCollection();

					// Retrieve the search criteria if search criteria is specified
                    rslt += addressApplet.GetSearchParams(opList, nestedList, true);
                    Property.IAddress address = Core.ServerApplication.NewComponent<Property.IAddress>();
                    // The address schema table maps common IDs from the criteria to real column
                    // names.
                    SchemaTable addressST = address.GetTheSchemaTable();

                    Func<IDOpNestCollection, IDOperativeByCommonID> recurseFunc = null;
                    // Follows the first element of each nested collection downward until it
                    // reaches an operative that is not a collection, or an empty collection, and
                    // returns that leaf as an IDOperativeByCommonID or null if it is not one.
                    recurseFunc = delegate(IDOpNestCollection nested)
                    {
                        IDOperative nestedOp = nested.Collection[0];
                        while (nestedOp is IDOpNestCollection)
                        {
                            if (((IDOpNestCollection)nestedOp).Collection.Count == 0)
                            {
                                break;
                            }

                            nestedOp = ((IDOpNestCollection)nestedOp).Collection[0];
                        }

                        return nestedOp as IDOperativeByCommonID; 
                    };

                    foreach (var op in nestedList)
                    {
                        IDOperativeByCommonID op2 = null;
                        if (op is IDOpNestCollection)
                        {
                            op2 = recurseFunc(op as IDOpNestCollection);
                        }
                        else
                        {
                            op2 = op as IDOperativeByCommonID;
                        }
                        if (op2 != null)
                        {
                            // The qualified ID is split on dots and tokens are tried from last to
                            // second, never the first: for A.B.C, C is tried, then B, and the
                            // first that names an address schema column wins.
                            string[] opTokens = op2.QualifiedCommonID.Split(".".ToCharArray());
                            for (int i = opTokens.Length-1; i > 0; i--)
                            {
                                SchemaColumn sc = addressST.Columns.GetByCommonId(opTokens[i]);

                                if (sc != null)
                                {
                                    // Keys are schema column names and values the criterion's
                                    // value as text; a second criterion resolving to the same
                                    // column makes Dictionary.Add throw ArgumentException.
                                    addressKeyValues.Add(sc.Name, op2.Value.ToString());
                                    break;
                                }
                            }
                        }
                    }
				}
				
			}

			return rslt;
		}

		
		private Result ValidateSearchPageCriteria(int AddressCount)
		{
			Result rslt = Result.Success;

			bool found = false;

			// go through each 'control' value searching for one containing
			// a 'string' that has data
            IDictionaryEnumerator enumerator = this.VContext.ControlValues.GetEnumerator();
            
            if (enumerator != null)
            {
                while (enumerator.MoveNext())
                {
                    object key = enumerator.Key;
                    // Only control keys containing eb count, with the search-type and
                    // account-status dropdowns excluded by name; any other key with that text in
                    // it is treated as a criteria box.
                    if( key.ToString() != DDB_SEARCHTYPE && key.ToString() != "ddbSearchAccountStatus" && key.ToString().Contains("eb"))
                    {
                        object controlval = null;
                        // The value is read by raw key first and, when null, by decorated name, so
                        // controls stored under either form are covered.
                        controlval = this.GetControlValue(key.ToString());
                        if (controlval == null)
                        {
                            controlval = this.GetControlValue(GetDecoratedName(key.ToString()));
                        }

                        if (controlval != null)
                        {
                            string controlValue = controlval.ToString();
                            // One non-empty value is enough; whitespace-only text counts as filled
                            // because nothing trims it.
                            if (controlValue != string.Empty)
                            {
                                found = true;
                            }
                        }
                    }
                }
            }

			// Address serches
			if (AddressCount > 0)
			{
				// Any address criterion also satisfies the check.
				found = true;
			}

			if ( !found ) 
			{
				// An error result with code 1 makes OnSearchCharge skip the search; the message
				// travels back in the Result rather than a message box.
				rslt += new Result(1, ResultSeverity.Error, "Specify at least one search parameter.");
			}
			
			return rslt;
		}
		
		public Result OnLocationSelection()
		{
			Result rslt = Result.Success;

			// Both values come from dropdowns; the search-type value is an enum name, which is why
			// ACCOUNT is compared as text below.
			string LocationType = GetControlValueContaining("ddbLocationSelection").ToString();
			string searchType = GetControlValueContaining(DDB_SEARCHTYPE).ToString();
			
			switch (LocationType)
			{
				case "Address":
						rslt += this.SwapView(Prefix + "uccSearchLocation",   this.PagePath + "/Applets/Search/SearchAddress.ascx");  
						break;
				case "Property":
						// Account searches cannot use a property location: a message is shown, the
						// dropdown forced back to Address and the address view loaded. Location
						// values not listed here change nothing.
						if (!searchType.Equals("ACCOUNT"))
						{
							rslt += this.SwapView(Prefix + "uccSearchLocation",   this.PagePath + "/Applets/Search/SearchProp.ascx");  
						}
						else
						{
							rslt += OpenMessageBox("Accounts do not support searches based on Property", CmdShowMessageBox.MessageBoxType.Information);
							rslt += Page.AddCommand(new CmdSetControlValue("ddbLocationSelection","Address"));
							rslt += this.SwapView(Prefix + "uccSearchLocation",   this.PagePath + "/Applets/Search/SearchAddress.ascx");
						}
						break;
				case "Parcel":
						rslt += this.SwapView(Prefix + "uccSearchLocation",   this.PagePath + "/Applets/Search/SearchParcel.ascx");
						break;
			}

			return rslt;
		}

		/// <summary>
		/// This method selects (toggles) ALL IDataRecords in the ExternalCharg
		/// </summary>
		/// <param name="objs"></param>
		/// <returns></returns>
		public Result OnSelectAllCharges(params object[] objs)
		{
			Result rslt = Result.Success;

			// Delegates to SetAllCharges(true), which also writes the selected-amount label.
			rslt += SetAllCharges(true);

			return rslt;
		}

		/// <summary>
		/// This method deselects (toggles) all CashRegisterEntries retrieved.
		/// </summary>
		/// <returns></returns>
		public Result OnDeselectAllCharges()
		{
			Result rslt = Result.Success;

			// Delegates to SetAllCharges(false), which writes 0 to the selected-amount label.
			rslt += SetAllCharges(false);

			return rslt;
		}

		/// <summary>
		/// This method will SELECT all charges or DESELECT all charges depending on user selection.
		/// </summary>
		/// <param name="select"> True to select all charges, False to deselect all charges.</param>
		/// <returns></returns>
		private Result SetAllCharges(bool select)
		{
			Result rslt = Result.Success;

			IChargeCollection charges = CompList.GetByID(m_sExternalChargeCollection) as IChargeCollection;

			// Nothing happens when either the result collection or the grid state is missing.
			if (charges != null)
			{
				GridState igc = GetControlValueContaining("gdResults") as GridState;
				if (igc != null)
				{
					//There should be an on/off switch, but since charges are deleted automatically,
					//we are forced to assume they have to be turned on, and once added to RT, get removed from Select page.
					foreach (ICharge oCharge in charges)
					{
						// Rows are matched by ChargeKey, the same key the grid's selected list
						// returns and OnAddCharge parses.
						rslt += igc.SelectRowByKey(oCharge.ChargeKey, select);
					}

					// Need to refresh grid
					rslt += igc.Refresh(true);

					//Set total amount
					if (select)
					{
						// On select the label shows CalculateSelectedChargeTotal from the
						// collection; on deselect 0 is written directly without asking the
						// collection.
						SetControlValue(GetDecoratedName("lSelectedAmount"), charges.CalculateSelectedChargeTotal());
					}
					else
					{
						SetControlValue(GetDecoratedName("lSelectedAmount"), 0);
					}
				}
			}

			return rslt;
		}

		/// <summary>
		/// This method calculates all charges selected.
		/// </summary>
		/// <returns></returns>
		public Result OnRowSelect()
		{
			Result rslt = Result.Success;

			IChargeCollection charges = CompList.GetByID(m_sExternalChargeCollection) as IChargeCollection;

			GridState igc = GetControlValueContaining("gdResults") as GridState;
			// Recomputes the total from scratch on each row click: each selected row's ApNumber
			// cell is used as the charge key, looked up in the result collection, and its Total
			// added. Rows with no match add nothing, so two selected rows worth 10.00 and 5.50
			// show 15.50.
			decimal Total=new decimal(0);

			foreach (GridState.GridRow gridRow in igc.SelectedRows)
			{

				int ApNumber= Converter.CastToInt(gridRow.Cells.GetByInternalColumnID("ApNumber").Value);

				Core.Business.IComponent comp = null;
				rslt += charges.FindByKey(ApNumber , ref comp);
				if(comp != null)
				{
					Total += ((ICharge)comp).Total;
				}
			}
			
			SetControlValue(GetDecoratedName("lSelectedAmount"), Total);

			return rslt;
		}

		public Result OnZoomAccountRecord(params object[] objs)
		{
			Result rslt = Result.Success;

			if (objs != null)
			{
				// The account key comes from the first argument; keys of 1 or less open nothing,
				// the same threshold ChargeValidated uses before running billing checks.
				int accountKey = Converter.CastToInt(objs[0]);
	
				if (accountKey > 1)
				{
					rslt += CallChildApplet("Welririx.Billing.AccountInformationViewerApplet", null, accountKey);
				}
			}

			return rslt;
		}


		public Result OnZoomChargeRecord(params object[] objs)
		{
			Result rslt = Result.Success;

			// The zoom type and the event's own argument array are passed together, so
			// OnZoomRecord sees objs[0] as the type and objs[1] as the original array whose first
			// element is the charge key.
			rslt += OnZoomRecord(m_sExternalCharge, objs);

			return rslt;
		}

		public Result OnZoomParentRecord(params object[] objs)
		{
			Result rslt = Result.Success;

			rslt += OnZoomRecord("Parent", objs);

			return rslt;
		}

		public Result OnZoomDetails(params object[] objs)
		{
			Result rslt = Result.Success;

			rslt += OnZoomRecord("Details", objs);

			return rslt;
		}

		private Result OnZoomRecord(params object[] objs)
		{
			Result rslt = Result.Success;
			IChargeCollection charges  = CompList.GetByID(m_sExternalChargeCollection) as IChargeCollection;

			// Expects the layout built by the three public zoom handlers: a type string first,
			// then an array holding the key.
			string zoomType = objs[0].ToString();

			Core.Business.IComponent comp = null;
			int key = Converter.CastToInt(((object[])objs[1])[0]);

			// The key is looked up in the current result collection; a charge no longer there,
			// such as one already added to the transaction, opens nothing.
			rslt += charges.FindByKey(key, ref comp);

			if (comp != null)
			{
				switch(zoomType)
				{
					case "Parent":
						// Parent zoom opens the viewer for the record owning the charge, chosen by
						// charge setup type and keyed by ParentKey; charge types not listed open
						// nothing.
						switch(((ICharge)comp).ChargeSetup.ChargeType)
						{
							case "Billing.Account":
							case "Billing.Adjustment":
							case "Billing.Bill":
							case "Billing.Deposit":
							case "Billing.DepositAdj":
							case "Billing.OneOff":
							case "Billing.Donation":
							case "Billing.Discount":
							case "Billing.NSF":
							case "Billing.Surcharge":
							case "Billing.Service":
								rslt += CallChildApplet("Welririx.Billing.AccountInformationViewerApplet", null, ((ICharge)comp).ParentKey);
								break;
							case "CDR.Building":
								rslt += CallChildApplet("Welririx.CDR.Building.BldgApplicationViewerApplet", null, ((ICharge)comp).ParentKey);
								break;
							case "CDR.Case":
								rslt += CallChildApplet("Welririx.CDR.CodeEnforcement.CaseViewerApplet", null, ((ICharge)comp).ParentKey);
								break;
							case "CDR.License":
								rslt += CallChildApplet("Welririx.CDR.BusinessLicense.LicApplicationViewerApplet", null, ((ICharge)comp).ParentKey);
								break;
							case "CDR.Planning":
								rslt += CallChildApplet("Welririx.CDR.Planning.PlanApplicationViewerApplet", null, ((ICharge)comp).ParentKey);
								break;
							case "CDR.Project":
								rslt += CallChildApplet("Welririx.CDR.Project.ProjApplicationViewerApplet", null, ((ICharge)comp).ParentKey);
								break;
							case "CDR.Trade":
								rslt += CallChildApplet("Welririx.CDR.TradeLicense.TradeLicenseViewerApplet", null, ((ICharge)comp).ParentKey);
								break;
							case "CDR.Use":
								rslt += CallChildApplet("Welririx.CDR.Use.UseApplicationViewerApplet", null, ((ICharge)comp).ParentKey);
								break;
						}
						break;
					// Charge and Details both open the external charge viewer, passing the
					// component itself rather than a key.
					case "Charge":
					case "Details":
						rslt += CallChildApplet("Welririx.Cashiering.ExternalChargeViewerApplet", null, (ICharge)comp);
						break;
				}
			}

			return rslt;
		}

        
		public override Result DefaultClearRule()
		{
			Result rslt = Result.Success;
			ICharge oCharge = CompList.GetByID(m_sExternalCharge) as ICharge;
			IChargeCollection charges = CompList.GetByID(m_sExternalChargeCollection) as IChargeCollection;

			// Reinitializes the search Charge and empties the result collection, so grid
			// selections and totals tied to old results no longer have rows behind them.
			rslt += oCharge.InitializeSearchComponents();
			rslt += charges.Clear();

			IDictionaryEnumerator fields = VContext.ControlValues.GetEnumerator();

			// Keys containing eb are copied to a list first and written only after enumeration
			// ends, so no value is set while the ControlValues enumerator is in use.
			ArrayList fieldsToSet = new ArrayList();
			while (fields.MoveNext())
			{
				if (fields.Key.ToString().Contains("eb"))
				{
					fieldsToSet.Add(fields.Key.ToString());
				}
			}

			foreach (string control in fieldsToSet)
			{
				rslt += SetControlValueContaining(control, string.Empty);
			}

			//Clear out grid
			GridState gridState = GetControlValueContaining("gdResults") as GridState;
			// Refreshing the grid makes it reflect the emptied collection.
			if (gridState != null)
			{
				rslt += gridState.Refresh(true);
			}

			//Clear location picker
			VisualDelegate addSrchDel = FindChild("Welririx.Property.AddressSearchApplet");
			// The address child is reset by calling its LoadPrimaryKey rule with 1.
			if (addSrchDel != null)
			{
				rslt += CallChildApplet(addSrchDel, "LoadPrimaryKey",1);
			}

			return rslt;
		}
		
		/// <summary>
		/// Events.ICashRegisterDelegateInterface.cs.
		/// Added this method because base.OnCloseClick immediatly assumes the applet is called from a vWndCashRegister
		/// therefore Welririx.CancelWindowEvent(this.VContext.WindowAppletID); is called. We needed an additional method.
		/// </summary>
		public Result OnAddCloseCharge()
		{
			Result rslt		= Result.Success;
			
			// Closes only when every selected charge passed validation; otherwise the window stays
			// open with the rejected charges still listed. OnAddCharge resets and sets the flag
			// within this same call.
			rslt += OnAddCharge(null);
			if (!HasFailedValidation)
			{
				rslt += DefaultCloseRule();
			}
			return rslt;
		}

		private bool HasFailedValidation
		{
			// Missing state reads as false through the null-coalescing default, which is also the
			// state after CleanUpStateSettings.
			get { return (bool)(GetStateValue("HasFailedValidation") ?? false); }
			set { SaveStateValue("HasFailedValidation", value); }
		}

		/// <summary>
		/// This method wil take ammounts entered by user
		/// from Criteria and add the selectd Charge Entry.
		/// </summary>
		/// <returns></returns>
		public Result OnAddCharge(params object[] Records)
		{
			Result rslt = Result.Success;

			IChargeCollection charges = CompList.GetByID(m_sExternalChargeCollection) as IChargeCollection;
			ICharge charge = CompList.GetByID(m_sExternalCharge) as ICharge;

			// The grid's selected list is keyed by charge keys as text; when the grid state is
			// missing nothing is added, but SetAllCharges and the parent refresh still run.
			GridState igc = GetControlValueContaining("gdResults") as GridState;

			// Reset per call so the flag reflects only this add.
			HasFailedValidation = false;

			if (igc != null)
			{
				Hashtable hashtable = igc.GetSelectedList();
				IDictionaryEnumerator de = hashtable.GetEnumerator();
				// These lists live for one call; they let charges sharing a parent record or
				// billing account be validated and alerted once per add.
				ArrayList alAlertedAccounts = new ArrayList();
				ArrayList alFailedValidation = new ArrayList();
				ArrayList alValidated = new ArrayList();

				ICharge newCharge;
				Core.Business.IComponent comp = null;
				while(de.MoveNext())
				{
					// A fresh Charge per selected row becomes the copy added to the transaction;
					// the looked-up search result is removed from the collection afterwards.
					newCharge = ServerApplication.NewComponent("Welririx.Cashiering.Charge", this.CurrentUser) as ICharge;

					// Convert.ToInt32 throws on non-numeric key text.
					int chargeKey = System.Convert.ToInt32(de.Key.ToString());

					rslt += charges.FindByKey(chargeKey, ref comp);

					// Validation runs only when the key was found in the results; a key with no
					// match counts as failed.
					if (comp != null && ChargeValidated((ICharge)comp, ref alFailedValidation, ref alValidated, ref alAlertedAccounts)) 
					{
						//Copy from looked-up charge to selected charge, then get necessary keys.
						newCharge.CopyFrom((ICharge)comp);
						newCharge.TenderType = ((ICharge)comp).TenderType;
						// Numbers the new charge one past the transaction's charge count: with 3
						// charges already there it gets key 4. SelectedCharges is refreshed from
						// REGTRAN after each successful add, so the next charge in the same loop
						// gets 5.
						newCharge.ChargeKey = charge.SelectedCharges.Count+1;

						// The add to the transaction comes before removal from the results, so a
						// charge leaves the search list only after its add was attempted.
						rslt += REGTRAN.AddCharge(newCharge);
					
						//Remove payment record
						rslt += charges.RemoveByKey(chargeKey);
						
						//update Grid		
						if (rslt.IsSuccess)
						{
							charge.SelectedCharges = REGTRAN.Charges;
						}
					}
					else
					{
						HasFailedValidation = true;
					}
					// The first failing Result stops the loop; charges already added stay in the
					// transaction.
					if (!rslt.IsSuccess)
					{
						break;
					}
				}
			}
			
			//Refresh GridState and Dataset
			if (rslt.IsSuccess && igc != null)
			{
				// The grid is refreshed only after a fully successful loop.
				rslt += igc.Refresh(true);
			}

			//Uncheck all the checkboxes.
			rslt += SetAllCharges(false);

			//Refresh parent controls.
			if (rslt.IsSuccess)
			{
				// The parent applet's UpdatePageControls rule runs only after a fully successful
				// add, so the calling page can update from the changed transaction.
				rslt += this.CallParentDelegate("UpdatePageControls" , null);
			}

			return rslt;
		}

		public bool ChargeValidated(ICharge oCharge, ref ArrayList alFailedValidation, ref ArrayList alValidated, ref ArrayList alAlertedAccounts)
		{
			Result rslt = Result.Success;
			// Returns true only when both the parent-record stage and the billing stage pass.
			// Parent records are tracked as charge type, underscore, BackOfficeRecordKey; accounts
			// as Account_ plus the account key; both kinds share alFailedValidation.
			bool passedValidation = true;
			//Generic assembly and type string for components 
			string sNavigateToComponent = String.Empty;

			// Make sure we haven't validated this record already as part of the current entry session
			// (This would actually always fail the second time, since the action of adding the charge removes it from the previous search results)
			// Only validate this if this ChargeEntry has a different parent component
			if (!alValidated.Contains(oCharge.ChargeSetup.ChargeType + "_" + oCharge.BackOfficeRecordKey) && !alFailedValidation.Contains(oCharge.ChargeSetup.ChargeType + "_" + oCharge.BackOfficeRecordKey))
			{
				// Determine which component type
				switch (oCharge.ChargeSetup.ChargeType.ToUpper())
				{
					// Matching is case-insensitive through ToUpper; only these CDR types map to a
					// parent component, so billing and other types skip custom validation and pass
					// this stage.
					case "CDR.BUILDING":
						sNavigateToComponent = "Welririx.CDR.Building.BuildingApplication";
						break;
					case "CDR.LICENSE":
						sNavigateToComponent = "Welririx.CDR.BusinessLicense.LicenseApplication";
						break;
					case "CDR.CASE":
						sNavigateToComponent = "Welririx.CDR.CodeEnforcement.Case";
						break;
					case "CDR.PLANNING":
						sNavigateToComponent = "Welririx.CDR.Planning.PlanningApplication";
						break;
					case "CDR.PROJECT":
						sNavigateToComponent = "Welririx.CDR.Project.ProjectApplication";
						break;
					case "CDR.TRADE":
						sNavigateToComponent = "Welririx.CDR.TradeLicense.TradeLicense";
						break;
					case "CDR.USE":
						sNavigateToComponent = "Welririx.CDR.Use.UseApplication";
						break;
				}

				// instantiate it - make sure we have a component to validate
				if (sNavigateToComponent != String.Empty)
				{
					Core.Business.IComponent comp;
					object custom = null;

					// Need to get a key to allow the validation to work
					comp = null; //re-initialising the variable as we need to utilise it in the new if(comp != null) below.
					// The parent is loaded by the charge's ParentKey; if it does not load, no
					// custom validation runs and the charge still passes this stage.
					comp = ServerApplication.NewComponent(sNavigateToComponent, this.CurrentUser);
					comp.PrimaryKey		   = oCharge.ParentKey;

					// load the application
					rslt += comp.LoadByKey();
					if (rslt.IsSuccess && comp.IsLoaded)
					{
						// invoke the user-side validation
						rslt += ServerApplication.InvokeAllAgencyEvents(sNavigateToComponent, "CustomValidate",
							this.CurrentUser, ref custom, comp);

						// A failed CustomValidate result shows its description in one message and
						// records the parent, so further charges for it are rejected by the check
						// above without another dialog.
						if (rslt.HasFailed)
						{
							rslt += OpenMessageBox( LoadLocalString( m_customValidateFailed , new string[]{rslt.Description} ) );
							//This stores the failed ID so that if there are other charges for this application, none will be added. Alerts dialog will only open once.
							alFailedValidation.Add(oCharge.ChargeSetup.ChargeType + "_" + oCharge.BackOfficeRecordKey);
							passedValidation = false;
						}
					}
				}
			}
			else
			{
				// A parent key already in either list skips the lookup and marks this stage
				// failed.
				passedValidation = false;
			}

			bool passedBillingValidation = true;
			// Billing checks need either billing license and an account key above 1; charges
			// without such an account pass this stage.
			if (this.CurrentUser.HasLicense("CDR Billing") || this.CurrentUser.HasLicense("Billing"))
			{
				if (oCharge.InternalCharge.Account.AccountKey > 1)
				{
					ArrayList alAlertTypes = new ArrayList();
					alAlertTypes.Add(AlertDefinitionType.PaymentApplicationAlert);
					alAlertTypes.Add(AlertDefinitionType.PaymentApplicationForceful);
					alAlertTypes.Add(AlertDefinitionType.ProcessAlert);
					alAlertTypes.Add(AlertDefinitionType.ProcessForceful);

					Billing.IBillType billtype;
					// A bill type whose payment rule rejects the payment shows the
					// invalid-bill-type message for that type and fails the charge without
					// touching the alert lists.
					if (!ValidPaymentApplicationRule(oCharge, out billtype))
					{
						rslt += OpenMessageBox(LoadLocalString(m_invalidBillType, billtype.BillType));
						passedBillingValidation = false;
					}
					else if (!alValidated.Contains(oCharge.ChargeSetup.ChargeType + "_" + oCharge.BackOfficeRecordKey))
					{

						// Alerts for an account are shown only once per add, however many selected
						// charges share that account; when they block one charge they block the rest.
						if (!alAlertedAccounts.Contains(oCharge.InternalCharge.Account.AccountKey))
						{
							// The account is recorded as alerted whatever the outcome, so later
							// charges on it skip the dialog and read the Account_ entry to learn
							// whether it blocked.
							passedBillingValidation = CheckBillingAlerts(oCharge.InternalCharge.Account.AccountKey, alAlertTypes);
							alAlertedAccounts.Add(oCharge.InternalCharge.Account.AccountKey);
						}
						else if (alFailedValidation.Contains("Account_" + oCharge.InternalCharge.Account.AccountKey))
						{
							passedBillingValidation = false;
						}
						if (!passedBillingValidation)
						{
							// Records a blocking account so later charges on it fail through the
							// Account_ lookup above.
							alFailedValidation.Add("Account_" + oCharge.InternalCharge.Account.AccountKey);
						}
					}
					else if (!alFailedValidation.Contains("Account_" + oCharge.InternalCharge.Account.AccountKey))
					{
						passedBillingValidation = false;
					}
				}
			}

			// A failed parent stage overrides any billing result.
			if (passedValidation)
			{
				return passedBillingValidation;
			}

			return false;
		}

		private bool ValidPaymentApplicationRule(ICharge charge, out Billing.IBillType billType)
		{
			// The first source with a key above 1 supplies the bill type, in the order bill,
			// adjustment, deposit adjustment, one-off; with none, true is returned and billType
			// stays null. False is only returned after billType is set, so the caller's message
			// always has a bill type to show.
			billType = null;

			if (charge.InternalCharge.Bill.BillKey > 1)
			{
				billType = charge.InternalCharge.Bill.BillType;
			}
			else if (charge.InternalCharge.AdjustmentKey.AdjustmentKey > 1)
			{
				billType = charge.InternalCharge.AdjustmentKey.BillType;
			}
			else if (charge.InternalCharge.DepositAdjKey.DepositAdjustmentKey > 1)
			{
				billType = charge.InternalCharge.DepositAdjKey.BillType;
			}
			else if (charge.InternalCharge.OneOffKey.OneoffChargeKey > 1)
			{
				billType = charge.InternalCharge.OneOffKey.BillType;
			}
			
			if (billType != null)
			{
				// DEPOSIT and NOCREDIT rules reject the payment; any other rule accepts it.
				if (billType.PaymentApplicationRule == Billing.PaymentApplicationRule.DEPOSIT || 
					billType.PaymentApplicationRule == Billing.PaymentApplicationRule.NOCREDIT)
				{
					return false;
				}
			}
			return true;
		}

		private bool CheckBillingAlerts(int AccountKey, ArrayList alAlertTypes)
		{
			Result rslt = Result.Success;
			Billing.IAccountAlertCollection alertCollection = ServerApplication.NewComponent("Welririx.Billing.AccountAlertCollection", this.CurrentUser) as Billing.IAccountAlertCollection;
			bool accountValidates = true;
			// Loads the account's cashiering alerts and builds one message from every alert
			// flagged for display in cashiering. Only a cashiering-display alert whose definition
			// type is PaymentApplicationForceful makes the result false; others are shown but do
			// not block.
			if (AccountKey > 1 && alAlertTypes != null)
			{
				rslt += alertCollection.LoadCasheringAccountAlerts(AccountKey);
				StringBuilder findingsMessage = new StringBuilder();
				string findingMessage;
				//Step 1. The alerts of the account have been loaded into the collection.
				//Step 2. Find alerts with which the user has issues with.
				foreach (Welririx.Billing.IAccountAlert alert in alertCollection)
				{
					if (alert.AlertDefinition.IsDisplayedFromCashiering)
					{
						if (alert.AccountAlertType ==  Welririx.Billing.AlertType.DisplayAlertCashiering &&  alert.AlertDefinition.Type == AlertDefinitionType.PaymentApplicationForceful)
						{
							accountValidates = false;
						}

						findingMessage = alert.AlertDefinition.Text;
						if (alert.AppendedAlertText != string.Empty)
						{
							findingMessage = findingMessage + " " +  alert.AppendedAlertText; 
						}

						// Each alert adds a block: an account number line, the definition text
						// plus any appended text and a colon, then the comments and a blank line.
						findingsMessage.Append("Account# " + alert.Account.Number + "\n");
						findingsMessage.Append(findingMessage + ":\n");
						findingsMessage.Append(alert.Comments + "\n\n");
					}
				}
				// Step3. Display findings.
				Billing.IAccount comp;
				// No box opens when no alert qualified; the caption is built from the account of
				// the first alert in the collection.
				if (findingsMessage.ToString().Trim().Length > 0)
				{
					comp = ((Welririx.Billing.IAccountAlert)alertCollection[0]).Account;
					if (accountValidates)
					{
						// Non-blocking findings show as an attention box, blocking ones as a
						// warning prefixed with the forceful-alert text; both have only an OK
						// button and the box result replaces rslt.
						rslt = OpenMessageBox(findingsMessage.ToString(), CmdShowMessageBox.MessageBoxType.Attention, ServerApplication.Strings.LoadLocalString("AlertCaption", comp),
							null, 500, 150, false, null, CmdShowMessageBox.MessageBoxButton.OK);
					}
					else
					{
						rslt = OpenMessageBox(ServerApplication.Strings.LoadLocalString("APAYAlertForceful", comp) + 
							findingsMessage.ToString(), CmdShowMessageBox.MessageBoxType.Warning, 
							ServerApplication.Strings.LoadLocalString("AlertCaption",comp),
							null, 500, 150, false, null, CmdShowMessageBox.MessageBoxButton.OK);
					}
				}
			}
			return accountValidates;
		}

		//************************************************
		//Popup Related Events
		//************************************************
		public Result OnPopupWindowOpen()
		{
			Result rslt = Result.Success;
			// Switches CurrentPage to the popup page before opening; OnPopupClosed switches it
			// back.
			CurrentPage = "/Applets/Search/OnPopupWindow.aspx";

			// The sender is the control ID after the last underscore: ctl_tp_ebParcelID gives
			// ebParcelID. With no underscore LastIndexOf gives -1, the start index becomes 0 and
			// the whole ID is used.
			int startIdx = VContext.SourceID.LastIndexOf('_')+ 1;
			string senderID = VContext.SourceID.Substring(startIdx);
			object controlval;
			switch (senderID)
			{
				// Each lookup box opens a generic search over the named component and names the
				// qualified column that OnPopupClosed later reads from the selected row and writes
				// back to the source control.
				case "ebParcelID":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.Property.Parcel", "Parcel" + "." + "ParcelID");
					break;
				case "ebPropertyID":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.Property.PropertyInformation", "PropertyInformation" + "." + "PropertyID");
					break;
				case "ebSearchAccountBillType":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.Billing.BillType", "BillType" + "." + "BillType");
					break;
				case "ebSearchAccountBillNumber":
					// Bill numbers use a dedicated popup applet given the box's current value;
					// when that value is null no popup opens.
					controlval = GetControlValueContaining(VContext.SourceID);
					if (controlval == null)
						break;
					rslt += CallChildApplet("Welririx.Billing.TransactionLookupBillNumberPopupApplet", new EventDelegate(OnBillNumberPopupClosed), controlval.ToString());
					break;
				case "ebSearchAccountBillStatus":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.Billing.BillingStatus", "BillingStatus" + "." + "Code");
					break;
				case "ebSearchBuildingApplicationType":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.Building.ApplicationType", "ApplicationType" + "." + "ApplicationType");
					break;
				case "ebSearchBuildingApplicationStatus":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.Building.StatusCode", "StatusCode" + "." + "Code");
					break;
				case "ebSearchBuildingApplicationGroupName":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.ApplicationGroup", "ApplicationGroup.ApplicationGroupName");
					break;
				case "ebSearchPlanningApplicationGroupName":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.ApplicationGroup", "ApplicationGroup.ApplicationGroupName");
					break;
				case "ebSearchPlanningApplicationType":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.Planning.ApplicationType", "ApplicationType" + "." + "ApplicationType");
					break;
				case "ebSearchPlanningApplicationStatus":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.Planning.StatusCode", "StatusCode" + "." + "Code");
					break;
				case "ebSearchPlanningApplicationProjectName":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.Planning.PlanningApplication", "PlanningApplication" + "." + "ProjectPhaseName");
					break;
				case "ebSearchCaseType":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.CodeEnforcement.Case", "CaseType" + "."  +  "CaseType");
					break;
				case "ebSearchCaseStatus":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.CodeEnforcement.StatusCode", "StatusCode" + "."  +  "Code");
					break;
				case "ebSearchCaseGroup":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.CodeEnforcement.Case", "CaseGroup" + "."  +  "Code");
					break;
				case "ebSearchCaseResolution":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.CodeEnforcement.Case", "ResolutionCode" + "."  +  "Code");
					break;
				case "ebSearchCaseGroupName":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.ApplicationGroup", "ApplicationGroup.ApplicationGroupName");
					break;
				case "ebSearchLicenseApplicationType":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.BusinessLicense.LicenseType", "LicenseType" + "."  +  "LicenseType");
					break;
				case "ebSearchLicenseApplicationStatus":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.BusinessLicense.StatusCode", "StatusCode" + "."  +  "Code");
					break;
				case "ebSearchLicenseApplicationEndorsementType":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.BusinessLicense.EndorsementType", "EndorsementType" + "."  +  "Code");
					break;
				case "ebSearchProjectApplicationType":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.Project.ApplicationType", "ApplicationType" + "."  +  "ApplicationType");
					break;
				case "ebSearchProjectApplicationSubdivision":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.Property.SubDivision", "SubDivision" + "."  +  "Code");
					break;
				case "ebSearchProjectApplicationStatus":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.Project.ProjectStatusCode", "ProjectStatusCode" + "."  +  "Code");
					break;
				case "ebSearchProjectApplicationGroupName":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.ApplicationGroup", "ApplicationGroup.ApplicationGroupName");
					break;
				case "ebSearchTradeLicenseType":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.TradeLicense.LicenseType", "LicenseType" + "."  +  "LicenseType");
					break;
				case "ebSearchTradeLicenseStatus":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.TradeLicense.TradeStatusCode", "TradeStatusCode" + "."  +  "Code");
					break;
				case "ebSearchUseApplicationType":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.Use.ApplicationType", "ApplicationType" + "."  +  "ApplicationType");				
					break;
				case "ebSearchUseApplicationStatus":
					rslt += OpenGenericSearchWindow(new EventDelegate(OnPopupClosed), true, true, 
						"Welririx.CDR.Use.StatusCode", "StatusCode" + "."  +  "Code");				
					break;
				default :
					// Senders with no case only get a message naming the control.
					rslt += OpenMessageBox(senderID + " tried to open a Pop up. No generic search page has been associated to it.");
					break;
			}

			return rslt;
		}

		/// <summary>
		/// Callback invoked from Popup Window Applet with the result of the search and the column it should be returned on.
		/// Sets value and closes popup.
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		public Result OnPopupClosed(params object[] args)
		{
			Result rslt				= Result.Success;
			string returnValue		= string.Empty;

			// args[0] is the popup grid state and args[1] the column name given to
			// OpenGenericSearchWindow; only the first selected row is read, and an empty value
			// leaves the field unchanged.
			if (args != null && args.Length > 0 && ((GridState) args[0]).SelectedRows.Count > 0)
			{
				returnValue = ((GridState) args[0]).SelectedRows[0].Cells[args[1].ToString()].Value.ToString();
				if (returnValue != string.Empty)
				{
					//Set foundvalue to source controller
					rslt += SetControlValue(this.VContext.SourceID, returnValue);
				}
			}

			// Restored whether or not a row was chosen.
			CurrentPage = "/Applets/Search/SearchInternalCharges.aspx";
			return rslt;
		}

		/// <summary>
		/// Callback invoked from Popup Window Applet with the result of the search and the column it should be returned on.
		/// Sets value and closes popup.
		/// </summary>
		/// <param name="p_SelectedBillInfo"></param>
		/// <returns></returns>
		public Result OnBillNumberPopupClosed(params object[] p_SelectedBillInfo)
		{
			Result rslt				= Result.Success;
			string returnValue		= string.Empty;

			if (p_SelectedBillInfo != null && p_SelectedBillInfo.Length > 0)
			{
				// Reads Bill.BillNumber from the first selected row into the source control; an
				// argument that is not a grid state leaves the field unchanged.
				GridState gsModalChild = p_SelectedBillInfo[0] as GridState;
				if(gsModalChild != null)
				{
					GridState.GridRow rowBill = gsModalChild.SelectedRows[0];
					string sBillNumber = Converter.CastToString(rowBill.Cells["Bill.BillNumber"].Value);
					rslt = SetControlValue(this.VContext.SourceID, sBillNumber);
				}
			}

			return rslt;
		}


		//************************************************
		//This segments takes care of sub-applet events
		//************************************************

		public Result Rule_swpResults( params object[] keys )
		{
			Result rslt = Result.Success;
			// keys[0] names the tab to fill; the Select All button is enabled once results are
			// loaded.
			rslt = this.FillTab(VContext.SourceID, (string)keys[0], this.PagePath + "/Applets/Search/ResultList.ascx");
			this.EnableControl("bSelectAllCharges", true);
			return rslt;
		}
	

		public Result Rule_swpCriteria( params object[] keys )
		{
			Result rslt = Result.Success;

			rslt = this.FillTab(VContext.SourceID,  (string)keys[0], this.PagePath + "/Applets/Search/Criteria.ascx");

			// After the criteria tab loads, the address view is swapped for a fresh one so no
			// earlier address input remains.
			if (rslt.IsSuccess)
			{ 
				// Make sure there are no old values flying around
				rslt += this.SwapView("uccSearchAddress",   this.PagePath + "/Applets/Search/SearchAddress.ascx");
			}

			return rslt;
		}

		/// <summary>
		/// Initializes the ProductFamily dropdown box to the list of enumerated values, and
		/// sets the selected value. This is called during initial load, and on search page
		/// open.
		/// </summary>
		/// <param name="selectedValue">The ProductFamily of the previously selected control</param>
		/// <returns>Result.Success as long as there are no issues initializing the DropDownBox</returns>
		private Result SetupChargesDropDown(ProductFamily selectedValue)
		{
			Result rslt = Result.Success;

			//Set up drop down 
			DropDownBox ddb = FindControl(GetDecoratedName(DDB_SEARCHTYPE)) as DropDownBox;
			// Nothing is set up without the dropdown. The checkbox is hidden first and shown again
			// only when ACCOUNT is offered and the second access check there passes.
			if (ddb != null)
			{
				bool addToList;
				string controlText = "";
				string controlValue = "";
				CheckBox cbSearchSpecific = FindControl(m_CTRL_cbSearchSpecific) as CheckBox;
				if (cbSearchSpecific != null)
				{
					cbSearchSpecific.Visible = false;
				}

				// Every ProductFamily value is visited in enum order; a family is listed only with
				// its license, an existing charge setup of its type and its access right, while
				// the default case, ALL included, is always listed.
				foreach (ProductFamily item in Enum.GetValues(typeof(ProductFamily))) 
				{
					addToList = false;
					// The item value is the enum name, which onChargesDDSelect parses back and
					// OnLocationSelection compares as text.
					controlValue = Enum.GetName(typeof(ProductFamily), item);
					switch (item)
					{
						case ProductFamily.ACCOUNT:
							//Licensed && ChargeSetup valid && access
							if (this.CurrentUser.HasLicense("Billing") && HasChargeSetup("Billing.Account") && this.CurrentUser.HasAccess(36168))
							{
								addToList = true;
								controlText = "Billing Charges";

								if (this.CurrentUser.HasAccess(36170) && cbSearchSpecific != null)
								{
									cbSearchSpecific.Visible = true;
								}
							}
							break;
						case ProductFamily.BUILDING:
							if (this.CurrentUser.HasLicense("CDR Building Permits") && HasChargeSetup("CDR.Building") && this.CurrentUser.HasAccess(36171))
							{
								addToList = true;
								controlText = "Building Fees";
							}
							break;
						case ProductFamily.CASE:
							if (this.CurrentUser.HasLicense("CDR Code Enforcement") && HasChargeSetup("CDR.Case") && this.CurrentUser.HasAccess(36173))
							{
								addToList = true;
								controlText = "Code Enforcement Fees";
							}
							break;
						case ProductFamily.LICENSE:
							if (this.CurrentUser.HasLicense("CDR Licensing") && HasChargeSetup("CDR.License") && this.CurrentUser.HasAccess(36172))
							{
								addToList = true;
								controlText = "Business License Fees";
							}
							break;
						case ProductFamily.PLANNING:
							if (this.CurrentUser.HasLicense("CDR Planning") && HasChargeSetup("CDR.Planning") && this.CurrentUser.HasAccess(36174))
							{
								addToList = true;
								controlText = "Planning Fees";
							}
							break;
						case ProductFamily.PROJECT:
							if (this.CurrentUser.HasLicense("CDR Project") && HasChargeSetup("CDR.Project") && this.CurrentUser.HasAccess(36175))
							{
								addToList = true;
								controlText = "Project Fees";
							}
							break;
						case ProductFamily.TRADE:
							if (this.CurrentUser.HasLicense("CDR Trade Licensing") && HasChargeSetup("CDR.Trade") && this.CurrentUser.HasAccess(36176))
							{
								addToList = true;
								controlText = "Trade License Fees";
							}
							break;
						case ProductFamily.USE:
							if (this.CurrentUser.HasLicense("CDR Use") && HasChargeSetup("CDR.Use") && this.CurrentUser.HasAccess(36177))
							{
								addToList = true;
								controlText = "Use Fees";
							}
							break;
						default:
							//All Internal Charges is default access.
							addToList = true;
							controlText = "All Internal Charges";
							break;
					}
					if (addToList)
					{
						DropDownItem newItem = new DropDownItem(controlText, controlValue, null);
						ddb.AddItem(newItem);

						// The saved family is marked selected only if it was listed; a family the
						// user no longer qualifies for gets no selection command from this call.
						if (item == selectedValue)
						{
							//Set the last selected value
							rslt += Page.AddCommand(new CmdSetDropDownBoxSelectedValue(GetDecoratedName(DDB_SEARCHTYPE), controlValue));
						}
					}
				} //end foreach
			}
			return rslt;
		}

		private bool HasChargeSetup(string sCharge)
		{
			// Existence check: a new ChargeSetup keyed by the charge type is loaded and IsLoaded
			// decides, without inspecting the load Result; each listed family causes one such
			// load.
			IChargeSetup chargeSetup = (IChargeSetup) ServerApplication.NewComponent("Welririx.Cashiering.ChargeSetup" , this.CurrentUser.UserInfo);
			chargeSetup.ChargeType = sCharge;
			chargeSetup.LoadByKey();
			if (chargeSetup.IsLoaded)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// When AccountNumberchanged, AccountKey may become unmatched.
		/// Allow the user ot decide what to do with it.
		/// </summary>
		/// <returns></returns>
		public Result OnAccountNumberChange()
		{
			Result rslt = Result.Success;
			ICharge charge = CompList.GetByID(m_sExternalCharge) as ICharge;

			if (charge != null)
			{
                // The typed number is copied onto the search Charge's account, which is then
                // loaded by that number.
                string accountNumber = Convert.ToString(GetControlValContaining("ebSearchAccountNumber"));
                charge.InternalCharge.Account.Number = accountNumber;
				rslt += charge.InternalCharge.Account.LoadByID();

                // A blank number stops after the load, keeping whatever the load produced.
                if (accountNumber.Trim().Length == 0) return rslt;

				// Not found by number: the legacy account number is tried with an equality
				// criterion on its common ID.
				if (rslt.IsNoDataFound)
				{
                    DBOperativeCollection ops = new DBOperativeCollection();
                    ops.Add(new IDOperativeByCommonID("Billing", "Account.LegacyAccountNumber", ComparisonOperator.EqualTo, accountNumber));
                    rslt = charge.InternalCharge.Account.Load(ops);
                    if (rslt.IsSuccess)
                    {
                        // Found by neither: the account is detached, the typed text kept as
                        // AccountNumber, the charge marked UNMATC and a message raised whose reply
                        // OnCloseAcceptUnmatchedAccountNumber handles.
                        if (charge.InternalCharge.Account.AccountKey <= 1)
                        {
						    charge.InternalCharge.Account = null;
						    charge.InternalCharge.AccountNumber = accountNumber;
						    charge.Status = "UNMATC";
						    string msgText = NullDefault.StringDefault;
						    rslt += ServerApplication.Strings.LoadLocalString(ref msgText, this, "UnmatchedAccountNumber");
						    string yesNoButtonText = NullDefault.StringDefault;
						    rslt += ServerApplication.Strings.LoadLocalString(ref yesNoButtonText, this, "AcceptUnmatchedAccount");
						    rslt += OpenMessageBox(msgText, CmdShowMessageBox.MessageBoxType.Attention, yesNoButtonText,
							    string.Empty, new EventDelegate(OnCloseAcceptUnmatchedAccountNumber),
							    CmdShowMessageBox.MessageBoxButton.OK);
					    }
                        else
                        {
                            // Legacy match: the typed number is kept as AccountNumber beside the
                            // loaded account.
                            charge.InternalCharge.AccountNumber = accountNumber;
                        }
                    }
				}
				else
				{
					// Matched by number, or any result other than no data: the box is rewritten
					// with the account's stored number and the unmatched fields reset to their
					// null defaults.
					SetControlValueContaining("ebSearchAccountNumber", charge.InternalCharge.Account.Number);
					charge.InternalCharge.AccountNumber = NullDefault.StringDefault;
					charge.Status = NullDefault.StringDefault;
				}
			}
            
			return rslt;
		}

		/// <summary>
		/// This method is a callback from OnAccountNumberChange() which prompts the user
		/// whether to keep the number as is, or if it is intended to be changed.
		/// </summary>
		/// <param name="buttons">Collection of buttons. Should always only have 1.</param>
		/// <returns></returns>
		public Result OnCloseAcceptUnmatchedAccountNumber(params object[] buttons)
		{
			Result rslt = Result.Success;

			if (buttons[0] != null)
			{
				ICharge charge = CompList.GetByID(m_sExternalCharge) as ICharge;
				if (charge != null)
				{
					// OK keeps the typed number, clears the account and sets its key to 1, which
					// the billing checks treat as no account since they need a key above 1; focus
					// returns to the number box.
					if (Converter.CastToString(buttons[0]).Equals("OK"))
					{
						//User states they want to keep it a this number.
						charge.InternalCharge.AccountNumber = Convert.ToString(GetControlValContaining("ebSearchAccountNumber"));
						charge.InternalCharge.Account.Clear();
						charge.InternalCharge.Account.AccountKey = 1;
						rslt += Page.AddCommand(new CmdSetFocus(GetDecoratedName("ebSearchAccountNumber")));
					}
				}
			}
			return rslt;
		}


        /// <summary>
        /// Open a popup screen so that user can search account number.
        /// </summary>
        /// <returns></returns>
        public Result OnAccountNumberCustomPopupClick()
        {
            Result rslt = Result.Success;

            // The source control's current text is passed to the account popup applet.
            string filterValue = GetControlValContaining(this.VContext.SourceID).ToString();

            rslt += CallChildApplet("Welririx.Billing.AccountNumberPopupApplet", new EventDelegate(OnAccountNumberPopupClosed), filterValue);
            
            return rslt;
        }


        /// <summary>
        /// Callback invoked from Popup Window Applet with the result of the search and the column it should be returned on.
        /// Sets value and closes popup.
        /// </summary>
        /// <param name="p_SelectedAccountInfo"></param>
        /// <returns></returns>
        public Result OnAccountNumberPopupClosed(params object[] p_SelectedAccountInfo)
        {
            Result rslt = Result.Success;

            // Reads Account.Number from the first selected row into the control that opened the
            // popup.
            if (p_SelectedAccountInfo.Length > 0)
            {
                GridState gsModalChild = p_SelectedAccountInfo[0] as GridState;
                if(gsModalChild != null)
                {
                    GridState.GridRow gridRow = gsModalChild.SelectedRows[0];
                    string sAccountNumber = Converter.CastToString(gridRow.Cells["Account.Number"].Value);
                    rslt = SetControlValueContaining(this.VContext.SourceID, sAccountNumber);
                }
            }

            return rslt;
        }

        public Result OnGroupNamePopup()
        {
            Result rslt = Result.Success;

            string sValue = "";

            sValue = GetControlValueContaining(this.VContext.SourceID).ToString();

            // ALL, ACCOUNT and any family not listed leave acceptedFamily at 0; the family read
            // here is the one RenderUIForProductFamilyDD last stored.
            CDR.CDRProductFamily acceptedFamily = 0;

            switch (oChargeFamily)
            {
                case ProductFamily.BUILDING:
                    acceptedFamily = CDR.CDRProductFamily.BUILDINGAPPLICATION;
                    break;
                case ProductFamily.LICENSE:
                    acceptedFamily = CDR.CDRProductFamily.LICENSEAPPLICATION;
                    break;
                case ProductFamily.CASE:
                    acceptedFamily = CDR.CDRProductFamily.CASE;
                    break;
                case ProductFamily.PLANNING:
                    acceptedFamily = CDR.CDRProductFamily.PLANNINGAPPLICATION;
                    break;
                case ProductFamily.PROJECT:
                    acceptedFamily = CDR.CDRProductFamily.PROJECTAPPLICATION;
                    break;
                case ProductFamily.TRADE:
                    acceptedFamily = CDR.CDRProductFamily.TRADELICENSE;
                    break;
                case ProductFamily.USE:
                    acceptedFamily = CDR.CDRProductFamily.USEAPPLICATION;
                    break;
            }

            // Passes true, the accepted family and the current text to the group popup, with
            // OnGroupClosePopup as callback.
            rslt += CallChildApplet("Welririx.CDR.ApplicationGroupPopupApplet", new EventDelegate(OnGroupClosePopup), true, acceptedFamily, sValue);

            return rslt;
        }

        public Result OnGroupClosePopup(params object[] val)
        {
            Result rslt = Result.Success;

            if (val != null && val.Length > 0 && val[0] is GridState)
            {
                GridState gdGroupName = val[0] as GridState;

                if (gdGroupName != null && gdGroupName.SelectedRows.Count > 0)
                {
                    string returnValue = gdGroupName.SelectedRows[0].Cells["ApplicationGroup.ApplicationGroupName"].Value.ToString();

                    // Blank names are ignored; a chosen group name goes back to the control that
                    // opened the popup.
                    if (returnValue.Trim() != string.Empty)
                    {
                        rslt += SetControlValue(this.VContext.SourceID, returnValue);
                    }
                }
            }
            return rslt;
        }
	}
}
