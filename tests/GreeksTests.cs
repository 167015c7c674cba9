/*
 * Checks the greek-calculation wrapper returned by DeclarationFactory. European call and put
 * prices must satisfy put-call parity, and the put's delta is pinned. Early exercise prices an
 * American put. Implied volatility recovers 20 from a call price and is NaN when no volatility
 * fits.
 */
using GreekCalcWrapper;
using Xunit;

namespace MATCH.Tests
{
    public class GreeksTests
    {
        private readonly Declaration greeks = DeclarationFactory.Instance.GetDeclaration();

        [Fact]
        public void PutsFollowParityAndTheTreePricesAmericanEarlyExercise()
        {
            double delta = 0, gamma = 0, vega = 0, theta = 0, rho = 0, call = 0, put = 0, american = 0;
            Assert.True(greeks.GreekCalculation(100, 100, 5, 365, 20, 0, 0, ref delta, ref gamma, ref vega, ref theta, ref rho, ref call, false, 0, 0));
            Assert.True(greeks.GreekCalculation(100, 100, 5, 365, 20, 0, 1, ref delta, ref gamma, ref vega, ref theta, ref rho, ref put, false, 0, 0));
            // Call minus put must equal 100 − 100·e^(−0.05): spot minus strike discounted at 5%
            // for one year, to 9 decimals.
            Assert.Equal(100 - 100 * System.Math.Exp(-0.05), call - put, 9);
            Assert.Equal(-0.36317, delta, 5);
            // With the true flag the put allows early exercise. The result, 6.0900, lies above the
            // European put of about 10.4506 − 4.8771 = 5.5735.
            Assert.True(greeks.GreekCalculation(100, 100, 5, 365, 20, 0, 1, ref delta, ref gamma, ref vega, ref theta, ref rho, ref american, true, 1, 2000));
            Assert.Equal(6.0900, american, 3);
        }

        [Fact]
        public void ImpliedVolatilityIsNaNWhenNoVolatilityFitsThePrice()
        {
            Assert.Equal(20.0, greeks.ImpVolatility(100, 100, 5, 365, 10.450583572185565, 0, 0), 6);
            // 150 is more than the spot of 100, a value a call can never exceed, so no volatility
            // reproduces it.
            Assert.True(double.IsNaN(greeks.ImpVolatility(100, 100, 5, 365, 150, 0, 0)));
        }
    }
}
