/*
 * Wraps a registry key under LocalMachine behind IRegistry. A name of the form "path@value" is
 * read or written in that subkey, which is created if it is missing. The typed GetValue overloads
 * box the default and convert the result of the object overload.
 */
using System;
using Microsoft.Win32;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Win
{
  public class Registry : IRegistry
  {
    private string baseKeyPath;
    private RegistryKey registry;

    public Registry(string BaseKeyPath)
    {
      this.baseKeyPath = BaseKeyPath;
      // CreateSubKey opens the key, or creates it if absent, with write access; it throws if
      // access is denied.
      this.registry = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(baseKeyPath);
    }

    public Registry() : this("Software\\RALVARIA\\MATCH Report Builder")
    {
    }

    /// <summary>
    /// Wraps a key that is already open; baseKeyPath stays null.
    /// </summary>
    private Registry(RegistryKey Key)
    {
      this.registry = Key;
    }

    public string CurrentKeyName
    {
      get
      {
        return this.registry.Name;
      }
    }

    public object GetValue(string Name)
    {
      return this.registry.GetValue(Name, null);
    }

    /// <summary>
    /// Trace: "Settings@Width" reads value "Width" from subkey "Settings". Because index must be
    /// above 0, a name that starts with '@' is read as a plain value name. DefaultValue is returned
    /// when the value is missing.
    /// </summary>
    public object GetValue(String Name, object DefaultValue)
    {
      int index = Name.IndexOf('@');
      if (index > 0)
      {
        string keyPath = Name.Substring(0, index);
        Name = Name.Substring(index + 1);
        return this.registry.CreateSubKey(keyPath).GetValue(Name, DefaultValue);
      }
      else
        return this.registry.GetValue(Name, DefaultValue);
    }

    public int GetValue(String Name, int DefaultValue)
    {
      // The cast to object selects the general overload; Convert throws when a stored string is
      // not numeric.
      return Convert.ToInt32(this.GetValue(Name, (object) DefaultValue));
    }

    public string GetValue(String Name, string DefaultValue)
    {
      return this.GetValue(Name, (object) DefaultValue).ToString();
    }

    public bool GetValue(String Name, bool DefaultValue)
    {
      return Convert.ToBoolean(this.GetValue(Name, (object) DefaultValue));
    }

    /// <summary>
    /// Uses the same "path@value" split as GetValue and creates the subkey if it is missing.
    /// </summary>
    public void SetValue(String Name, object Value)
    {
      int index = Name.IndexOf('@');
      if (index > 0)
      {
        string keyPath = Name.Substring(0, index);
        Name = Name.Substring(index + 1);
        this.registry.CreateSubKey(keyPath).SetValue(Name, Value);
      }
      else
        this.registry.SetValue(Name, Value);
    }

    /// <summary>
    /// Opens the subkey, or creates it if absent, and wraps it in a new instance.
    /// </summary>
    public IRegistry OpenKey(string KeyPath)
    {
      return new Registry(this.registry.CreateSubKey(KeyPath));
    }

    /// <summary>
    /// false means a missing key is ignored instead of throwing.
    /// </summary>
    public void DeleteKey(string KeyPath)
    {
      this.registry.DeleteSubKey(KeyPath, false);
    }

    public bool KeyExists(string KeyPath)
    {
      // Opens read-only, just to test presence; the handle is closed at once.
      RegistryKey rKey = this.registry.OpenSubKey(KeyPath);
      
      if(rKey == null)
        return false;

      rKey.Close();
      return true;
    }

    public string[] GetSubkeyNames()
    {
      return this.registry.GetSubKeyNames();
    }
  }
}
