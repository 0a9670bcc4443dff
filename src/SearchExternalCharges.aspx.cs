using System;
using System.Web;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.CS;
using Welririx.UI.Web.Controls;
using Welririx.Search;
using Welririx.IS.AgencyPages;
using Welririx.IS.Agency;
using Welririx.Core.AccessControl;

namespace Welririx.Cashiering
{
	/// <summary>
	/// Hosts the search criteria control named by the "Path" query value. It renames that control's
	/// inputs, adds a default navigation bar if the control has none, and records the grid's client
	/// ID for the search applet.
	/// </summary>
	public class SearchExternalCharges : Page
	{
        protected HtmlForm m_Form;
        protected string m_Title="Lookup Form";
        private string m_Instance;        
        private Grid m_FormsGrid;
        private  NavigationBar m_FormsNavBar;

        /// <summary>
        /// The key is scoped to the applet instance so that separate search windows do not share
        /// initial values. A null instance gives the bare "InitialValues_" key.
        /// </summary>
        public string SessionInitialValues
        {
            get
            {
                // The initial values to be set on the Search Criteria page.
                return "InitialValues_" + m_Instance;
            }
        }

        /// <summary>
        /// All of the loading runs only on the first request; a postback does none of it.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                // Must run first: SessionInitialValues, read further down, depends on m_Instance.
                GetInstance();

                // Get the path of the control to be loaded
                string Path = Request.QueryString.Get("Path");

