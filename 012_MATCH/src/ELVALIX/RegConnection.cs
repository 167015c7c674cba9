/*
 * Holds one named set of database connection settings kept as values of a subkey under a base key
 * in HKEY_LOCAL_MACHINE. The constructor opens the base key for writing, GetConnectionKeys lists
 * names from its comma-separated value, Load fills the private fields from one subkey and sets
 * ConnectionLoaded, and Save writes the fields back there. The property accessors throw until a
 * Load succeeds.
 */
using System;
using Microsoft.Win32;
using System.Data;
using System.Web;

namespace MATCH.ELVALIX
{
  public class RegConnection
  {
    protected bool PlainPassword;
    protected RegistryKey ConnectionRegKey;
    protected RegistryKey BaseRegKey;
    protected  string DatabaseConnectionValueName;
    /// <summary>
    /// Set only by Load; the property accessors check it through IsConnectionLoaded.
    /// </summary>
    public bool ConnectionLoaded;

    public string ConnectionKey { get { IsConnectionLoaded(); return connectionKey; } }
    public string ApplicationPath { get { IsConnectionLoaded(); return applicationPath; } set { IsConnectionLoaded(); applicationPath = value;  } }
    public string DSN { get { IsConnectionLoaded(); return dsn; } set { IsConnectionLoaded(); dsn = value; } }    
    public string ComponentServer { get { IsConnectionLoaded(); return componentServer; } set { IsConnectionLoaded(); componentServer = value; } }
    public string SqlServer { get { IsConnectionLoaded(); return sqlServer; } set { IsConnectionLoaded(); sqlServer = value; } }
    public string SqlUserId { get { IsConnectionLoaded(); return sqlUserId; } set { IsConnectionLoaded(); sqlUserId = value; } }
    public string SqlPassword { get { 
        IsConnectionLoaded(); 
        // A stored value of 100 or more characters is taken as encrypted and passed through
        // Cryptography.Decrypt; shorter values are returned as plain text.
        if (sqlPassword.Length < 100)
          return sqlPassword;
        else
          return Cryptography.Decrypt(sqlPassword);
    } set { 
        IsConnectionLoaded();
        // The choice rests on the stored value's length, not the new one: with a 120-character
        // value stored, setting "abc" stores Cryptography.Encrypt("abc"); with a short value
        // stored, "abc" is kept as is.
        if (sqlPassword.Length < 100)
          sqlPassword = value;
        else
          sqlPassword = Cryptography.Encrypt(value); 
    } }
    public string SqlDatabase { get { IsConnectionLoaded(); return sqlDatabase; } set { IsConnectionLoaded(); sqlDatabase = value; } }
    public string ConnectionString { 
        get {
            // Other parts come straight from the fields, but SqlPassword still throws if nothing
            // is loaded; server S, database D, user U and password P give "Data Source=S;Initial
            // Catalog=D;User Id=U;Password=P;".
            return string.Format(@"Data Source={0};Initial Catalog={1};User Id={2};Password={3};", sqlServer, sqlDatabase, sqlUserId, SqlPassword); 
        } 
    }
    
    private string connectionKey;
    private string applicationPath;
    private string dsn;
    private string componentServer;
    private string sqlServer;
    private string sqlUserId;
    private string sqlPassword;
    private string sqlDatabase;

   
    public RegConnection():this(@"Software\RalvaRia\DERIVATIVES\COMPONENTDATABASE\")  {
    }
    public RegConnection(bool UsePlainPassword)
      : this(@"Software\RalvaRia\DERIVATIVES\COMPONENTDATABASE\") {
    }
    public RegConnection(string BaseRegKeyPath) {
      ConnectionLoaded = false;
      // OpenSubKey returns null for a missing path, which the check below turns into an exception.
      BaseRegKey = Registry.LocalMachine.OpenSubKey(BaseRegKeyPath, true);
      DatabaseConnectionValueName = "DATABASECONNECTION";
      if (BaseRegKey == null)
        throw new System.Exception("Invalid registry settings.");
    }

    public virtual string[] GetConnectionKeys() {
      RegistryKey BaseKey = BaseRegKey;
      if (BaseKey != null) {
        // A value such as "A,B" gives two keys; a missing or empty value gives an empty array.
        string s = BaseKey.GetValue(DatabaseConnectionValueName, "").ToString();
        if (s== "")
          return new string[]{ };
        else
          return  s.Split(','); 
      }
      return new string[]{ };
    }
    public virtual void Delete(string ConnectionKeyName) {
      throw new System.Exception("Not implemented");
    }

    public virtual void Load(string ConnectionKeyName) {
        connectionKey = ConnectionKeyName;
        // Opened writable so Save can update it; connectionKey is set even when this open fails.
        ConnectionRegKey = BaseRegKey.OpenSubKey(ConnectionKeyName, true);
        if (ConnectionRegKey != null) {
            try {
                connectionKey = ConnectionKeyName;
                // Missing values read as empty strings, so a loaded connection has no null fields.
                applicationPath = ConnectionRegKey.GetValue("APPLICATIONPATH", "").ToString();
                dsn = ConnectionRegKey.GetValue("DSN", "").ToString();
                componentServer = ConnectionRegKey.GetValue("COMPONENTSERVER", "").ToString();
                sqlServer = ConnectionRegKey.GetValue("SERVERNAME", "").ToString();
                sqlUserId = ConnectionRegKey.GetValue("USERID", "").ToString();
                sqlPassword = ConnectionRegKey.GetValue("PASSWORD", "").ToString();
                sqlDatabase = ConnectionRegKey.GetValue("DATABASENAME", "").ToString();
                ConnectionLoaded = true;
            } catch {
                ConnectionLoaded = false;
                throw new System.Exception("Invalid connection setting for connection key : " + ConnectionKeyName);
            }
        }
        else {
            ConnectionLoaded = false;
            throw new System.Exception("No such Connection available (" + ConnectionKeyName + "). Check registry settings.");
        }
    }

    public virtual void Save() {
      // Writes to the subkey opened by Load, and writes the raw sqlPassword so a stored encrypted
      // value stays encrypted.
      ConnectionRegKey.SetValue("APPLICATIONPATH", applicationPath);
      ConnectionRegKey.SetValue("DSN", dsn);
      ConnectionRegKey.SetValue("COMPONENTSERVER", componentServer);
      ConnectionRegKey.SetValue("SERVERNAME", sqlServer);
      ConnectionRegKey.SetValue("USERID", sqlUserId);
      ConnectionRegKey.SetValue("PASSWORD", sqlPassword);
      ConnectionRegKey.SetValue("DATABASENAME", sqlDatabase);
    }
    public virtual void NewConnection(string ConnectionKeyName) {
      throw new System.Exception("Not implemented");
    }

    protected void IsConnectionLoaded() {
      if (!ConnectionLoaded)
        throw new System.Exception("Load a connection using load() method before accessing properties.");
    }
  }
}
