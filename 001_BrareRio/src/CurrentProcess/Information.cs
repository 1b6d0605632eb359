using System;
using System.Runtime.InteropServices;

namespace BrareRio.CurrentProcess
{
  /// <summary>
  /// This utility class contains wrappers around some
  /// features of the .Net Process API.
  /// </summary>
  public class Information
  {
    /// <summary>
    /// Evaluates the size of the IntPtr
    /// and reports if the process is 64 Bit
    /// </summary>
    /// <returns>Is the process 64 Bit</returns>
    public static bool Is64Bit()
    {
      // IntPtr is 8 bytes only in a 64-bit process, so this reports the process, not the operating
      // system.
      return Marshal.SizeOf(typeof(IntPtr)) == 8;
    }
  }
}
