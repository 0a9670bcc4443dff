/*
 * Checks the register's charge arithmetic directly on one applet instance. A quantity-sold,
 * taxable charge multiplies and taxes; a charge with a default setup keeps its unit price as the
 * subtotal and adds no tax.
 */
using Welririx.Cashiering;
using Xunit;

namespace Cashiering.Tests
{
    public class ChargeTotalsTests
    {
        [Fact]
        public void QuantityChargeIsTaxedAndFlatChargeIsNot()
        {
            Welririx.Cashiering.CashRegisterApplet register = new Welririx.Cashiering.CashRegisterApplet();
            ICharge charge = new Charge { ChargeSetup = new ChargeSetup { IsSoldByQuantity = true, IsTaxable = true }, Quantity = 3, UnitPrice = 10.00m, TaxRate = 0.075 };
            register.OnQuantityPriceChange(ref charge);
            // 3 × 10.00 = 30.00 subtotal; 30.00 × 0.075 = 2.25 tax; 30.00 + 2.25 = 32.25 total.
            Assert.Equal(new[] { 30.00m, 2.25m, 32.25m }, new[] { charge.Subtotal, charge.Tax, charge.Total });

            ICharge flat = new Charge { ChargeSetup = new ChargeSetup(), Quantity = 3, UnitPrice = 12.50m, TaxRate = 0.075 };
            register.OnQuantityPriceChange(ref flat);
            // Quantity 3 has no effect here: the subtotal is the 12.50 unit price, and the tax is
            // zero.
            Assert.Equal(new[] { 12.50m, 0m, 12.50m }, new[] { flat.Subtotal, flat.Tax, flat.Total });
        }
    }
}
