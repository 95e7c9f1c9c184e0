using Microsoft.Win32;

namespace Talrerex
{
    /// <summary>
    /// Keeps named strings, such as the install id, under HKEY_CURRENT_USER\Software\Talrerex.
    /// </summary>
    public static class RegistryHelper
    {
        private const string KeyPath = @"Software\Talrerex";

        /// <summary>
        /// Returns the stored string, or null when there is none.
        /// </summary>
        public static string Read(string name)
        {
            using (RegistryKey Key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return Key == null ? null : Key.GetValue(name) as string;
            }
        }

        public static void Write(string name, string value)
        {
            using (RegistryKey Key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                Key.SetValue(name, value);
            }
        }
    }
}
