// Charge-side enums of the cashiering business layer.
using System;

namespace Welririx.Cashiering
{
    /// <summary>
    /// The values are distinct powers of two, so they combine: Cash | Check is 3 and Escrow | Misc
    /// is 48.
    /// </summary>
    [Flags]
    public enum CashieringTenderType
    {
        None = 0,
        Cash = 1,
        Check = 2,
        Credit = 4,
        Debit = 8,
        Escrow = 16,
        Misc = 32
    }

    public enum ProductFamily
    {
        /// <summary>
        /// ALL, the default value 0, turns off the family filter of SearchInternalCharges.
        /// </summary>
        ALL,
        ACCOUNT,
        BUILDING,
        CASE,
        LICENSE,
        PROJECT,
        PLANNING,
        TRADE,
        USE
    }
}
