// Managed stand-in for the native GreekValues.dll. It computes the same outputs as that
// library's exports (option values, Greeks, implied volatility, the normal distribution), in
// managed code, so the Greeks can be computed where the native library cannot be loaded (not on
// Windows). DeclarationFactory returns it in that case.
//
// Unit conventions (those of the caller, NewProtector's GreekNeutralizer, whose defaults are a
// rate of 10, a dividend yield of 0.5 and volatilities of 19 and 22, and which feeds the implied
// volatility back in where a volatility goes):
//   index (asset) price, strike price, option prices: currency units.
//   interest rate, dividend yield: percent per year, continuously compounded (10 = 10%).
//   volatility (input) and implied volatility (output): percent per year (20 = 20%).
//   days until expiration: calendar days (may be fractional); time in years = days / 365.
//   option / nCallOrPut: 0 = call, 1 = put.
//   method: 0 (and any value other than 1) = Black-Scholes-Merton; 1 = Cox-Ross-Rubinstein
//     binomial tree with m_nBinomialSteps steps. The caller's defaults (method 0 with 0 steps)
//     only make sense if 0 is the closed form. An American option is always priced on the tree,
//     since the closed form is European only. Fewer than 2 steps on the tree means
//     DefaultBinomialSteps.
// Outputs:
//   delta: change of the option value per 1 unit of the index price (call 0..1, put -1..0).
//   gamma: change of delta per 1 unit of the index price.
//   vega:  change of the option value per 1 volatility point (volatility +1%, e.g. 20 -> 21).
//   theta: change of the option value per calendar day passing (annual theta / 365; usually
//          negative).
//   rho:   change of the option value per 1 point of interest rate (rate +1%, e.g. 10 -> 11).
//   theoretical: the option value.
// Invalid inputs (NaN, index price or strike <= 0, volatility <= 0, days < 0, option not 0 or 1)
// make the Greek calls return false with every output NaN; GreekNeutralizer skips a contract
// whose delta is NaN. At expiry (0 days) the values are the payoff's limits: the intrinsic value,
// delta 1/0 (0.5 exactly at the strike), the other Greeks 0. ImpVolatility returns NaN when no
// volatility reproduces the price (GreekNeutralizer stores a NaN volatility as 0).
//
// BinoMialCalculation keeps the conventions of its own parameter list (Haug's CRR routine):
// flags "C"/"P" and "E"/"A", T in years, and r, b (cost of carry) and v as decimals (0.1 = 10%).

using System;

namespace GreekCalcWrapper {
	/// <summary>
	/// Managed stand-in for the native GreekValues.dll, computing the same outputs with
	/// Black-Scholes-Merton (continuous dividend yield) and a Cox-Ross-Rubinstein binomial tree.
	/// It holds no state. See the file header for the units of every input and output.
	/// </summary>
	public sealed class ManagedDeclaration : Declaration {
		/// <summary>Steps used on the binomial tree when the caller asks for fewer than 2.</summary>
		public const int DefaultBinomialSteps = 100;

		/// <summary>Calendar days per year used to turn days into years and theta into per day.</summary>
		public const double DaysPerYear = 365.0;

		/// <summary>
		/// The native library is a Windows one: elsewhere it cannot load.
		/// </summary>
		public static bool NativeLibraryAvailable() {
			return Environment.OSVersion.Platform == PlatformID.Win32NT;
		}

		// ---------------------------------------------------------------------------------
		// Normal distribution
		// ---------------------------------------------------------------------------------

