namespace MATCH.ELVALIX
{
    /// <summary>
    /// Service numbers of the NewProtector services, as the service table of the database
    /// (sp_AdminServiceController) knows them.
    /// </summary>
    public static class Service
    {
        public const int AutoSMS = 264;
        public const int ClientLimitUpdate = 265;
    }
}

namespace MATCH.ELVALIX.Common.Enums
{
    public class Enums
    {
        /// <summary>Service numbers, as the database's service table knows them.</summary>
        public enum ServiceNo
        {
            SecurityCollateral = 266,
            PeakPosition = 267
        }

        /// <summary>Exchange numbers (n_ExNo).</summary>
        public enum ExchangeSegment
        {
            NSE = 1,
            MCX = 5,
            NCDEX = 6
        }
    }
}
