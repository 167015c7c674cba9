/*
 * Holds date, time and number format patterns as readonly fields on one shared instance, which the
 * static constructor builds once and callers reach through Instance.
 */
namespace RENBEMEX.Match.Common.Constants
{
    /// <summary>
    /// This singleton class holds formatting strings
    /// </summary>
	public class Formatting
	{
        private static Formatting objInstance;

        #region Constants
        
        public readonly string DATE_FORMAT_DDMMYYYY = "ddMMyyyy";
        public readonly string DATE_FORMAT_HHmmss = "HHmmss";
        /// <summary>
        /// The slash is the culture's date separator in .NET custom formats, so output may not show
        /// a literal slash.
        /// </summary>
        public readonly string DATE_FORMAT_DDbsMMbsYYYY = "dd/MM/yyyy";
        public readonly string DATE_DISPLAY_FORMAT = "dd-MM-yyyy";
        public readonly string LONG_DATE_DISPLAY_FORMAT = "dd-MM-yyyy hh:mm:ss ttt";
        public readonly string LONG_DATE_DISPLAY_FORMAT_24Hr = "dd-MM-yyyy HH:mm:ss";
        public readonly string SHORT_DATE_UNIVERSAL_FORMAT = "yyyy-MM-dd";
        public readonly string LONG_DATE_UNIVERSAL_FORMAT = "yyyy-MM-dd HH:mm:ss";
        public readonly string SHORT_DATE_UNIVERSAL_FORMAT_PLAIN = "yyyyMMdd";
        public readonly string DATE_DISPLAY_FORMAT_PLAIN = "ddMMyyyy";
        public readonly string SHORT_DATE_FORMAT_DDMMYY = "ddMMyy";
        public readonly string SHORT_DATE_FORMAT_DDMM = "ddMM";
        public readonly string LONG_DATE_UNIVERSAL_FORMAT_PLAIN = "yyyyMMddHHmmss";
        /// <summary>
        /// The grouping and decimal symbols come from the formatting culture, so 1234.5 gives
        /// "1,234.5000" under a comma-grouping culture.
        /// </summary>
        public readonly string PRICE_FORMAT = "###,###,###,###.0000";
        public readonly string VALUE_FORMAT = "###,###,###,###.00";
        /// <summary>
        /// No decimal places, so 1234.6 rounds to "1,235".
        /// </summary>
        public readonly string NUMBER_FORMAT = "###,###,###,###";
		#endregion

        /// <summary>
        /// default private constructor of the class
        /// </summary>
		private Formatting(){}

        /// <summary>
        /// Runs once before first access, so Instance never returns null.
        /// </summary>
        static Formatting()
        {
            objInstance=new Formatting();
        }

        public static Formatting Instance
        {
            get
            {
                return objInstance;
            }
        }
	}
}
