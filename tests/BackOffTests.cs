/*
 * Checks the two back-off policies of TwitterBackOffAlgorithm by calling RespondError over and
 * over and collecting each wait it returns, in milliseconds, together with ChainCount. Network
 * errors grow in steps of 250 up to a cap. HTTP errors double up to a cap, and RespondSuccess
 * starts the chain again.
 */
namespace Ixrodor.Tests {
    using System.Linq;
    using Ixrodor.Providers.Twitter;
    using Xunit;

    public class BackOffTests {
        [Fact]
        public void NetworkErrorsGrowLinearlyToSixteenSeconds() {
            var backOff = TwitterBackOffAlgorithm.CreateForNetworkError();
            var waits = Enumerable.Range(0, 70).Select(i => backOff.RespondError()).ToArray();
            Assert.Equal(new[] { 250, 500, 750, 1000 }, waits.Take(4));
            // The 64th error is the first to reach the cap, since 64 × 250 = 16000. Max shows that
            // no later call goes past it.
            Assert.Equal(16000, waits[63]);
            Assert.Equal(16000, waits.Max());
            Assert.Equal(70, backOff.ChainCount);
        }

        [Fact]
        public void HttpErrorsDoubleToFourMinutesAndResetOnSuccess() {
            var backOff = TwitterBackOffAlgorithm.CreateForHttpError();
            var waits = Enumerable.Range(0, 7).Select(i => backOff.RespondError()).ToArray();
            // 160000 doubled would be 320000, so the cap of 240000 applies.
            Assert.Equal(new[] { 10000, 20000, 40000, 80000, 160000, 240000, 240000 }, waits);
            backOff.RespondSuccess();
            Assert.Equal(0, backOff.ChainCount);
            Assert.Equal(10000, backOff.RespondError());
            Assert.Equal(1, backOff.ChainCount);
        }
    }
}
