// Charge-side interfaces of the cashiering business layer.
using System;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Cashiering
{
    public interface ICharge : IComponent
    {
        int ChargeKey { get; set; }
        decimal Subtotal { get; set; }
        decimal Tax { get; set; }
        decimal Total { get; set; }
        double TaxRate { get; set; }
        int Quantity { get; set; }
        decimal UnitPrice { get; set; }
        decimal PaymentAmount { get; set; }
        string ChargeDetails { get; set; }
        string ChargeID { get; set; }
        string Detail { get; set; }
        string Status { get; set; }
        string Product { get; set; }
        int ParentKey { get; set; }
        int BackOfficeRecordKey { get; set; }
        short TenderType { get; set; }
        bool IsSelectedForPayment { get; set; }
        DateTime ChargedDateTime { get; set; }
        int PaymentOrder { get; set; }
        IChargeSetup ChargeSetup { get; set; }
        IExternalCharge ExternalCharge { get; set; }
        IInternalCharge InternalCharge { get; set; }
        /// <summary>
        /// Shared between charges of one transaction. In Charge, ConvertDonations and CopyFrom hand
        /// the same collection on.
        /// </summary>
        IChargeCollection SelectedCharges { get; set; }
        /// <summary>
        /// Read-only. In Charge, it is built and cached on first read and includes an unsaved link
        /// to the escrow account holder.
        /// </summary>
        IChargeContactLinkCollection ChargeContacts { get; }
        string Search_AccountNumber { get; set; }
        bool Search_INC_SpecificBillingCharges { get; set; }
        string Search_LocationType { get; set; }
        ProductFamily Search_Family { get; set; }
        /// <summary>
        /// In Charge, this works on the charge passed by reference, creating one when it is null,
        /// not on the instance it is called on.
        /// </summary>
        Result ConvertExternalChargetoCharge(ref ICharge charge, IChargeSetup setup);
        Result CopyFrom(ICharge source);
        Result InitializeSearchComponents();
        /// <summary>
        /// In Charge, this turns the instance into an escrow deposit charge with all amounts at 0.
        /// </summary>
        Result GetEscrowCharges(int escrowAccountKey);
        /// <summary>
        /// In Charge, the charge argument is always replaced by a newly created donation charge
        /// with amounts at 0.
        /// </summary>
        Result ConvertDonations(int accountKey, ref ICharge charge);
        Result SetupExternalCharge();
        /// <summary>
        /// results is cleared and refilled, and each found charge is stored before it is added.
        /// </summary>
        Result SearchInternalCharges(Dictionary<string, string> addressKeyValues, ref IChargeCollection results);
    }

    public interface IInternalCharge : IComponent
    {
        Welririx.Billing.IAccount Account { get; set; }
        string AccountNumber { get; set; }
        Welririx.Resources.IEscrowAccount EscrowAccount { get; set; }
        Welririx.CDR.IApplication Application { get; set; }
        Welririx.Billing.IBill Bill { get; set; }
        Welririx.Billing.IAdjustment AdjustmentKey { get; set; }
        Welririx.Billing.IDepositAdjustment DepositAdjKey { get; set; }
        Welririx.Billing.IOneoffCharge OneOffKey { get; set; }
    }

    public interface IChargeCollection : IComponentCollection
    {
        Result Add(ICharge charge);
        /// <summary>
        /// True for the same instance, the same stored key, or the same charge type with equal
        /// parent and record keys.
        /// </summary>
        bool IsDuplicateCharge(ICharge charge);
        Result GetChargeContacts(ref Welririx.Resources.IContactCollection contacts);
        Result GetChargeContacts(out IChargeContactLinkCollection links);
        /// <summary>
        /// Sums Total over charges marked IsSelectedForPayment.
        /// </summary>
        decimal CalculateSelectedChargeTotal();
    }

    public interface IChargeSetup : IComponent
    {
        string ChargeType { get; set; }
        string Description { get; set; }
        string TitleText { get; set; }
        int AccessID { get; set; }
        bool IsEffective { get; set; }
        bool IsDisplayExternal { get; set; }
        bool IsEscrowDeposit { get; set; }
        bool IsSoldByQuantity { get; set; }
        bool IsTaxable { get; set; }
        bool IsContactRequired { get; set; }
        /// <summary>
        /// A rate above 0 overrides the cashiering tax rate for taxable setups.
        /// </summary>
        double NonStandardTaxRate { get; set; }
        /// <summary>
        /// Copied to the charge's TenderType by ConvertExternalChargetoCharge.
        /// </summary>
        short TenderAllowed { get; set; }
        IChargeGroup ChargeGroup { get; set; }
        SearchDetail SearchDetail { get; }
        ConversionFormula ConversionFormula { get; }
    }

    public interface IChargeSetupCollection : IComponentCollection
    {
    }

    public interface IChargeGroup : IComponent
    {
        string Code { get; set; }
        string Description { get; set; }
        /// <summary>
        /// ChargeGroup loads by Code.
        /// </summary>
        Result Load();
    }

    public interface IChargeContactLink : IComponent
    {
        Welririx.Resources.IContact Contact { get; set; }
        bool IsRespAccountHolder { get; set; }
    }

    public interface IChargeContactLinkCollection : IComponentCollection
    {
        /// <summary>
        /// Returns success without adding when a link to the same contact key is already listed.
        /// </summary>
        Result AddUnique(IChargeContactLink link);
    }

    public interface IExternalCharge : IComponent
    {
        int ExternalChargeKey { get; set; }
        decimal UnitPrice { get; set; }
        double TaxRate { get; set; }
        decimal Subtotal { get; set; }
        short TenderType { get; set; }
        string ChargeDetails { get; set; }
        IChargeSetup ChargeSetup { get; set; }
    }

    public interface ICashieringSetup : IComponent
    {
        int CashieringSetupKey { get; set; }
        CashDrawerStyle CashDrawerStyle { get; set; }
        /// <summary>
        /// The fallback tax rate for taxable setups whose own rate is not above 0.
        /// </summary>
        double TaxRate { get; set; }
        Result Load();
    }
}
