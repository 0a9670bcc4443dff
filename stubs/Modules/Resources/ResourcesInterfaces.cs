// Stand-in for the Resources module's interfaces and enums that Cashiering calls.
using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Resources
{
    public enum EscrowAccountStatus
    {
        Active,
        Inactive
    }

    public enum AlertDefinitionType
    {
        PaymentApplicationAlert,
        PaymentApplicationForceful,
        ProcessAlert,
        ProcessForceful
    }

    public interface IIdentity : IComponent
    {
        int IdentityKey { get; set; }
    }

    public interface IContact : IComponent
    {
        int ContactKey { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Position { get; set; }
        IIdentity Identity { get; set; }
    }

    public interface IContactCollection : IComponentCollection
    {
        Result AddUnique(IContact contact);
    }

    public interface IAlertDefinition : IComponent
    {
        bool IsDisplayedFromCashiering { get; }
        string Text { get; }
        AlertDefinitionType Type { get; }
    }

    public interface IIdentityAlert : IComponent
    {
        IIdentity Identity { get; }
        IAlertDefinition AlertDefinition { get; }
        DateTime EffectiveDate { get; }
        DateTime ExpireDate { get; }
        string AppendedAlertText { get; }
        string Comments { get; }
    }

    public interface IIdentityAlertCollection : IComponentCollection
    {
    }

    public interface IEscrowAccount : IComponent
    {
        int EscrowAccountKey { get; set; }
        string AccountNumber { get; }
        IContact AccountHolder { get; }
        EscrowAccountStatus AccountStatus { get; }
        decimal MinimumAccountBalanceValue { get; }
        decimal MaximumAccountBalanceValue { get; }
        Result GetAccountBalance(ref decimal balance);
    }

    public interface IEscrowAccountCollection : IComponentCollection
    {
    }
}
