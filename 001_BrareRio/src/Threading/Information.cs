using System.Windows.Forms;

namespace BrareRio.Threading
{
  /// <summary>
  /// This utility class contains wrappers around some
  /// features of the .Net Threading API.
  /// </summary>
  public class Information
  {
    /// <summary>
    /// Shows a window with the current thread's ManagedThreadId.
    /// </summary>
    public static void showProcessInformation()
    {
      // Thread.Name is null unless something assigned it, so the second line may show an empty
      // name.
      string info = "CurrentThread.MgdId=" + System.Threading.Thread.CurrentThread.ManagedThreadId;
      info = info + "\nCurrentThread.Name=" + System.Threading.Thread.CurrentThread.Name;

      MessageBox.Show(info, "BrareRio: Thread/Process Information");
    }
  }
}
