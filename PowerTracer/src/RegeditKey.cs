using Microsoft.Win32;

namespace PowerTracer_Reg
{
    /// <summary>
    /// The program's settings in the registry, as strings under one key of the current user.
    /// </summary>
    public static class RegeditKey
    {
        private const string Key_Path = "Software\\PowerTracer";

        /// <summary>
        /// The stored string, or null when the name has no value yet.
        /// </summary>
        public static string Read_Reg(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key_Path))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        public static void Write_Reg(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key_Path))
            {
                key.SetValue(name, value);
            }
        }
    }
}
