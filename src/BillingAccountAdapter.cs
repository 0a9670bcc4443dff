/*
 * Groups charges under their parent key and rebuilds a charge's selected charges from table rows.
 * Add keeps a map from parent key to the child keys seen so far. A child that is new to a known
 * parent is looked up in baaEXC and added to that parent's SelectedCharges.
 * ReContructAccountCharges checks the table's columns, then searches internal charges for each row
 * and copies the filled charge into a new one. The res field is shared by every call, and each
 * method resets it on entry.
 */
using System;
using System.Collections;
using Welririx.Core;
using System.Data;
using Welririx.Core.Data;

namespace Welririx.Cashiering
{
	public class BillingAccountAdapter
	{
		/// <summary>
		/// Created on the first Add call from that charge's UserInfo; Add searches it by parent
		/// key.
		/// </summary>
		public IChargeCollection baaEXC;
		Result res = Result.Success;
		/// <summary>
		/// Parent key to an ArrayList of child charge keys; used by Add to detect repeats.
		/// </summary>
		Hashtable htAccountsAndChildren = new Hashtable();
		DataTable dtPSBill = new DataTable();
		public BillingAccountAdapter()
		{
		}

		
		public Result Add(Welririx.Cashiering.ICharge ex)
		{
			res = Result.Success;
			if(this.baaEXC == null)
			{
				this.baaEXC = (IChargeCollection) ServerApplication.NewComponent("Welririx.Cashiering.ChargeCollection",ex.UserInfo);
			}
			try
			{
				// Example: Add(A,1) stores {A:[1]}; Add(A,2) stores {A:[1,2]} and attaches charge
				// 2 to A's SelectedCharges; a second Add(A,2) does nothing.
				if(htAccountsAndChildren.ContainsKey(ex.ParentKey) == true)
				{
					if(((ArrayList) htAccountsAndChildren[ex.ParentKey]).Contains(ex.ChargeKey) == false)
					{
						((ArrayList) htAccountsAndChildren[ex.ParentKey]).Add(ex.ChargeKey);
						Core.Business.IComponent ic=null;
						res +=baaEXC.FindByKey(ex.ParentKey,out ic);
						((ICharge)ic).SelectedCharges.Add(ex);
					}
				}
				else
				{
					// The first charge seen for a parent is only recorded here and is not attached
					// to any SelectedCharges.
					ArrayList ar = new ArrayList();
					ar.Add(ex.ChargeKey);
					htAccountsAndChildren.Add(ex.ParentKey,ar);
				}
			}
			
			catch(Exception ex1)
			{
				// Any exception replaces the accumulated result with error 21.
				res = new Result(21,ResultSeverity.Error,ex1);
			}
			return res;

		}

		public Result ReContructAccountCharges(DataTable dt,Welririx.Core.Data.DBOperativeCollection oSelect,Welririx.Core.Data.DBOperativeCollection oWhere,ICharge inex,out ICharge outex)
		{
			res = Result.Success;
			ArrayList arr = new ArrayList();
			arr.Add("gcPaySpecificbill");
			arr.Add("gcBillKey");
			arr.Add("gcAllocatedAmount");
			arr.Add("gcAdjustmentKey");
			arr.Add("gcOneoffChargeKey");
			arr.Add("gcDepositChargeKey");
			arr.Add("gcDepositAdjustmentKey");
			arr.Add("gcApplicationFeeKey");
			arr.Add("gcPayOrder");
			arr.Add("gcLineItemKey");
			arr.Add("gcLineItemIndicator");
			// The table must have exactly the eleven listed columns, and oSelect and oWhere must
			// be non-null.
			if(dt.Columns.Count == arr.Count && oSelect != null && oWhere != null)
			{
				int k= 0;
				// Empty-bodied loop that stops at the first missing name; eleven columns with one
				// misnamed leave k below 11 and fail.
				for(k=0;k<arr.Count && dt.Columns.Contains(arr[k].ToString());k++);
				if(k != arr.Count)
				{
					res = new Result(21,ResultSeverity.Error,"DataTable contains invalid values. Cannot transform into ExternalCharge");
					outex = null;
					return res;
				}
				 
			}
			else
			{
				res = new Result(21,ResultSeverity.Error,"Input data contains invalid values. Cannot transform into ExternalCharge");
				outex = null;
				return res;
			}

			for(int i=0;i < dt.Rows.Count;i++)
			{
				DataRow dr = dt.Rows[i];
				// A fresh search component and result collection per row keeps one row's results
				// out of the next.
				ICharge searchCharge = ServerApplication.NewComponent("Welririx.Cashiering.Charge",inex.UserInfo) as ICharge;
				IChargeCollection icExt = ServerApplication.NewComponent("Welririx.Cashiering.ChargeCollection",inex.UserInfo) as IChargeCollection;
				res += searchCharge.InitializeSearchComponents();
				// The row's one-off charge column is searched as an account number; what is found
				// joins inex's selected charges.
				searchCharge.Search_AccountNumber = dr["gcOneoffChargeKey"].ToString();
				res += searchCharge.SearchInternalCharges(null, ref icExt);
				foreach(ICharge ics in icExt)
				{
					inex.SelectedCharges.Add(ics);
				}
			}

			// inex has already been changed by the loop above; outex is a separate Charge copied
			// from it.
			outex = (ICharge) ServerApplication.NewComponent("Welririx.Cashiering.Charge",inex.UserInfo);
			outex.CopyFrom(inex);
			return res;
		}

		/// <summary>
		/// Only the parent-to-child key map and the result are reset; baaEXC keeps its state.
		/// </summary>
		public Result Clear()
		{
			res =Result.Success;
			this.htAccountsAndChildren.Clear();
			return res;
		}
	}
}
