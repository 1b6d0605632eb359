using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Autodesk.Revit.UI;

namespace BrareRio {
    public static class Registry {


        /// <summary>
        /// Imports the RegOpenKeyEx method from the Windows 32 bit API. 
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx")]
        public static extern int RegOpenKeyEx_DllImport(
            UIntPtr hKey,
            string subKey,
            uint options,
            int sam,
            out IntPtr phkResult);


        /// <summary>
        /// Imports the RegQueryValueEx method from the Windows 32 bit API. 
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx")]
        static extern int RegQueryValueEx_DllImport(IntPtr hKey, string lpValueName,
            int lpReserved, out uint lpType, System.Text.StringBuilder lpData, ref uint lpcbData);


        /// <summary>
        /// Imports the RegCloseKey method from the Windows 32 bit API. 
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
        static extern int RegCloseKey_DllImport(IntPtr hKey);

        

        /// <summary>
        /// Return a registry key value from the HKEY_LOCAL_MACHINE hive in 32 bit regardless of
        /// whether the application is 32 bit or 64 bit.
        /// </summary>
        /// <param name="strSubKey">Path to the subkey , e.g. "Software\\BrareRio\\2012\\General\\Konfiguration"</param>
        /// <param name="strKey">Key to query. </param>
        public static string GetKeyValue32(string strSubKey, string strKey) {

            // Predefined handle value for HKEY_LOCAL_MACHINE.
            UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
            IntPtr hSubKey;

            uint type = 0;
            uint size = 0;
            int result = 0;
            string value = string.Empty;

            try {
                // Access mask KEY_READ (0x20001) combined with KEY_WOW64_32KEY (0x200). This
                // forces the 32-bit registry view even in a 64-bit process.
                result = RegOpenKeyEx_DllImport(HKEY_LOCAL_MACHINE, strSubKey, 0, 0x201, out hSubKey);


                if (result == 0) {

                    // determine size (no value)
                    result = RegQueryValueEx_DllImport(hSubKey, strKey, 0, out type, null, ref size);

                    // get value

                    if (result == 0) {

                        // The capacity is taken from the byte count, which is larger than needed
                        // for wide characters. The trailing terminator does not end up in the
                        // string.
                        var sbValue = new System.Text.StringBuilder((int)size);

                        result = RegQueryValueEx_DllImport(hSubKey, strKey, 0, out type, sbValue, ref size);
                        value = sbValue.ToString();
                    }

                    RegCloseKey_DllImport(hSubKey);
                }
            }
            catch (Exception ex) {
                throw ex;
            }

            // Returns an empty string when the key or value is missing.
            return value;
        }



        /// <summary>
        /// Liest die gewählte Sprache von BrareRio aus.
        /// </summary>
        /// <returns>Die Sprache laut Registry. Leer bei Fehlern (nicht gefunden etc.). </returns>
        public static string readBrarerioLanguage() {

            try {
                // Reads from HKEY_CURRENT_USER through the managed API, not through the 32-bit
                // HKLM path above.
                using Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\BrareRio\\2012\\General\\Konfiguration");
                if (key != null && key.GetValue("Language") != null) {
                    return key.GetValue("Language").ToString();
                }
                return "";
            } catch (Exception ex) {
                Debug.rvt_assert(false, ex.Message);
                return "";
            }
        }


        /// <summary>
        /// Returns whether the bExperimental is set to true in the registry. 
        /// </summary>
        public static bool isExperimentalModeEnabled() {

            try {
                using Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\BrareRio");
                if (key != null && key.GetValue("Experimental") != null) {

                    // Note: Key is a String in the registry.
                    var mode = key.GetValueKind("Experimental") == Microsoft.Win32.RegistryValueKind.String;
                    if (mode) {

                        string val = (string)key.GetValue("Experimental");
                        return val == "1";
                    }
                    // But, to be safe, also check the engineer won't set it to DWORD somehow.
                    var dWord = key.GetValueKind("Experimental") == Microsoft.Win32.RegistryValueKind.DWord;
                    if(dWord) {
                        // A DWORD comes back boxed as int, so it is unboxed as int before casting
                        // to uint.
                        uint val = (uint)(int)key.GetValue("Experimental");
                        return val == 1;
                    }
                }
                return false;
            }
            catch (Exception ex) {
                Debug.rvt_assert(false, ex.Message);
                return false;
            }
        }
    }
}
