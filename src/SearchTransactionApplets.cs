using System;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Search;

namespace Welririx.Cashiering
{
	/// <summary>
	/// Lists, read-only, the register transactions of the drawer it is opened with.
	/// </summary>
	public class SearchRegTransactionsApplet : SearchApplet
	{
		protected virtual string ListPath { get { return "RegisterTransaction.CashDrawer.CashDrawerKey"; } }

		public Result InitView(int cashDrawerKey)
		{
			SaveStateValue("CashDrawerKey", cashDrawerKey);
			return base.InitView(true, true, PagePath + "/Applets/Search/" + GetType().Name + ".ascx");
		}

		public override Result PerformSearch()
		{
			DBOperativeCollection ops = new DBOperativeCollection();
			ops.Add(new IDOperativeByCommonID("Cashiering", ListPath, ComparisonOperator.Equal, GetStateValue<int>("CashDrawerKey")));
			return base.PerformSearch(ops, false);
		}
	}

	/// <summary>
	/// Lists, read-only, the drawer transactions of the drawer it is opened with.
	/// </summary>
	public class SearchDrawerTransactionApplet : SearchRegTransactionsApplet
	{
		protected override string ListPath { get { return "DrawerTransaction.CashDrawer.CashDrawerKey"; } }
	}
}
