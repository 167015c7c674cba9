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

        private string storedPassword = "";

        public override void Load(string ConnectionKeyName)
        {
            base.Load(ConnectionKeyName);
            storedPassword = ConnectionRegKey.GetValue("PASSWORD", "").ToString();
        }

        /// <summary>
        /// A stored password longer than 100 characters is in the longer cipher (Cryptography with
        /// useRC2), which SingleSignOn requires and RegConnection cannot read; shorter ones are read
        /// as RegConnection reads them.
        /// </summary>
        public override string SqlPassword
        {
            get { return storedPassword.Length > 100 ? Cryptography.Decrypt(storedPassword, true) : base.SqlPassword; }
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
