/*
 * Shows the calling thread's managed id and name in a message box; the name line stays blank for
 * an unnamed thread.
 */
namespace BrareRio.Threading
{

  public class Information
  {
    public static void showProcessInformation()
    {
      var s = "CurrentThread.MgdId=" + System.Threading.Thread.CurrentThread.ManagedThreadId;
      s += "\nCurrentThread.Name=" + System.Threading.Thread.CurrentThread.Name;

      System.Windows.Forms.MessageBox.Show(s, "BrareRio: Thread/Process Information");
    }
  }

}
