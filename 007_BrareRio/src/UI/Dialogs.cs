using System;
using System.Drawing.Design;



namespace BrareRio.UI
{
    /// <summary>
    /// Windows Forms dialog helpers. ShowDialog blocks until the user closes the dialog.
    /// </summary>
    public class Dialogs
    {
        /// <summary>
        /// Utility to present a dialog which is prepared for directory selection
        /// </summary>
        /// <param name="description">The dialog description</param>
        /// <returns>If the dialog is closed by canceling the method will return null. 
        /// Otherwise accepting the dialog will return the selected folder</returns>
        public static string selectPath(string description)
        {
            return selectPath(description, "");
        }

        private static string removeTrailingSlash(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            // Removes a single trailing separator, so "C:\x\" becomes "C:\x".
            string ret = text;
            if (ret.EndsWith("\\") || ret.EndsWith("/"))
            {
                ret = ret.Substring(0, ret.Length - 1);
            }
            return ret;
        }
        /// <summary>
        /// Utility to present a dialog which is prepared for directory selection
        /// </summary>
        /// <param name="description">The dialog description</param>
        /// <param name="startPath">preselected directory. If no path is given the program files directory is set instead</param>
        /// <returns>null if the dialog was canceled, the selected folder otherwise</returns>
        public static string selectPath(string description, string startPath)
        {
            System.Windows.Forms.FolderBrowserDialog browser = new System.Windows.Forms.FolderBrowserDialog();
            browser.Description = description;
            // Browsing is rooted at My Computer, so any local drive can be chosen.
            browser.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // When no start path is given, Program Files is preselected.
            if (string.IsNullOrEmpty(startPath))
                browser.SelectedPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            else
                browser.SelectedPath = removeTrailingSlash(startPath);
            browser.ShowNewFolderButton = false;
            System.Windows.Forms.DialogResult result = browser.ShowDialog();
            // Anything other than OK, including closing the window, returns null.
            if (result != System.Windows.Forms.DialogResult.OK)
                return null;
            return browser.SelectedPath;
        }
    }
}
