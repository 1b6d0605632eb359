/*
 * Locates the analysis program's 32-bit installation folder and, in a 64-bit process, its 64-bit
 * folder, then registers them as search paths and checks that two essential files can be found.
 * Each folder comes from its App Paths registry key: the PathDebug value is tried first, then
 * Path, and finally the user is asked to pick a folder. The constructor also sets the registry
 * base and config paths, and setting FEAPath copies the value to the Application singleton.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace BrareRio {
    public class FEAEnvironment : Environment
    {
        public const string OFFICIAL_STATIK_VERSION  = "2012";
        /// <summary>
        /// Part of both the checked DLL name ("qtcore_brarerio27_4.dll") and the folder name shown
        /// to the user ("ANALYSIS_27").
        /// </summary>
        public const string INTERNAL_STATIK_VERSION = "27";

        private string m_feaPath = "";
        public string FEAPath {
            get { return m_feaPath; }
            // Private so that every assignment also updates Application.instance().FEAPath.
            private set {
                m_feaPath = value;
                Application.instance().FEAPath = value;
            }
        }
        // please note pe is always x86 . to handle x64 we simply look into 64bit path as well
        public string FEA64Path { get; private set; }

        public FEAEnvironment(ApplicationPlugin addin) : base(addin)
        {
            //init all important members before we use it to find the relevant file
            string regKeyBase = "SOFTWARE\\BrareRio\\Revit\\2012";
            //define 64bit / 32 bit
            if (BrareRio.CurrentProcess.Information.Is64Bit())
                regKeyBase += "_x64";
            // In a 64-bit process these become "SOFTWARE\BrareRio\Revit\2012_x64" and the same
            // path followed by "\Config".
            this.RegistryBasePath = regKeyBase;
            this.RegistryConfigPath = regKeyBase + "\\Config";
            string feaPath = null;
            string fea64Path = null;
            findFEAPaths(out feaPath, out fea64Path);

            this.FEAPath = feaPath;
            this.FEA64Path = fea64Path;
            // In a 32-bit process FEA64Path stays empty but is still passed here; the 64-bit path
            // is added before the 32-bit one.
            this.addSearchPath(FEA64Path);
            this.addSearchPath(FEAPath);

            bool check = checkFEAInstallation();
            // Only warns; construction finishes either way.
            if (!check)
            {
                m_addin.UI.showWarning("Failed to find essential BrareRio libraries! Has BrareRio FEA been installed correctly?\n\nThe application will continue to run but some functionality may be disabled.\n");
            }
        }

        /// <summary>
        /// Both outputs start as "" so they are never null. If anything throws, a message box is
        /// shown and whatever was already assigned is kept, for example a found 64-bit path
        /// alongside an empty 32-bit path.
        /// </summary>
        public static void findFEAPaths(out string feaPath, out string fea64Path)
        {
            //init variables to a valid empty string
            feaPath = "";
            fea64Path = "";

            //find 32bit and 64bit
            try
            {
                // first check if we need to query for 64bit version
                if (BrareRio.CurrentProcess.Information.Is64Bit())
                {
                    fea64Path = BrareRio.Registry.GetKeyValue32("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\brarerio27_x64.exe", "PathDebug");
                    //approach1
                    if (String.IsNullOrEmpty(fea64Path))
                    {
                        fea64Path = BrareRio.Registry.GetKeyValue32("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\brarerio27_x64.exe", "Path");
                    }
                    if (String.IsNullOrEmpty(fea64Path))
                    {
                        fea64Path = queryFEAPathFromUser(true);
                    }
                }

                //and for the 32bit version (always necessarey even in 64bit case)
                feaPath = BrareRio.Registry.GetKeyValue32("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\brarerio27.exe", "PathDebug");
                //approach1
                if (String.IsNullOrEmpty(feaPath))
                {
                    feaPath = BrareRio.Registry.GetKeyValue32("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\brarerio27.exe", "Path");
                }
                if (String.IsNullOrEmpty(feaPath))
                {
                    feaPath = queryFEAPathFromUser(false);
                }
            }
            catch
            {
                MessageBox.Show("Failed to initialise the BrareRio application!");
                return;
            }
        }

        /// <summary>
        /// Both files must be found; checking stops at the first one that is missing.
        /// </summary>
        private bool checkFEAInstallation()
        {
            // test if essential DLLs exist
            bool okay = findFile("qtcore_brarerio" + INTERNAL_STATIK_VERSION + "_4.dll").found;
            if (!okay)
            {
                return false;
            }
            okay = findFile("sofimshc.exe").found;
            if (!okay)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Repeats the warning and the folder dialog until the user confirms with OK. Cancel does
        /// not end the loop, and the chosen folder is returned without checking its contents.
        /// </summary>
        static string queryFEAPathFromUser(bool is_x64)
        {
            string address;
            do
            {
                address = "ANALYSIS_" + INTERNAL_STATIK_VERSION;
                if (is_x64) address += "_x64";
                TaskDialog.Show("BrareRio", string.Format("Failed to find {0} installation!", address));

                using System.Windows.Forms.FolderBrowserDialog fwd = new System.Windows.Forms.FolderBrowserDialog();
                fwd.Description = "Select " + address + " installation directory:";
                fwd.RootFolder = System.Environment.SpecialFolder.MyComputer;
                fwd.SelectedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                fwd.ShowNewFolderButton = false;

                var result = fwd.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.OK)
                {
                    continue;
                }
                else
                {
                    return fwd.SelectedPath;
                }
            } while (true);

        }
    }

}