		/// <summary>
		/// Cumulative standard normal N(x), Hart's double-precision algorithm (as given by West,
		/// 2005), absolute error below 1e-14.
		/// </summary>
		public static double CumulativeNormal(double x) {
			if (double.IsNaN(x)) return double.NaN;
			double a = Math.Abs(x), tail;
			if (a > 37.0) {
				tail = 0.0;
			}
			else {
				double e = Math.Exp(-a * a / 2.0);
				if (a < 7.07106781186547) {
					double n = 3.52624965998911E-02 * a + 0.700383064443688;
					n = n * a + 6.37396220353165;
					n = n * a + 33.912866078383;
					n = n * a + 112.079291497871;
					n = n * a + 221.213596169931;
					n = n * a + 220.206867912376;
					double d = 8.83883476483184E-02 * a + 1.75566716318264;
					d = d * a + 16.064177579207;
					d = d * a + 86.7807322029461;
					d = d * a + 296.564248779674;
					d = d * a + 637.333633378831;
					d = d * a + 793.826512519948;
					d = d * a + 440.413735824752;
					tail = e * n / d;
				}
				else {
					double c = a + 0.65;
					c = a + 4.0 / c;
					c = a + 3.0 / c;
					c = a + 2.0 / c;
					c = a + 1.0 / c;
					tail = e / c / 2.506628274631;
				}
			}
			return x > 0 ? 1.0 - tail : tail;
		}

		/// <summary>Standard normal density phi(x) = exp(-x^2/2) / sqrt(2 pi).</summary>
		public static double NormalDensity(double x) {
			return Math.Exp(-0.5 * x * x) / Math.Sqrt(2.0 * Math.PI);
		}

		/// <summary>The native StdNormal export: the cumulative standard normal N(value).</summary>
		public override double StdNormalFunc(double value) {
			return CumulativeNormal(value);
		}

		/// <summary>The standard normal density phi(value).</summary>
		public override double NormalDensityFunction(double value) {
			return NormalDensity(value);
		}

		// ---------------------------------------------------------------------------------
		// Core pricing in decimal units (rates and volatility as decimals, time in years)
		// ---------------------------------------------------------------------------------

		private struct Greeks {
			public double Value, Delta, Gamma, Vega, Theta, Rho; // raw: vega, rho per 1.00, theta per year; Compute converts
		}

		/// <summary>Black-Scholes-Merton value, European, continuous yield q; t > 0, v > 0.</summary>
		private static double BsmValue(bool isCall, double s, double k, double t, double r, double q, double v) {
			double sqrtT = Math.Sqrt(t);
			double d1 = (Math.Log(s / k) + (r - q + 0.5 * v * v) * t) / (v * sqrtT);
			double d2 = d1 - v * sqrtT;
			double fs = s * Math.Exp(-q * t), dk = k * Math.Exp(-r * t);
			return isCall
				? fs * CumulativeNormal(d1) - dk * CumulativeNormal(d2)
				: dk * CumulativeNormal(-d2) - fs * CumulativeNormal(-d1);
		}

		/// <summary>BSM value and Greeks in raw units (vega per 1.00 vol, theta per year, rho per 1.00 rate).</summary>
		private static Greeks BsmGreeks(bool isCall, double s, double k, double t, double r, double q, double v) {
			double sqrtT = Math.Sqrt(t);
			double d1 = (Math.Log(s / k) + (r - q + 0.5 * v * v) * t) / (v * sqrtT);
			double d2 = d1 - v * sqrtT;
			double eq = Math.Exp(-q * t), er = Math.Exp(-r * t);
			double pdf = NormalDensity(d1);
			Greeks g;
			g.Gamma = eq * pdf / (s * v * sqrtT);
			g.Vega = s * eq * pdf * sqrtT;
			double decay = -s * eq * pdf * v / (2.0 * sqrtT);
			if (isCall) {
				double n1 = CumulativeNormal(d1), n2 = CumulativeNormal(d2);
				g.Value = s * eq * n1 - k * er * n2;
				g.Delta = eq * n1;
				g.Theta = decay - r * k * er * n2 + q * s * eq * n1;
				g.Rho = k * t * er * n2;
			}
			else {
				double n1 = CumulativeNormal(-d1), n2 = CumulativeNormal(-d2);
				g.Value = k * er * n2 - s * eq * n1;
				g.Delta = -eq * n1;
				g.Theta = decay + r * k * er * n2 - q * s * eq * n1;
				g.Rho = -k * t * er * n2;
			}
			return g;
		}

