using System;

using Microsoft.Win32;

namespace EvvaRo.Utilities.EasyRegistry
{
    // Reads and writes the string values of one registry key. A missing key is no error: its
    // values read as their defaults.
    public class EasyRegistry : IDisposable
    {
        protected RegistryKey key;

        public EasyRegistry(RegistryKey root, string subkey)
                : this(root, subkey, false)
        {
        }
        public EasyRegistry(RegistryKey root, string subkey, bool writable)
        {
            // A writable key is created when it is missing.
            this.key = writable ? root.CreateSubKey(subkey) : root.OpenSubKey(subkey);
        }

        public string GetValue(string name, string defaultValue)
        {
            return (this.key == null) ? defaultValue : (string)this.key.GetValue(name, defaultValue);
        }
        public void SetValue(string name, string value)
        {
            this.key.SetValue(name, value);
        }

        public void Dispose()
        {
            if (this.key != null) this.key.Close();
        }
    }
}
