/*
 * Lets the current employee choose a cash drawer and log into it, or resume an open register
 * session. InitView loads the cashiering setup and calls CheckRegLogs. That either offers to
 * resume the newest open register log through onReturnFromAutoLogin, or goes to OpenLoginWindow,
 * which loads active drawers and opens the login window only when CheckForValidDrawer accepts
 * them. InitialLoad fills the grdDrawerLookup grid through RefreshLoginGrid. From the selected
 * row, OnZoomAction sends the user to count-in, login or a plain close according to drawer status.
 * The properties fetch the three components from CompList by the IDs that SetDefaultValues
 * registers.
 */
using System;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.Cashiering
{
	public class LogInUserApplet : ChildVisualApplet
	{
		/// <summary>
		/// Resource keys passed to LoadLocalString for the message boxes this applet shows.
		/// </summary>
		private const string ErrorFoundLoggedInCashier = "FoundLoggedInCashier";
		private const string ErrorUserMustHaveEmployee = "UserMustHaveEmployee";
		private const string ErrorNoCashDrawerAvailable = "NoCashDrawerAvailable";
		private const string ErrorDrawerIsInUse = "DrawerIsInUse";
		/// <summary>
		/// Access path handed to LoadRegistersByAccess; it limits the employee-style grid to the
		/// registers returned for it.
		/// </summary>
		private const string logInAccessPath = "Cash Register/Log In";

		/// <summary>
		/// Cached component references, filled on first read by the properties below; the setters
		/// can replace them, and a null value makes the next read look the component up again.
		/// </summary>
		private ICashDrawerCollection _cDrawerColl;
		private IRegisterLogCollection _regLogColl;
		private ICashieringSetup _cashieringSetup;

		/// <summary>
		/// IDs under which SetDefaultValues registers each component in CompList and under which
		/// the properties look it up again.
		/// </summary>
		private string clCashDrawerCollection = "CashDrawerCollection";
		private string clRegisterLogCollection = "RegisterLogCollection";
		private string clCashieringSetup = "CashieringSetup";

		/// <summary>
		/// Component type names registered in CompList under the IDs above.
		/// </summary>
		private string cashDrawerCollectionMoniker = "Welririx.Cashiering.CashDrawerCollection";
		private string regLogCollectionMoniker = "Welririx.Cashiering.RegisterLogCollection";
		private string cashieringSetupMoniker = "Welririx.Cashiering.CashieringSetup";

		#region Instantiating

		#region ctor
		public LogInUserApplet() : base() { }

		protected override string PageUrl
		{
			get { return base.PagePath + "/LoginUser.ascx"; }
		}

		#endregion ctor

		#region Properties
		protected ICashDrawerCollection CashDrawerColl
		{
			get
			{
				// The lookup runs only while the field is null; the as cast leaves it null when
				// the component is of another type, so the next read repeats the lookup.
				if (_cDrawerColl == null)
				{
					_cDrawerColl = CompList.GetByID(clCashDrawerCollection) as ICashDrawerCollection;
				}
				return _cDrawerColl;
			}
			set
			{
				_cDrawerColl = value;
			}
		}

		protected IRegisterLogCollection RegLogColl
		{
			get
			{
				if (_regLogColl == null)
				{
					_regLogColl = CompList.GetByID(clRegisterLogCollection) as IRegisterLogCollection;
				}
				return _regLogColl;
			}
			set { _regLogColl = value; }
		}

		protected ICashieringSetup CashieringSetup
		{
			get
			{
				if (_cashieringSetup == null)
				{
					_cashieringSetup = CompList.GetByID(clCashieringSetup) as ICashieringSetup;
				}
				return _cashieringSetup;
			}
			set { _cashieringSetup = value; }
		}
		#endregion Properties

		#region Overridden Methods
		/// <summary>
		/// The setup must be loaded before CheckRegLogs, because OpenLoginWindow and
		/// CheckForValidDrawer read its CashDrawerStyle and LoadActiveDrawers receives it.
		/// </summary>
		public override Result InitView()
		{
			Result result = Result.Success;
			// The setup record is loaded by this fixed key, not by user or register.
			CashieringSetup.CashieringSetupKey = 1000;
			result += CashieringSetup.Load();
			result += CheckRegLogs();
			return result;
		}
		
		/// <summary>
		/// Base loading runs first, then the drawer grid is built and pushed to the page.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			result += base.InitialLoad();
			result += RefreshLoginGrid();
			return result;

		}

		/// <summary>
		/// The base result is assigned rather than added, so it replaces the initial Success. The
		/// three CompList entries added here are what the lazy properties look up.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;
			result = base.SetDefaultValues();
			CompList.Add(cashDrawerCollectionMoniker, clCashDrawerCollection);
			CompList.Add(regLogCollectionMoniker, clRegisterLogCollection);
			CompList.Add(cashieringSetupMoniker, clCashieringSetup);
			return result;
		}

		public override Result DefaultCloseRule()
		{
			Result result = Result.Success;
			// Closing without a choice returns drawer key 0 with "Close", while the login paths
			// return a real drawer key with "Login".
			result += CloseModalView(true, new object[] { 0, "Close" });
			return result;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
		}
		#endregion Overridden Methods

		#endregion Instantiating

		/// <summary>
		/// Loads the drawers for the setup and current user whose status is CountedIn, Available or
		/// LoggedIn. If CheckForValidDrawer accepts them, the login window opens. Otherwise a
		/// message box reports that no drawer is available, and dismissing it closes the applet
		/// through CloseOnMessage.
		/// </summary>
		public Result OpenLoginWindow()
		{
			Result result = Result.Success;
			object[] statuses = { CashDrawerStatus.CountedIn, CashDrawerStatus.Available, CashDrawerStatus.LoggedIn };
			result += CashDrawerColl.LoadActiveDrawers(CashieringSetup, CurrentUser, statuses);
			bool drawerOK = CheckForValidDrawer();

			if (drawerOK == true)
			{
				result += OpenModalWindow(PagePath + @"/Applets/Login/LoginUser.aspx", 650, 286, "Login");
			}
			else
			{
				result += OpenMessageBox
				  (LoadLocalString(ErrorNoCashDrawerAvailable), new EventDelegate(CloseOnMessage));
			}
			return result;
		}

		/// <summary>
		/// Message box callback; it ignores its arguments and closes the applet with no return
		/// values.
		/// </summary>
		public Result CloseOnMessage(params object[] vals)
		{
			return base.CloseApplet(true, null);
		}

		/// <summary>
		/// Callback for the resume prompt from CheckRegLogs. "YES", in any letter case, closes the
		/// applet with the drawer key of RegLogColl[0] and "Login"; that item is the newest open
		/// log because of the descending sort. Any other answer opens the login window. A null or
		/// empty argument list does nothing.
		/// </summary>
		public Result onReturnFromAutoLogin(params object[] args)
		{
			Result result = Result.Success;
			if (args != null && args.Length > 0)
			{
				if (args[0].ToString().ToUpper() == "YES")
				{
					result += CloseApplet(true, new object[] { ((IRegisterLog)RegLogColl[0]).CashDrawerKey.CashDrawerKey, "Login" });
				}
				else
				{
					result += OpenLoginWindow();
				}
			}

			return result;
		}

		/// <summary>
		/// Acts on the first selected grid row. A LoggedIn drawer whose cashier is another employee
		/// is refused with a message. Otherwise a LoggedIn drawer is logged out first, and the
		/// status checks that follow see whatever status LogOut left. CountedIn goes to count-in,
		/// Available goes to OnLoginAction, and any other status closes the view with the key and
		/// "Login".
		/// </summary>
		public Result OnZoomAction()
		{
			Result result = Result.Success;
			GridState grid = GetControlValContaining("grdDrawerLookup") as GridState;

			if (grid != null && grid.SelectedRows.Count > 0)
			{
				int drawerkey = Convert.ToInt32(grid.SelectedRows[0].Cells["gcDrawerKey"].Value);

				ICashDrawer cDrawer = ServerApplication.NewComponent("Welririx.Cashiering.CashDrawer", CurrentUser) as ICashDrawer;
				cDrawer.CashDrawerKey = drawerkey;
				result += cDrawer.LoadByKey();
				if (result.IsSuccess == true)
				{
					if (cDrawer.Cashier.EmployeeID != CurrentUser.Employee.EmployeeID &&
						cDrawer.DrawerStatus == CashDrawerStatus.LoggedIn)
					{
						result += OpenMessageBox(LoadLocalString(ErrorDrawerIsInUse));
					}
					else
					{
						if (cDrawer.DrawerStatus == CashDrawerStatus.LoggedIn)
						{
							result += cDrawer.LogOut();
						}
						if (cDrawer.DrawerStatus == CashDrawerStatus.CountedIn)
						{
							result += OnCountInAction(drawerkey);
						}
						else if (cDrawer.DrawerStatus == CashDrawerStatus.Available)
						{
							result += OnLoginAction();
						}
						else
						{
							result += CloseModalView(true, new object[] { drawerkey, "Login" });
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reads the selected row again and loads the register by its ID and the drawer by its key.
		/// IsSuccess is checked once after both loads; the drawer is then given that register and
		/// the current employee before Login, and the view closes with the drawer key and "Login".
		/// </summary>
		public Result OnLoginAction()
		{
			Result result = Result.Success;
			GridState grid = GetControlValContaining("grdDrawerLookup") as GridState;
			if (grid != null && grid.SelectedRows.Count > 0)
			{
				int drawerkey = Convert.ToInt32(grid.SelectedRows[0].Cells["gcDrawerKey"].Value);
				string register = grid.SelectedRows[0].Cells["gcRegister"].Value.ToString();

				ICashDrawer cDrawer = ServerApplication.NewComponent("Welririx.Cashiering.CashDrawer", CurrentUser) as ICashDrawer;
				ICashRegister cashRegister = ServerApplication.NewComponent("Welririx.Cashiering.CashRegister", CurrentUser) as ICashRegister;
				cashRegister.RegisterID = register;
				result += cashRegister.LoadByID();
				cDrawer.CashDrawerKey = drawerkey;
				result += cDrawer.LoadByKey();
				if (result.IsSuccess == true)
				{
					cDrawer.RefreshState();

					cDrawer.CashRegister = cashRegister;
					cDrawer.Cashier = CurrentUser.Employee;

					result += cDrawer.Login();
					result += CloseModalView(true, new object[] { cDrawer.CashDrawerKey, "Login" });
				}
			}
			return result;
		}

		/// <summary>
		/// Starts the count-in child applet for the given drawer; OnCountInReturn runs when it
		/// returns.
		/// </summary>
		public Result OnCountInAction(int drawerkey)
		{
			Result result = Result.Success;
			result += CallChildApplet("Welririx.Cashiering.CashDrawerCountInApplet", new EventDelegate(OnCountInReturn), drawerkey);
			return result;
		}

		/// <summary>
		/// Ignores the values the child returns and reloads the drawer selected in the grid. Only a
		/// drawer that is now Available continues to OnLoginAction; for any other status the view
		/// stays open.
		/// </summary>
		public Result OnCountInReturn(params object[] objs)
		{
			Result result = Result.Success;

			GridState grid = GetControlValContaining("grdDrawerLookup") as GridState;

			if (grid != null && grid.SelectedRows.Count > 0)
			{
				int drawerkey = Convert.ToInt32(grid.SelectedRows[0].Cells["gcDrawerKey"].Value);
				ICashDrawer cDrawer = ServerApplication.NewComponent("Welririx.Cashiering.CashDrawer", CurrentUser) as ICashDrawer;
				cDrawer.CashDrawerKey = drawerkey;
				result += cDrawer.LoadByKey();
				if (result.IsSuccess == true && cDrawer.DrawerStatus == CashDrawerStatus.Available)
				{
					result += OnLoginAction();
				}
			}
			return result;
		}

		/// <summary>
		/// Decides between resuming and logging in. It loads this employee's register logs that
		/// have no stop time and whose drawer status is neither "C" nor "P", newest start first. If
		/// any exist, a Yes/No prompt offers to resume the newest; if none exist, the login window
		/// opens directly.
		/// </summary>
		private Result CheckRegLogs()
		{
			Result result = Result.Success;
			// A whitespace-only employee ID counts as empty, and the applet then closes after
			// showing a message.
			if (CurrentUser.Employee.EmployeeID.Trim() != String.Empty)
			{
				DBOperativeCollection whereClause = new DBOperativeCollection();
				whereClause.Add(new IDOperativeByCommonID("Cashiering", "RegisterLog.Cashier.EmployeeID",
					ComparisonOperator.Equal, CurrentUser.Employee.EmployeeID));
				whereClause.Add(new IDOperativeByCommonID("Cashiering", "RegisterLog.StopDateTime",
					ComparisonOperator.Null, null));
				whereClause.Add(new IDOperativeByCommonID("Cashiering", "RegisterLog.CashDrawerKey.DrawerStatus",
					ComparisonOperator.NotEqual, "C"));
				whereClause.Add(new IDOperativeByCommonID("Cashiering", "RegisterLog.CashDrawerKey.DrawerStatus",
					ComparisonOperator.NotEqual, "P"));

				DBOperativeCollection sortClause = new DBOperativeCollection();
				sortClause.Add(new IDOperativeByCommonID("Cashiering", "RegisterLog.StartDateTime", OrderByDirection.Descending));

				result += RegLogColl.Load(null, whereClause, sortClause, false, true);
				if (RegLogColl.Count > 0)
				{
					IRegisterLog regLog = RegLogColl[0] as IRegisterLog;
					// The prompt text is filled with the cashier name, register ID and start time
					// of the newest log.
					result += OpenMessageBox(LoadLocalString(ErrorFoundLoggedInCashier,
						new string[] { regLog.Cashier.Name, regLog.RegisterKey.RegisterID, regLog.StartDateTime.ToString() }),
						new EventDelegate(onReturnFromAutoLogin), new CmdShowMessageBox.MessageBoxButton[] { CmdShowMessageBox.MessageBoxButton.YesNo });
				}
				else
				{
					result += OpenLoginWindow();
				}
			}
			else
			{
				result += OpenMessageBox(LoadLocalString(ErrorUserMustHaveEmployee), new EventDelegate(CloseOnMessage));
			}
			return result;
		}

		/// <summary>
		/// In register style any loaded drawer makes the check pass. In any other style at least
		/// one loaded drawer must belong to the current employee. An empty collection fails in both
		/// cases.
		/// </summary>
		private bool CheckForValidDrawer()
		{
			bool isValid = false;
			if (CashieringSetup.CashDrawerStyle == CashDrawerStyle.Register)
			{
				//if there are any drawers in the collection, all active drawers by register, then the drawer is valid
				if (CashDrawerColl.Count > 0)
				{
					isValid = true;
				}
			}
			else//must be a cashier specific drawer
			{
				foreach (ICashDrawer cDrawer in CashDrawerColl)
				{
					if (cDrawer.Cashier.EmployeeID == CurrentUser.Employee.EmployeeID)
					{
						isValid = true;
						break;
					}
				}
			}
			return isValid;
		}

		/// <summary>
		/// Builds a table whose column names match the grid cells read by the action methods.
		/// Employee style gives one row per register returned for logInAccessPath; register style
		/// gives one row per drawer in CashDrawerColl. gcPrimary holds the register ID in the first
		/// case and the drawer key as text in the second.
		/// </summary>
		private Result RefreshLoginGrid()
		{
			Result result = Result.Success;
			DataTable dtLogin = new DataTable();
			dtLogin.Columns.Add(new DataColumn("gcPrimary", typeof(string)));
			dtLogin.Columns.Add(new DataColumn("gcRegister", typeof(string)));
			dtLogin.Columns.Add(new DataColumn("gcDrawerKey", typeof(Int32)));
			dtLogin.Columns.Add(new DataColumn("gcCashier", typeof(string)));
			dtLogin.Columns.Add(new DataColumn("gcStatus", typeof(string)));
			dtLogin.Columns.Add(new DataColumn("gcStart", typeof(DateTime)));
			dtLogin.Columns.Add(new DataColumn("gcStop", typeof(DateTime)));
			dtLogin.AcceptChanges();

			if (CashieringSetup.CashDrawerStyle == CashDrawerStyle.Employee)
			{
				#region serverversion
				ICashRegisterCollection availableRegisters = ServerApplication.NewComponent<ICashRegisterCollection>();
				result += availableRegisters.LoadRegistersByAccess(CurrentUser, LogInUserApplet.logInAccessPath);

				this.CashierBasedGridLoad(ref dtLogin, availableRegisters);
				#endregion serverversion
			}
			else//register
			{
				DataRow drLogin;
				foreach (ICashDrawer cDrawer in CashDrawerColl)
				{
					drLogin = dtLogin.NewRow();
					drLogin["gcPrimary"] = cDrawer.CashDrawerKey.ToString();
					drLogin["gcRegister"] = cDrawer.CashRegister.RegisterID;
					drLogin["gcDrawerKey"] = cDrawer.CashDrawerKey;
					drLogin["gcCashier"] = cDrawer.Cashier.Name;
					drLogin["gcStatus"] = Enum.GetName(typeof(CashDrawerStatus), cDrawer.DrawerStatus);
					drLogin["gcStart"] = cDrawer.StartDateTime;
					drLogin["gcStop"] = cDrawer.StopDateTime;
					dtLogin.Rows.Add(drLogin);
				}
			}
			result += AddDataToGrid(dtLogin);
			return result;
		}

		/// <summary>
		/// Takes the first loaded drawer that belongs to the current employee and copies its
		/// details into the row of every register. CheckForLoggedInDrawers may then overwrite a row
		/// with a drawer logged in at that register. Example: with registers R1 and R2 and another
		/// cashier logged in at R2, R1 shows the user's own drawer and R2 shows the other
		/// cashier's.
		/// </summary>
		private Result CashierBasedGridLoad(ref DataTable dtLogin, ICashRegisterCollection availableRegisters)
		{
			Result result = Result.Success;
			ICashDrawer myDrawer = null;
			foreach (ICashDrawer registerDrawer in CashDrawerColl)
			{
				if (registerDrawer.Cashier.EmployeeID == CurrentUser.Employee.EmployeeID)
				{
					myDrawer = registerDrawer;
					break;
				}
			}

			DataRow drLogin;
			foreach (ICashRegister reg in availableRegisters)
			{
				drLogin = dtLogin.NewRow();
				drLogin["gcPrimary"] = reg.RegisterID;
				drLogin["gcStatus"] = Enum.GetName(typeof(CashDrawerStatus), myDrawer.DrawerStatus);
				drLogin["gcRegister"] = reg.RegisterID;
				drLogin["gcDrawerKey"] = myDrawer.CashDrawerKey.ToString();
				drLogin["gcCashier"] = myDrawer.Cashier.Name;
				drLogin["gcStart"] = myDrawer.StartDateTime;
				drLogin["gcStop"] = myDrawer.StopDateTime;
				result += CheckForLoggedInDrawers(reg.RegisterID, drLogin);
				dtLogin.Rows.Add(drLogin);
			}
			return result;
		}

		/// <summary>
		/// Loads the drawers whose status is "A" and copies into the row the first one that is at
		/// this register and LoggedIn. The gcPrimary and gcRegister columns stay unchanged. The
		/// load repeats for every register row.
		/// </summary>
		private Result CheckForLoggedInDrawers(string registerID, DataRow dr)
		{
			Result result = Result.Success;
			DBOperativeCollection whereClause = new DBOperativeCollection();
			whereClause.Add(new IDOperativeByCommonID("Cashiering", "CashDrawer.DrawerStatus",
				ComparisonOperator.Equal, "A"));

			ICashDrawerCollection allDrawers = ServerApplication.NewComponent<ICashDrawerCollection>();
			result += allDrawers.Load(whereClause);

			foreach (ICashDrawer drwr in allDrawers)
			{
				if (drwr.CashRegister.RegisterID == registerID && drwr.DrawerStatus == CashDrawerStatus.LoggedIn)
				{
					dr["gcStatus"] = Enum.GetName(typeof(CashDrawerStatus), drwr.DrawerStatus);
					dr["gcDrawerKey"] = drwr.CashDrawerKey.ToString();
					dr["gcCashier"] = drwr.Cashier.Name;
					dr["gcStart"] = drwr.StartDateTime;
					dr["gcStop"] = drwr.StopDateTime;
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Uses the grid control found on the page when there is one. Otherwise it falls back to
		/// the grid state located by name, adds the data to it and refreshes it. If neither is
		/// found, the table is discarded and Success is returned.
		/// </summary>
		private Result AddDataToGrid(DataTable dtLogin)
		{
			Result result = Result.Success;
			Grid grid = FindControl("grdDrawerLookup") as Grid;
			GridState gridState = GetControlValContaining("grdDrawerLookup") as GridState;
			if (grid != null)
			{
				result += grid.AddData(dtLogin);
			}
			else if (gridState != null)
			{
				result += gridState.AddData(dtLogin);
				result += gridState.Refresh(true);
			}
			return result;
		}
	}
}
