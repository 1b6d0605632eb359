/*
 * Static helpers for an AutoCAD add-in. They read a language id from the current user's registry
 * and turn it into a "_N" suffix. They append log lines to a file in the TEMP folder and echo
 * error lines to the active drawing's command line. They also look up a file through the host's
 * file search, falling back to a given name, and each lookup is logged through WriteMessage.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace BrareRio
{
    class Utils
    {
        /// <summary>
        /// Returns 0 when the value is missing or is neither a string nor a 32-bit integer; a
        /// string such as "7" gives 7, while a non-numeric string makes Convert.ToInt32 throw.
        /// </summary>
        public static int getLanguageId()
        {
            int nLanguageId;

            object            obj;

            obj = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\BrareRio\\2012\\General\\Konfiguration", "Language", 0);

            if (obj == null)
                return 0;
            else if (obj.GetType() == typeof(String))
                nLanguageId = Convert.ToInt32((String) obj);
            else if (obj.GetType() == typeof(Int32))
                nLanguageId = (Int32) obj;
            else
                return 0;

            return nLanguageId;
        }

        public static string getLanguagePostfix()
        {
            // With language id 3 this yields "_3"; a missing setting gives "_0".
            return String.Format("_{0}", Utils.getLanguageId());
        }

        public static void WriteMessage(string strLogText)
        {
            string            strLogPath;
            StreamWriter      pFile;

            strLogPath = Environment.GetEnvironmentVariable("TEMP").ToString() + "\\normevia.log";

            pFile = File.AppendText(strLogPath);
            if (pFile == null)
                pFile = File.CreateText(strLogPath);
            // Each call opens, writes one newline-terminated line and closes the file, so nothing
            // stays open between calls.
            pFile.Write(strLogText + "\n");
            pFile.Close();

            // Only lines beginning with "ERROR" or "SEVERE ERROR" also reach the editor, which
            // needs an active document.
            if (strLogText.StartsWith("ERROR") || strLogText.StartsWith("SEVERE ERROR"))
            {
                Editor editor;

                editor = Application.DocumentManager.MdiActiveDocument.Editor;
                editor.WriteMessage("\n" + strLogText + "\n");
            }
        }

        public static string findfile_or(string fn, string defaultFn)
        {
            try
            {
                string            strResult;

                strResult = HostApplicationServices.Current.FindFile(fn, null, FindFileHint.Default);

                // An empty search result falls back to defaultFn; any exception from the search or
                // the logging also returns defaultFn through the catch below.
                if (strResult.Length == 0)
                {
                    Utils.WriteMessage(fn + " not found. Using '" + defaultFn + "' instead.");

                    strResult = defaultFn;
                }
                else
                {
                    Utils.WriteMessage(fn + " found: " + strResult);
                }

                return strResult;
            }
            catch (System.Exception)
            {
                return defaultFn;
            }
        }
    }
}