		/// <summary>
		/// Cox-Ross-Rubinstein tree with cost of carry b (b = r - q). When greeks is not null it
		/// receives f(1,0), f(1,1), f(2,0), f(2,1), f(2,2) for delta, gamma and theta. Returns NaN
		/// when the risk-neutral probability falls outside [0, 1] (too few steps for the carry).
		/// </summary>
		private static double CrrValue(bool isCall, bool american, double s, double k, double t,
			double r, double b, double v, int steps, double[] greeks) {
			double dt = t / steps;
			double u = Math.Exp(v * Math.Sqrt(dt)), d = 1.0 / u;
			double p = (Math.Exp(b * dt) - d) / (u - d);
			if (!(p >= 0.0 && p <= 1.0)) return double.NaN;
			double df = Math.Exp(-r * dt);
			double sign = isCall ? 1.0 : -1.0;
			// Node i of step j (i up-moves) has the index price s * u^(2i - j) = node[2i - j + steps].
			double[] node = new double[2 * steps + 1];
			for (int m = 0; m <= 2 * steps; m++)
				node[m] = s * Math.Exp((m - steps) * v * Math.Sqrt(dt));
			double[] f = new double[steps + 1];
			for (int i = 0; i <= steps; i++)
				f[i] = Math.Max(0.0, sign * (node[2 * i] - k));
			for (int j = steps - 1; j >= 0; j--) {
				for (int i = 0; i <= j; i++) {
					f[i] = df * (p * f[i + 1] + (1.0 - p) * f[i]);
					if (american)
						f[i] = Math.Max(f[i], sign * (node[2 * i - j + steps] - k));
				}
				if (greeks != null) {
					if (j == 2) { greeks[2] = f[0]; greeks[3] = f[1]; greeks[4] = f[2]; }
					else if (j == 1) { greeks[0] = f[0]; greeks[1] = f[1]; }
				}
			}
			return f[0];
		}

		/// <summary>Binomial value and Greeks in raw units; steps >= 2.</summary>
		private static Greeks CrrGreeks(bool isCall, bool american, double s, double k, double t,
			double r, double q, double v, int steps) {
			double[] n = new double[5];
			Greeks g;
			g.Value = CrrValue(isCall, american, s, k, t, r, r - q, v, steps, n);
			double dt = t / steps;
			double u = Math.Exp(v * Math.Sqrt(dt)), d = 1.0 / u;
			// Hull's tree estimates: delta from the two nodes at step 1, gamma from the three at
			// step 2, theta from the middle node at step 2 (same index price, two steps later).
			g.Delta = (n[1] - n[0]) / (s * u - s * d);
			double su2 = s * u * u, sd2 = s * d * d;
			g.Gamma = ((n[4] - n[3]) / (su2 - s) - (n[3] - n[2]) / (s - sd2)) / (0.5 * (su2 - sd2));
			g.Theta = (n[3] - g.Value) / (2.0 * dt);
			// Vega and rho by central differences on trees of the same step count. The volatility
			// is bumped by 1 point (it moves the tree's nodes, so a wider bump smooths the lattice
			// noise); the rate by 0.01 point (it only changes the probabilities).
			double hv = 0.01;
			if (v > hv)
				g.Vega = (CrrValue(isCall, american, s, k, t, r, r - q, v + hv, steps, null)
					- CrrValue(isCall, american, s, k, t, r, r - q, v - hv, steps, null)) / (2.0 * hv);
			else
				g.Vega = (CrrValue(isCall, american, s, k, t, r, r - q, v + hv, steps, null) - g.Value) / hv;
			double hr = 0.0001;
			g.Rho = (CrrValue(isCall, american, s, k, t, r + hr, r + hr - q, v, steps, null)
				- CrrValue(isCall, american, s, k, t, r - hr, r - hr - q, v, steps, null)) / (2.0 * hr);
			return g;
		}

		/// <summary>Values at expiry (t = 0): intrinsic value, delta 1/0 (0.5 at the strike).</summary>
		private static Greeks ExpiryGreeks(bool isCall, double s, double k) {
			Greeks g = new Greeks();
			double sign = isCall ? 1.0 : -1.0;
			g.Value = Math.Max(0.0, sign * (s - k));
			g.Delta = s == k ? 0.5 * sign : (sign * (s - k) > 0 ? sign : 0.0);
			return g;
		}

