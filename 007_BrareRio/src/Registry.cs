/*
 * Reads settings from the Windows registry. One method queries a value under the local-machine key
 * through direct advapi32 calls; the other two read the current user's hive through
 * Microsoft.Win32. The native path opens the subkey, asks for the size of the value, queries again
 * into a buffer of that size, and then closes the handle. The current-user readers turn any
 * exception into a debug assertion and return a neutral result, either "" or false.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace BrareRio
{
  public static class Registry
  {
    [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx")] //ASCII
    public static extern int RegOpenKeyEx_DllImport(UIntPtr hKey, string subKey, uint options, int sam, out IntPtr phkResult);

    [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx")] //ASCII
    private static extern int RegQueryValueEx_DllImport(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, System.Text.StringBuilder lpData, ref uint lpcbData);

    [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
    private static extern int RegCloseKey_DllImport(IntPtr hKey);

    /// <summary>
    /// Reads a value from the 32-bit view of HKEY_LOCAL_MACHINE.
    /// </summary>
    public static string GetKeyValue32(string strSubKey, string strKey)
    {
      UIntPtr hKey = (UIntPtr)0x80000002;
      IntPtr hSubKey;
      UInt32 iType = 0, iLen = 0;
      int ireturn = 0;
      // sValue stays empty when either the open or the size query returns a nonzero status.
      string sValue = string.Empty;
      try
      {
        ireturn = RegOpenKeyEx_DllImport(hKey, strSubKey, 0, 0x201, out hSubKey);
        if (ireturn == 0)
        {
          // This first query passes no buffer, so only iLen is filled, with the size the value
          // needs. The second query then reads into a builder created with that capacity.
          ireturn = RegQueryValueEx_DllImport(hSubKey, strKey, 0, out iType, null, ref iLen);
          if (ireturn == 0)
          {
            System.Text.StringBuilder strData = new System.Text.StringBuilder((int)iLen);
            ireturn = RegQueryValueEx_DllImport(hSubKey, strKey, 0, out iType, strData, ref iLen);
            sValue = strData.ToString();
          }
          // The handle is closed only inside the success branch of the open, because hSubKey holds
          // a valid handle only then.
          RegCloseKey_DllImport(hSubKey);
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
      return sValue;
    }

    public static string readBrarerioLanguage()
    {
      try
      {
        using RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\BrareRio\2012\General\Konfiguration");
        // A missing key or a missing Language value gives "", the same result as a caught
        // exception.
        if (key != null && key.GetValue("Language") != null)
          return key.GetValue("Language").ToString();

        return "";
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return "";
      }
    }

    public static bool isExperimentalModeEnabled()
    {
      try
      {
        using RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\BrareRio");
        if (key != null && key.GetValue("Experimental") != null)
        {
          var kv = key.GetValueKind("Experimental");
          // Only a string value of exactly "1" enables the mode. A numeric 1, any other value
          // kind, or any other string gives false.
          if (kv == RegistryValueKind.String)
          {
            var value = (string)key.GetValue("Experimental");
            return value == "1";
          }
        }
        return false;
      }
      catch (Exception ex)
      {
        Debug.rvt_assert(false, ex.Message);
        return false;
      }
    }
  }
}