                if (Path != null && Path.Length > 0)
                {
                    // Get the form on the dynamic page
                    m_Form = this.Form;

                    if (m_Form != null)
                    {
                        // Get the title for the page
                        if (Request.QueryString.Get("Title") != null)
                        {
                            m_Title = Request.QueryString.Get("Title").ToString();
                        }

                        // Set the title for the page
                        this.HeaderTitle = m_Title;

                        // Loding the search criteria control
                        System.Web.UI.Control dynControl = LoadControl(Path);

                        // The control is inserted at index 0 and then walked by
                        // FormatSearchControls, which is what fills m_FormsGrid and m_FormsNavBar.
                        // The two checks below depend on that walk having run.
                        if (null != dynControl)
                        {
                            // Add the search criteria control to the form on the page
                            // NOTE: Add the search criteria control at the top of the page
                            m_Form.Controls.AddAt(0, dynControl);

                            // Sets the format for some of the controls on the page
                            FormatSearchControls(dynControl);

                            // If a Menu Bar doesn't exists, add a default menu bar.
                            if (null == m_FormsNavBar)
                            {
                                // A default bar is added only when the loaded control brought none
                                // of its own.
                                AddMenuBar();
                            }

                            // Stores the client ID of the grid in an Edit Box
                            if (null != m_FormsGrid)
                            {
                                // Stores the client ID of the grid on the page in an Edit Box
                                StoreGridInfo(m_FormsGrid);
                                
                                // Expand the grid columns returning error if needed
                                Result expandColumnResult = m_FormsGrid.ExpandColumns();

                                // A failed column expansion stops the page by throwing instead of
                                // showing a partial grid.
                                if (!expandColumnResult.IsSuccess)
                                {
                                    throw new ResultException("Unable to expand the needed grid columns.", expandColumnResult);
                                }
                            }
                        }
                        
                        // Check if there are initial values to be added to the Criteria page
                        if (Session[SessionInitialValues] != null)
                        {
                            // Set the initial Values on the Criteria page
                            SetInitialValues(m_Form);
                        }
                    }
                    else
                    {
                        // Reached when the page has no server form.
                        throw new ResultException("Unable to load custom control", new Result(32000, ResultSeverity.Error, "Unable to load custom control. Path : " + Path));
                    }
                }
                else
                {
                    // Reached when the "Path" query value is missing or empty.
                    throw new ResultException("No path found for custom control", new Result(32009, ResultSeverity.Error, "No path found for custom control")); 
                }
            }
        }

        /// <summary>
        /// The "apid" query value takes priority. The session value is the fallback when that is
        /// missing or empty, and m_Instance can still end up null.
        /// </summary>
        private void GetInstance()
        {

            m_Instance = Request.QueryString.Get("apid");
            if (m_Instance == null || m_Instance.Length == 0)
            {
                m_Instance = Session["Redirect-apid"] as string;
            }
        }

        /// <summary>
        /// Walks the tree depth first, so children are renamed before their parent. The search
        /// applet's ClearForm finds edit box values by the "_SearchEdit_" fragment, so this prefix
        /// must stay in step with it.
        /// </summary>
        private void FormatSearchControls(System.Web.UI.Control cont)
        {
            // Format the controls so that the names of the controls don't conflict
            // with the other controls on the page. 
            // NOTE: Needed for the Search Applet to work with NeutralUI
            foreach (System.Web.UI.Control c in cont.Controls)
            {
                if (c.HasControls())
                {
                    FormatSearchControls(c);
                }

                if (c is EditBox)
                {
                    // Edit boxes inside a SearchRange keep their IDs; only the range itself gets
                    // the "SearchRange_" prefix.
                    if (!(c.Parent is SearchRange))
                    {
                        c.ID = "SearchEdit_" + c.ID;
                    }
                }
                else if (c is CheckBox)
                {
                    c.ID = "SearchCheck_" + c.ID;
                }
                else if (c is DropDownBox)
                {
                    Result pageResult;
                    DropDownBox searchDropDown  = (DropDownBox)c;
                    // Binds the Drop down box
                    pageResult = BindDropDownBox(searchDropDown);

                    // A failed binding aborts page loading. The "SearchCombo_" prefix is applied
                    // only after a successful bind.
                    if (pageResult.HasFailed)
                    {
                        throw new ResultException(pageResult);
                    }
                    c.ID = "SearchCombo_" + c.ID;
                }
                else if (c is SearchRange)
                {
                    c.ID = "SearchRange_" + c.ID;
                }
                else if (c is Grid)
                {
                    // If several grids are nested, the last one visited is the one kept. The same
                    // applies to the navigation bar.
                    m_FormsGrid = c as Grid;
                }
                else if (c is NavigationBar)
                {
                    m_FormsNavBar = c as NavigationBar;
               
                }
                else if (c is Button)
                {
                    Button theButton = (Button)c;

                    if (theButton.PredefinedType == Button.PredefinedButtons.cmdSearch)
                    {
                        theButton.ValidatesPageControls = true;
                    }   
                }

                // Kept separate from the chain above, so edit boxes inside a SearchRange, which
                // were not renamed, still get this setting.
                if (c is EditBox)
                {
                    // This is done so that the default value is not printed.
                    // NOTE: When the default value run only once!
                    ((EditBox)c).PrintWhenNull = false;
                }
                else if (c is CheckBox)
                {
                    // This is done so that the default value is not printed.
                    // NOTE: When the default value run only once!
                    ((CheckBox)c).PrintWhenUnchecked = false;
                }

            }
        }
        /// <summary>
        /// Retrieves the current grid state and saves it in a hidden Edit Box
        /// to be save for the life of the session
        /// </summary>
        /// <param name="grid"></param>
        private void StoreGridInfo(Grid grid)
        {
            // The hidden box gets the fixed ID SearchApplet.EditBoxGridName, and its text is the
            // grid's client ID. The applet reads that ID to find the grid's state.
            grid.SendSelectedRow = true;
            grid.UseBindForId = true;
            
            EditBox GridInfoBox  = new EditBox();
            GridInfoBox.Visible = false;
            // Set Name and name
            GridInfoBox.ID =  SearchApplet.EditBoxGridName;

            // ClientID is read after the criteria control was placed in the form, so it reflects
            // the grid's final position in the control tree.
            GridInfoBox.Text = grid.ClientID;

            // Add Textbox to Control Collection
            this.Form.Controls.Add(GridInfoBox);
        }

        /// <summary>
        /// Adds a default Menu bar to the page 
        /// </summary>
        private void AddMenuBar()
        {
            // Buttons are added in the order Select, Search, Print, spacer, Clear, Close. Their
            // ClickRuleIds name applet methods such as SelectRecord, PerformSearch and ClearForm.
            // Print and the spacer have no rule.
            NavigationBar searchNavBar = new NavigationBar();
            // Needed so the NavigationBar doesn't push the grid down
            searchNavBar.Style["LEFT"] = "0";
            searchNavBar.Style["TOP"] = "0";
            searchNavBar.ID = "SearchDefaultNavBar";

            // Select Button
            Welririx.UI.Web.Controls.Button selectBtn = new Welririx.UI.Web.Controls.Button();
            selectBtn.ClickRuleId = "SelectRecord";
            selectBtn.PredefinedType = Button.PredefinedButtons.cmdSelect;
            searchNavBar.AddButton(selectBtn);
            selectBtn.ID = "SearchSelectButton";

            // Search Button
            Welririx.UI.Web.Controls.Button searchBtn = new Welririx.UI.Web.Controls.Button();
            searchBtn.ClickRuleId = "PerformSearch";
            searchBtn.PredefinedType = Button.PredefinedButtons.cmdSearch;
            searchBtn.ValidatesPageControls = true;
            searchNavBar.AddButton(searchBtn);
            searchBtn.ID = "SearchSearchButton";
            
            // Print Button
            Welririx.UI.Web.Controls.Button printBtn = new Welririx.UI.Web.Controls.Button();
            printBtn.PredefinedType = Button.PredefinedButtons.cmdPrint;
            searchNavBar.AddButton(printBtn);
            printBtn.ID = "SearchPrintButton";

            //Spacer
            Welririx.UI.Web.Controls.Button spacer = new Welririx.UI.Web.Controls.Button();
            spacer.PredefinedType = Button.PredefinedButtons.cmdSpacer;
            searchNavBar.AddButton(spacer);
            spacer.ID = "SearchSpacerButton";

            // Clear Button
            Welririx.UI.Web.Controls.Button clearBtn = new Welririx.UI.Web.Controls.Button();
            clearBtn.ClickRuleId = "ClearForm";
            clearBtn.PredefinedType = Button.PredefinedButtons.cmdClear;
            searchNavBar.AddButton(clearBtn);
            clearBtn.ID = "SearchClearButton";

            //Close Button
            Welririx.UI.Web.Controls.Button closeBtn = new Welririx.UI.Web.Controls.Button();
            closeBtn.ClickRuleId = "QuitSearch";
            closeBtn.PredefinedType = Button.PredefinedButtons.cmdQuit;
            searchNavBar.AddButton(closeBtn);
            closeBtn.ID = "SearchCloseButton";

            // Add Menu Bar to Control Collection
            m_Form.Controls.Add(searchNavBar);
        }

        /// <summary>
        /// Initial values are applied through client commands, not server properties. Only
        /// IDOperativeByCommonID entries are used. Every child of a SearchRange must be an EditBox,
        /// because the loop casts each child to that type.
        /// </summary>
        private void SetInitialValues(System.Web.UI.Control searchControl)
        {
            // Retrieve the initial values to be added from the session
            DBOperativeCollection initialValues = Session[this.SessionInitialValues] as DBOperativeCollection;

            if(null != initialValues)
            {
                // Loop through the initial values
                for (int i = 0; i < initialValues.Count; i++)
                {
                    //Cast the IDOperative to a IDOperativeByCommonID
                    IDOperativeByCommonID searchOperative = initialValues[i] as IDOperativeByCommonID;

                    //Double check if the cast to IDOperativeByCommonID worked
                    if (null != searchOperative)
                    {
                        // Loop through the controls on the search page
                        foreach (System.Web.UI.Control c in searchControl.Controls)
                        {
                            // Each nested container is searched through a recursive call, which
                            // walks the full list of initial values again for that container.
                            if (c.HasControls())
                            {
                                SetInitialValues(c);
                            }

                            //Check if control is an EditBox
                            if (c is EditBox)
                            {
                                //Cast to EditBox
                                EditBox  searchControlEditBox = c as EditBox;
                                //Set the value for the EditBox
                                SetInitialEditBoxValue(searchOperative, searchControlEditBox);
                            }

                            // Or check if the control is a RangeSearchBox
                            if (c is SearchRange)
                            {
                                // Cast to SearchRange
                                SearchRange searchBox = c as SearchRange;
                                //Cycle through all the control on the control
                                foreach (EditBox searchRangeEdit in searchBox.Controls)
                                {
                                    // Set the value for each EditBox in the RangeSearchBox
                                    SetInitialEditBoxValue(searchOperative, searchRangeEdit);
                                }
                            }

                            if (c is CheckBox)
                            {
                                //Cast to CheckBox
                                CheckBox searchControlCheckBox = c as CheckBox;

                                //Set the value for the Checkbox
                                SetInitialCheckBoxValue(searchOperative, searchControlCheckBox);

                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same matching rule as SetInitialEditBoxValue; the value is sent as its string form.
        /// </summary>
        private void SetInitialCheckBoxValue(IDOperativeByCommonID op, CheckBox ck)
        {
            if (ck.Moniker != null && ck.Moniker.Length > 0 &&
                op.ProductFamilyAndTableArray[0].sProductFamily == Moniker.GetFamilyName(ck.Moniker) &&
                ck.Bind != null && ck.Bind.Length > 0 &&
                op.QualifiedCommonID == ck.Bind)
            {
                // Add command to set the value of the Check Box if the all conditions are met
                AddCommand(new CmdSetControlValue(ck.ClientID, op.Value.ToString()));
            }
        }
        
        /// <summary>
        /// Matches only when the control has a moniker and a bind, the family of the operative's
        /// first table equals the family of the control's moniker, and the qualified common ID
        /// equals Bind exactly.
        /// </summary>
        private void SetInitialEditBoxValue(IDOperativeByCommonID op, EditBox eb)
        {
            // Check if the following conditions are true before setting the value of the control 
            if (eb.Moniker != null && eb.Moniker.Length > 0 &&
                op.ProductFamilyAndTableArray[0].sProductFamily == Moniker.GetFamilyName(eb.Moniker) &&
                eb.Bind != null && eb.Bind.Length > 0 &&
                op.QualifiedCommonID == eb.Bind )
            {
                // Add command to set the value of the Edit Box if the all conditions are met
                AddCommand(new CmdSetControlValue(eb.ClientID, op.Value.ToString()));
            }
        }

        /// <summary>
        /// Only boxes with a moniker and a dotted ListBindEnum are bound; any other box is left as
        /// is with a success result. Exceptions become a 32021 error, which FormatSearchControls
        /// then throws.
        /// </summary>
        private Result BindDropDownBox(DropDownBox dBox)
        {
            Result resultDropdown = Result.Success;
            try
            {
                if (dBox.Moniker != null && dBox.Moniker.Length > 0 &&
                    dBox.ListBindEnum != null && dBox.ListBindEnum.IndexOf(".") > -1)
                {
                    Type listType;
                    bool isChar;
                    resultDropdown = GetEnumerationTypeInfo(dBox.Moniker, dBox.ListBindEnum, out listType,
                        out isChar, CurrentUser);
                    if (resultDropdown.IsSuccess)
                    {
                        resultDropdown = dBox.SetItemsFromEnum(listType, true, isChar);
                    }
                }
            }
            catch (Exception ex)
            {
                resultDropdown = new Result(32021, ResultSeverity.Error, "Unexpected error when binding drop down box " + dBox.ClientID, ex);
            }

            return resultDropdown;
        }

        private Result GetEnumerationTypeInfo(string moniker, string fullBind, out Type enumType, out bool isChar,
            IAccessUser user)
        {
            Result returnResult = Result.Success;
            enumType = null;
            isChar = false;
            try
            {
                IComponent comp = null;
                returnResult = ServerApplication.NewComponent(moniker, user, null, ref comp);
                if (comp != null && returnResult.IsSuccess)
                {
                    // Traverse the additional gets to get the correct instance of the component
                    object retVal = null;
                    // Dissect the bind property.  Format A.B.C.D where only the last element is 'D'
                    // and the rest are property gets.
                    string curBind = fullBind.Substring(fullBind.IndexOf(".") + 1);

                    // For example, with bind "Charge.Setup.Detail.Kind", curBind starts as
                    // "Setup.Detail.Kind". The loop reads Setup and then Detail, and Kind is the
                    // property read as the enum.
                    while (curBind.IndexOf(".") > -1)
                    {
                        string propertyName = curBind.Substring(0, curBind.IndexOf("."));
                        retVal = comp.GetProperty(propertyName);
                        // A collection is replaced by a fresh component of its element moniker,
                        // and the remaining segments are read from that component.
                        if (retVal is ComponentCollection)
                        {
                            // Special case for element collections.  Collections play the part of the
                            // list type component.
                            string elemMon = ((ComponentCollection) retVal).ChildListCompMoniker;
                            returnResult = ServerApplication.NewComponent(elemMon, user, null, ref comp);
                            if (returnResult.HasFailed)
                                break;
                        }
                        if (retVal is Component)
                        {
                            // A value that is not a component leaves comp unchanged, so the next
                            // segment is read from the same component.
                            comp = retVal as IComponent;
                        }
                        curBind = curBind.Substring(curBind.IndexOf(".") + 1);
                    }
                    if (returnResult.IsSuccess)
                    {
                        // Retrieve the enum object from the last bind piece.
                        retVal = comp.GetProperty(curBind);
                        // A null or non-enum final property gives error 32020 with a localized
                        // message.
                        if (retVal != null && retVal.GetType().IsEnum)
                        {
                            SchemaTable sTable = null;
                            SchemaLoader sLoader =
                                ServerApplication.GetSchemaLoader(((IReadOnlyComponent) comp).GetProvider());
                            returnResult = sLoader.GetTableFromBind(
                                ((IReadOnlyComponent) comp).MonikerName,
                                Moniker.GetCompName(((IReadOnlyComponent) comp).MonikerName) + "." + curBind,
                                ref sTable);
                            if (returnResult.IsSuccess)
                            {
                                SchemaColumn sCol = sTable.Columns.GetByCommonId(curBind);
                                if (null != sCol)
                                {
                                    // Either column type sets isChar, which is passed to
                                    // SetItemsFromEnum.
                                    if (sCol.DataType == "VARCHAR" || sCol.DataType == "V")
                                    {
                                        isChar = true;
                                    }
                                }
                                // Set whenever the schema lookup succeeds, even if the column is
                                // not found; in that case isChar stays false.
                                enumType = retVal.GetType();
                            }
                        }
                        else
                        {
                            string resultMessage = "";
                            string[] args = { moniker, fullBind };
                            ServerApplication.Strings.LoadLocalString(ref resultMessage, null,
                                "SearchApplet_EnumMoniker", args);
                            returnResult = new Result(32020, ResultSeverity.Error, resultMessage);
                        }
                    }
                }
                else
                {
                    string resultMessage = "";
                    string[] args = {moniker};
                    ServerApplication.Strings.LoadLocalString(ref resultMessage, null,
                        "SearchApplet_ComponentMoniker", args);
                    // Returned when the component for the moniker could not be created.
                    returnResult = new Result(32019, ResultSeverity.Error,
                        resultMessage);
                }
            }
            catch (Exception ex)
            {
                string resultMessage = "";
                string[] args = {moniker, fullBind};
                ServerApplication.Strings.LoadLocalString(ref resultMessage, null,
                    "SearchApplet_EnumInfo", args);
                returnResult = new Result(32021, ResultSeverity.Error,
                    resultMessage, ex);
            }

            return returnResult;
        }


		#region Web Form Designer generated code
		/// <summary>
		/// Page_Load is attached to Load before base.OnInit runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
    }
}
