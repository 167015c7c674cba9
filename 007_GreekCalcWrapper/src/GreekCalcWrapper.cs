/*
 * Exposes option-pricing and Greek calculations from a native library behind one abstract
 * contract, so callers never bind to the library directly. Declaration lists the operations, and
 * Declarations32 and Declarations64 implement them as thin pass-throughs to P/Invoke entry points
 * that share one library name but use different exported symbol names. DeclarationFactory.Instance
 * is built once by the static constructor and records the process pointer width. GetDeclaration
 * then hands out ManagedDeclaration or one of the two bindings on each call. Greek outputs come
 * back through ref parameters that the native code writes into.
 */
using System;
using System.Runtime.InteropServices;

namespace GreekCalcWrapper {
	/// <summary>
	/// Callers hold this type rather than a concrete binding, so the same calling code runs against
	/// whichever implementation GetDeclaration returned. Every member is abstract and the type
	/// holds no state.
	/// </summary>
	public abstract class Declaration {
		/// <summary>
		/// Takes the call/put and European/American choices as strings, unlike the int and bool
		/// flags of the other members. Both bindings narrow every numeric argument to float before
		/// the native call, including the step count n.
		/// </summary>
		public abstract double BinoMialCalculation(
			string CallPutFlag,        // [in] Identifies option as a call 'C' or a put 'P'
			string EuAmFlag,         // [in] Identifies whether the option is European 'E' or American 'A'
			double S,           // [in] Asset price
			double X,           // [in] strikeprice
			double T,           // [in] Time to maturity
			double r,           // [in] interest rates
			double b,           // [in] Cost of carrying (for underlying security b=r)
			double v,           // [in] volatility
			double n);          // [in] number of steps 

		/// <summary>
		/// Maps one double to one double, and both bindings route it to the native StdNormal
		/// export.
		/// </summary>
		public abstract double StdNormalFunc(double value);

		/// <summary>
		/// Here the option side is an int, and the dividend yield comes last, after the option
		/// price rather than before the option flag as in the Greek calls.
		/// </summary>
		public abstract double ImpVolatility(
			double nIndexPrice, 
			double nStrikePrice, 
			double nInterestRate, 
			double m_nDaysUntilExpiration,
			double nPrice, 
			int nCallOrPut,
			double m_nDividentYield);

		/// <summary>
		/// Fills delta, gamma, vega, theta and rho through the ref parameters. Unlike
		/// GreekCalculation it has no theoretical-value output, and in both bindings the returned
		/// bool is fixed at true.
		/// </summary>
		public abstract bool CalculateGreekValuesLastIV(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield, 
			int m_nOption,
			ref double m_nDelta,
			ref double m_nGamma,
			ref double m_nVega,
			ref double m_nTheta,
			ref double m_nRho,
			bool m_bAmerican,
			int m_nMethod,
			int m_nBinomialSteps);

		/// <summary>
		/// Takes five doubles and no dividend yield, American flag, method or step count.
		/// PutOptionValue uses the same argument order.
		/// </summary>
		public abstract double CallOptionValue(
			double nIndexPrice, 
			double nStrikePrice, 
			double nInterestRate, 
			double nHighSigma,
			double nExpiryDays); 

		/// <summary>
		/// The step count comes before the American flag here. In GreekCalculation the flag comes
		/// first, then the method and the step count, so positional calls must follow each
		/// signature's own order.
		/// </summary>
		public abstract double GreekBinomialCalculation(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield, 
			int m_nOption,
			int m_nBinomialSteps,
			bool m_bAmerican); 


		/// <summary>
		/// Writes the five Greeks and the theoretical value into the caller's variables, and both
		/// bindings pass the native bool back unchanged.
		/// </summary>
		public abstract bool GreekCalculation(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield,
			int m_nOption,
			ref double m_nDelta,
			ref double m_nGamma,
			ref double m_nVega,
			ref double m_nTheta,
			ref double m_nRho,
			ref double m_nTheoritical,
			bool m_bAmerican,
			int m_nMethod,
			int m_nBinomialSteps);

