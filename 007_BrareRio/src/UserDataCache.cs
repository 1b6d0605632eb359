/*
 * Copies per-user data files from an add-in's UserDataCache folder into a per-user
 * application-data folder after asking the user. CheckAndCopy picks source files with a later
 * creation time than their copy in UserDataCachePath and lists them in a localized Yes/No box. On
 * approval it creates the destination if needed, overwrites those files and returns how many were
 * copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using System.IO;

namespace BrareRio
{
    public class UserDataCache
    {
	private const string m_revitVersion = "2012";
	public string revitVersion()
	{
	    return m_revitVersion; 
	}
	
	private const string m_BrareRioVersion = "2012";
	public string BrareRioVersion()
	{
	    return m_BrareRioVersion;
	}
        /// <summary>
        /// The per-user folder that the files are copied to.
        /// </summary>
        public static string UserDataCachePath
        {
            get
            {
                // Both version constants go into the path, e.g. ...\BrareRio\2012\BrareRio for
                // Revit 2012\ for a process that is not 64-bit.
                string appDataDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\BrareRio\\" + m_revitVersion + "\\BrareRio for Revit " + m_BrareRioVersion ;
                if (CurrentProcess.Information.Is64Bit())
                {
                    // 64-bit processes get their own folder, e.g. "BrareRio for Revit 2012 X64\".
                    appDataDir += " X64";
                }
                // The trailing separator lets CheckAndCopy append bare file names to m_destDir.
                appDataDir += "\\";
                return appDataDir;
            }
        }

        private string m_sourceDir;
        private string m_destDir;

	private ResourceProvider m_resMgr;
        public UserDataCache(string source)
        {
            // No separator is inserted, so source must already end with one for the folder name to
            // join correctly.
            m_sourceDir = source + "UserDataCache";
            m_destDir = UserDataCachePath;

            m_resMgr = PureMgdUtilsResourceMgr.instance().getProvider();
            
        }

	

        public int CheckAndCopy()
        {
            try
            {

                DirectoryInfo source = new DirectoryInfo(m_sourceDir);
                IList<string> filesToCopy = new List<string>();
                foreach (FileInfo fi in source.GetFiles("*.*"))
                {
                    String name = fi.Name;
                    long size = fi.Length;
                    DateTime date = fi.CreationTime;

                    String destName = m_destDir + name;
                    if (System.IO.File.Exists(destName))
                    {
                        DateTime dateDest = System.IO.File.GetCreationTime(destName);
                        // Creation times are compared: a destination created at the same time or
                        // later is skipped, so only missing or newer files are offered.
                        if (dateDest >= date)
                            continue;
                    }

                    filesToCopy.Add(name);
                }

                // With nothing to copy, no dialog is shown.
                if (filesToCopy.Count() == 0)
                    return 0;

                String message = filesToCopy.Count().ToString() + m_resMgr.GetString("FILES_IN") + m_sourceDir + m_resMgr.GetString("NEWER_THAN") + m_destDir + "!\n\n";
                foreach (String name in filesToCopy)
                {
                    message = message + name + "\n";
                }
                message = message + "\n" + m_resMgr.GetString("REALLY_COPY");

                DialogResult result = System.Windows.Forms.MessageBox.Show(message, "BrareRio", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                // Declining also returns 0, the same value as having nothing to copy.
                if (result != DialogResult.Yes && result != DialogResult.OK)
                {
                    return 0;
                }


                DirectoryInfo destination = new DirectoryInfo(m_destDir);
                if (!destination.Exists)
                {
                    destination.Create();
                }

                foreach (String name in filesToCopy)
                {
                    // The source path needs an explicit separator because m_sourceDir has no
                    // trailing one, unlike m_destDir; the true overwrites existing files.
                    FileInfo fi = new FileInfo(m_sourceDir + "\\" + name);
                    fi.CopyTo(m_destDir + name, true);
                }
                return filesToCopy.Count();
            }
            catch (Exception e)
            {
                e.ToString();
                return -1;
            }
        }
    }
}
