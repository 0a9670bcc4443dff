// Stand-in for the Billing module's interfaces and enums that Cashiering calls.
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.Billing
{
    /// <summary>
    /// Declares the billing enums and the interfaces that the Billing classes implement, mostly
    /// read-only views of keys, bill types and account flags plus their load methods.
    /// </summary>
    public enum PaymentApplicationRule
    {
        NORMAL,
        DEPOSIT,
        NOCREDIT
    }

    public enum AlertType
    {
        DisplayAlert,
        DisplayAlertCashiering
    }

    public interface IAccount : IComponent
    {
        int AccountKey { get; set; }
        string Number { get; set; }
        bool IsAcceptChecks { get; }
        bool IsAllowCheckOverrides { get; }
        Result LoadByID();
        Result Load(DBOperativeCollection where);
    }

    public interface IBillType : IComponent
    {
        string BillType { get; }
        PaymentApplicationRule PaymentApplicationRule { get; }
    }

    public interface IBill : IComponent
    {
        int BillKey { get; set; }
        IBillType BillType { get; }
    }

    public interface IAdjustment : IComponent
    {
        int AdjustmentKey { get; set; }
        IBillType BillType { get; }
    }

    public interface IDepositAdjustment : IComponent
    {
        int DepositAdjustmentKey { get; set; }
        IBillType BillType { get; }
    }

    public interface IOneoffCharge : IComponent
    {
        int OneoffChargeKey { get; set; }
        IBillType BillType { get; }
    }

    public interface ILineItemSetup : IComponent
    {
        BillingCommon.LineItemSetupOneOffOption OneOffTypeIndicator { get; }
        Result LoadDonationOneoffChargeLineItemSetup();
    }

    public interface IAccountAlert : IComponent
    {
        IAlertDefinition AlertDefinition { get; }
        AlertType AccountAlertType { get; }
        string AppendedAlertText { get; }
        IAccount Account { get; }
        string Comments { get; }
    }

    public interface IAccountAlertCollection : IComponentCollection
    {
        Result LoadCasheringAccountAlerts(int accountKey);
    }
}

namespace Welririx.Billing.BillingCommon
{
    public enum LineItemSetupOneOffOption
    {
        Single,
        Multiple
    }
}
