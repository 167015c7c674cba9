using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace NewProtector
{
    /// <summary>
    /// Application-wide state set by Login (or SingleSignOn) and read by the screens and services:
    /// the open connection, system parameters, licence flags and the registry root.
    /// </summary>
    public static class GlobalVariables
    {
        public static ProtectorConnection Connection { get; set; }

        /// <summary>System parameters by number, as GenericMethods.FillSysParamDictionery loads them.</summary>
        public static Dictionary<int, object> SystemParam = new Dictionary<int, object>();

        /// <summary>Exchanges the logged-in user may use, by exchange number.</summary>
        public static Dictionary<int, string> Exchanges = new Dictionary<int, string>();

        /// <summary>Licence holder's name from the licence file.</summary>
        public static string Gs_Manager = string.Empty;

        public static ILogger logger;

        /// <summary>HKLM\Software\RENBEMEX\Protector, the program's registry root.</summary>
        public static RegistryKey RegKey;

        public static bool Gb_Greek;
        public static bool Gb_RMS;
        public static bool Gb_AutoRMS;
        public static bool Gb_EProtector;
        public static bool Gb_SingleSignOn;
        public static bool Gb_NCMSOnline;

        public static int iUserNo;

        public static string Gs_MRBLoginUser;
        public static string Gs_MRBLoginPwd;
        public static string Gs_MRBConnectionKey;

        /// <summary>The database's version, as GenericMethods.LoadDBVersion reads it.</summary>
        public static Version DBVersion = new Version(0, 0);
    }
}
