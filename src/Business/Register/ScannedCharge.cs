// The register's scanner handler: a scanned barcode adds a charge of the effective charge setup of that charge type.
using Welririx.Core;

namespace Welririx.Cashiering
{
    public class ScannedCharge
    {
        /// <summary>
        /// Looks up a charge setup whose charge type equals the scanned barcode, then turns it into
        /// a charge on the transaction; the symbology is not used.
        /// </summary>
        public Result AddCharge(string symbology, string barcode, IRegisterTransaction transaction)
        {
            Result res = Result.Success;
            IChargeSetup setup = ServerApplication.NewComponent<IChargeSetup>(transaction.UserInfo);
            setup.ChargeType = barcode;
            // The empty check runs first, so no lookup is done for an empty barcode; a missing or
            // non-effective setup gives the same error.
            if (string.IsNullOrEmpty(barcode) || setup.LoadByKey().IsNoDataFound || !setup.IsEffective)
            {
                return new Result(-1, ResultSeverity.Error, "No charge has the barcode " + barcode + ".");
            }
            ICharge charge = null;
            res += ServerApplication.NewComponent<ICharge>(transaction.UserInfo).ConvertExternalChargetoCharge(ref charge, setup);
            // The charge is added only if the conversion result, merged into res, is a success.
            if (res.IsSuccess)
            {
                res += transaction.AddCharge(charge);
            }
            return res;
        }
    }
}