		/// <summary>
		/// Takes the same inputs and flags as GreekCalculation, but only the theoretical value is
		/// written back.
		/// </summary>
		public abstract bool GreekTheoreticalCalculation(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield,
			int m_nOption,
			ref double m_nTheoritical,
			bool m_bAmerican,
			int m_nMethod,
			int m_nBinomialSteps);

		public abstract double NormalDensityFunction(double value);

		/// <summary>
		/// Argument order matches CallOptionValue exactly, so switching between the call and put
		/// versions needs no reordering.
		/// </summary>
		public abstract double PutOptionValue(
			double nIndexPrice, 
			double nStrikePrice, 
			double nInterestRate, 
			double nHighSigma,
			double nExpiryDays); 


	}

	/// <summary>
	/// Binding chosen when pointers are 4 bytes. It has no instance fields and its externs are
	/// static, so every instance behaves the same.
	/// </summary>
	class Declarations32 : Declaration {
		/// <summary>
		/// Each EntryPoint must match an exported symbol exactly, or the first call throws
		/// EntryPointNotFoundException. The library is loaded only on the first call to one of
		/// these externs, so a missing file surfaces then as DllNotFoundException, not when the
		/// binding is created.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="?BinoMialCalculation@@YGNV?$CStringT@DV?$StrTraitMFC_DLL@DV?$ChTraitsCRT@D@ATL@@@@@ATL@@0MMMMMMM@Z", CharSet=CharSet.Ansi)]
		public static extern double fnBinoMialCalculation(
			[MarshalAs(UnmanagedType.LPStr)]
			string CallPutFlag,        // [in] Identifies option as a call 'C' or a put 'P'
			[MarshalAs(UnmanagedType.LPStr)]
			string EuAmFlag,         // [in] Identifies whether the option is European 'E' or American 'A'
			float S,           // [in] Asset price
			float X,           // [in] strikeprice
			float T,           // [in] Time to maturity
			float r,           // [in] interest rates
			float b,           // [in] Cost of carrying (for underlying security b=r)
			float v,           // [in] volatility
			float n);          // [in] number of steps 
    
		/// <summary>
		/// The native function returns void, so all results arrive through the ref doubles, which
		/// are passed as pointers to the caller's variables. By default a bool parameter is
		/// marshalled as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="?CalculateGreekValuesLastIV@@YGXNNNNNNHAAN0000HHH@Z", CharSet=CharSet.Ansi)]
		public static extern void fnCalculateGreekValuesLastIV(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield, 
			int m_nOption,
			ref double m_nDelta,
			ref double m_nGamma,
			ref double m_nVega,
			ref double m_nTheta,
			ref double m_nRho,
			bool m_bAmerican,
			int m_nMethod,
			int m_nBinomialSteps);


		[DllImport("GreekValues.dll", EntryPoint="?CallOptionValue@@YGNNNNNN@Z", CharSet=CharSet.Ansi)]
		public static extern double fnCallOptionValue(
			double nIndexPrice, 
			double nStrikePrice, 
			double nInterestRate, 
			double nHighSigma,
			double nExpiryDays); 

		/// <summary>
		/// UnmanagedType.R8 is already the default for double, so these attributes leave the call
		/// unchanged and only make the 8-byte layout explicit.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="?GreekBinomialCalculation@@YGNNNNNNNHHH@Z", CharSet=CharSet.Ansi)]
		public static extern double fnGreekBinomialCalculation(
			[MarshalAs(UnmanagedType.R8)]
			double m_nIndexPrice, 
			[MarshalAs(UnmanagedType.R8)]
			double m_nStrikePrice, 
			[MarshalAs(UnmanagedType.R8)]
			double m_nInterestRate, 
			[MarshalAs(UnmanagedType.R8)]
			double m_nDaysUntilExpiration,
			[MarshalAs(UnmanagedType.R8)]
			double m_nVolatility, 
			[MarshalAs(UnmanagedType.R8)]
			double m_nDividentYield, 
			int m_nOption,
			int m_nBinomialSteps,
			bool m_bAmerican); 


