/*
 * Loads one named database connection's settings from a subkey under a base key in
 * HKEY_LOCAL_MACHINE, exposes them as properties and writes them back with Save. The constructor
 * opens the base key writable and throws if it is missing. Load opens the named subkey, copies its
 * values into fields and sets ConnectionLoaded; the properties call IsConnectionLoaded, so Load
 * must succeed before they are used. GetConnectionKeys lists candidate names from a
 * comma-separated value on the base key. The password goes through Cryptography only when the
 * stored value is 100 characters or longer.
 */
using System;
using Microsoft.Win32;
using MATCH;

using MATCH.CASH;

namespace MATCH.ELVALIX
{
    /// <summary>
    /// Summary description for RegConnection.
    /// </summary>
    public class RegConnection
    {
        #region DataMember
        protected bool PlainPassword;
        protected RegistryKey ConnectionRegKey;
        protected RegistryKey BaseRegKey;
        protected string DatabaseConnectionValueName;
        /// <summary>
        /// Set by Load: true after all values are read, false when Load fails.
        /// </summary>
        public bool ConnectionLoaded;
        private string connectionKey;
        private string applicationPath;
        private string dsn;
        private string componentServer;
        private string sqlServer;
        private string sqlUserId;
        private string sqlPassword;
        private string sqlDatabase;
        #endregion

        #region Properties
        public string ConnectionKey
        {
            get
            {
                IsConnectionLoaded();
                return this.connectionKey;
            }
        }
        public string ApplicationPath
        {
            get
            {
                IsConnectionLoaded();
                return this.applicationPath;
            }
            set
            {
                IsConnectionLoaded();
                this.applicationPath = value;
            }
        }
        public string DSN
        {
            get
            {
                IsConnectionLoaded();
                return this.dsn;
            }
            set
            {
                IsConnectionLoaded();
                this.dsn = value;
            }
        }
        public string ComponentServer
        {
            get
            {
                IsConnectionLoaded();
                return this.componentServer;
            }
            set
            {
                IsConnectionLoaded();
                this.componentServer = value;
            }
        }
        public string SqlServer
        {
            get
            {
                IsConnectionLoaded();
                return this.sqlServer;
            }
            set
            {
                IsConnectionLoaded();
                this.sqlServer = value;
            }
        }
        public string SqlUserId
        {
            get
            {
                IsConnectionLoaded();
                return this.sqlUserId;
            }
            set
            {
                IsConnectionLoaded();
                this.sqlUserId = value;
            }
        }
        public virtual string SqlPassword
        {
            get
            {
                IsConnectionLoaded();
                // Stored values under 100 characters are returned as they are; longer ones are run
                // through Cryptography.Decrypt on every read.
                if (this.sqlPassword.Length < 100)
                    return this.sqlPassword;
                else
                    return Cryptography.Decrypt(this.sqlPassword);
            }
            set
            {
                IsConnectionLoaded();
                // The length test looks at the currently stored value, not the new one, so the
                // existing format decides whether the new password is encrypted.
                if (this.sqlPassword.Length < 100)
                    this.sqlPassword = value;
                else
                    this.sqlPassword = Cryptography.Encrypt(value);
            }
        }
        public string SqlDatabase
        {
            get
            {
                IsConnectionLoaded();
                return this.sqlDatabase;
            }
            set
            {
                IsConnectionLoaded();
                this.sqlDatabase = value;
            }
        }
        public string ConnectionString
        {
            get
            {
                // Built directly from the fields, but the SqlPassword getter still calls the load
                // guard, so this throws before a successful Load.
                return "Data Source=" + sqlServer + ";Initial Catalog=" + sqlDatabase + ";User Id=" + sqlUserId + ";Password=" + SqlPassword + ";";
            }
        }
        #endregion

