/*
 * Builds and shows a receipt for a register transaction in a modal window. An InitView overload
 * loads the transaction by key through the component list and stores the transaction type and the
 * return-to-register flag in applet state. It then opens the window at PageUrl. When the page
 * loads, InitialLoad rewrites the transaction's payment distributions according to the stored
 * type: a payment receipt merges distributions per charge and appends summary and tender rows,
 * while a void receipt rebuilds them from the drawer transactions. The rewritten list becomes a
 * sorted table for the charges grid, and the charges, totals, tenders, change and footer are also
 * laid out as absolutely positioned labels; SetDefaultValues must first have registered the
 * components and defaults these steps read.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Cashiering;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Billing;

namespace Welririx.Cashiering
{
    /// <summary>
    /// No method keeps the transaction in a field; each one fetches it again from CompList by
    /// m_sRegisterTransaction, so every step sees whatever the previous step left in its payment
    /// distributions.
    /// </summary>
    public class PrintReceiptApplet : InfoViewerApplet
    {

        #region Protected Properties ...

        /// <summary>
        /// InitView() passes this to OpenModalWindow, so every way of opening the receipt goes
        /// through this page path.
        /// </summary>
        protected override string PageUrl
        {
          get { return this.PagePath + "/Applets/Receipt/PrintReceipt.aspx"; }
        }

        /// <summary>
        /// The getter casts the stored state object to bool, so a value must be saved before it is
        /// read; SetDefaultValues stores false and the InitView overloads may overwrite it.
        /// </summary>
        protected bool ReturnToCashRegister
        {
            get { return (bool)this.GetStateValue(m_sReturnToCashRegister); }
            set { this.SaveStateValue(m_sReturnToCashRegister, value); }
        }
        #endregion

        #region Constructors ...
        public PrintReceiptApplet()
        {
        }
        #endregion

        #region Public Methods...

        /// <summary>
        /// Opens the receipt page in a modal window titled "Transaction Receipt" with the sizes 450
        /// and 636. The other overloads reach this method through a cast to InfoViewerApplet;
        /// because the method is virtual, that call still runs this override. A call with no
        /// arguments also binds here rather than to the params overload, since C# prefers a method
        /// applicable in its normal form over one applicable only in expanded form.
        /// </summary>
        public override Result InitView()
        {
            Result theResult = Result.Success;
            theResult = base.OpenModalWindow(PageUrl, 450, 636, "Transaction Receipt");

            return theResult;
        }

        /// <summary>
        /// Loads the transaction with the given number, then opens the receipt with the return flag
        /// cleared and the given type stored under "TranType". If the component list holds no
        /// register transaction, nothing is loaded but theResult stays Success, so the window still
        /// opens.
        /// </summary>
        public Result InitView(int RegisterTranKey,
                               CashRegTranType eRegTranType) // Without returning back to Cash Register Applet
        {
            Result theResult = Result.Success;

            IRegisterTransaction theRegisterTransaction;
            // SetDefaultValues registered the component under this ID; a null here skips the load
            // entirely.
            theRegisterTransaction = (IRegisterTransaction)this.CompList.GetByID(m_sRegisterTransaction);

            if (theRegisterTransaction != null)
            {
                // Set key data
                theRegisterTransaction.RegisterTransactionNumber = RegisterTranKey;

                // Load register transaction
                theResult = theRegisterTransaction.LoadByKey();
            }

            // Both flags are checked, so a load that reports no data opens no window even when it
            // counts as a success; the load result is returned instead.
            if (theResult.IsSuccess && !theResult.IsNoDataFound)
            {
                this.ReturnToCashRegister = false;  // DO NOT return to Cash Register Applet.
                this.SaveStateValue("TranType", eRegTranType);

                // Runs the InitView() override, which opens the modal window; InitialLoad on the
                // opened page then reads the state saved just above.
                theResult = ((InfoViewerApplet)this).InitView();
            }

            return theResult;
        }

        /// <summary>
        /// Takes loosely typed arguments: key[0] is the transaction number as a boxed Int32, key[1]
        /// an optional Boolean for ReturnToCashRegister, key[2] an optional CashRegTranType. For
        /// example, (1234, true) loads transaction 1234, sets the flag and stores CashRegister as
        /// the type. With a null or empty array nothing is loaded or stored, and the window opens
        /// with whatever state is already present.
        /// </summary>
        public Result InitView(params object[] key)
        {
            Result theResult = Result.Success;

            if ((key != null) && (key.Length > 0))
            {
                // Only a boxed int matches; a long or a string holding the same number skips the
                // load without any failing result.
                if (key[0] is Int32)
                {
                    IRegisterTransaction theRegisterTransaction;
                    // The same component ID as in the other overload; a null component again
                    // leaves theResult at Success.
                    theRegisterTransaction = (IRegisterTransaction)this.CompList.GetByID(m_sRegisterTransaction);

                    if (theRegisterTransaction != null)
                    {
                        // Set key data
                        theRegisterTransaction.RegisterTransactionNumber = (int)key[0];

                        // Load register transaction
                        theResult = theRegisterTransaction.LoadByKey();
                    }
                }

                // When key[1] is missing or not a Boolean the flag keeps its earlier value, such
                // as the false stored by SetDefaultValues.
                if ((key.Length > 1) && (key[1] != null) && (key[1] is Boolean))
                {
                    this.ReturnToCashRegister = (Boolean)key[1];
                }

                // A missing or mistyped key[2] falls back to CashRegister, for which LoadTotals
                // leaves the loaded distributions unchanged.
                if ((key.Length > 2) && (key[2] != null) && (key[2] is CashRegTranType))
                {
                    this.SaveStateValue("TranType", (CashRegTranType)key[2]);
                }
                else
                {
                    this.SaveStateValue("TranType", CashRegTranType.CashRegister);
                }
            }

            // This always runs, even when the load above failed; the load result is kept with the
            // result of opening the window.
            theResult += ((InfoViewerApplet)this).InitView();

            return theResult;
        }
        #endregion

        #region Protected Methods...

        /// <summary>
        /// Order matters here: LoadTotals rewrites the transaction's payment distributions first,
        /// and the grid table is then built from the rewritten list, while the label layout reads
        /// Charges and DrawerTransactions.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            result = base.InitialLoad();
            // rt is fetched once and passed by reference; ReOrderPaymentDistributionForGrid only
            // reads it.
            IRegisterTransaction rt = (IRegisterTransaction)this.CompList.GetByID(m_sRegisterTransaction);
            result += this.LoadTotals();
            this.ReOrderPaymentDistributionForGrid(ref rt);
            // The grid and label steps return nothing, so only the base load and LoadTotals
            // contribute to the returned result.
            this.LoadPageContent();

            return result;
        }

        /// <summary>
        /// Orders the payment distributions for display in the charges grid.
        /// </summary>
        /// <param name="aRegTran"></param>
        private void ReOrderPaymentDistributionForGrid(ref IRegisterTransaction aRegTran)
        {
            //Changed to get the pmt Distribution collection from the Register Tran.
            // foreach record that is not Received and Total Payment and Change Tender add
            // gcRecord,gcDistNo,gcStatus,gcDistAmount,gridColumn1(sort is reseted based on initial dist key)
            System.Data.DataTable dt = new System.Data.DataTable("GRIDDATATABLE");
            // The table has one string or decimal column per grid field plus gridColumn1, an
            // integer sort key; gcBlankCol is created without a type and is not filled below.
            System.Data.DataColumn gcRecord = new System.Data.DataColumn("gcRecord", typeof(System.String));
            System.Data.DataColumn gcDistNo = new System.Data.DataColumn("gcDistNo", typeof(System.String));
            System.Data.DataColumn gcDistDetail = new System.Data.DataColumn("gcDistDetail", typeof(System.String));
            System.Data.DataColumn gcStatus = new System.Data.DataColumn("gcStatus", typeof(System.String));
            System.Data.DataColumn gcCard = new System.Data.DataColumn("gcCard", typeof(System.String));
            System.Data.DataColumn gcTotalDue = new System.Data.DataColumn("gcTotalDue", typeof(System.Decimal));
            System.Data.DataColumn gcDistAmount = new System.Data.DataColumn("gcDistAmount", typeof(System.Decimal));
            System.Data.DataColumn gcBlankCol = new System.Data.DataColumn("gcBlankCol");
            System.Data.DataColumn gridColumn1 = new System.Data.DataColumn("gridColumn1", typeof(System.Int32));

            dt.Columns.Add(gcRecord);
            dt.Columns.Add(gcDistNo);
            dt.Columns.Add(gcDistDetail);
            dt.Columns.Add(gcStatus);
            dt.Columns.Add(gcCard);
            dt.Columns.Add(gcTotalDue);
            dt.Columns.Add(gcDistAmount);
            dt.Columns.Add(gcBlankCol);
            dt.Columns.Add(gridColumn1);
            // Sort keys are handed out so that ordering by gridColumn1 lists the charge rows from
            // 0 upward, then Sub-Total 1000, Tax 1001, Overpayment 1002, Total 1003, the Received
            // tenders from 1004 upward, and last Total Payment 100100 and Change 100101. Charge
            // rows stay ahead of the summary rows while there are at most 1000 of them.
            int receivedSortOrder = 1004;
            int chargeSortOrder = 0;
            foreach (IPaymentDistribution aPmtDist in aRegTran.PaymentDistributions)
            {
                // Every distribution gets a row object, but only rows that reach one of the
                // Rows.Add calls end up in the table.
                DataRow dr = dt.NewRow();
                // The record column shows the charge's account number, or the application number
                // when the account number is the empty string.
                dr["gcRecord"] = ((aPmtDist.Charge.InternalCharge.Account.Number != "") ? aPmtDist.Charge.InternalCharge.Account.Number : aPmtDist.Charge.InternalCharge.Application.ApplicationNumber);
                dr["gcDistNo"] = aPmtDist.Charge.ChargeSetup.ChargeType;
                dr["gcDistDetail"] = aPmtDist.Charge.ChargeDetails;
                // Enum.GetName turns the status into its member name, for example "Void".
                dr["gcStatus"] = System.Enum.GetName(typeof(TransactionStatus), aPmtDist.Status);
                // Only the last four characters are shown, so "123456789" becomes "6789"; a
                // shorter card number leaves the cell as DBNull.
                if (aPmtDist.DrawerTransaction.CardNumber.Length > 3)
                    dr["gcCard"] = aPmtDist.DrawerTransaction.CardNumber.Substring(aPmtDist.DrawerTransaction.CardNumber.Length - 4, 4);
                dr["gcTotalDue"] = aPmtDist.Charge.Subtotal;
                dr["gcDistAmount"] = aPmtDist.Charge.PaymentAmount;
                //To Check for tenders Subtotal and tax , into the correctt Order in the -->grid
                if (aPmtDist.Charge.ChargeDetails.StartsWith("Sub-Total") ||
                   aPmtDist.Charge.ChargeDetails.StartsWith("Tax") ||
                   aPmtDist.Charge.ChargeDetails.StartsWith("Overpayment") ||
                   aPmtDist.Charge.ChargeDetails.StartsWith("Total") ||
                   aPmtDist.Charge.ChargeDetails.StartsWith("Total Payment") ||
                   aPmtDist.Charge.ChargeDetails.StartsWith("Change"))
                {
                    // The StartsWith test admits more text than the switch matches exactly;
                    // details such as "Tax 5%" pass the test but hit no case, so no row is added
                    // for them and continue skips the charge numbering as well.
                    switch (aPmtDist.Charge.ChargeDetails)
                    {
                        case "Sub-Total":
                            dr["gridColumn1"] = 1000;
                            dt.Rows.Add(dr);
                            break;
                        case "Tax":
                            dr["gridColumn1"] = 1001;
                            dt.Rows.Add(dr);
                            break;
                        case "Overpayment":
                            dr["gridColumn1"] = 1002;
                            dt.Rows.Add(dr);
                            break;
                        case "Total":
                            dr["gridColumn1"] = 1003;
                            dt.Rows.Add(dr);
                            break;
                        case "Total Payment":
                            dr["gridColumn1"] = 100100;
                            dt.Rows.Add(dr);
                            break;
                        case "Change":
                            dr["gridColumn1"] = 100101;
                            dt.Rows.Add(dr);
                            break;
                    }
                    continue;
                }
                //Remaining tenders in the regtran are added to grid with sort reset basedon the initial dist key
                if (aPmtDist.Charge.ChargeDetails.StartsWith("Received"))
                {
                    // Post-increment: the first Received row gets 1004, the next 1005, keeping
                    // tenders in collection order right after Total.
                    dr["gridColumn1"] = receivedSortOrder++;
                    dt.Rows.Add(dr);
                }
                else
                {
                    // Every other row, including the original charge distributions, is numbered
                    // from 0 in collection order.
                    dr["gridColumn1"] = chargeSortOrder++;
                    dt.Rows.Add(dr);
                }
            }
            //Sets the GridDataAttribute name to GRIDDATATABLE if not update GridDataAttribute as well.
            PrintReceipt receiptPage = (PrintReceipt)this.VContext.Page;
            // The grid is looked up on the page by its control ID; if it is not found, the table
            // is built but not shown.
            Welririx.UI.Web.Controls.Grid grd = receiptPage.FindControl("gdCharges") as Welririx.UI.Web.Controls.Grid;
            if (grd != null)
            {
                // The table rows are in collection order; gridColumn1 carries the display order
                // worked out above.
                grd.AddData(dt, false);
            }
        }

        /// <summary>
        /// After a successful base call, rebuilds the component list so that it holds the register
        /// group setup and the register transaction under the IDs every other method looks up, and
        /// resets the return flag so the ReturnToCashRegister getter has a bool to cast. If the
        /// base call fails, none of this happens and the failing result is returned.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result theResult = Result.Success;

            theResult = base.SetDefaultValues();

            if (theResult.IsSuccess)
            {
                // Clear all references to business components
                if (this.CompList != null)
                {
                    this.CompList.Clear();
                }

                // Add all references to business components
                this.CompList.Add("Welririx.Cashiering.RegisterGroupSetup",
                    m_sRegisterGroupSetup);
                // m_sRegisterTransaction is the ID that InitView, InitialLoad and the private
                // helpers pass to GetByID.
                this.CompList.Add("Welririx.Cashiering.RegisterTransaction",
                    m_sRegisterTransaction);

                this.ReturnToCashRegister = false;  // By default, do not return to Cash Register Applet
            }

            return theResult;
        }

        /// <summary>
        /// Removes state values that are only used in this applet
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // Call base class cleanup.
            base.CleanUpStateSettings();

            // Remove statevariables from memory.
            this.ClearStateValue(m_sRegisterGroupSetup);
            // Besides the two component IDs, the return flag and the transaction type are removed,
            // so a later receipt does not read them.
            this.ClearStateValue(m_sRegisterTransaction);
            this.ClearStateValue(m_sReturnToCashRegister);
            // "TranType" is a literal repeated in both InitView overloads and in LoadTotals; all
            // spellings must stay identical.
            this.ClearStateValue("TranType");

        }

        /// <summary>
        /// Closes the modal view through CloseModalView and hands back its result;
        /// ReturnToCashRegister is not read here.
        /// </summary>
        public Result OnReceiptClose()
        {
            Result returnResult = Result.Success;

            returnResult = this.CloseModalView(true, 1);

            return returnResult;
        }
        #endregion

        #region Private Methods...

        /// <summary>
        /// Chooses how the distributions are rewritten from the stored "TranType". Nothing happens
        /// when no type is stored, when the transaction is missing, or for CashRegister. Void
        /// rebuilds them as a void receipt, and every other type first merges distributions per
        /// charge and then appends the pay-receipt summary rows.
        /// </summary>
        private Result LoadTotals()
        {
            Result theResult = Result.Success;

            // retrieve the loaded regTran
            IRegisterTransaction theRegTran = (IRegisterTransaction)this.CompList.GetByID(m_sRegisterTransaction);

            #region Determine page display

            if (this.GetStateValue("TranType") != null)
            {
                // The stored object is cast back to CashRegTranType, so only that enum type may be
                // saved under "TranType".
                CashRegTranType eTranType = (CashRegTranType)this.GetStateValue("TranType");

                if (theRegTran != null && eTranType != CashRegTranType.CashRegister)
                {
                    // The merge runs before PrintPayReceipt because that method adds Charge.Tax
                    // once per distribution; without the merge, a charge split over two
                    // distributions would have its tax counted twice.
                    if (eTranType != CashRegTranType.Void)
                    {
                        // Need to combine distributions with the same external charge
                        theResult += this.CombineDistributionsWithSameExternalCharge();

                        // Print Pay Receipt
                        theResult += this.PrintPayReceipt();
                    }
                    else if (eTranType == CashRegTranType.Void)
                    {
                        // Print Void Receipt
                        theResult = this.PrintVoidReceipt();
                    }
                }
            }
            #endregion

            return theResult;

        }

        /// <summary>
        /// Call when printing a payment receipt.  Data is read off the register transaction object.
        /// </summary>
        /// <returns></returns>
        private Result PrintPayReceipt()
        {
            // Works in three stages on the same transaction: it totals the loaded distributions,
            // removes the overpayment distribution, and then appends new distributions for
            // Sub-Total, Tax, Overpayment, Total, one Received row per non-cash-out drawer
            // transaction, Total Payment and Change. Each new distribution is added only when
            // NewComponent returns one, and every Add result is combined into the returned result.
            Result theResult = Result.Success;

            // Track total change.
            decimal dTotalPaidChange = new decimal(0);

            // Track total amount paid.
            decimal dTotalPaid = new decimal(0);

            // Track total tax.
            decimal dTotalTax = new decimal(0);

            // Track total subtotal
            decimal dTotalSubTotal = new decimal(0);

            // Track total total.
            decimal dTotalGrand = new decimal(0);

            // Track total due.
            decimal dTotalDue = new decimal(0);

            // Track total payment.
            decimal dTotalPayment = new decimal(0);

            // Track overpayment
            decimal dOverPayment = new decimal(0);

            // New rows take keys above the largest key present before the overpayment row is
            // removed, so they never reuse a key still in the list. With a largest key of 7,
            // Sub-Total gets 8, Tax 9, Overpayment 10, Total 11 and the tender rows 12 onward.
            int iMaxDistKey = 0;
            int iOverpaymentDistKey = 0;
            IRegisterTransaction theRegTran = (IRegisterTransaction)this.CompList.GetByID(m_sRegisterTransaction);

            // Get the max distribution key.
            iMaxDistKey = this.GetMaxDistributionKey();

            // Each distribution's charge is loaded before its amounts are read; Payment
            // distributions also load their charge setup, whose ChargeType picks the branch below.
            foreach (IPaymentDistribution aPmtDist in theRegTran.PaymentDistributions)
            {
                // Load the charge for this pmt dist.
                ((IReadOnlyComponent)aPmtDist.Charge).Load();

                // Only Payment distributions add to the payment and subtotal sums and to the
                // overpayment, but tax is added for every distribution.
                if (aPmtDist.TransactionType == CashieringTransactionType.Payment)
                {
                    ((IReadOnlyComponent)aPmtDist.Charge.ChargeSetup).Load();

                    // Overpayment = payment - total due
                    if (aPmtDist.Charge.PaymentAmount > aPmtDist.Charge.Total)
                    {
                        // For example, a PaymentAmount of 120 against a Total of 110 adds 10;
                        // payments at or below the total add nothing.
                        dOverPayment += (aPmtDist.Charge.PaymentAmount - aPmtDist.Charge.Total);
                    }

                    // Hidden control type is a CDR or ESCROW
                    if (aPmtDist.Charge.ChargeSetup.ChargeType.StartsWith("CDR") ||
                        aPmtDist.Charge.ChargeSetup.ChargeType.StartsWith("Escrow"))
                    {
                        // For CDR and Escrow charge types the payment is counted as it stands.
                        dTotalPayment += aPmtDist.Charge.PaymentAmount;
                        dTotalSubTotal += aPmtDist.Charge.Subtotal;
                    }
                    else
                    {
                        // For other charges, the difference between Total and Subtotal is taken
                        // off the payment and written back to the charge. For example, Total 110,
                        // Subtotal 100 and PaymentAmount 110 give a difference of 10, a stored
                        // PaymentAmount of 100, and 100 added to dTotalPayment.
                        decimal diffTotalSubTotal = aPmtDist.Charge.Total - aPmtDist.Charge.Subtotal;

                        aPmtDist.Charge.PaymentAmount = aPmtDist.Charge.PaymentAmount - diffTotalSubTotal;
                        dTotalPayment += aPmtDist.Charge.PaymentAmount;
                        dTotalSubTotal += aPmtDist.Charge.Subtotal;
                    }
                }

                // Tax is taken from every distribution's charge, whatever its transaction type.
                dTotalTax += aPmtDist.Charge.Tax;

                // Recomputed on every pass, so only the values after the last distribution matter:
                // the grand total is tax plus payments, and the total due is tax plus subtotals.
                dTotalGrand = (dTotalTax + dTotalPayment);
                dTotalDue = (dTotalTax + dTotalSubTotal);

                // Find the Overpayment Distribution.
                if (aPmtDist.TransactionType == CashieringTransactionType.OverPayment)
                {
                    // If several OverPayment distributions exist, the last one's key wins, and
                    // only that one is removed.
                    iOverpaymentDistKey = aPmtDist.DistributionKey;
                }
            }

            // Remove Overpayment Distribution from IRegisterTransaction object.
            if (iOverpaymentDistKey > 0)
            {
                // A key of 0 means none was found; the removal result replaces theResult rather
                // than adding to it, and theResult is still Success at this point.
                theResult = theRegTran.PaymentDistributions.RemoveByKey(iOverpaymentDistKey);
            }

            // New PaymentDistribution is SubTotal
            {
                // The Sub-Total row carries the adjusted payment sum as its amount and the
                // subtotal sum as Subtotal, which the grid shows in gcDistAmount and gcTotalDue.
                IPaymentDistribution newPmtDist = (IPaymentDistribution)this.NewComponent("Welririx.Cashiering.PaymentDistribution", CurrentUser);
                if (newPmtDist != null)
                {
                    string stringSubTotal = "";
                    this.LoadLocalString(ref stringSubTotal, "SubTotal");

                    newPmtDist.Charge.ChargeDetails = stringSubTotal;
                    newPmtDist.Charge.PaymentAmount = dTotalPayment;

                    // Keys come from a pre-increment of the running maximum, so each added row
                    // takes the next unused number in the order it is added.
                    newPmtDist.DistributionKey = ++iMaxDistKey;

                    newPmtDist.Charge.Subtotal = (dTotalSubTotal);

                    theResult += theRegTran.PaymentDistributions.Add(newPmtDist);
                }

                // New PaymentDistribution Tax
                {
                    IPaymentDistribution aNewPmtDist = (IPaymentDistribution)this.NewComponent("Welririx.Cashiering.PaymentDistribution", CurrentUser);
                    {
                        if (aNewPmtDist != null)
                        {
                            string stringTax = "";
                            this.LoadLocalString(ref stringTax, "Tax");
                            aNewPmtDist.Charge.ChargeDetails = stringTax;

                            // Tax shows the same sum in both the amount and the Subtotal field.
                            aNewPmtDist.Charge.PaymentAmount = dTotalTax;
                            aNewPmtDist.Charge.Subtotal = dTotalTax;
                            aNewPmtDist.DistributionKey = ++iMaxDistKey;

                            theResult += theRegTran.PaymentDistributions.Add(aNewPmtDist);
                        }
                        // New PaymentDistribution Overpayment
                        {
                            aNewPmtDist = (IPaymentDistribution)this.NewComponent("Welririx.Cashiering.PaymentDistribution", CurrentUser);
                            if (aNewPmtDist != null)
                            {
                                string stringOverpayment = "";
                                this.LoadLocalString(ref stringOverpayment, "Overpayment");
                                aNewPmtDist.Charge.ChargeDetails = stringOverpayment;
                                // Overpayment has a Subtotal of 0, so it shows an amount but no
                                // due value.
                                aNewPmtDist.Charge.PaymentAmount = dOverPayment;
                                aNewPmtDist.Charge.Subtotal = 0;
                                aNewPmtDist.DistributionKey = ++iMaxDistKey;

                                theResult += theRegTran.PaymentDistributions.Add(aNewPmtDist);
                            }
                        }
                        // New PaymentDistribution Total
                        {
                            IPaymentDistribution totalPmtDist = (IPaymentDistribution)this.NewComponent("Welririx.Cashiering.PaymentDistribution", CurrentUser);
                            {
                                if (totalPmtDist != null)
                                {
                                    string stringTotal = "";
                                    this.LoadLocalString(ref stringTotal, "Total");
                                    totalPmtDist.Charge.ChargeDetails = stringTotal;
                                    // The Total row's amount is tax plus payments and its due
                                    // value is tax plus subtotals, both from the loop above.
                                    totalPmtDist.Charge.PaymentAmount = dTotalGrand;
                                    totalPmtDist.Charge.Subtotal = dTotalDue;
                                    totalPmtDist.DistributionKey = ++iMaxDistKey;

                                    theResult += theRegTran.PaymentDistributions.Add(totalPmtDist);
                                }

                                //Receipts to print
                                foreach (IDrawerTransaction aDrawTran in theRegTran.DrawerTransactions)
                                {
                                    // Rows default to Active status; only a new-card tender can
                                    // change it.
                                    TransactionStatus status = TransactionStatus.Active;

                                    // Cash out is counted as change, not printed as a tender.
                                    if (aDrawTran.TransactionType == CashDrawerTranType.CashOut)
                                    {
                                        dTotalPaidChange += aDrawTran.TransactionAmount;
                                    }
                                    else
                                    {
                                        // Card payments carry the status of their distribution.
                                        if (aDrawTran.Tender == CashDrawerTender.NewCard)
                                        {
                                            if (aDrawTran.PaymentDistributions.Count > 0)
                                            {
                                                // Only the first distribution of the drawer
                                                // transaction decides, and only Void or Pending are
                                                // copied; any other status leaves Active.
                                                IPaymentDistribution pmtDist = aDrawTran.PaymentDistributions[0] as IPaymentDistribution;

                                                if (pmtDist != null)
                                                {
                                                    if (pmtDist.Status == TransactionStatus.Void
                                                        || pmtDist.Status == TransactionStatus.Pending)
                                                    {
                                                        status = pmtDist.Status;
                                                    }
                                                }
                                            }
                                        }

                                        IPaymentDistribution pmtDistInner = (IPaymentDistribution)this.NewComponent("Welririx.Cashiering.PaymentDistribution", CurrentUser);
                                        if (pmtDistInner != null)
                                        {
                                            // Variables required for formatting the receipt information
                                            string prefixTransIndicator = "";
                                            string payTenderLabels = "";

                                            // Row text starts with the text loaded for "Received"
                                            // and a space; the tender is then appended by name,
                                            // since adding an enum to a string uses its ToString.
                                            // A check numbered 1234 gives that prefix followed by
                                            // "Check #1234". Rows whose text starts with
                                            // "Received" are sorted as tenders by
                                            // ReOrderPaymentDistributionForGrid.
                                            this.LoadLocalString(ref prefixTransIndicator, "Received");
                                            prefixTransIndicator += " ";
                                            pmtDistInner.Charge.ChargeDetails = prefixTransIndicator;

                                            //Added as part of Rel 8.2 ePayment Receipt layout change.
                                            pmtDistInner.Status = status;
                                            if (aDrawTran.Tender == CashDrawerTender.Check)
                                            {
                                                pmtDistInner.Charge.ChargeDetails += aDrawTran.Tender;
                                                pmtDistInner.Charge.ChargeDetails += " #";
                                                pmtDistInner.Charge.ChargeDetails += aDrawTran.CheckNumber;
                                            }
                                            else if (aDrawTran.Tender
                                                == CashDrawerTender.NewCard
                                                || aDrawTran.Tender == CashDrawerTender.SavedCard)
                                            {
                                                pmtDistInner.Charge.ChargeDetails += aDrawTran.Tender;
                                                pmtDistInner.Charge.ChargeDetails += " #";
                                                // Card tenders show only the last four characters of
                                                // the card number after " #".
                                                pmtDistInner.Charge.ChargeDetails += aDrawTran.CardNumber.Substring(aDrawTran.CardNumber.Length - 4, 4);
                                            }
                                            else if (aDrawTran.Tender == CashDrawerTender.Escrow)
                                            {
                                                // Escrow rows insert the text loaded for "From" and
                                                // a space before the tender name, then end with the
                                                // escrow account number.
                                                this.LoadLocalString(ref payTenderLabels, "From");
                                                payTenderLabels += " ";
                                                pmtDistInner.Charge.ChargeDetails += payTenderLabels;
                                                pmtDistInner.Charge.ChargeDetails += aDrawTran.Tender;
                                                pmtDistInner.Charge.ChargeDetails += " #";
                                                pmtDistInner.Charge.ChargeDetails += aDrawTran.EscrowAccount.AccountNumber;
                                            }
                                            else
                                            {
                                                pmtDistInner.Charge.ChargeDetails += aDrawTran.Tender;
                                            }
                                            // The amount is the drawer amount as tendered;
                                            // dTotalPaid sums the same amounts for the Total
                                            // Payment row.
                                            pmtDistInner.Charge.PaymentAmount = aDrawTran.TransactionAmount;
                                            pmtDistInner.DistributionKey = ++iMaxDistKey;

                                            dTotalPaid += aDrawTran.TransactionAmount;

                                            // Add it.

                                            theResult += theRegTran.PaymentDistributions.Add(pmtDistInner);
                                        }
                                    }
                                }
                                // New PaymentDistribution Balance
                                {
                                    IPaymentDistribution totalPaymentPmtDist = (IPaymentDistribution)this.NewComponent("Welririx.Cashiering.PaymentDistribution", CurrentUser);
                                    {
                                        if (totalPaymentPmtDist != null)
                                        {
                                            string stringTotalPayment = "";
                                            this.LoadLocalString(ref stringTotalPayment, "TotalPayment");
                                            totalPaymentPmtDist.Charge.ChargeDetails = stringTotalPayment;
                                            // Total Payment shows the sum of all Received rows
                                            // before any change is given back.
                                            totalPaymentPmtDist.Charge.PaymentAmount = dTotalPaid;
                                            totalPaymentPmtDist.DistributionKey = ++iMaxDistKey;

                                            theResult += theRegTran.PaymentDistributions.Add(totalPaymentPmtDist);
                                        }
                                        // New PaymentDistribution Change
                                        {
                                            IPaymentDistribution changePmtDist = (IPaymentDistribution)this.NewComponent("Welririx.Cashiering.PaymentDistribution", CurrentUser);

                                            if (changePmtDist != null)
                                            {
                                                string stringChange = "";
                                                this.LoadLocalString(ref stringChange, "Change");
                                                changePmtDist.Charge.ChargeDetails = stringChange;
                                                // Cash-out amounts are summed as stored and negated,
                                                // so a cash out stored as 5.00 appears as -5.00 in
                                                // the Change row.
                                                changePmtDist.Charge.PaymentAmount = dTotalPaidChange * -1.0m;
                                                changePmtDist.DistributionKey = ++iMaxDistKey;

                                                theResult += theRegTran.PaymentDistributions.Add(changePmtDist);
                                            }
                                            // The method's only return sits inside the nested
                                            // blocks, after the Change row has been added.
                                            return theResult;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        //Call when printing a void receipt.  Data is copied from the original receipt
        //distributions and the current register transaction to implement the void.
        private Result PrintVoidReceipt()
        {
            // Discards the loaded distributions and lists each drawer transaction that is not a
            // cash out. Void ones start with the text loaded for "Voided" and the rest with the
            // text for "Received", followed by the same tender text as the pay receipt. No summary
            // rows are added, so the grid sorts every row by its text as either a charge or a
            // tender.
            Result theResult = Result.Success;

            // retrieve the article that has already been loaded to regTran
            IRegisterTransaction theRegTran = (IRegisterTransaction)this.CompList.GetByID(m_sRegisterTransaction);

            //Clear out the original paymentDistributions
            IComponentCollection paymentDistributions = theRegTran.PaymentDistributions;
            // A void receipt keeps no charge rows; only the tender rows built below remain.
            paymentDistributions.Clear();

            foreach (IDrawerTransaction aDrawTran in theRegTran.DrawerTransactions)
            {
                // Only want the actual payment, not refunds.
                if (aDrawTran.TransactionType != CashDrawerTranType.CashOut)
                {
                    // Copy data into a new item.
                    IPaymentDistribution newPmtDist = (IPaymentDistribution)this.NewComponent("Welririx.Cashiering.PaymentDistribution", CurrentUser);
                    if (newPmtDist != null)
                    {
                        //Variables required to be used for formatting the reciept information
                        string prefixTransIndicator = "";
                        string payTenderLabels = "";

                        //Added as part of Rel 8.2 ePayment Receipt layout change.
                        if (aDrawTran.TransactionType == CashDrawerTranType.Void)
                        {
                            this.LoadLocalString(ref prefixTransIndicator, "Voided");
                            prefixTransIndicator += " ";
                            newPmtDist.Charge.ChargeDetails = prefixTransIndicator;
                        }
                        else
                        {
                            this.LoadLocalString(ref prefixTransIndicator, "Received");
                            prefixTransIndicator += " ";
                            newPmtDist.Charge.ChargeDetails = prefixTransIndicator;
                        }
                        if (aDrawTran.Tender == CashDrawerTender.Check)
                        {
                            newPmtDist.Charge.ChargeDetails += aDrawTran.Tender;
                            newPmtDist.Charge.ChargeDetails += " #";
                            newPmtDist.Charge.ChargeDetails += aDrawTran.CheckNumber;
                        }
                        else if (aDrawTran.Tender == CashDrawerTender.NewCard
                            || aDrawTran.Tender == CashDrawerTender.SavedCard)
                        {
                            newPmtDist.Charge.ChargeDetails += aDrawTran.Tender;
                            newPmtDist.Charge.ChargeDetails += " #";
                            // Card numbers that are null or four characters or shorter are
                            // appended whole; longer ones show only the last four, so "123456789"
                            // prints as "6789".
                            newPmtDist.Charge.ChargeDetails += (aDrawTran.CardNumber != null && aDrawTran.CardNumber.Length > 4)
                                ? aDrawTran.CardNumber.Substring(aDrawTran.CardNumber.Length - 4, 4)
                                : aDrawTran.CardNumber;
                        }
                        else if (aDrawTran.Tender == CashDrawerTender.Escrow)
                        {
                            this.LoadLocalString(ref payTenderLabels, "From");
                            payTenderLabels += " ";

                            newPmtDist.Charge.ChargeDetails += payTenderLabels;
                            newPmtDist.Charge.ChargeDetails += aDrawTran.Tender;
                            newPmtDist.Charge.ChargeDetails += " #";
                            newPmtDist.Charge.ChargeDetails += aDrawTran.EscrowAccount.AccountNumber;
                        }
                        else
                        {
                            newPmtDist.Charge.ChargeDetails += aDrawTran.Tender;
                        }

                        newPmtDist.Charge.PaymentAmount = aDrawTran.TransactionAmount;
                        // Because the collection was cleared above, each key is one more than the
                        // rows already added, giving 1, 2, 3 and so on in drawer order as long as
                        // each Add succeeds.
                        newPmtDist.DistributionKey = theRegTran.PaymentDistributions.Count + 1;
                        theResult += theRegTran.PaymentDistributions.Add(newPmtDist);
                    }
                }
            }

            return theResult;
        }

        /// <summary>
        /// Returns the largest DistributionKey among the transaction's distributions; the result is
        /// 0 when the transaction is missing, the list is empty, or every key is 0 or below.
        /// </summary>
        private int GetMaxDistributionKey()
        {
            int iMaxKey = 0;

            IRegisterTransaction theRegTran = (IRegisterTransaction)this.CompList.GetByID(m_sRegisterTransaction);

            if (theRegTran != null)
            {
                foreach (IPaymentDistribution aPmtDist in theRegTran.PaymentDistributions)
                {
                    if (aPmtDist.DistributionKey > iMaxKey)
                    {
                        iMaxKey = aPmtDist.DistributionKey;
                    }
                }
            }

            return iMaxKey;
        }

        /// <summary>
        /// Merges distributions that point at the same charge key into one. Each distribution is
        /// copied into a new component and filed in a temporary list under its ChargeKey text. The
        /// first copy for a key is kept and later ones only add their DistributionAmount to it, so
        /// distributions of 30 and 20 on charge 42 become one of 50 whose other fields come from
        /// the first. The transaction's list is then cleared and refilled from the temporary list
        /// in that list's enumeration order.
        /// </summary>
        private Result CombineDistributionsWithSameExternalCharge()
        {
            Result theResult = Result.Success;

            IRegisterTransaction theRegTran = (IRegisterTransaction)this.CompList.GetByID(m_sRegisterTransaction);

            if (theRegTran != null)
            {
                ComponentList tempList = new ComponentList();

                if (tempList != null)
                {
                    IPaymentDistribution tempPmtDist;
                    IComponent tempListPmtDist;

                    foreach (IPaymentDistribution aPmtDist in theRegTran.PaymentDistributions)
                    {
                        tempPmtDist = (IPaymentDistribution)this.NewComponent("Welririx.Cashiering.PaymentDistribution");

                        if (tempPmtDist != null)
                        {
                            // The copy, not the transaction's own distribution, is what ends up
                            // back in the list; its charge is copied separately after the
                            // distribution.
                            theResult += tempPmtDist.CopyFrom(aPmtDist, true);

                            tempPmtDist.Charge.CopyFrom(aPmtDist.Charge);

                            // A null from GetByID means this charge key has not been seen yet.
                            tempListPmtDist = tempList.GetByID(tempPmtDist.Charge.ChargeKey.ToString());

                            if (tempListPmtDist == null)
                            {
                                tempList.Add(tempPmtDist, tempPmtDist.Charge.ChargeKey.ToString());
                            }
                            else
                            {
                                tempPmtDist = tempListPmtDist as IPaymentDistribution;

                                tempPmtDist.DistributionAmount += aPmtDist.DistributionAmount;
                            }
                        }
                    }

                    // Clearing waits until every original has been copied, since the loop above
                    // reads the list being replaced.
                    theResult += theRegTran.PaymentDistributions.Clear();

                    IPaymentDistribution combinedPmtDist;
                    System.Collections.DictionaryEntry aDE;

                    foreach (object listMember in tempList)
                    {
                        combinedPmtDist = (IPaymentDistribution)this.NewComponent("Welririx.Cashiering.PaymentDistribution");

                        if (combinedPmtDist != null)
                        {
                            // The temporary list enumerates as DictionaryEntry pairs, and the
                            // stored copy is the Value.
                            aDE = (System.Collections.DictionaryEntry)listMember;
                            combinedPmtDist = (IPaymentDistribution)aDE.Value;

                            if (combinedPmtDist != null)
                            {
                                theRegTran.PaymentDistributions.Add(combinedPmtDist);
                            }
                        }
                    }
                }
            }

            return theResult;
        }
        //The following are private methods that were previously part of the generated applet code
        private void LoadPageContent()
        {
            //Get the transaction.
            IRegisterTransaction transaction = (IRegisterTransaction)this.CompList.GetByID(m_sRegisterTransaction);

            // Lays the receipt out as labels inside grpMainPage, one row per m_iRowSpacing pixels:
            // row n sits at 64 + 16 × (n − 1), so row 1 is at 64 and row 2 at 80. iLinesDisplayed
            // is read and then incremented each time a row top is computed, and label IDs use the
            // incremented value, which keeps them unique. Nothing is drawn if the transaction or
            // the group box is missing.
            if (transaction != null)
            {
                //Get the groupbox to put the controls in.
                Welririx.UI.Web.Controls.GroupBox grpMainPage = (Welririx.UI.Web.Controls.GroupBox)this.FindControl("grpMainPage");

                if (grpMainPage != null)
                {
                    //This will manage the vertical offset.
                    int iLinesDisplayed = 1;

                    //Keep track of the sub-total, tax, and total.
                    decimal dTotalSubTotal = new decimal(0);
                    decimal dTotalTax = new decimal(0);
                    decimal dTotalTotal = new decimal(0);

                    // Add all the charge from the register transaction
                    // Charge ID
                    // Charge Detail
                    // Quantity / Unit Price
                    // Total Amount

                    int iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));

                    foreach (ICharge charge in transaction.Charges)
                    {
                        Welririx.UI.Web.Controls.Label newLabel = this.CreateLabel(
                            charge.ChargeID,
                            "lblChargeID_" + iLinesDisplayed.ToString(),
                            m_iFirstColOffset, iTempYOffset,
                            Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                            0,
                            300,
                            true);

                        grpMainPage.Controls.Add(newLabel);

                        // Each charge uses three rows: its ID, its details, then the optional
                        // quantity line sharing a row with the charge total; for the first charge
                        // these rows are at 64, 80 and 96.
                        iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));

                        newLabel = this.CreateLabel(
                            charge.ChargeDetails,
                            "lblChargeDetail_" + iLinesDisplayed.ToString(),
                            m_iFirstColOffset + 10,
                            iTempYOffset,
                            Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                            2,
                            100,
                            false);

                        grpMainPage.Controls.Add(newLabel);

                        iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));

                        // Quantity text reads like "3 @ 2.50" and appears only for quantities
                        // above 1; the total goes on the same row either way.
                        if (charge.Quantity > 1)
                        {
                            newLabel = this.CreateLabel(
                                charge.Quantity.ToString() + " @ " + charge.UnitPrice.ToString(),
                                "lblChargeQuantity_" + iLinesDisplayed.ToString(),
                            m_iFirstColOffset + 10,
                            iTempYOffset,
                            Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                            0,
                            300,
                            true);

                            grpMainPage.Controls.Add(newLabel);
                        }

                        newLabel = this.CreateLabel(
                            charge.Total.ToString(),
                            "lblChargeAmount_" + iLinesDisplayed.ToString(),
                            m_iSecondColOffset,
                            iTempYOffset,
                            Welririx.UI.Web.Controls.EditBox.TextFormats.Decimal,
                            2,
                            100,
                            false);

                        grpMainPage.Controls.Add(newLabel);

                        iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));

                        // Subtotal and tax are summed from the charges themselves, not from the
                        // payment distributions rewritten by LoadTotals.
                        dTotalSubTotal += charge.Subtotal;
                        dTotalTax += charge.Tax;
                    }

                    // Three rows are skipped, and the top computed at the end of the last charge
                    // is discarded. After one charge the counter goes from 5 to 8, so Subtotal
                    // sits at 64 + 16 × 7 = 176.
                    iLinesDisplayed += 3;

                    //Display the subtotal.
                    iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));

                    Welririx.UI.Web.Controls.Label aLabel = this.CreateLabel(
                        "Subtotal",
                        "lblSubtotal",
                        m_iFirstColOffset,
                        iTempYOffset,
                        Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                        0,
                        100,
                        false);

                    grpMainPage.Controls.Add(aLabel);

                    aLabel = this.CreateLabel(
                        dTotalSubTotal.ToString(),
                        "lblSubtotalAmount",
                        m_iSecondColOffset,
                        iTempYOffset,
                        Welririx.UI.Web.Controls.EditBox.TextFormats.Decimal,
                        2,
                        100,
                        false);

                    grpMainPage.Controls.Add(aLabel);

                    //Display the tax.
                    iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));

                    aLabel = this.CreateLabel(
                        "Tax",
                        "lblTax",
                        m_iFirstColOffset,
                        iTempYOffset,
                        Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                        0,
                        100,
                        false);

                    grpMainPage.Controls.Add(aLabel);

                    aLabel = this.CreateLabel(
                        dTotalTax.ToString(),
                        "lblTaxAmount",
                        m_iSecondColOffset,
                        iTempYOffset,
                        Welririx.UI.Web.Controls.EditBox.TextFormats.Decimal,
                        2,
                        100,
                        false);

                    grpMainPage.Controls.Add(aLabel);

                    //Draw a line.
                    iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));

                    // The line is 290 pixels wide, starting at the first column's offset.
                    HtmlGenericControl hrLine = CreateHorizontalLine(
                        m_iFirstColOffset,
                        iTempYOffset,
                        290);

                    grpMainPage.Controls.Add(hrLine);

                    //Bump the display lines by one.
                    iTempYOffset += 10;
                    // The Total row is placed 10 pixels below the line rather than a full row
                    // down, while the counter still moves on by one so later rows keep to the row
                    // grid.
                    iLinesDisplayed++;

                    //Display the total.
                    aLabel = this.CreateLabel(
                        "Total",
                        "lblTotal",
                        m_iFirstColOffset,
                        iTempYOffset,
                        Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                        0,
                        100,
                        false);

                    grpMainPage.Controls.Add(aLabel);

                    // Total here is the charges' subtotal plus tax; its amount goes to
                    // m_iTotalChangeOffset, 200, left of the 240 used for charge amounts.
                    dTotalTotal = dTotalSubTotal + dTotalTax;

                    aLabel = this.CreateLabel(
                        dTotalTotal.ToString(),
                        "lblTotalAmount",
                        m_iTotalChangeOffset,
                        iTempYOffset,
                        Welririx.UI.Web.Controls.EditBox.TextFormats.Decimal,
                        2,
                        100,
                        false);

                    grpMainPage.Controls.Add(aLabel);

                    // Two rows are skipped before the tenders.
                    iLinesDisplayed += 2;
                    iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));

                    //Add the payments received.
                    foreach (IDrawerTransaction drawerTran in transaction.DrawerTransactions)
                    {
                        // Only drawer transactions flagged IsPayment are listed here, whereas the
                        // grid lists every drawer transaction that is not a cash out.
                        if (drawerTran.IsPayment)
                        {
                            // A check takes two rows, one for the tender with its amount and one
                            // for the check number; any other tender takes one row.
                            if (drawerTran.Tender == CashDrawerTender.Check)
                            {
                                //Write the check out.
                                aLabel = this.CreateLabel(
                                    "Received " + drawerTran.Tender.ToString(),
                                    "lblCheck_" + iLinesDisplayed.ToString(),
                                    m_iFirstColOffset,
                                    iTempYOffset,
                                    Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                                    0,
                                    100,
                                    false);

                                grpMainPage.Controls.Add(aLabel);

                                aLabel = this.CreateLabel(
                                    drawerTran.TransactionAmount.ToString(),
                                    "lblCheckAmount_" + iLinesDisplayed.ToString(),
                                    m_iSecondColOffset,
                                    iTempYOffset,
                                    Welririx.UI.Web.Controls.EditBox.TextFormats.Decimal,
                                    2,
                                    100,
                                    false);

                                grpMainPage.Controls.Add(aLabel);

                                //Write the check number out.
                                iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));

                                aLabel = this.CreateLabel(
                                    "Check # " + drawerTran.CheckNumber,
                                    "lblCheckNum_" + iLinesDisplayed.ToString(),
                                    m_iFirstColOffset,
                                    iTempYOffset,
                                    Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                                    0,
                                    100,
                                    false);

                                grpMainPage.Controls.Add(aLabel);

                                iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));
                            }
                            else
                            {
                                //Generic tender
                                aLabel = this.CreateLabel(
                                    "Recieved " + drawerTran.Tender.ToString(),
                                    "lblTender_" + iLinesDisplayed.ToString(),
                                    m_iFirstColOffset,
                                    iTempYOffset,
                                    Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                                    0,
                                    100,
                                    false);

                                grpMainPage.Controls.Add(aLabel);

                                aLabel = this.CreateLabel(
                                    drawerTran.TransactionAmount.ToString(),
                                    "lblTenderTotal_" + iLinesDisplayed.ToString(),
                                    m_iSecondColOffset,
                                    iTempYOffset,
                                    Welririx.UI.Web.Controls.EditBox.TextFormats.Decimal,
                                    2,
                                    100,
                                    false);

                                grpMainPage.Controls.Add(aLabel);

                                iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));
                            }
                        }
                    }

                    //Write the change out.
                    aLabel = this.CreateLabel(
                        "Change",
                        "lblChange",
                        m_iFirstColOffset,
                        iTempYOffset,
                        Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                        0,
                        100,
                        false);

                    grpMainPage.Controls.Add(aLabel);

                    //Calculate change.
                    dTotalSubTotal = new decimal(0);
                    // dTotalSubTotal is reused as the change sum after the subtotal label has been
                    // built; change is the sum of cash-out amounts as stored, not negated as in
                    // the grid.
                    foreach (IDrawerTransaction drawTran in transaction.DrawerTransactions)
                    {
                        if (drawTran.TransactionType == CashDrawerTranType.CashOut)
                        {
                            dTotalSubTotal += drawTran.TransactionAmount;
                        }
                    }

                    aLabel = this.CreateLabel(
                        dTotalSubTotal.ToString(),
                        "lblSubtotalChange",
                        m_iTotalChangeOffset,
                        iTempYOffset,
                        Welririx.UI.Web.Controls.EditBox.TextFormats.Decimal,
                        2,
                        100,
                        false);

                    grpMainPage.Controls.Add(aLabel);

                    // One blank row is left before the footer, whose text comes from the register
                    // group setup of the transaction's register and wraps within 120 pixels,
                    // indented 9 pixels past the first column.
                    iLinesDisplayed++;
                    iTempYOffset = m_iFirstRowTop + (m_iRowSpacing * (iLinesDisplayed++ - 1));

                    // Lastly, the footer text.
                    aLabel = this.CreateLabel(
                        transaction.CashRegister.RegisterGroupSetupKey.ReceiptFooter,
                        "lblFooter",
                        m_iFirstColOffset + 9,
                        iTempYOffset,
                        Welririx.UI.Web.Controls.EditBox.TextFormats.General,
                        0,
                        120,
                        true);

                    grpMainPage.Controls.Add(aLabel);
                }
            }
        }

        /// <summary>
        /// Builds a label placed with CSS absolute positioning at the given left and top pixels,
        /// with the given format, decimal places and pixel width; multiLine sets
        /// AllowInternalLineBreak. Control IDs must be unique within their naming container, which
        /// is why callers append the row counter.
        /// </summary>
        private Welririx.UI.Web.Controls.Label CreateLabel(string text,
                                            string ID,
                                            int leftOffset,
                                            int topOffset,
                                            Welririx.UI.Web.Controls.EditBox.TextFormats format,
                                            short decimalPlaces,
                                            int width,
                                            bool multiLine)
        {
            //Create a new label with the text.
            Welririx.UI.Web.Controls.Label aLabel = new Welririx.UI.Web.Controls.Label();

            aLabel.Text = text;

            //Position the control.
            aLabel.Style["POSITION"] = "absolute";
            aLabel.FormatType = format;
            aLabel.DecimalPlaces = decimalPlaces;
            aLabel.Width = Unit.Pixel(width);
            aLabel.Style["TOP"] = topOffset.ToString() + "px";
            aLabel.ID = ID;
            aLabel.Style["LEFT"] = leftOffset + "px";
            aLabel.AllowInternalLineBreak = multiLine;

            return aLabel;
        }

        /// <summary>
        /// Builds an hr element placed with CSS absolute positioning; its width and a SIZE of 1 are
        /// set as HTML attributes rather than as styles.
        /// </summary>
        private HtmlGenericControl CreateHorizontalLine(int leftOffset,
                                                                             int topOffset,
                                                                             int width)
        {
            //Create a new horizontal line control.
            HtmlGenericControl hrLine = new HtmlGenericControl("hr");

            hrLine.Style["TOP"] = topOffset.ToString() + "px";
            hrLine.Style["LEFT"] = leftOffset.ToString() + "px";
            hrLine.Style["POSITION"] = "absolute";
            hrLine.Attributes["width"] = width.ToString() + "px";
            hrLine.Attributes["SIZE"] = "1";

            return hrLine;
        }
        #endregion

        //The above are private methods that were previously part of the generated applet code

        #region Member Variables
        // Applet State Variables
        private const string m_sRegisterGroupSetup = "RegisterGroupSetup";
        /// <summary>
        /// Component list IDs used with GetByID; they are also passed to ClearStateValue in
        /// CleanUpStateSettings.
        /// </summary>
        private const string m_sRegisterTransaction = "RegisterTransaction";

        //Coordinate variables.
        private const int m_iFirstRowTop = 64;   //Top coordinate of first row.
        /// <summary>
        /// As used by LoadPageContent, labels start at 16, charge details and quantities at 26, and
        /// the footer at 25. Charge, subtotal, tax and tender amounts sit at 240, and the total and
        /// change amounts at 200.
        /// </summary>
        private const int m_iFirstColOffset = 16;   //Left offset of first col.
        private const int m_iSecondColOffset = 240;  //Left offset of second col.  Used for count
        private const int m_iRowSpacing = 16;   //Number of pixels between rows.
        private const int m_iTotalChangeOffset = 200;  //Left indent of second col.  Used for $ amounts..

        /// <summary>
        /// State key behind the ReturnToCashRegister property.
        /// </summary>
        private const string m_sReturnToCashRegister = "ReturnToCashRegister";

        //ASPX Control Name Constants
        private const string IDC_SUBTOTAL = "ebSubtotal";
        private const string IDC_TAX = "ebTax";
        private const string IDC_TOTAL = "ebTotal";
        private const string IDC_FOOTER = "gbFooter";
        #endregion

    }
}
