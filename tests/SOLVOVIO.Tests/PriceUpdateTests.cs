/*
 * Checks the status text of a price update: a true status reads Completed and a false one reads
 * Pending.
 */
using SOLVOVIO.Model;
using Xunit;

namespace SOLVOVIO.Tests
{
    public class PriceUpdateTests
    {
        [Fact]
        public void AnAppliedPriceUpdateShowsCompletedAndAConfirmedOneShowsPending()
        {
            Assert.Equal("Completed", new PriceUpdate { status = true }.StatusText);
            Assert.Equal("Pending", new PriceUpdate { status = false }.StatusText);
        }
    }
}