        public RegConnection() : this(@"Software\Stock@Market\DERIVATIVES\COMPONENTDATABASE\")
        {

        }

        /// <summary>
        /// Opens the same default path as the parameterless constructor.
        /// </summary>
        public RegConnection(bool UsePlainPassword) : this(@"Software\Stock@Market\DERIVATIVES\COMPONENTDATABASE\")
        {

        }

        public RegConnection(string BaseRegKeyPath)
        {
            ConnectionLoaded = false;
            // Opened writable; null means the path does not exist, which leads to the exception
            // below.
            BaseRegKey = Registry.LocalMachine.OpenSubKey(BaseRegKeyPath, true);
            DatabaseConnectionValueName = "DATABASECONNECTION";
            if (this.BaseRegKey == null)
                throw new Exception("Invalid registry settings.");
        }

        public virtual string[] GetConnectionKeys()
        {
            if (this.BaseRegKey != null)
            {
                // A missing value reads as empty and yields an empty array. Otherwise names are
                // split on commas without trimming, so any space after a comma stays in the next
                // name.
                string keys = this.BaseRegKey.GetValue(DatabaseConnectionValueName, "").ToString();
                if (keys == "")
                    return new string[0];
                return keys.Split(',');
            }
            else
                return new string[0];
        }

        public virtual void Delete(string ConnectionKeyName)
        {
            // Always throws in this class; a subclass has to override it.
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// Opens the subkey writable so that Save can later write through it. Missing values
        /// default to empty strings. Any failure while reading is replaced by an exception naming
        /// the key, and ConnectionLoaded is left false.
        /// </summary>
        public virtual void Load(string ConnectionKeyName)
        {

            // connectionKey is set even if the open below fails, but ConnectionLoaded then stays
            // false, so the properties still refuse access.
            connectionKey = ConnectionKeyName;
            ConnectionRegKey = this.BaseRegKey.OpenSubKey(ConnectionKeyName, true);
            if (ConnectionRegKey != null)
            {
                try
                {
                    this.connectionKey = ConnectionKeyName;
                    this.applicationPath = this.ConnectionRegKey.GetValue("APPLICATIONPATH", "").ToString();
                    this.dsn = this.ConnectionRegKey.GetValue("DSN", "").ToString();
                    this.componentServer = this.ConnectionRegKey.GetValue("COMPONENTSERVER", "").ToString();
                    this.sqlServer = this.ConnectionRegKey.GetValue("SERVERNAME", "").ToString();
                    this.sqlUserId = this.ConnectionRegKey.GetValue("USERID", "").ToString();
                    this.sqlPassword = this.ConnectionRegKey.GetValue("PASSWORD", "").ToString();
                    this.sqlDatabase = this.ConnectionRegKey.GetValue("DATABASENAME", "").ToString();
                    this.ConnectionLoaded = true;
                }
                catch
                {
                    this.ConnectionLoaded = false;
                    throw new Exception("Invalid connection setting for connection key : " + ConnectionKeyName);
                }
            }
            else
            {
                this.ConnectionLoaded = false;
                throw new Exception("No such Connection available (" + ConnectionKeyName + "). Check registry settings.");
            }
        }

        /// <summary>
        /// Writes the fields through the subkey opened by Load, so a successful Load must come
        /// first. The password is written exactly as stored, so an encrypted value stays encrypted.
        /// </summary>
        public virtual void Save()
        {
            this.ConnectionRegKey.SetValue("APPLICATIONPATH", (string)this.applicationPath);
            this.ConnectionRegKey.SetValue("DSN", (string)this.dsn);
            this.ConnectionRegKey.SetValue("COMPONENTSERVER", (string)this.componentServer);
            this.ConnectionRegKey.SetValue("SERVERNAME", (string)this.sqlServer);
            this.ConnectionRegKey.SetValue("USERID", (string)this.sqlUserId);
            this.ConnectionRegKey.SetValue("PASSWORD", (string)this.sqlPassword);
            this.ConnectionRegKey.SetValue("DATABASENAME", (string)this.sqlDatabase);
        }

        public virtual void NewConnection(string ConnectionKeyName)
        {
            throw new Exception("Not implemented");
        }

        /// <summary>
        /// Throws unless ConnectionLoaded is true.
        /// </summary>
        protected void IsConnectionLoaded()
        {
            if (!ConnectionLoaded)
                throw new Exception("Load a connection using load() method before accessing properties.");
            return;
        }

    }
}
