using MATCH.ELVALIX;
using Microsoft.Win32;

namespace NewProtector
{
    public class NewProtectorConnectionSettings : RegConnection
    {
        public NewProtectorConnectionSettings()
            : base(@"SOFTWARE\RENBEMEX\Protector\COMPONENTDATABASE")
        {
        }

        /// <summary>
        /// Returns the names of the connections stored under the base registry key. If the key is
        /// absent, an empty array is returned instead of null.
        /// </summary>
        public string[] GetConnectionKeys()
        {
            RegistryKey key = BaseRegKey;
            if (key != null)
            {
                return key.GetSubKeyNames() ?? new string[0];
            }
            return new string[0];
        }
    }
}