		private static bool UsesBinomial(int method, bool american) {
			return method == 1 || american;
		}

		private static int EffectiveSteps(int steps) {
			return steps < 2 ? DefaultBinomialSteps : steps;
		}

		/// <summary>
		/// Checks and converts the caller's units; returns false on invalid input. r, q and v come
		/// back as decimals and t in years.
		/// </summary>
		private static bool ToDecimalUnits(double s, double k, double ratePct, double days, double volPct,
			double yieldPct, int option, out bool isCall, out double t, out double r, out double q,
			out double v) {
			isCall = option == 0;
			t = days / DaysPerYear;
			r = ratePct / 100.0;
			q = yieldPct / 100.0;
			v = volPct / 100.0;
			if (option != 0 && option != 1) return false;
			if (double.IsNaN(s) || double.IsNaN(k) || double.IsNaN(ratePct) || double.IsNaN(days)
				|| double.IsNaN(volPct) || double.IsNaN(yieldPct)) return false;
			if (double.IsInfinity(s) || double.IsInfinity(k) || double.IsInfinity(ratePct)
				|| double.IsInfinity(days) || double.IsInfinity(volPct) || double.IsInfinity(yieldPct)) return false;
			return s > 0.0 && k > 0.0 && days >= 0.0 && v > 0.0;
		}

		/// <summary>
		/// Value and Greeks in the caller's units (see file header), or false with all NaN.
		/// </summary>
		private static bool Compute(double s, double k, double ratePct, double days, double volPct,
			double yieldPct, int option, bool american, int method, int steps, out Greeks g) {
			bool isCall;
			double t, r, q, v;
			if (!ToDecimalUnits(s, k, ratePct, days, volPct, yieldPct, option, out isCall, out t, out r, out q, out v)) {
				g.Value = g.Delta = g.Gamma = g.Vega = g.Theta = g.Rho = double.NaN;
				return false;
			}
			if (t == 0.0)
				g = ExpiryGreeks(isCall, s, k);
			else if (UsesBinomial(method, american))
				g = CrrGreeks(isCall, american, s, k, t, r, q, v, EffectiveSteps(steps));
			else
				g = BsmGreeks(isCall, s, k, t, r, q, v);
			// Raw units -> caller's: vega and rho per 1 percentage point, theta per calendar day.
			g.Vega /= 100.0;
			g.Rho /= 100.0;
			g.Theta /= DaysPerYear;
			if (double.IsNaN(g.Value) || double.IsNaN(g.Delta)) {
				g.Value = g.Delta = g.Gamma = g.Vega = g.Theta = g.Rho = double.NaN;
				return false;
			}
			return true;
		}

		// ---------------------------------------------------------------------------------
		// Exports
		// ---------------------------------------------------------------------------------

		/// <summary>
		/// Value, delta, gamma, vega, theta and rho, in the units of the file header. Returns true
		/// when computed; false (every output NaN) on invalid input.
		/// </summary>
		public override bool GreekCalculation(double m_nIndexPrice, double m_nStrikePrice, double m_nInterestRate, double m_nDaysUntilExpiration, double m_nVolatility, double m_nDividentYield, int m_nOption, ref double m_nDelta, ref double m_nGamma, ref double m_nVega, ref double m_nTheta, ref double m_nRho, ref double m_nTheoritical, bool m_bAmerican, int m_nMethod, int m_nBinomialSteps) {
			Greeks g;
			bool ok = Compute(m_nIndexPrice, m_nStrikePrice, m_nInterestRate, m_nDaysUntilExpiration,
				m_nVolatility, m_nDividentYield, m_nOption, m_bAmerican, m_nMethod, m_nBinomialSteps, out g);
			m_nDelta = g.Delta;
			m_nGamma = g.Gamma;
			m_nVega = g.Vega;
			m_nTheta = g.Theta;
			m_nRho = g.Rho;
			m_nTheoritical = g.Value;
			return ok;
		}