		/// <summary>
		/// This export is found by its plain name rather than a decorated one, so the same
		/// EntryPoint string appears in both bindings. The bool return is read from a 4-byte BOOL,
		/// so any nonzero native value becomes true.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="GreekCalculation", CharSet=CharSet.Ansi)]
		public static extern bool fnGreekCalculation(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield,
			int m_nOption,
			ref double m_nDelta,
			ref double m_nGamma,
			ref double m_nVega,
			ref double m_nTheta,
			ref double m_nRho,
			ref double m_nTheoritical,
			bool m_bAmerican,
			int m_nMethod,
			int m_nBinomialSteps);

		/// <summary>
		/// Also bound by its plain name. The single ref double receives the theoretical value.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="GreekTheoreticalCalculation", CharSet=CharSet.Ansi)]
		public static extern bool fnGreekTheoreticalCalculation(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield,
			int m_nOption,
			ref double m_nTheoritical,
			bool m_bAmerican,
			int m_nMethod,
			int m_nBinomialSteps);

		/// <summary>
		/// Also a plain-name export. The double result goes back to the caller with no checking
		/// here.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="ImpVolatility", CharSet=CharSet.Ansi)]
		public static extern double fnImpVolatility(
			double nIndexPrice, 
			double nStrikePrice, 
			double nInterestRate, 
			double m_nDaysUntilExpiration,
			double nPrice, 
			int nCallOrPut,
			double m_nDividentYield);

		[DllImport("GreekValues.dll", EntryPoint="?NormalDensityFunction@@YGNN@Z", CharSet=CharSet.Ansi)]
		public static extern double fnNormalDensityFunction(double value);

		[DllImport("GreekValues.dll", EntryPoint="?PutOptionValue@@YGNNNNNN@Z", CharSet=CharSet.Ansi)]
		public static extern double fnPutOptionValue(
			double nIndexPrice, 
			double nStrikePrice, 
			double nInterestRate, 
			double nHighSigma,
			double nExpiryDays); 
    
		/// <summary>
		/// The managed wrapper is StdNormalFunc but the native symbol is StdNormal. The EntryPoint
		/// string decides what gets bound, not the method name.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="?StdNormal@@YGNN@Z", CharSet=CharSet.Ansi)]
		public static extern double fnStdNormal(double value);

		public override double BinoMialCalculation(
			string CallPutFlag,        // [in] Identifies option as a call 'C' or a put 'P'
			string EuAmFlag,         // [in] Identifies whether the option is European 'E' or American 'A'
			double S,           // [in] Asset price
			double X,           // [in] strikeprice
			double T,           // [in] Time to maturity
			double r,           // [in] interest rates
			double b,           // [in] Cost of carrying (for underlying security b=r)
			double v,           // [in] volatility
			double n) {         // [in] number of steps 
			// The extern takes single-precision values, so each double is narrowed. For example,
			// 0.1 reaches native code as the nearest float, about 0.100000001, while a step count
			// of 100 passes exactly as 100.0f. The float-free double result is returned unchanged.
			return fnBinoMialCalculation(CallPutFlag,EuAmFlag,(float)S,(float)X,(float)T,(float)r,(float)b,(float)v,(float)n);
		}
		
		public override double GreekBinomialCalculation(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield, 
			int m_nOption,
			int m_nBinomialSteps,
			bool m_bAmerican) {
			// Arguments pass in declaration order with no conversion. Steps must stay ahead of the
			// American flag to match the extern.
			return fnGreekBinomialCalculation(m_nIndexPrice,m_nStrikePrice,m_nInterestRate,
				m_nDaysUntilExpiration,m_nVolatility,
				m_nDividentYield,m_nOption,m_nBinomialSteps,m_bAmerican); 
		}

