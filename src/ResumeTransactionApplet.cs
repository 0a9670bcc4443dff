/*
 * Lets a user pick a transaction to resume from a search grid shown in a modal view. The first
 * load runs the search at once. Results are limited to register groups that are effective and
 * where the user holds the suspend-and-resume right, and transactions with status C, V or blank
 * are dropped. Choosing a row closes the modal view with that row's key.
 */
using Welririx.Cashiering;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

using Welririx.Search;

namespace Welririx.Cashiering
{
	/// <summary>
	/// Resume Transaction applet.
	/// </summary>
	public class ResumeTransactionApplet : SearchApplet
	{
		#region Constants for States
		private const string m_SVLookupFromRegister = "LookupFromRegister";
		#endregion  //Constants for States

		#region Constants for Controls
		private const string m_Decorator = "DecoratorID";
		#endregion	//Constants for Controls

		#region Constants for Access Path
		/// <summary>
		/// Prefix of the access-right path; for group "A" the checked path is "Cashiering/Register
		/// Groups/A/Cash Register/Suspend and Resume".
		/// </summary>
		private const string m_sAccessPath = "Cashiering/Register Groups/";
		private const string m_sCashieringSetup = "CashieringSetup";
		#endregion	//Constants for Access Path

		#region Constants for Components Name
		private const string m_sRegisterTransaction = "RegisterTransaction";
		#endregion	//Constants for Components Name

		#region Constants for Interface ID's
		private const string IDC_VOID_REASON = "ebVoidReason";
		#endregion	//Constants for Interface ID's

		protected override string PageUrl
		{
			get
			{
				return PagePath + "/Applets/ResumeTransaction/ResumeTransaction.ascx";
			}
		}

		protected string CurrentPage
		{
			get
			{
				return (string) GetStateValue("CurrentPage");
			}
			set
			{
				SaveStateValue("CurrentPage", value);
			}
		}

		public ResumeTransactionApplet()
		{
		}

		protected override Result SetDefaultValues()
		{
			Result Result = Result.Success;

			Result = base.SetDefaultValues();
			return Result;
		}

		public override Result InitView()
		{
			Result Result = Result.Success;
			// Stored in state before the base view is set up.
			CurrentPage = "ResumeTransaction.ascx";

			Result = base.InitView(true, true, PageUrl);
			return Result;
		}

		protected override Result InitialLoad()
		{
			Result Result = Result.Success;

			Result = base.InitialLoad();
			// Searching here fills the grid as soon as the applet opens, without a user action.
			Result += PerformSearch();

			return Result;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			// Both state values are cleared so a later opening does not reuse them.
			ClearStateValue(m_SVLookupFromRegister);
			ClearStateValue("CurrentPage");		
		}

		public override Result DefaultLoadRule()
		{
			Result Result = Result.Success;
			GridState oGS;

			// The grid is found by a control name containing "grdTrans"; if no grid state is
			// found, nothing happens and Success is returned.
			oGS = GetControlValueContaining("grdTrans") as GridState;
			if (oGS != null)
			{
				// The selected key becomes the modal view's result; without a selection only a
				// message is shown.
				if (oGS.SelectedKey != null)
					Result += CloseModalView(oGS.SelectedKey);
				else
					Result += OpenMessageBox("Select a transaction from the grid to resume.");
			}

			return Result;
		}



		public override Result PerformSearch()
		{
			Result oResult = Result.Success;
			IRegisterGroupSetupCollection oRegisterGroups = ServerApplication.NewComponent("Welririx.Cashiering.RegisterGroupSetupCollection", CurrentUser) as IRegisterGroupSetupCollection;

			oResult += oRegisterGroups.Load();

			DBOperativeCollection dbOpOrCollection = new DBOperativeCollection();
			// Each group that is not effective or lacks the user's right adds a condition
			// excluding transactions from registers in that group.
			foreach (IRegisterGroupSetup oRegisterGroup in oRegisterGroups)
			{
				if (!oRegisterGroup.IsEffective || 
					!CurrentUser.HaveAccRight(
					m_sAccessPath + oRegisterGroup.RegisterGroup + "/Cash Register/Suspend and Resume"))
					dbOpOrCollection.Add(new IDOperativeByCommonID("Cashiering", "RegisterTransaction.CashRegister.RegisterGroupSetupKey.RegisterGroup", ComparisonOperator.NotEqual, oRegisterGroup.RegisterGroup));
			}

			// These three conditions exclude the C, V and blank statuses.
			dbOpOrCollection.Add(new IDOperativeByCommonID("Cashiering", "RegisterTransaction.Status", ComparisonOperator.NotEqual, "C"));
			dbOpOrCollection.Add(new IDOperativeByCommonID("Cashiering", "RegisterTransaction.Status", ComparisonOperator.NotEqual, "V"));
			dbOpOrCollection.Add(new IDOperativeByCommonID("Cashiering", "RegisterTransaction.Status", ComparisonOperator.NotEqual, " "));
			oResult += base.PerformSearch(dbOpOrCollection, false);

			return oResult;
		}
	}
}