		/// <summary>As GreekCalculation, without the theoretical value.</summary>
		public override bool CalculateGreekValuesLastIV(double m_nIndexPrice, double m_nStrikePrice, double m_nInterestRate, double m_nDaysUntilExpiration, double m_nVolatility, double m_nDividentYield, int m_nOption, ref double m_nDelta, ref double m_nGamma, ref double m_nVega, ref double m_nTheta, ref double m_nRho, bool m_bAmerican, int m_nMethod, int m_nBinomialSteps) {
			double theo = 0;
			return GreekCalculation(m_nIndexPrice, m_nStrikePrice, m_nInterestRate, m_nDaysUntilExpiration,
				m_nVolatility, m_nDividentYield, m_nOption, ref m_nDelta, ref m_nGamma, ref m_nVega,
				ref m_nTheta, ref m_nRho, ref theo, m_bAmerican, m_nMethod, m_nBinomialSteps);
		}

		/// <summary>The theoretical value only (same method choice as GreekCalculation).</summary>
		public override bool GreekTheoreticalCalculation(double m_nIndexPrice, double m_nStrikePrice, double m_nInterestRate, double m_nDaysUntilExpiration, double m_nVolatility, double m_nDividentYield, int m_nOption, ref double m_nTheoritical, bool m_bAmerican, int m_nMethod, int m_nBinomialSteps) {
			bool isCall;
			double t, r, q, v;
			if (!ToDecimalUnits(m_nIndexPrice, m_nStrikePrice, m_nInterestRate, m_nDaysUntilExpiration,
				m_nVolatility, m_nDividentYield, m_nOption, out isCall, out t, out r, out q, out v)) {
				m_nTheoritical = double.NaN;
				return false;
			}
			if (t == 0.0)
				m_nTheoritical = ExpiryGreeks(isCall, m_nIndexPrice, m_nStrikePrice).Value;
			else if (UsesBinomial(m_nMethod, m_bAmerican))
				m_nTheoritical = CrrValue(isCall, m_bAmerican, m_nIndexPrice, m_nStrikePrice, t, r, r - q, v,
					EffectiveSteps(m_nBinomialSteps), null);
			else
				m_nTheoritical = BsmValue(isCall, m_nIndexPrice, m_nStrikePrice, t, r, q, v);
			return !double.IsNaN(m_nTheoritical);
		}

		/// <summary>Binomial (CRR) value in the caller's units; NaN on invalid input.</summary>
		public override double GreekBinomialCalculation(double m_nIndexPrice, double m_nStrikePrice, double m_nInterestRate, double m_nDaysUntilExpiration, double m_nVolatility, double m_nDividentYield, int m_nOption, int m_nBinomialSteps, bool m_bAmerican) {
			double value = 0;
			GreekTheoreticalCalculation(m_nIndexPrice, m_nStrikePrice, m_nInterestRate, m_nDaysUntilExpiration,
				m_nVolatility, m_nDividentYield, m_nOption, ref value, m_bAmerican, 1, m_nBinomialSteps);
			return value;
		}

		/// <summary>
		/// European Black-Scholes call value without dividend yield; rate and sigma in percent,
		/// expiry in days, as the other exports. NaN on invalid input.
		/// </summary>
		public override double CallOptionValue(double nIndexPrice, double nStrikePrice, double nInterestRate, double nHighSigma, double nExpiryDays) {
			double value = 0;
			GreekTheoreticalCalculation(nIndexPrice, nStrikePrice, nInterestRate, nExpiryDays, nHighSigma, 0.0, 0,
				ref value, false, 0, 0);
			return value;
		}

		/// <summary>As CallOptionValue, for a put.</summary>
		public override double PutOptionValue(double nIndexPrice, double nStrikePrice, double nInterestRate, double nHighSigma, double nExpiryDays) {
			double value = 0;
			GreekTheoreticalCalculation(nIndexPrice, nStrikePrice, nInterestRate, nExpiryDays, nHighSigma, 0.0, 1,
				ref value, false, 0, 0);
			return value;
		}

