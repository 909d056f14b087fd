using Microsoft.Win32;

namespace mcePhone.Utils
{
    /// <summary>
    /// Reads and writes string values in the registry.
    /// </summary>
    public static class RegistryUtil
    {
        /// <summary>
        /// This function will be used to read a value from the registry.
        /// </summary>
        /// <param name="root">The root key, such as Registry.LocalMachine.</param>
        /// <param name="key">The path of the key below root, with or without a leading backslash.</param>
        /// <param name="name">The name of the value; "" for the key's default value.</param>
        /// <param name="defaultValue">Returned where the key or the value is missing.</param>
        /// <returns>The value as a string.</returns>
        public static string ReadFromRegistry(RegistryKey root, string key, string name, string defaultValue)
        {
            using (RegistryKey regKey = root.OpenSubKey(key.TrimStart('\\')))
            {
                object value = regKey == null ? null : regKey.GetValue(name);
                return value == null ? defaultValue : value.ToString();
            }
        }

        /// <summary>
        /// This function will be used to write a value into the registry, creating the key where needed.
        /// </summary>
        /// <param name="root">The root key, such as Registry.LocalMachine.</param>
        /// <param name="key">The path of the key below root, with or without a leading backslash.</param>
        /// <param name="name">The name of the value.</param>
        /// <param name="value">The value to store.</param>
        public static void WriteToRegistry(RegistryKey root, string key, string name, string value)
        {
            using (RegistryKey regKey = root.CreateSubKey(key.TrimStart('\\')))
            {
                regKey.SetValue(name, value);
            }
        }
    }
}
