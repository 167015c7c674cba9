namespace NewProtector
{
    /// <summary>Service numbers, as the database's service table knows them.</summary>
    public enum ProtectorServices
    {
        ManagementDashboard = 262,
        GreeksVision = 263
    }

    /// <summary>Numbers of system parameters (GlobalVariables.SystemParam keys).</summary>
    public static class SystemParameters
    {
        /// <summary>SMS goes through the eBuzz queue instead of the URL gateway.</summary>
        public const int SendSMSByeBuzz = 1000002;
    }
}
