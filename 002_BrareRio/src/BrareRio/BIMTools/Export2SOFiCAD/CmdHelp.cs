using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace BrareRio.BIMTools.Export2SOFiCAD
{
    /// <summary>
    /// Opens a help PDF from the SOFiCAD folder, or tells the user that it is not installed.
    /// </summary>
    public class CmdHelp
    {
        public static void openHelpPdf(string file)
        {
            string path = Path.Combine(MainData.DefaultHelpFileFolder(), file);
            if (!File.Exists(path))
            {
                ResourceProvider resMgr = new ResourceProvider("BrareRio.BIMTools.Export2SOFiCAD.Properties.Resources", typeof(CmdHelp).Assembly);
                MessageBox.Show(resMgr.GetString("HELP_NOTFOUND"), resMgr.GetString("FILE_NOT_FOUND_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            Process.Start(path);
        }
    }
}
