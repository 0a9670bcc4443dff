// Register-side interfaces of the cashiering business layer.
using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.Cashiering
{
    /// <summary>
    /// A register transaction, implemented by RegisterTransaction. The Display totals are
    /// recomputed after each change and are not stored.
    /// </summary>
    public interface IRegisterTransaction : IComponent
    {
        int RegisterTransactionNumber { get; set; }
        IChargeCollection Charges { get; }
        IDrawerTransactionCollection DrawerTransactions { get; }
        IPaymentDistributionCollection PaymentDistributions { get; }
        ICashDrawer CashDrawer { get; set; }
        ICashRegister CashRegister { get; set; }
        IContact Contact { get; set; }
        IEmployee Cashier { get; set; }
        IEmployee AssociatedEmployee { get; set; }
        IVoidReason VoidReason { get; set; }
        string Status { get; set; }
        CashRegTranType TransactionType { get; set; }
        /// <summary>
        /// The four Display values are filled by RecalcTotals and are not stored.
        /// </summary>
        decimal DisplayTotalDue { get; set; }
        decimal DisplayTotalPaid { get; set; }
        decimal DisplayApplyAmount { get; set; }
        decimal DisplayTransactionBalance { get; set; }
        /// <summary>
        /// Cash handed back; the implementation adds each cash overage to it.
        /// </summary>
        decimal Change { get; set; }
        bool PrintReceipt { get; set; }
        bool IsCashInvolved { get; set; }
        string AddedBy { get; set; }
        DateTime AddedDateTime { get; set; }
        DateTime TransactionDateTime { get; set; }
        /// <summary>
        /// A plain-text receipt built from the charges, payment entries and register group setup.
        /// </summary>
        string ReceiptDisplay_Text { get; }
        bool IsVoided { get; }
        Result Load();
        Result AddCharge(ICharge charge);
        Result DeleteCharge(int chargeKey);
        /// <summary>
        /// The entry passed in is saved as one of this transaction's drawer entries. The flag lets
        /// a non-cash payment go above the amount due as an overpayment.
        /// </summary>
        Result AddPayment(ref IDrawerTransaction payment, bool applyExtraAsOverpayment);
        Result CheckTransactionBeforePay();
        /// <summary>
        /// Voids one drawer entry of this transaction, found by its number.
        /// </summary>
        Result ReversePayment(IRegisterTransaction regTran, int transactionNumber, IAccessUser user);
        /// <summary>
        /// Spreads what a payment has not yet used over charges that are still open.
        /// </summary>
        Result ReApplyPayment(int paymentTransactionNumber);
        /// <summary>
        /// Puts a payment's remainder on one charge as an overpayment.
        /// </summary>
        Result ApplyOverpayment(int paymentTransactionNumber);
        Result ClearDistributionsForPayment(int paymentTransactionNumber);
        Result FinishTransaction();
        Result Suspend();
        /// <summary>
        /// Reopens a suspended transaction on the given drawer.
        /// </summary>
        Result Resume(int registerTransactionNumber, ICashDrawer drawer);
        Result AddNoSaleTransaction(IAccessUser user, ICashDrawer drawer, CashRegTranType type);
        Result AddExchangeTenderTransaction(IDrawerTransaction exchange);
        /// <summary>
        /// Voids every live entry and marks the transaction voided.
        /// </summary>
        Result VoidTransaction(IAccessUser authorizer, IVoidReason reason);
    }

    public interface IDrawerTransaction : IComponent
    {
        int TransactionNumber { get; set; }
        IRegisterTransaction RegisterTransaction { get; set; }
        ICashDrawer CashDrawer { get; set; }
        ICashRegister CashRegister { get; set; }
        CashDrawerTranType TransactionType { get; set; }
        CashDrawerTender Tender { get; set; }
        decimal TransactionAmount { get; set; }
        /// <summary>
        /// Derived from the non-void distributions plus the change this payment gave back; it is
        /// not stored.
        /// </summary>
        decimal ApplyAmount { get; }
        DateTime TransactionDateTime { get; set; }
        bool IsVoided { get; set; }
        bool IsPayment { get; }
        string CheckNumber { get; set; }
        string CheckwriterID { get; set; }
        string CheckIssuingBank { get; set; }
        string CheckAccountholderName { get; set; }
        string CheckRoutingNoString { get; set; }
        string CheckAccountNoString { get; set; }
        string Comments { get; set; }
        string CardNumber { get; set; }
        string CardType { get; set; }
        string CardholderName { get; set; }
        /// <summary>
        /// Expiry and track data are kept in memory only; CopyFrom copies them.
        /// </summary>
        DateTime CardExpirationDate { get; set; }
        string CreditFormatedExp { get; set; }
        string CardTrack1Data { get; set; }
        string CardTrack2Data { get; set; }
        string CardTrack3Data { get; set; }
        string CardAuthorization { get; set; }
        IEscrowAccount EscrowAccount { get; set; }
        IPaymentServerTransaction PaymentServerTransaction { get; set; }
        IPaymentDistributionCollection PaymentDistributions { get; }
        Result CopyFrom(IDrawerTransaction source);
        /// <summary>
        /// Subtracts the drawer's matching entries from amount, matching by the first letter of the
        /// type name.
        /// </summary>
        Result AmountSums(object provider, int cashDrawerKey, string tranTypeCode, ref decimal amount);
    }

    public interface IDrawerTransactionCollection : IComponentCollection
    {
        Result Add(IDrawerTransaction item);
    }

    public interface IPaymentDistribution : IComponent
    {
        int DistributionKey { get; set; }
        ICharge Charge { get; set; }
        IDrawerTransaction DrawerTransaction { get; set; }
        decimal DistributionAmount { get; set; }
        TransactionStatus Status { get; set; }
        CashieringTransactionType TransactionType { get; set; }
        /// <summary>
        /// In the implementation, the flag decides whether DistributionKey is copied too.
        /// </summary>
        Result CopyFrom(IPaymentDistribution source, bool withRelated);
    }

    public interface IPaymentDistributionCollection : IComponentCollection
    {
        Result Add(IPaymentDistribution item);
    }

    public interface IPaymentServerTransaction : IComponent
    {
        int PaymentServerTransactionKey { get; set; }
        TransactionStatus TransactionStatus { get; set; }
        string ResponseCode { get; set; }
        string ResponseMessage { get; set; }
        string TransactionReferenceNumber { get; set; }
    }

    /// <summary>
    /// A drawer. CurrentState can read LogOut while the stored DrawerStatus is Available.
    /// </summary>
    public interface ICashDrawer : IComponent
    {
        int CashDrawerKey { get; set; }
        ICashRegister CashRegister { get; set; }
        IEmployee Cashier { get; set; }
        CashDrawerStatus DrawerStatus { get; set; }
        CashDrawerState CurrentState { get; }
        decimal CashInAmount { get; set; }
        DateTime StartDateTime { get; set; }
        DateTime StopDateTime { get; set; }
        string LastModifiedBy { get; set; }
        DateTime LastModifiedDateTime { get; set; }
        /// <summary>
        /// Recomputed from stored entries on each read.
        /// </summary>
        bool IsOverCashAmount { get; }
        string IsOverIconPath { get; }
        Result RefreshState();
        /// <summary>
        /// Starts a session and writes its register log.
        /// </summary>
        Result Login();
        /// <summary>
        /// Closes all open register logs of the drawer and ends its session.
        /// </summary>
        Result LogOut();
    }

    public interface ICashDrawerCollection : IComponentCollection
    {
        /// <summary>
        /// statuses must hold boxed CashDrawerStatus values, since they are compared with Equals.
        /// </summary>
        Result LoadActiveDrawers(ICashieringSetup setup, IAccessUser user, object[] statuses);
    }

    public interface ICashRegister : IComponent
    {
        IRegisterGroupSetup RegisterGroupSetupKey { get; set; }
        string RegisterID { get; set; }
        string MachineName { get; set; }
        string CPUSerial { get; set; }
        string MacID { get; set; }
        int ReceiptCopies { get; set; }
        bool IsShowReceiptApplet { get; set; }
        bool IsPrintSignatureSlip { get; set; }
        bool IsEndorseCheck { get; set; }
        bool IsValidateMachineName { get; set; }
        IRegisterTenderSetup CashSetup { get; set; }
        IRegisterTenderSetup CheckSetup { get; set; }
        IRegisterTenderSetup CreditSetup { get; set; }
        IRegisterTenderSetup DebitSetup { get; set; }
        IRegisterTenderSetup EscrowSetup { get; set; }
        IRegisterTenderSetup MiscSetup { get; set; }
        IScannerFormula ScannerFormulaKey { get; set; }
        /// <summary>
        /// Loaded again on each read.
        /// </summary>
        IEnumerable RegisterHardwareSetups { get; }
        /// <summary>
        /// Returns null when no setup of the type qualifies; with enabledOnly false a disabled
        /// setup may be returned.
        /// </summary>
        IRegisterHardwareSetup GetHardwareSetup(POSHardwaretype type, bool enabledOnly);
        /// <summary>
        /// Needs RegisterID set; the lookup is by that field.
        /// </summary>
        Result LoadByID();
    }

    public interface ICashRegisterCollection : IComponentCollection
    {
        /// <summary>
        /// Keeps the registers whose group path plus accessPath the user may access.
        /// </summary>
        Result LoadRegistersByAccess(IAccessUser user, string accessPath);
    }

    public interface IRegisterTenderSetup : IComponent
    {
        bool IsTenderAllowed { get; set; }
        bool IsOpendrawerOnTransaction { get; set; }
    }

    public interface IScannerFormula : IComponent
    {
        int HandlerKey { get; set; }
    }

    /// <summary>
    /// One device of a register, selected by type and enabled flag.
    /// </summary>
    public interface IRegisterHardwareSetup : IComponent
    {
        ICashRegister CashRegister { get; set; }
        POSHardwaretype HardwareType { get; set; }
        string DeviceName { get; set; }
        bool IsEnabled { get; set; }
    }

    /// <summary>
    /// Receipt text and the group name used in access paths.
    /// </summary>
    public interface IRegisterGroupSetup : IComponent
    {
        string Endorsement { get; set; }
        string ReceiptHeader { get; set; }
        string ReceiptFooter { get; set; }
        string RegisterGroup { get; set; }
        bool IsEffective { get; set; }
    }

    public interface IRegisterGroupSetupCollection : IComponentCollection
    {
    }

    /// <summary>
    /// One drawer session; StopDateTime stays MinValue while it is open.
    /// </summary>
    public interface IRegisterLog : IComponent
    {
        ICashDrawer CashDrawerKey { get; set; }
        ICashRegister RegisterKey { get; set; }
        IEmployee Cashier { get; set; }
        DateTime StartDateTime { get; set; }
        DateTime StopDateTime { get; set; }
    }

    public interface IRegisterLogCollection : IComponentCollection
    {
        Result Load(DBOperativeCollection select, DBOperativeCollection where, DBOperativeCollection sort, bool distinct, bool useCache);
    }

    public interface IVoidReason : IComponent
    {
        string Code { get; set; }
        string Description { get; set; }
        /// <summary>
        /// Loads by Code in the implementation.
        /// </summary>
        Result Load();
    }
}