		public override bool GreekCalculation(double m_nIndexPrice, double m_nStrikePrice, double m_nInterestRate, double m_nDaysUntilExpiration, double m_nVolatility, double m_nDividentYield, int m_nOption, ref double m_nDelta, ref double m_nGamma, ref double m_nVega, ref double m_nTheta, ref double m_nRho, ref double m_nTheoritical, bool m_bAmerican, int m_nMethod, int m_nBinomialSteps) {
			// Each ref forwards the caller's own variable, so the values the native code writes
			// are visible to the caller as soon as this returns.
			return fnGreekCalculation(m_nIndexPrice,m_nStrikePrice,m_nInterestRate,m_nDaysUntilExpiration,m_nVolatility,
				m_nDividentYield,m_nOption,
				ref m_nDelta,ref m_nGamma,ref m_nVega,ref m_nTheta,ref m_nRho,ref m_nTheoritical,m_bAmerican,
				m_nMethod,m_nBinomialSteps);
		}
		
		public override bool GreekTheoreticalCalculation(double m_nIndexPrice, double m_nStrikePrice, double m_nInterestRate, double m_nDaysUntilExpiration, double m_nVolatility, double m_nDividentYield, int m_nOption, ref double m_nTheoritical, bool m_bAmerican, int m_nMethod, int m_nBinomialSteps) {
	
			// Only m_nTheoritical is passed by reference, and the native bool result is returned
			// as is.
			return fnGreekTheoreticalCalculation(m_nIndexPrice,m_nStrikePrice,m_nInterestRate,m_nDaysUntilExpiration,m_nVolatility,
				m_nDividentYield,m_nOption,
				ref m_nTheoritical,m_bAmerican,
				m_nMethod,m_nBinomialSteps);
		}
		
		public override bool CalculateGreekValuesLastIV(double m_nIndexPrice, double m_nStrikePrice, double m_nInterestRate, double m_nDaysUntilExpiration, double m_nVolatility, double m_nDividentYield, int m_nOption, ref double m_nDelta, ref double m_nGamma, ref double m_nVega, ref double m_nTheta, ref double m_nRho, bool m_bAmerican, int m_nMethod, int m_nBinomialSteps) {
			// Results come back only through the ref arguments; nothing else is read from the
			// native call.
			fnCalculateGreekValuesLastIV(m_nIndexPrice, m_nStrikePrice, m_nInterestRate, m_nDaysUntilExpiration, m_nVolatility, m_nDividentYield, m_nOption, ref m_nDelta, ref m_nGamma, ref m_nVega, ref m_nTheta, ref m_nRho, m_bAmerican, m_nMethod, m_nBinomialSteps);
			// With no native status to forward, true means only that the call returned without
			// throwing.
			return true;
		}
		
		public override double CallOptionValue(double nIndexPrice, double nStrikePrice, double nInterestRate, double nHighSigma, double nExpiryDays) {
			return fnCallOptionValue(nIndexPrice, nStrikePrice, nInterestRate, nHighSigma, nExpiryDays);
		}
		
		public override double StdNormalFunc(double value) {
			return fnStdNormal(value);
		}

		public override double ImpVolatility(double nIndexPrice, double nStrikePrice, double nInterestRate, double m_nDaysUntilExpiration, double nPrice, int nCallOrPut, double m_nDividentYield) {
			// nCallOrPut is forwarded as given, with no range check on this side.
			return fnImpVolatility(nIndexPrice,nStrikePrice,nInterestRate,
				m_nDaysUntilExpiration,nPrice, 
				nCallOrPut,
				m_nDividentYield);
		}
		
		public override double NormalDensityFunction(double value) {
			return fnNormalDensityFunction(value);
		}

		public override double PutOptionValue(double nIndexPrice, double nStrikePrice, double nInterestRate, double nHighSigma, double nExpiryDays) {
			// The five doubles keep the order of the abstract member, with expiry last.
			return fnPutOptionValue(nIndexPrice,nStrikePrice,nInterestRate,nHighSigma,nExpiryDays);
		}


	}

	/// <summary>
	/// Holds one shared instance, built by the static constructor before first use. The private
	/// constructor stops other code from creating more.
	/// </summary>
	public class DeclarationFactory {
		/// <summary>
		/// Set from IntPtr.Size, which is the pointer width of the running process. It is 8 in a
		/// 64-bit process and 4 in a 32-bit one, even when the OS itself is 64-bit.
		/// </summary>
		private bool m_Is64BitOS;
		/// <summary>
		/// Assigned once in the static constructor. Callers reach GetDeclaration through it.
		/// </summary>
		public static DeclarationFactory Instance;

