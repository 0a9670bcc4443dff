// Register-side enums of the cashiering business layer.
using System;

namespace Welririx.Cashiering
{
    /// <summary>
    /// None marks an entry without a tender; IsPayment excludes such entries.
    /// </summary>
    public enum CashDrawerTender
    {
        None,
        Check,
        Credit,
        Cash,
        Debit,
        Escrow,
        Miscellaneous,
        NewCard,
        SavedCard
    }

    /// <summary>
    /// DrawerTransaction.AmountSums matches these by the first letter of the name, so ChangeFund
    /// and CashOut share "C".
    /// </summary>
    public enum CashDrawerTranType
    {
        Transaction,
        ChangeFund,
        CashOut,
        Void
    }

    public enum CashRegTranType
    {
        Transaction,
        NoSale,
        VoidExchange,
        CashRegister,
        PaySelected,
        Void
    }

    /// <summary>
    /// Each value is a character code, so the underlying number is that character's code.
    /// LoadActiveDrawers must be given boxed values of this enum.
    /// </summary>
    public enum CashDrawerStatus
    {
        CountedIn = 'I',
        Available = 'V',
        LoggedIn = 'A',
        LogOut = 'O',
        Closed = 'C',
        Pending = 'P'
    }

    public enum CashDrawerStyle
    {
        Register,
        Employee
    }

    /// <summary>
    /// Shared by distributions (Active, Void) and by processor answers (Accepted, Declined).
    /// </summary>
    public enum TransactionStatus
    {
        Active,
        Void,
        Pending,
        Accepted,
        Declined,
        Failed
    }

    public enum POSHardwaretype
    {
        CashDrawer,
        LineDisplay,
        Micr,
        CardReader,
        Printer,
        Scanner
    }

    public enum CashieringTransactionType
    {
        Payment,
        OverPayment
    }
}
