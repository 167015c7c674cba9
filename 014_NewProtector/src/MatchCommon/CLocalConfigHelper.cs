using Microsoft.Win32;

namespace MatchCommon
{
    /// <summary>
    /// Per-user settings of the desktop screens (such as window positions), kept under
    /// HKCU\Software\RENBEMEX\Protector\LocalConfig.
    /// </summary>
    public class CLocalConfigHelper
    {
        private static readonly CLocalConfigHelper instance = new CLocalConfigHelper();
        private const string KeyPath = @"Software\RENBEMEX\Protector\LocalConfig";

        private CLocalConfigHelper()
        {
        }

        public static CLocalConfigHelper Instance
        {
            get { return instance; }
        }

        /// <summary>The stored value, or null when none is stored.</summary>
        public string GetConfig(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                return key == null ? null : key.GetValue(name) as string;
        }

        public void UpdateConfig(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                key.SetValue(name, value);
        }
    }
}
