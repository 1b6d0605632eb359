using System;

namespace BrareRio
{
	internal class Utils
	{
		/// <summary>
		/// Get BrareRio language ID directly from registry. Values:
		/// 0: Automatic
		/// 1: Englisch
		/// 2: German!
		/// </summary>
		/// <returns></returns>
		public static int getLanguageId()
		{
			// The registry value may come back as a string or a DWORD, so both types are handled
			// below; a missing key gives null and a missing value gives the default 0.
			object langID = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\Software\\BrareRio\\2012\\General\\Konfiguration", "Language", 0);
			if (langID == null)
			{
				return 0;
			}
			else
			{
				if (typeof(string) == langID.GetType())
				{
					// A non-numeric string throws FormatException here, which is not caught in
					// this method.
					return Convert.ToInt32((string)langID);
				}
				else if (typeof(int) == langID.GetType())
				{
					return (int)langID;
				}
				// Any other registry type (binary, multi-string) falls back to 0, the automatic
				// setting.
				return 0;
			}
		}

		/// <summary>
		/// Get the BrareRio language postfix.
		/// "_1" for english
		/// "_2" for german!
		/// </summary>
		/// <returns></returns>
		public static string getLanguagePostfix()
		{
			// Builds "_" plus the raw ID, so the automatic setting yields "_0", not a language
			// postfix.
			return string.Format("_{0}", getLanguageId());
		}

		public static void WriteMessage(string strLogText)
		{
			const bool g_bWriteMessageToFile = true;

			// Every message is appended to one shared file in the user's temp folder, so output
			// from several runs accumulates there.
			var strWindowsTempFolder = Environment.GetEnvironmentVariable("TEMP").ToString();
			string strLogFilePath = strWindowsTempFolder + @"\alvirox.log";

			if (g_bWriteMessageToFile)
			{
				// AppendText creates the file when it does not exist, so the CreateText branch
				// below is never taken.
				var objStreamWriter = System.IO.File.AppendText(strLogFilePath);
				if (objStreamWriter == null)
				{
					objStreamWriter = System.IO.File.CreateText(strLogFilePath);
				}
				objStreamWriter.Write(strLogText + "\n");
				objStreamWriter.Close();
			}

			// checke if there was an error, if yes or severe error show to the user! otherwise he can never figure 
			// out what is going on. Errors are either
			// "SEVERE ERROR" or
			// "ERROR"
			// we dont check for "WARNING" - because we only want to alert the user when there is really something
			// definetly wrong.
			if ((strLogText.StartsWith("ERROR")) || (strLogText.StartsWith("SEVERE ERROR")))
			{
				// Only lines whose text starts with "ERROR" or "SEVERE ERROR" reach the command
				// line; the prefix must stay at the very start of the message for this to work.
				Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
				ed.WriteMessage("\n" + strLogText + "\n");
			}
		}

		/// <summary>
		/// Try to find a file using AutoCAD support paths. 
		/// If not found then return the 2nd parameter value "defaultFn" so a default directory + default file name is used
		/// (Many CUIX file templates use default locations for help files and images - this is fixed to 
		/// the use of these defaults.)
		/// </summary>
		/// <param name="fn"></param>
		/// <param name="defaultFn"></param>
		/// <returns></returns>
		public static string findfile_or(string fn, string defaultFn)
		{
			string file = null;
			try
			{
				file = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.FindFile(
					fn,
					null,
					Autodesk.AutoCAD.DatabaseServices.FindFileHint.Default);

				// FindFile reports "not found" as an empty string here; an exception from it also
				// falls back to the default without logging.
				if (file.Length == 0)
				{
					WriteMessage($"{fn} not found. Using '{defaultFn}' instead.");
					return defaultFn;
				}
				else
				{
					WriteMessage($"{fn} found: {file}");
					return file;
				}
			}
			catch (Exception)
			{
				// Callers that pass an empty default can test the result's length to detect a
				// missing file. A file found before the exception (from logging) is still returned.
				return string.IsNullOrEmpty(file) ? defaultFn : file;
			}
		}
	}
}
