using System.Text;
using Microsoft.Win32;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common.Utilities
{
    /// <summary>
    /// This small utility class is used to share constants for the location and names of things in the registry.
    /// It also is the one location for reading/writing anything in the registry. 
    /// Give that this is for our product, we can stipulate that we read/write to HKLM.
    /// </summary>
    public static class AgentRegistry
    {
        /// <summary>
        /// These are for the root key to where the specific values from each component will be read and written
        /// </summary>
        private static readonly string RootKeyName;

        static AgentRegistry()
        {
            // Default when no candidate key exists yet, so a first write creates the primary path.
            RootKeyName = $@"SOFTWARE\{BrandingHelper.CompanyFolderName}\{BrandingHelper.ProductFolderName}";
            string[] folderPaths =
            {
                // prime folder path (ElteLix for current installation)
                $@"SOFTWARE\{BrandingHelper.CompanyFolderName}\{BrandingHelper.ProductFolderName}",
                // fall back to OPS 5x folder
                $@"SOFTWARE\{BrandingHelper.CompanyFolderName}\OPS Enterprise Edition Device Agent"
            };

            //loop through our hacky array of locations until we find one, then break when we find a 
            //legitimate registry folder path.
            foreach (string folderPath in folderPaths)
            {
                // The first existing key in array order wins; the primary path is checked before
                // the fallback.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(folderPath))
                {
                    if (key != null)
                    {
                        RootKeyName = folderPath;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty subkey yields the root key itself.
        /// </summary>
        private static string FormKeyName(string subKeyName)
        {
            var path = new StringBuilder(RootKeyName);
            if (!string.IsNullOrEmpty(subKeyName))
            {
                path.Append(@"\");
                path.Append(subKeyName);
            }

            return path.ToString();
        }

        public static T ReadLocalMachineValue<T>(string valueName, T defaultValue = default(T))
        {
            return ReadLocalMachineValue(null, valueName, defaultValue);
        }

        public static T ReadLocalMachineValue<T>(string subKeyName, string valueName, T defaultValue = default(T))
        {
            return ReadValue(Registry.LocalMachine, subKeyName, valueName, defaultValue);
        }

        private static T ReadValue<T>(RegistryKey baseKey, string subKeyName, string valueName, T defaultValue = default(T))
        {
            using (RegistryKey key = baseKey.OpenSubKey(FormKeyName(subKeyName)))
            {
               // A missing key or value returns defaultValue; the cast throws InvalidCastException
               // when the stored registry type does not match T, e.g. a DWORD read as string.
               return key != null ? (T)key.GetValue(valueName, defaultValue) : defaultValue;
            }
        }

        public static void WriteLocalMachineValue(string valueName, object value)
        {
            WriteLocalMachineValue(null, valueName, value);
        }

        public static void WriteLocalMachineValue(string subKeyName, string valueName, object value)
        {
            WriteValue(Registry.LocalMachine, subKeyName, valueName, value);
        }

        private static void WriteValue(RegistryKey baseKey, string subKeyName, string valueName, object value)
        {
            // CreateSubKey opens the key if it exists and creates it otherwise; writing under HKLM
            // needs administrative rights.
            using (RegistryKey key = baseKey.CreateSubKey(FormKeyName(subKeyName)))
            {
                if(key == null) return;

                key.SetValue(valueName, value);
            }
        }
    }
}
