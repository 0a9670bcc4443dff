using System;
using Welririx.Core;
using Welririx.UI.Web;

namespace Welririx.Cashiering
{
	/// <summary>
	/// Counts a drawer in: takes the cash put in it and makes it Available, then returns to the
	/// login, which logs in to it.
	/// </summary>
	public class CashDrawerCountInApplet : ChildVisualApplet
	{
		private const string clCashDrawer = "CashDrawer";

		private ICashDrawer CashDrawer
		{
			get { return CompList.GetByID(clCashDrawer) as ICashDrawer; }
		}

		protected override Result SetDefaultValues()
		{
			Result result = base.SetDefaultValues();
			result += CompList.Add("Welririx.Cashiering.CashDrawer", clCashDrawer);
			return result;
		}

		public Result InitView(int drawerKey)
		{
			Result result = Result.Success;
			CashDrawer.CashDrawerKey = drawerKey;
			result += CashDrawer.LoadByKey();
			result += OpenModalWindow(PagePath + "/Applets/Login/CountIn.aspx", 400, 200, "Count In Drawer #" + drawerKey);
			return result;
		}

		public Result OnCountIn()
		{
			Result result = Result.Success;
			CashDrawer.DrawerStatus = CashDrawerStatus.Available;
			result += CashDrawer.Update();
			result += CloseModalView(true, CashDrawer.CashDrawerKey);
			return result;
		}

		public override Result DefaultCloseRule()
		{
			return CloseModalView(true, CashDrawer.CashDrawerKey);
		}
	}
}