		/// <summary>
		/// Haug's CRR binomial routine: CallPutFlag "C"/"P", EuAmFlag "E"/"A" (first letter,
		/// either case), T in years, r, b (cost of carry, b = r - q) and v as decimals, n steps.
		/// NaN on invalid input.
		/// </summary>
		public override double BinoMialCalculation(string CallPutFlag, string EuAmFlag, double S, double X, double T, double r, double b, double v, double n) {
			if (string.IsNullOrEmpty(CallPutFlag) || string.IsNullOrEmpty(EuAmFlag)) return double.NaN;
			char cp = char.ToUpperInvariant(CallPutFlag[0]), ea = char.ToUpperInvariant(EuAmFlag[0]);
			if ((cp != 'C' && cp != 'P') || (ea != 'E' && ea != 'A')) return double.NaN;
			if (!(S > 0 && X > 0 && T > 0 && v > 0 && n >= 1) || double.IsNaN(r) || double.IsNaN(b)
				|| double.IsInfinity(S) || double.IsInfinity(X) || double.IsInfinity(T) || double.IsInfinity(n))
				return double.NaN;
			return CrrValue(cp == 'C', ea == 'A', S, X, T, r, b, v, (int)n, null);
		}

		/// <summary>
		/// Implied volatility, in percent, of a European option (Black-Scholes-Merton) priced at
		/// nPrice; rate and yield in percent, expiry in days, 0 = call, 1 = put. Newton's method
		/// kept inside a bracket, bisecting when a Newton step leaves it. NaN when no volatility
		/// fits: price at or below the zero-volatility value or at or above the upper bound
		/// (S e^-qT for a call, K e^-rT for a put), expiry not after today, or invalid input.
		/// </summary>
		public override double ImpVolatility(double nIndexPrice, double nStrikePrice, double nInterestRate, double m_nDaysUntilExpiration, double nPrice, int nCallOrPut, double m_nDividentYield) {
			bool isCall;
			double t, r, q, v;
			// The volatility argument (1%) is only a placeholder for the input check.
			if (!ToDecimalUnits(nIndexPrice, nStrikePrice, nInterestRate, m_nDaysUntilExpiration, 1.0,
				m_nDividentYield, nCallOrPut, out isCall, out t, out r, out q, out v))
				return double.NaN;
			if (t <= 0.0 || double.IsNaN(nPrice) || double.IsInfinity(nPrice)) return double.NaN;
			double s = nIndexPrice, k = nStrikePrice;
			double fs = s * Math.Exp(-q * t), dk = k * Math.Exp(-r * t);
			double lower = Math.Max(0.0, isCall ? fs - dk : dk - fs);
			double upper = isCall ? fs : dk;
			double tol = 1e-12 * Math.Max(1.0, upper);
			if (nPrice <= lower + tol || nPrice >= upper - tol) return double.NaN;

			double sqrtT = Math.Sqrt(t);
			double lo = 1e-9, hi = 50.0 / sqrtT; // total deviation v*sqrt(T) up to 50 covers every value
			if (BsmValue(isCall, s, k, t, r, q, hi) < nPrice) return double.NaN;
			// Start from Brenner-Subrahmanyam's at-the-money estimate, kept inside the bracket.
			double x = Math.Sqrt(2.0 * Math.PI / t) * nPrice / fs;
			if (!(x > lo && x < hi)) x = 0.5 * (lo + hi);
			for (int i = 0; i < 200; i++) {
				Greeks g = BsmGreeks(isCall, s, k, t, r, q, x);
				double diff = g.Value - nPrice;
				if (Math.Abs(diff) <= tol) return x * 100.0;
				if (diff > 0) hi = x; else lo = x;
				double next = g.Vega > 0 ? x - diff / g.Vega : double.NaN;
				if (!(next > lo && next < hi)) next = 0.5 * (lo + hi);
				if (Math.Abs(next - x) <= 1e-15 * Math.Max(1.0, x)) return next * 100.0;
				x = next;
			}
			return Math.Abs(BsmValue(isCall, s, k, t, r, q, x) - nPrice) <= 1e-8 * Math.Max(1.0, upper)
				? x * 100.0 : double.NaN;
		}
	}
}
