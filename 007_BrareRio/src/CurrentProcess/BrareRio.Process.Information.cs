/*
 * Reports whether the process runs 64-bit, judged by an 8-byte pointer size.
 */
namespace BrareRio.CurrentProcess
{

  public class Information
  {
    public static bool Is64Bit()
    {
      return System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)) == 8;
    }
  }

}
