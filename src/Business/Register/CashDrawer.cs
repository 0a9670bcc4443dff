// Cash drawers: login and logout with their register logs, state and cash limit.
using System;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Cashiering
{
    /// <summary>
    /// Status snapshot handed out by CurrentState. RefreshState builds it from DrawerStatus and the
    /// start and stop times, so it can differ from the stored DrawerStatus.
    /// </summary>
    public class CashDrawerState
    {
        public CashDrawerStatus StateStatus { get; set; }
    }

    public class CashDrawer : Component, ICashDrawer
    {
        /// <summary>
        /// Cached state; null means not yet built. LoadByKey clears it, CurrentState rebuilds it on
        /// the next read, and Touch rebuilds it after each save.
        /// </summary>
        private CashDrawerState state;

        public int CashDrawerKey { get; set; }
        public ICashRegister CashRegister { get { return GetRelated<ICashRegister>("CashRegister"); } set { SetRelated("CashRegister", value); } }
        public IEmployee Cashier { get { return GetRelated<IEmployee>("Cashier"); } set { SetRelated("Cashier", value); } }
        /// <summary>
        /// Stored status. Login stores LoggedIn and LogOut stores Available.
        /// </summary>
        public CashDrawerStatus DrawerStatus { get; set; }
        /// <summary>
        /// Opening cash; IsOverCashAmount starts its running total from this amount.
        /// </summary>
        public decimal CashInAmount { get; set; }
        /// <summary>
        /// A limit of zero or less turns the over-limit check off.
        /// </summary>
        public decimal CashLimitAmount { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime StopDateTime { get; set; }
        public string LastModifiedBy { get; set; }
        public DateTime LastModifiedDateTime { get; set; }

        /// <summary>
        /// Lazy: the state is built on the first read after construction or after LoadByKey.
        /// </summary>
        public CashDrawerState CurrentState
        {
            get
            {
                if (state == null)
                {
                    RefreshState();
                }
                return state;
            }
        }

        /// <summary>
        /// Recounts the drawer's cash on every read. It starts at CashInAmount, adds each
        /// non-voided cash Transaction entry dated at or after StartDateTime, and subtracts every
        /// other entry type (change fund, cash out, void mirror). Example: 100 in, payments of 50
        /// and 30, a 20 cash out and a limit of 150 give 100+50+30−20 = 160 &gt; 150, so the result
        /// is true.
        /// </summary>
        public bool IsOverCashAmount
        {
            get
            {
                decimal cash = CashInAmount;
                // Entries are loaded from storage each time, so every read of this property runs a
                // query.
                DrawerTransactionCollection trans = new DrawerTransactionCollection();
                trans.UserInfo = UserInfo;
                trans.LoadFor(t => t.CashDrawerKeyValue == CashDrawerKey && t.Tender == CashDrawerTender.Cash && !t.IsVoided && t.TransactionDateTime >= StartDateTime);
                foreach (DrawerTransaction t in trans)
                {
                    cash += t.TransactionType == CashDrawerTranType.Transaction ? t.TransactionAmount : -t.TransactionAmount;
                }
                return CashLimitAmount > 0 && cash > CashLimitAmount;
            }
        }

        public string IsOverIconPath
        {
            get { return "<img src=\"../Images/CashLimit.gif\" alt=\"!\" />"; }
        }

        public override Result LoadByKey()
        {
            state = null;
            return base.LoadByKey();
        }

        /// <summary>
        /// A drawer that is not logged in and whose stop time is later than its start reads as
        /// LogOut, even though LogOut stores Available. Otherwise the stored status is shown
        /// unchanged. Example: after Login, stop is MinValue and status is LoggedIn, so the result
        /// is LoggedIn. This method always returns Success.
        /// </summary>
        public Result RefreshState()
        {
            state = new CashDrawerState();
            if (DrawerStatus != CashDrawerStatus.LoggedIn && StopDateTime > StartDateTime)
            {
                state.StateStatus = CashDrawerStatus.LogOut;
            }
            else
            {
                state.StateStatus = DrawerStatus;
            }
            return Result.Success;
        }

        /// <summary>
        /// Marks the drawer logged in and restarts its session at server time with no stop time. It
        /// saves the drawer, then writes a register log for the session. The save results are
        /// combined into the returned Result.
        /// </summary>
        public Result Login()
        {
            Result res = Result.Success;
            DrawerStatus = CashDrawerStatus.LoggedIn;
            StartDateTime = ServerApplication.GetDateNow();
            // MinValue marks an open session. It keeps RefreshState from showing LogOut, and
            // RegisterLogCollection.LoadOpen uses the same marker for open logs.
            StopDateTime = DateTime.MinValue;
            res += Touch();

            RegisterLog log = new RegisterLog();
            log.UserInfo = UserInfo;
            log.CashDrawerKey = this;
            log.RegisterKey = CashRegister;
            log.Cashier = Cashier;
            // The log takes the drawer's start time, so both records describe one session.
            log.StartDateTime = StartDateTime;
            res += log.Update();
            return res;
        }

        /// <summary>
        /// Closes every open log of this drawer with one shared timestamp, then stores the drawer
        /// as Available with that same stop time. Touch's RefreshState then reports LogOut, because
        /// stop is now later than start.
        /// </summary>
        public Result LogOut()
        {
            Result res = Result.Success;
            DateTime now = ServerApplication.GetDateNow();
            RegisterLogCollection logs = new RegisterLogCollection();
            logs.UserInfo = UserInfo;
            logs.LoadOpen(CashDrawerKey);
            foreach (RegisterLog log in logs)
            {
                log.StopDateTime = now;
                res += log.Update();
            }
            DrawerStatus = CashDrawerStatus.Available;
            StopDateTime = now;
            res += Touch();
            return res;
        }

        /// <summary>
        /// Stamps the modifier (empty when there is no UserInfo) and the time, saves, then rebuilds
        /// the state. The state is rebuilt after the save so it reflects the saved fields.
        /// </summary>
        private Result Touch()
        {
            LastModifiedBy = UserInfo == null ? string.Empty : UserInfo.UserName;
            LastModifiedDateTime = ServerApplication.GetDateNow();
            Result res = Update();
            res += RefreshState();
            return res;
        }
    }

    public class CashDrawerCollection : ComponentCollection<CashDrawer>, ICashDrawerCollection
    {
        public Result LoadActiveDrawers(ICashieringSetup setup, IAccessUser user, object[] statuses)
        {
            // Employee-style drawers are limited to the user's own; a user with no employee
            // matches cashiers with an empty ID.
            bool byEmployee = setup.CashDrawerStyle == CashDrawerStyle.Employee;
            string employeeID = user.Employee == null ? string.Empty : user.Employee.EmployeeID;
            // Array.IndexOf compares with Equals, so statuses must hold boxed CashDrawerStatus
            // values. Chars or ints with the same code do not match.
            return LoadWhere(d => Array.IndexOf(statuses, d.DrawerStatus) >= 0 && (!byEmployee || d.Cashier.EmployeeID == employeeID));
        }
    }

    /// <summary>
    /// One drawer session at one register. StopDateTime stays MinValue while the session is open.
    /// </summary>
    public class RegisterLog : Component, IRegisterLog
    {
        public int RegisterLogKey { get; set; }
        public ICashDrawer CashDrawerKey { get { return GetRelated<ICashDrawer>("CashDrawerKey"); } set { SetRelated("CashDrawerKey", value); } }
        public ICashRegister RegisterKey { get { return GetRelated<ICashRegister>("RegisterKey"); } set { SetRelated("RegisterKey", value); } }
        public IEmployee Cashier { get { return GetRelated<IEmployee>("Cashier"); } set { SetRelated("Cashier", value); } }
        public DateTime StartDateTime { get; set; }
        public DateTime StopDateTime { get; set; }
    }

    public class RegisterLogCollection : ComponentCollection<RegisterLog>, IRegisterLogCollection
    {
        internal Result LoadOpen(int cashDrawerKey)
        {
            // Open means the stop time is still MinValue; only logs of the given drawer key match.
            return LoadWhere(l => l.StopDateTime == DateTime.MinValue && Converter.CastToInt(l.CashDrawerKey.PrimaryKey) == cashDrawerKey);
        }
    }
}
