/*
 * Static helpers behind exporting views to drawing files: file dialogs that return a chosen path,
 * registry lookups for default folders, and writers that put element parameters and 2D points into
 * an XmlTextWriter. The dialog helpers overwrite the caller's ref arguments only when the dialog
 * was not cancelled, so a caller can pass its current value in and keep it on cancel. The registry
 * lookups and LayerFile catch their exceptions and fall back to an empty string or a default path.
 * LayerFile depends on xmlFileName: it opens the XML file named for the same folder and name and
 * looks for a LayerFile element.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Microsoft.Win32;

namespace BrareRio.BIMTools.Export2SOFiCAD
{
    public class MainData
    {

        #region ShowFolderBrowserDialog        
        /// <summary>
        /// Opens in exportData.TemplateFolder with TemplateFile preselected; the title and filter
        /// text come from resource strings.
        /// </summary>
        public static DialogResult ShowTemplateDialog(ExportDWGData exportData, ref string returnFileName, ResourceProvider resMgr)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = resMgr.GetString("Drawing_Template");
                dlg.InitialDirectory = exportData.TemplateFolder;
                dlg.Filter = resMgr.GetString("Template_Files");
                dlg.FilterIndex = 1;
                dlg.FileName = exportData.TemplateFile;
                // RestoreDirectory puts the process's current directory back after the dialog, so
                // browsing does not change how later relative paths resolve.
                dlg.RestoreDirectory = true;
                DialogResult result = dlg.ShowDialog();
                // Only Cancel is tested, so any other result, such as OK, writes the selected name
                // back.
                if (result != DialogResult.Cancel)
                {
                    returnFileName = dlg.FileName;
                }
                return result;
            }
        }


        public static DialogResult ShowLayerFileDialog(ExportDWGData exportData, ref string returnFileName, ResourceProvider resMgr)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = resMgr.GetString("Export_Layer_File");
                // Starts in the folder of the current layer-mapping file rather than in a stored
                // folder setting.
                dlg.InitialDirectory = System.IO.Path.GetDirectoryName(exportData.ExportLayerMapping);
                dlg.Filter = resMgr.GetString("Template_Files_2");
                dlg.FilterIndex = 1;
                dlg.FileName = exportData.ExportLayerMapping;
                dlg.RestoreDirectory = true;
                DialogResult result = dlg.ShowDialog();
                if (result != DialogResult.Cancel)
                {
                    returnFileName = dlg.FileName;
                }
                return result;
            }
        }



        /// <summary>
        /// Filter comes from exportData; filterIndex returns the 1-based entry the user chose, so
        /// picking the second filter gives 2.
        /// </summary>
        public static DialogResult ShowSaveDialog(ExportDWGData exportData, ref string returnFileName, ref int filterIndex)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.InitialDirectory = exportData.ExportFolder;
                dlg.FileName = exportData.ExportFileName;
                dlg.Filter = exportData.Filter;
                // Resets to the first filter every time, whatever index was returned before.
                dlg.FilterIndex = 1;

                dlg.RestoreDirectory = true;
                DialogResult result = dlg.ShowDialog();
                if (result != DialogResult.Cancel)
                {
                    returnFileName = dlg.FileName;
                    filterIndex = dlg.FilterIndex;
                }
                return result;
            }
        }

        #endregion // ShowFolderBrowserDialog   


        #region miscellaneous static functions - DefaultTemplateFolder, ScanAndExportParameters
        /// <summary>
        /// Get the default template folder.
        /// </summary>
        /// <returns>Default template folder.</returns>
        public static string DefaultTemplateFolder()
        {
            try
            {
                string folder = "";

                // Walks HKCU Software\Autodesk\AutoCAD, then a release key, then a version key,
                // then Profiles, the active profile and General, and reads TemplatePath. If any
                // key along the way is missing, OpenSubKey returns null and the next call throws,
                // which the catch turns into "".
                RegistryKey baseKey = Microsoft.Win32.Registry.CurrentUser;
                RegistryKey mainKey = baseKey.OpenSubKey("Software\\Autodesk\\AutoCAD");
                if (mainKey == null)
                {
                    return "";
                }
                string[] acadKeyNames = mainKey.GetSubKeyNames();
                string curKeyPath = "";
                int count = mainKey.SubKeyCount;
                // With more than one subkey, the release to use comes from the CurVer value; with
                // a single subkey, that subkey's name is used directly.
                if (count > 1) // CurVer exists
                {
                    RegistryValueKind kind = mainKey.GetValueKind("CurVer");
                    curKeyPath = mainKey.GetValue("CurVer").ToString();
                }
                else
                {
                    curKeyPath = acadKeyNames[0];
                }

                RegistryKey secondKey = mainKey.OpenSubKey(curKeyPath);
                // The release key's own CurVer value names the version subkey one level further
                // down.
                curKeyPath = secondKey.GetValue("CurVer").ToString();

                RegistryKey thirdKey = secondKey.OpenSubKey(curKeyPath);
                RegistryKey fourthKey = thirdKey.OpenSubKey("Profiles");
                // The default (unnamed) value of Profiles holds the name of the active profile.
                string profileName = fourthKey.GetValue("").ToString();

                RegistryKey profileKey = fourthKey.OpenSubKey(profileName);
                RegistryKey generalKey = profileKey.OpenSubKey("General");
                folder = generalKey.GetValue("TemplatePath").ToString();

                return folder;
            }
            catch (Exception ex)
            {
                // Errors go to Debug.rvt_assert and then become an empty string, so callers must
                // treat "" as "no default".
                Debug.rvt_assert(false, ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Looks under HKLM App Paths for one entry name, then for its x64 variant, and returns
        /// that entry's Path value, or "" when neither exists.
        /// </summary>
        public static string DefaultHelpFileFolder()
        {
            try
            {
                string folder = "";

                RegistryKey baseKey = Microsoft.Win32.Registry.LocalMachine;
                RegistryKey mainKey = baseKey.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths");
                RegistryKey subKey = mainKey.OpenSubKey("SOFiCAD182.ARX");
                if (subKey == null)
                {
                    subKey = mainKey.OpenSubKey("SOFiCAD182x64.ARX");
                }
                if (subKey != null)
                {
                    folder = subKey.GetValue("Path").ToString();
                }
                return folder;
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false, ex.Message);
                return "";
            }
        }


        /// <summary>
        /// Scan element parameters and export parameters whose names do not contain the word "BrareRio_NOD_".
        /// </summary>
        /// <param name="elem">Element to scan parameters.</param>
        /// <param name="document">Document holding the referenced elements.</param>
        /// <param name="w">XML writer to export parameters to XML output.</param>
        public static void ScanAndExportParameters(Element elem, Document document, XmlTextWriter w)
        {
            // Writes one <Parameter> element with Name and Value children for each parameter whose
            // name does not contain the marker text.
            foreach (Parameter parameter in elem.Parameters)
            {
                string sParameterName = parameter.Definition.Name;

                if (!sParameterName.Contains("BrareRio_NOD_"))
                {
                    string sParameterValue = "";
                    switch (parameter.StorageType)
                    {
                        case StorageType.Double:
                            // AsValueString gives the value as formatted text with its display
                            // units, not the raw number in internal units.
                            sParameterValue = parameter.AsValueString();
                            break;
                        case StorageType.ElementId:
                            ElementId idElement = parameter.AsElementId();
                            // Zero or positive ids are looked up and written as the referenced
                            // element's name; negative ids, such as -1, are written as the number
                            // itself, "-1".
                            if (idElement.IntegerValue >= 0)
                            {
                                sParameterValue = document.GetElement(idElement).Name;
                            }
                            else
                            {
                                int idInteger = idElement.IntegerValue;
                                sParameterValue = idInteger.ToString();
                            }
                            break;
                        case StorageType.Integer:
                            // Yes/No parameters become "False" for 0 and "True" for any other
                            // integer; other integers are written as decimal text.
                            if (ParameterType.YesNo == parameter.Definition.ParameterType)
                            {
                                if (parameter.AsInteger() == 0)
                                    sParameterValue = "False";
                                else
                                    sParameterValue = "True";
                            }
                            else
                                sParameterValue = parameter.AsInteger().ToString();
                            break;
                        case StorageType.String:
                            sParameterValue = parameter.AsString();
                            break;
                       default:
                            // For other storage types the name is replaced by this text and the
                            // value stays "", but the element is still written.
                            sParameterName = "Unexposed parameter.";
                            break;
                    }

                    w.WriteStartElement("Parameter");
                    w.WriteElementString("Name", sParameterName);
                    w.WriteElementString("Value", sParameterValue);
                    w.WriteEndElement();
                }
            }
        }
        #endregion

        #region miscellaneous static functions - Export2DPoint
        /// <summary>
        /// Exports the X and Y coordinates of an XYZ point.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="xyz"></param>
        /// <param name="w"></param>
        /// <param name="nfi"></param>
        public static void Export2DPoint(String name, XYZ xyz, XmlTextWriter w, NumberFormatInfo nfi)
        {
            // Drops Z and reuses the UV overload, so the point is written in that overload's
            // default unit, meters.
            UV pt = new UV(xyz.X, xyz.Y);
           Export2DPoint( name,  pt,  w,  nfi);

        }


        /// <summary>
        /// Writes &lt;name&gt;&lt;X/&gt;&lt;Y/&gt;&lt;/name&gt; with each coordinate converted from
        /// feet to unit and formatted with "F" under nfi.
        /// </summary>
        public static void Export2DPoint(String name, UV pt, XmlTextWriter w, NumberFormatInfo nfi, DisplayUnitType unit = DisplayUnitType.DUT_METERS )
        {
            w.WriteStartElement(name);
            // For example, U = 10 feet gives 10 × 0.3048 = 3.048, which "F" with two decimal
            // digits in nfi writes as "3.05".
            w.WriteElementString("X", Unit.ConvertFromAPI(unit, pt.U).ToString("F", nfi));
            w.WriteElementString("Y", Unit.ConvertFromAPI(unit, pt.V).ToString("F", nfi));
            w.WriteEndElement();
        }
        #endregion


        public static string xmlFileName( string exportFolder, string exportFileName)
        {
            // ("C:\out", "plan") gives "C:\out\plan.xml"; the name comes without its extension.
            // The export file's own folder is ignored.
            string xmlFileName = exportFolder + "\\"+ exportFileName + ".xml";
            return xmlFileName;
        }


        public static string LayerFile( string exportFolder, string exportFileName, LanguageType lt)
        {
            string layerFile = "";
            // The XML file is found by the folder and name alone, through xmlFileName.
            string xmlFileName = MainData.xmlFileName(exportFolder, exportFileName);
            if (File.Exists(xmlFileName))
            {
                XmlReader xmlReader = null;
                try
                {                    
                    xmlReader = XmlReader.Create(xmlFileName);
                    // Scans start tags in document order and traces each tag name; the first
                    // non-empty LayerFile element ends the scan.
                    while (xmlReader.Read())
                    {
                        if (xmlReader.IsStartElement())
                        {
                            if (xmlReader.IsEmptyElement)
                            {
                                System.Diagnostics.Trace.WriteLine(String.Format("<{0}/>", xmlReader.Name));
                            }
                            else
                            {
                                System.Diagnostics.Trace.Write(String.Format("<{0}> ", xmlReader.Name));
                                if (xmlReader.Name == "LayerFile")
                                {
                                    // Read moves from the start tag into the element's content, so
                                    // ReadString returns the path text.
                                    xmlReader.Read();
                                    layerFile = xmlReader.ReadString();
                                    // A recorded path that no longer exists is discarded, so the
                                    // default below takes over.
                                    if (!File.Exists(layerFile))
                                    {
                                        layerFile = "";
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    xmlReader.Close();
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    if (xmlReader != null)
                        xmlReader.Close();
                }
            }

            // Falls back when there is no XML file, no LayerFile element, a missing recorded file,
            // or an error while reading.
            if (layerFile.Length == 0)
            {
                string sLayerFile = "Export SOFiCAD_";
                // German selects the file name ending in 0 and any other language the one ending
                // in 1; the file is looked for in the user data cache folder.
                sLayerFile += lt == LanguageType.German ? "0" : "1";
                sLayerFile += ".txt";
                layerFile = Path.Combine(UserDataCache.UserDataCachePath, sLayerFile);
            }
            return layerFile;
        }
    }
}
