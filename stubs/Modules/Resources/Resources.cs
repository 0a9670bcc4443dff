// Stand-in for the Resources module's components that Cashiering calls, working on the store's data.
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Resources
{
    public class Identity : Component, IIdentity
    {
        public int IdentityKey { get; set; }
    }

    public class Contact : Component, IContact
    {
        public int ContactKey { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Position { get; set; }
        public IIdentity Identity { get { return GetRelated<IIdentity>("Identity"); } set { SetRelated("Identity", value); } }

        [Column("IDKEY")]
        public int IdentityKey { get { return Identity.IdentityKey; } }
    }

    public class ContactCollection : ComponentCollection<Contact>, IContactCollection
    {
        public Result AddUnique(IContact contact)
        {
            return base.AddUnique(contact);
        }
    }

    public class AlertDefinition : Component, IAlertDefinition
    {
        public int AlertDefinitionKey { get; set; }
        public bool IsDisplayedFromCashiering { get; set; }
        public string Text { get; set; }
        public AlertDefinitionType Type { get; set; }
    }

    public class IdentityAlert : Component, IIdentityAlert
    {
        public int IdentityAlertKey { get; set; }
        public IIdentity Identity { get { return GetRelated<IIdentity>("Identity"); } set { SetRelated("Identity", value); } }
        public IAlertDefinition AlertDefinition { get { return GetRelated<IAlertDefinition>("AlertDefinition"); } set { SetRelated("AlertDefinition", value); } }
        public DateTime EffectiveDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public string AppendedAlertText { get; set; }
        public string Comments { get; set; }
    }

    public class IdentityAlertCollection : ComponentCollection<IdentityAlert>, IIdentityAlertCollection
    {
    }

    public class EscrowAccount : Component, IEscrowAccount
    {
        public int EscrowAccountKey { get; set; }
        public string AccountNumber { get; set; }
        public IContact AccountHolder { get { return GetRelated<IContact>("AccountHolder"); } set { SetRelated("AccountHolder", value); } }
        public EscrowAccountStatus AccountStatus { get; set; }
        public decimal AccountBalance { get; set; }
        public decimal MinimumAccountBalanceValue { get; set; }
        public decimal MaximumAccountBalanceValue { get; set; }

        /// <summary>Loads the account of the key and gives its stored balance.</summary>
        public Result GetAccountBalance(ref decimal balance)
        {
            Result res = Result.Success;
            res += LoadByKey();
            if (IsLoaded)
            {
                balance = AccountBalance;
            }
            return res;
        }
    }

    public class EscrowAccountCollection : ComponentCollection<EscrowAccount>, IEscrowAccountCollection
    {
    }
}

namespace Welririx.Resources.Escrow
{
    /// <summary>Picks an active escrow account; the caller reads the grid's selected key.</summary>
    public class EscrowAccountsPopupApplet : Welririx.Search.GenericSearchApplet
    {
        public Result InitView(bool modal)
        {
            return Show("Welririx.Resources.EscrowAccount", "EscrowAccount.AccountNumber", a => ((EscrowAccount)a).AccountStatus == EscrowAccountStatus.Active,
                "EscrowAccount.AccountNumber", "AccountHolder.FirstName", "AccountHolder.LastName", "EscrowAccount.AccountBalance");
        }
    }
}
