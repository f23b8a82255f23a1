/*
 * Checks the computed Price of payment and one-off transaction objects, where Deduction is the
 * fraction of RealPrice that is taken off.
 */
using DorsaLix;
using Xunit;

namespace TWS.Tests.DorsaLix
{
    public class CPricesTests
    {
        [Fact]
        public void CPaymentPrice_DeductsAndNeverGoesBelowZero()
        {
            // 50 less 20 percent is 40; a deduction of 1.5 would go below zero, so Price is
            // clamped to 0.
            Assert.Equal(40.0, new CPaymentPrice { RealPrice = 50, Deduction = 0.2 }.Price, 6);
            Assert.Equal(0.0, new CPaymentPrice { RealPrice = 50, Deduction = 1.5 }.Price, 6);
        }

        [Fact]
        public void CPonctualTransaction_ChargesEachUnitOfTheInclusiveRange()
        {
            // 10 less half is 5 a unit, and units 2, 3 and 4 make 3, so Price is 15.
            CPonctualTransaction transaction = new CPonctualTransaction { RealPrice = 10, Deduction = 0.5, QuantityMin = 2, QuantityMax = 4 };

            Assert.Equal(3, transaction.Quantity);
            Assert.Equal(15.0, transaction.Price, 6);
        }
    }
}
