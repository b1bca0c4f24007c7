using System;
using Microsoft.Win32;

namespace RegistryCL
{
    /// <summary>
    /// Creates registry keys and writes string values under a hive.
    /// </summary>
    public class RegistryWriter
    {
        /// <summary>
        /// Creates the key <paramref name="name"/> under <paramref name="parent"/> (a path from the
        /// hive) if it is not there yet. The parent must exist.
        /// </summary>
        public void WriteSubKey(KEY_BASE keyBase, string parent, string name)
        {
            using (RegistryKey parentKey = Open(keyBase, parent))
            using (RegistryKey key = parentKey.CreateSubKey(name))
            {
            }
        }

        /// <summary>
        /// Writes the string value <paramref name="name"/> = <paramref name="value"/> in the
        /// existing key <paramref name="key"/> (a path from the hive).
        /// </summary>
        public void WriteValueName(KEY_BASE keyBase, string key, string name, string value)
        {
            using (RegistryKey valueKey = Open(keyBase, key))
            {
                valueKey.SetValue(name, value, RegistryValueKind.String);
            }
        }

        private static RegistryKey Open(KEY_BASE keyBase, string path)
        {
            RegistryKey key = Hive(keyBase).OpenSubKey(path, true);
            if (key == null)
            {
                throw new ArgumentException("The registry key does not exist: " + path);
            }
            return key;
        }

        private static RegistryKey Hive(KEY_BASE keyBase)
        {
            switch (keyBase)
            {
                case KEY_BASE.HKEY_LOCAL_MACHINE:
                    return Registry.LocalMachine;
                default:
                    throw new ArgumentOutOfRangeException(nameof(keyBase));
            }
        }
    }
}
