// Stand-in for the Billing module's rounding rules (RoundingRule rows of the store).
using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Billing.BillingCommon
{
    public class RoundingRule : Component
    {
        public int RoundingRuleKey { get; set; }
        public string Code { get; set; }
        public decimal RoundingIncrement { get; set; }

        public Result LoadByCode(string code)
        {
            return LoadBy("Code", code);
        }
    }

    public class Rounding
    {
        /// <summary>Rounds amount to the nearest increment of the rule; roundingAmount is what was added.</summary>
        public Result DetermineAmountToRound(string ruleCode, ref decimal amount, out decimal roundingAmount)
        {
            Result res = Result.Success;
            roundingAmount = 0;
            RoundingRule rule = new RoundingRule();
            res += rule.LoadByCode(ruleCode);
            if (rule.IsLoaded && rule.RoundingIncrement > 0)
            {
                decimal rounded = Math.Round(amount / rule.RoundingIncrement, MidpointRounding.AwayFromZero) * rule.RoundingIncrement;
                roundingAmount = rounded - amount;
                amount = rounded;
            }
            return res;
        }
    }
}