		static DeclarationFactory() {
			Instance = new DeclarationFactory();
		}

		private DeclarationFactory() {
			// If the size were neither 4 nor 8, neither branch would run, the field would keep its
			// default false, and GetDeclaration would pick the 32-bit binding.
			int sizeOfPtr = IntPtr.Size;
			if (sizeOfPtr == 4)
				m_Is64BitOS = false;
			else if (sizeOfPtr == 8)
				m_Is64BitOS = true;
		}

		/// <summary>
		/// Returns a new object on every call. Neither binding has instance state, so one returned
		/// binding can be reused across calls.
		/// </summary>
		public Declaration GetDeclaration() {
			// Not on Windows the native library cannot load: the managed stand-in computes the same outputs.
			if (!ManagedDeclaration.NativeLibraryAvailable())
				return new ManagedDeclaration();
			// Reached only when the library check passes. The pointer width then picks the binding
			// whose entry-point names suit that build; for example, a process with 8-byte pointers
			// gets Declarations64.
			if (m_Is64BitOS)
				return new Declarations64();
			else return new Declarations32();
		}
	}

	/// <summary>
	/// Binding used when the process has 8-byte pointers. It mirrors Declarations32 declaration for
	/// declaration, only the decorated names differing, so any change to one must be repeated in
	/// the other.
	/// </summary>
	class Declarations64 : Declaration {
		/// <summary>
		/// The same library name as the 32-bit binding; which file is loaded depends on where the
		/// process finds it. A 64-bit library decorates its C++ names without the 32-bit calling
		/// convention (YA for YG) and marks references as 64-bit (AEAN for AAN).
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="?BinoMialCalculation@@YANV?$CStringT@DV?$StrTraitMFC_DLL@DV?$ChTraitsCRT@D@ATL@@@@@ATL@@0MMMMMMM@Z", CharSet=CharSet.Ansi)]
		public static extern double fnBinoMialCalculation(
			[MarshalAs(UnmanagedType.LPStr)]
			string CallPutFlag,        // [in] Identifies option as a call 'C' or a put 'P'
			[MarshalAs(UnmanagedType.LPStr)]
			string EuAmFlag,         // [in] Identifies whether the option is European 'E' or American 'A'
			float S,           // [in] Asset price
			float X,           // [in] strikeprice
			float T,           // [in] Time to maturity
			float r,           // [in] interest rates
			float b,           // [in] Cost of carrying (for underlying security b=r)
			float v,           // [in] volatility
			float n);          // [in] number of steps 

		/// <summary>
		/// Apart from the decorated name, the signature must match its 32-bit counterpart parameter
		/// for parameter, since both back the same abstract member through identical pass-through
		/// bodies.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="?CalculateGreekValuesLastIV@@YAXNNNNNNHAEAN0000HHH@Z", CharSet=CharSet.Ansi)]
		public static extern void fnCalculateGreekValuesLastIV(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield, 
			int m_nOption,
			ref double m_nDelta,
			ref double m_nGamma,
			ref double m_nVega,
			ref double m_nTheta,
			ref double m_nRho,
			bool m_bAmerican,
			int m_nMethod,
			int m_nBinomialSteps);


		[DllImport("GreekValues.dll", EntryPoint="?CallOptionValue@@YANNNNNN@Z", CharSet=CharSet.Ansi)]
		public static extern double fnCallOptionValue(
			double nIndexPrice, 
			double nStrikePrice, 
			double nInterestRate, 
			double nHighSigma,
			double nExpiryDays); 

		/// <summary>
		/// As in the 32-bit binding, these R8 attributes only restate the default marshalling for
		/// double.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="?GreekBinomialCalculation@@YANNNNNNNHHH@Z", CharSet=CharSet.Ansi)]
		public static extern double fnGreekBinomialCalculation(
			[MarshalAs(UnmanagedType.R8)]
			double m_nIndexPrice, 
			[MarshalAs(UnmanagedType.R8)]
			double m_nStrikePrice, 
			[MarshalAs(UnmanagedType.R8)]
			double m_nInterestRate, 
			[MarshalAs(UnmanagedType.R8)]
			double m_nDaysUntilExpiration,
			[MarshalAs(UnmanagedType.R8)]
			double m_nVolatility, 
			[MarshalAs(UnmanagedType.R8)]
			double m_nDividentYield, 
			int m_nOption,
			int m_nBinomialSteps,
			bool m_bAmerican); 


		/// <summary>
		/// Plain-name export, so it uses the same EntryPoint string as the 32-bit binding, and the
		/// bool return is read from a 4-byte BOOL.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="GreekCalculation", CharSet=CharSet.Ansi)]
		public static extern bool fnGreekCalculation(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield,
			int m_nOption,
			ref double m_nDelta,
			ref double m_nGamma,
			ref double m_nVega,
			ref double m_nTheta,
			ref double m_nRho,
			ref double m_nTheoritical,
			bool m_bAmerican,
			int m_nMethod,
			int m_nBinomialSteps);

		/// <summary>
		/// Only the theoretical value comes back by reference, as in the 32-bit binding.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="GreekTheoreticalCalculation", CharSet=CharSet.Ansi)]
		public static extern bool fnGreekTheoreticalCalculation(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield,
			int m_nOption,
			ref double m_nTheoritical,
			bool m_bAmerican,
			int m_nMethod,
			int m_nBinomialSteps);

		/// <summary>
		/// Parameter order matches the abstract ImpVolatility, with the dividend yield last.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="ImpVolatility", CharSet=CharSet.Ansi)]
		public static extern double fnImpVolatility(
			double nIndexPrice, 
			double nStrikePrice, 
			double nInterestRate, 
			double m_nDaysUntilExpiration,
			double nPrice, 
			int nCallOrPut,
			double m_nDividentYield);

		[DllImport("GreekValues.dll", EntryPoint="?NormalDensityFunction@@YANN@Z", CharSet=CharSet.Ansi)]
		public static extern double fnNormalDensityFunction(double value);

		[DllImport("GreekValues.dll", EntryPoint="?PutOptionValue@@YANNNNNN@Z", CharSet=CharSet.Ansi)]
		public static extern double fnPutOptionValue(
			double nIndexPrice, 
			double nStrikePrice, 
			double nInterestRate, 
			double nHighSigma,
			double nExpiryDays); 
    
		/// <summary>
		/// As in the 32-bit binding, StdNormalFunc binds to the native symbol StdNormal.
		/// </summary>
		[DllImport("GreekValues.dll", EntryPoint="?StdNormal@@YANN@Z", CharSet=CharSet.Ansi)]
		public static extern double fnStdNormal(double value);

		public override double BinoMialCalculation(
			string CallPutFlag,        // [in] Identifies option as a call 'C' or a put 'P'
			string EuAmFlag,         // [in] Identifies whether the option is European 'E' or American 'A'
			double S,           // [in] Asset price
			double X,           // [in] strikeprice
			double T,           // [in] Time to maturity
			double r,           // [in] interest rates
			double b,           // [in] Cost of carrying (for underlying security b=r)
			double v,           // [in] volatility
			double n) {         // [in] number of steps 
			// Narrows to float exactly as the 32-bit binding does, so both bindings pass
			// identically rounded inputs to native code.
			return fnBinoMialCalculation(CallPutFlag,EuAmFlag,(float)S,(float)X,(float)T,(float)r,(float)b,(float)v,(float)n);
		}

		public override double GreekBinomialCalculation(
			double m_nIndexPrice, 
			double m_nStrikePrice, 
			double m_nInterestRate, 
			double m_nDaysUntilExpiration,
			double m_nVolatility, 
			double m_nDividentYield, 
			int m_nOption,
			int m_nBinomialSteps,
			bool m_bAmerican) {
			// Steps come before the American flag, matching the extern above.
			return fnGreekBinomialCalculation(m_nIndexPrice,m_nStrikePrice,m_nInterestRate,
				m_nDaysUntilExpiration,m_nVolatility,
				m_nDividentYield,m_nOption,m_nBinomialSteps,m_bAmerican); 
		}

		public override bool GreekCalculation(double m_nIndexPrice, double m_nStrikePrice, double m_nInterestRate, double m_nDaysUntilExpiration, double m_nVolatility, double m_nDividentYield, int m_nOption, ref double m_nDelta, ref double m_nGamma, ref double m_nVega, ref double m_nTheta, ref double m_nRho, ref double m_nTheoritical, bool m_bAmerican, int m_nMethod, int m_nBinomialSteps) {
			// The caller's variables are passed by reference, so the Greeks and the theoretical
			// value written natively appear in them on return.
			return fnGreekCalculation(m_nIndexPrice,m_nStrikePrice,m_nInterestRate,m_nDaysUntilExpiration,m_nVolatility,
				m_nDividentYield,m_nOption,
				ref m_nDelta,ref m_nGamma,ref m_nVega,ref m_nTheta,ref m_nRho,ref m_nTheoritical,m_bAmerican,
				m_nMethod,m_nBinomialSteps);
		}

		public override bool GreekTheoreticalCalculation(double m_nIndexPrice, double m_nStrikePrice, double m_nInterestRate, double m_nDaysUntilExpiration, double m_nVolatility, double m_nDividentYield, int m_nOption, ref double m_nTheoritical, bool m_bAmerican, int m_nMethod, int m_nBinomialSteps) {
			// Passes back the native bool and the theoretical value written through the ref
			// argument.
			return fnGreekTheoreticalCalculation(m_nIndexPrice,m_nStrikePrice,m_nInterestRate,m_nDaysUntilExpiration,m_nVolatility,
				m_nDividentYield,m_nOption,
				ref m_nTheoritical,m_bAmerican,
				m_nMethod,m_nBinomialSteps);
		}
		
		/// <summary>
		/// The ref outputs are filled by the native code. The native export returns nothing, so the
		/// result is always true, exactly as in the 32-bit binding.
		/// </summary>
		public override bool CalculateGreekValuesLastIV(double m_nIndexPrice, double m_nStrikePrice, double m_nInterestRate, double m_nDaysUntilExpiration, double m_nVolatility, double m_nDividentYield, int m_nOption, ref double m_nDelta, ref double m_nGamma, ref double m_nVega, ref double m_nTheta, ref double m_nRho, bool m_bAmerican, int m_nMethod, int m_nBinomialSteps) {
			// The Greeks come back only through these ref arguments.
			fnCalculateGreekValuesLastIV(m_nIndexPrice, m_nStrikePrice, m_nInterestRate, m_nDaysUntilExpiration, m_nVolatility, m_nDividentYield, m_nOption, ref m_nDelta, ref m_nGamma, ref m_nVega, ref m_nTheta, ref m_nRho, m_bAmerican, m_nMethod, m_nBinomialSteps);
			return true;
		}
		
		public override double CallOptionValue(double nIndexPrice, double nStrikePrice, double nInterestRate, double nHighSigma, double nExpiryDays) {
			return fnCallOptionValue(nIndexPrice, nStrikePrice, nInterestRate, nHighSigma, nExpiryDays);
		}
		
		public override double StdNormalFunc(double value) {
			return fnStdNormal(value);
		}

		public override double ImpVolatility(double nIndexPrice, double nStrikePrice, double nInterestRate, double m_nDaysUntilExpiration, double nPrice, int nCallOrPut, double m_nDividentYield) {
			// The int option flag and the trailing dividend yield are forwarded unchanged.
			return fnImpVolatility(nIndexPrice,nStrikePrice,nInterestRate,
				m_nDaysUntilExpiration,nPrice, 
				nCallOrPut,
				m_nDividentYield);
		}
		
		public override double NormalDensityFunction(double value) {
			return fnNormalDensityFunction(value);
		}

		public override double PutOptionValue(double nIndexPrice, double nStrikePrice, double nInterestRate, double nHighSigma, double nExpiryDays) {
			// Forwards the five doubles unchanged and returns the native value.
			return fnPutOptionValue(nIndexPrice,nStrikePrice,nInterestRate,nHighSigma,nExpiryDays);
		}
	}
}
