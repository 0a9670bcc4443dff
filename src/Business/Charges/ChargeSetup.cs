// Charge setups, groups, external charges and the cashiering setup.
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Cashiering
{
    public class ChargeSetup : Component, IChargeSetup
    {
        public ChargeSetup()
        {
            ChargeType = NullDefault.StringDefault;
            Description = NullDefault.StringDefault;
            TitleText = NullDefault.StringDefault;
        }

        public int ChargeSetupKey { get; set; }
        public string ChargeType { get; set; }
        public string Description { get; set; }
        public string TitleText { get; set; }
        public int AccessID { get; set; }
        /// <summary>
        /// FindSetup treats a setup that is not effective as missing, so its charges are left out
        /// of searches.
        /// </summary>
        public bool IsEffective { get; set; }
        public bool IsDisplayExternal { get; set; }
        public bool IsEscrowDeposit { get; set; }
        public bool IsSoldByQuantity { get; set; }
        public bool IsTaxable { get; set; }
        public bool IsContactRequired { get; set; }
        /// <summary>
        /// Used by ConvertExternalChargetoCharge when it is above 0 and IsTaxable is set. Otherwise
        /// the cashiering setup's rate applies.
        /// </summary>
        public double NonStandardTaxRate { get; set; }
        /// <summary>
        /// The conversion copies this into the charge's TenderType.
        /// </summary>
        public short TenderAllowed { get; set; }
        public decimal UnitPrice { get; set; }
        public IChargeGroup ChargeGroup { get { return GetRelated<IChargeGroup>("ChargeGroup"); } set { SetRelated("ChargeGroup", value); } }
        public SearchDetail SearchDetail { get { return GetRelated<SearchDetail>("SearchDetail"); } set { SetRelated("SearchDetail", value); } }
        public ConversionFormula ConversionFormula { get { return GetRelated<ConversionFormula>("ConversionFormula"); } set { SetRelated("ConversionFormula", value); } }

        /// <summary>Loads by ChargeType when one is given, else by key.</summary>
        public override Result LoadByKey()
        {
            // LoadSetup and FindSetup set a non-empty ChargeType first, so they always load by
            // type. A setup with no type loads by its key.
            if (string.IsNullOrEmpty(ChargeType))
            {
                return base.LoadByKey();
            }
            return LoadBy("ChargeType", ChargeType);
        }
    }

    public class ChargeSetupCollection : ComponentCollection<ChargeSetup>, IChargeSetupCollection
    {
    }

    public class ChargeGroup : Component, IChargeGroup
    {
        public ChargeGroup()
        {
            Code = NullDefault.StringDefault;
            Description = NullDefault.StringDefault;
        }

        public int ChargeGroupKey { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }

        public override Result Load()
        {
            // Loads by Code alone, so Code must be set first.
            return LoadBy("Code", Code);
        }
    }

    public class SearchDetail : Component
    {
        public SearchDetail()
        {
            ClassName = NullDefault.StringDefault;
        }

        /// <summary>
        /// The base key name is replaced by CashieringDetailTypeKey, the key property below.
        /// </summary>
        protected override string KeyName { get { return "CashieringDetailTypeKey"; } }
        public int CashieringDetailTypeKey { get; set; }
        public string ClassName { get; set; }
    }

    public class ConversionFormula : Component
    {
        /// <summary>
        /// The base key name is replaced by HandlerKey, the key property below.
        /// </summary>
        protected override string KeyName { get { return "HandlerKey"; } }
        public int HandlerKey { get; set; }
    }

    public class ExternalCharge : Component, IExternalCharge
    {
        public ExternalCharge()
        {
            ChargeDetails = NullDefault.StringDefault;
        }

        public int ExternalChargeKey { get; set; }
        public decimal UnitPrice { get; set; }
        public double TaxRate { get; set; }
        public decimal Subtotal { get; set; }
        public short TenderType { get; set; }
        public string ChargeDetails { get; set; }
        public bool Paid { get; set; }
        public IChargeSetup ChargeSetup { get { return GetRelated<IChargeSetup>("ChargeSetup"); } set { SetRelated("ChargeSetup", value); } }
    }

    public class ExternalChargeCollection : ComponentCollection<ExternalCharge>
    {
    }

    public class CashieringSetup : Component, ICashieringSetup
    {
        public int CashieringSetupKey { get; set; }
        public CashDrawerStyle CashDrawerStyle { get; set; }
        /// <summary>
        /// ConvertExternalChargetoCharge reads this from the setup of key 1000 for taxable setups
        /// without their own rate. It is a fraction multiplied by the subtotal, so 0.0825 adds 8.25
        /// percent.
        /// </summary>
        public double TaxRate { get; set; }
    }
}
