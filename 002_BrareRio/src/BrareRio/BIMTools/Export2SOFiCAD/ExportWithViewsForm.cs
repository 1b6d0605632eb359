/*
 * Dialog that gathers DWG export settings into a shared ExportDWGData object and then runs its
 * Export. The constructor copies the data's export type into m_eExportType and fills the combo
 * boxes from the data's lists. SetVisibility then aligns the radio buttons, the view label and the
 * template controls with that type and with whether an earlier export exists. ValidateExportFolder
 * checks the typed path, writes the folder and file name back, and derives XMLExists and a default
 * export type; the browse, leave and save handlers each call it at a different point relative to
 * m_eExportType. On save, each combo index is mapped through the matching Enum list into the data
 * before Export runs, and the dialog closes with OK or Abort.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Autodesk.Revit.DB;

namespace BrareRio.BIMTools.Export2SOFiCAD
{
    public partial class ExportWithViewsForm : System.Windows.Forms.Form
    {
        #region Ayuda
        /// <summary>
        /// Shows the help document for this dialog through CmdHelp.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            string helpFile = "Export2SOFiCAD_0.pdf";
            CmdHelp.openHelpPdf(helpFile);
        }
        #endregion Ayuda

        /// <summary>
        /// radioButton1_CheckedChanged maps radioButton1 to eFull, radioButton2 to eXREFOnly and
        /// radioButton3 to eMasterOnly.
        /// </summary>
        public enum ExportType
        {
            // export all
            eFull = 0,
            // export XREFs and not Masterbestand
            eXREFOnly = 1,
            // export Masterbestand only
            eMasterOnly = 2
        }

        /// <summary>
        /// the whole export data
        /// </summary>
        ExportDWGData m_exportData;

        /// <summary>
        /// export type
        /// </summary>
        ExportType m_eExportType = ExportType.eFull;

        /// <summary>
        /// Resource Provider
        /// </summary>
        ResourceProvider m_resMgr = null;

        /// <summary>
        /// REVIT application language.
        /// </summary>
        Autodesk.Revit.ApplicationServices.LanguageType m_languageType = Autodesk.Revit.ApplicationServices.LanguageType.English_USA;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="data"></param>
        /// <param name="contain3DView"></param>
        public ExportWithViewsForm(ExportDWGData data, bool contain3DView, ResourceProvider resMgr, Autodesk.Revit.ApplicationServices.LanguageType lt)
        {
            // The form edits its own copy of the type; it is written back to the data only in
            // buttonSave_Click.
            m_exportData = data;
            m_eExportType = data.ExportType;
            m_resMgr = resMgr;
            m_languageType = lt;
            // InitializeComponent creates the controls, so it must run before InitializeControls
            // fills them.
            InitializeComponent();
            InitializeControls();
        }

        /// <summary>
        /// initialize controls
        /// </summary>
        private void InitializeControls()
        {
            // The path shown has no extension; ValidateExportFolder later splits the folder and
            // file name back out of this text.
            textBoxSaveAs.Text = m_exportData.ExportFolder + "\\" + m_exportData.ExportFileName;
            comboBoxLayersAndProperties.DataSource = m_exportData.LayersAndProperties;
            // Setting SelectedIndex to 0 throws if a bound list is empty, so each list needs at
            // least one item.
            comboBoxLayersAndProperties.SelectedIndex = 0;
            comboBoxLayerSettings.DataSource = m_exportData.LayerMapping;
            comboBoxLayerSettings.SelectedIndex = 0;
            comboBoxLinetypeScaling.DataSource = m_exportData.LineScaling;
            // Line scaling starts on its third entry, so that list needs at least three items.
            comboBoxLinetypeScaling.SelectedIndex = 2;
            comboBoxCoorSystem.DataSource = m_exportData.CoorSystem;
            comboBoxCoorSystem.SelectedIndex = 0;
            comboBoxDWGUnit.DataSource = m_exportData.Units;
            comboBoxDWGUnit.SelectedIndex = 0;

            // buttonBrowser_Click later maps the save dialog's format number onto this combo as
            // selectedFormat - 1.
            comboBoxAcadFileFormat.DataSource = m_exportData.EnumFileVersion;
            comboBoxAcadFileFormat.SelectedIndex = 0;

            // With an empty TemplateFolder this shows only a backslash and the file name, and
            // SetVisibility disables the template controls.
            textBoxTemplate.Text = m_exportData.TemplateFolder + "\\" + m_exportData.TemplateFile;

            SetVisibility();
        }

        private void SetVisibility()
        {
            // radioButton3 is not set here; for eMasterOnly the first two are cleared and
            // radioButton3 keeps the state the user gave it.
            radioButton1.Checked = (m_eExportType == ExportType.eFull);
            radioButton2.Checked = (m_eExportType == ExportType.eXREFOnly);
            // The XREF and master-only options depend on an earlier export's XML and DWG files, so
            // they are enabled only when XMLExists is true.
            radioButton2.Enabled = m_exportData.XMLExists;
            radioButton3.Enabled = m_exportData.XMLExists;
            buttonSelectViews.Enabled = (m_eExportType == ExportType.eXREFOnly);

            if (m_eExportType == ExportType.eXREFOnly)
            {
                // Only the counts are compared: 12 selected of 12 printable gives the all-views
                // text, while 11 of 12 gives the selected-views text.
                if (m_exportData.SelectViewsData.PrintableViews.Size == m_exportData.SelectViewsData.SelectedViews.Size)
                    label1.Text = m_resMgr.GetString("ALL_VIEWS");
                else
                    label1.Text = m_resMgr.GetString("SELECTED_VIEWS");
            }
            else
            {
                label1.Text = "";
            }

            // SetVisibility never re-enables these controls, so once disabled they stay disabled
            // while the form is open.
            if (m_exportData.TemplateFolder == "")
            {
                textBoxTemplate.Enabled = false;
                label2.Enabled = false;
                buttonTemplate.Enabled = false;
            }
        }

        /// <summary>
        /// Select Views/Sheets using SelectViewsForm
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSelectViews_Click(object sender, EventArgs e)
        {
            // The dialog is shown again each time it returns Retry; any other result ends the
            // loop, and SetVisibility then refreshes the all/selected label.
            using (SelectViewsForm f = new SelectViewsForm(m_exportData.SelectViewsData, m_resMgr))
            {
                while (DialogResult.Retry == f.ShowDialog())
                {
                }
                SetVisibility();
            }
        }

        private void buttonBrowser_Click(object sender, EventArgs e)
        {
            string path = string.Empty;
            // The code treats the returned format as 1-based: format 1 selects EnumFileVersion[0]
            // and combo index 0.
            int selectedFormat = -1;
            DialogResult result = MainData.ShowSaveDialog(m_exportData, ref path, ref selectedFormat);
            if (result != DialogResult.Cancel)
            {
                // save selected settings
                textBoxSaveAs.Text = path;
                // This runs before m_eExportType is set below because it recomputes XMLExists and
                // data.ExportType for the new path, which that assignment then adopts.
                ValidateExportFolder();
                m_exportData.ExportFileVersion = m_exportData.EnumFileVersion[selectedFormat - 1];
                comboBoxAcadFileFormat.SelectedIndex = selectedFormat - 1;
                // These run even when validation fails, because its result is ignored here.
                m_exportData.ExportFileName = Path.GetFileNameWithoutExtension(path);
                m_exportData.ExportFolder = Path.GetDirectoryName(path);
                m_eExportType = this.m_exportData.ExportType;

                // The layer file is derived from the new folder, the file name and the Revit
                // language, and modifyLayerMappings then selects the combo index it returns.
                string layerFile = MainData.LayerFile(m_exportData.ExportFolder, m_exportData.ExportFileName, m_languageType);

                modifyLayerMappings(layerFile);

                SetVisibility();
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Validation also overwrites data.ExportType with the derived type; the assignment of
            // ExportType below then replaces it with the user's choice, so that assignment must
            // stay after this call.
            bool bRet = ValidateExportFolder();
            // When validation fails, a message has already been shown and the dialog stays open.
            if (bRet)
            {
                // save selected settings
                m_exportData.ExportLayersAndProperties = m_exportData.EnumLayersAndProperties[comboBoxLayersAndProperties.SelectedIndex];
                m_exportData.ExportLayerMapping = m_exportData.EnumLayerMapping[comboBoxLayerSettings.SelectedIndex];
                m_exportData.ExportLineScaling = m_exportData.EnumLineScaling[comboBoxLinetypeScaling.SelectedIndex];
                m_exportData.ExportCoorSystem = m_exportData.EnumCoorSystem[comboBoxCoorSystem.SelectedIndex];
                m_exportData.ExportFileVersion = m_exportData.EnumFileVersion[comboBoxAcadFileFormat.SelectedIndex];
                m_exportData.ExportUnit = m_exportData.EnumUnits[comboBoxDWGUnit.SelectedIndex];
                m_exportData.ExportAreas = checkBoxExportingAreas.Checked;
                m_exportData.ExportType = m_eExportType;
     
                try
                {
                    // A false result shows the CANNOT_EXPORT text with {0} replaced by the file
                    // name; an exception shows its full text. Both close the form with Abort.
                    bool bOk = m_exportData.Export();

                    if (!bOk)
                    {
                        string errString = m_resMgr.GetString("CANNOT_EXPORT");
                        string msg = errString.Replace("{0}", m_exportData.ExportFileName);
                        MessageBox.Show(msg, "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        this.DialogResult = DialogResult.Abort;
                        this.Close();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), m_resMgr.GetString("Export_Failed"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    this.DialogResult = DialogResult.Abort;
                    this.Close();
                    return;
                }


                // The caller sees OK only after Export returned true.
                this.DialogResult = DialogResult.OK;

                this.Close();


                SetVisibility();
            }
        }

        /// <summary>
        /// Validate the Export folder and Filename
        /// </summary>
        /// <returns></returns>

        private bool ValidateExportFolder()
        {
            // Checks run in order: empty path, no backslash, missing folder. Each failure shows a
            // message, focuses the text box and returns false before any data is changed.
            string path = textBoxSaveAs.Text;
            if (String.IsNullOrEmpty(path))
            {
                MessageBox.Show(m_resMgr.GetString("Please_specify_the_folder_and_file_name"), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                textBoxSaveAs.Focus();
                return false;
            }

            // For example, "model" stops here, while "C:\out\model" goes on to the folder check.
            if (path.Contains("\\") == false)
            {
                MessageBox.Show(m_resMgr.GetString("Please_specify_file_name"), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                textBoxSaveAs.Focus();
                return false;
            }

            string folder = Path.GetDirectoryName(path);
            if (Directory.Exists(folder) == false)
            {
                MessageBox.Show(m_resMgr.GetString("The_specified_folder_does_not_exist"), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                textBoxSaveAs.Focus();
                return false;
            }

            // From here on the data is overwritten, even when the caller discards the result.
            m_exportData.ExportFileName = Path.GetFileNameWithoutExtension(path);
            m_exportData.ExportFolder = folder;
            string xmlFile = MainData.xmlFileName(m_exportData.ExportFolder, m_exportData.ExportFileName);
            string dwgFile = m_exportData.ExportFolder + "\\" + m_exportData.ExportFileName + ".dwg";
            // Both files must exist: for folder C:\out and name model, this needs the XML named by
            // MainData.xmlFileName and C:\out\model.dwg.
            m_exportData.XMLExists = (File.Exists(xmlFile) && File.Exists(dwgFile));
            // The derived default is eXREFOnly when an earlier export exists and eFull otherwise.
            m_exportData.ExportType = (m_exportData.XMLExists == true) ? ExportType.eXREFOnly : ExportType.eFull;

            return true;
        }

        private void buttonTemplate_Click(object sender, EventArgs e)
        {
            string path = string.Empty;
            DialogResult result = MainData.ShowTemplateDialog(m_exportData, ref path, m_resMgr);
            if (result != DialogResult.Cancel)
            {
                // save selected settings
                textBoxTemplate.Text = path;
                // The folder and the file name are stored separately, matching how
                // InitializeControls rebuilds the template path.
                m_exportData.TemplateFolder = Path.GetDirectoryName(path);
                m_exportData.TemplateFile = Path.GetFileName(path);
                // The layer mapping is recomputed from the export folder and file name, not from
                // the chosen template.
                string layerFile = MainData.LayerFile(m_exportData.ExportFolder, m_exportData.ExportFileName, m_languageType);

                modifyLayerMappings(layerFile);

            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            string path = string.Empty;
            DialogResult result = MainData.ShowLayerFileDialog(m_exportData, ref path, m_resMgr);
            if (result != DialogResult.Cancel)
            {
                // The chosen layer file is applied directly; rebinding the combo then resets the
                // selection to 0, replacing the index that modifyLayerMappings chose.
                modifyLayerMappings(path);

                comboBoxLayerSettings.DataSource = m_exportData.LayerMapping;
                comboBoxLayerSettings.SelectedIndex = 0;
            }
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            // The buttons are checked in the order 1, 3, 2, so if several read as checked,
            // radioButton2 sets the final type.
            if (radioButton1.Checked)
            {
                m_eExportType = ExportType.eFull;
            }
            if (radioButton3.Checked)
            {
                m_eExportType = ExportType.eMasterOnly;
            }
            if (radioButton2.Checked)
            {
                m_eExportType = ExportType.eXREFOnly;
            }

            // Refreshes the select-views button and the label for the new type.
            SetVisibility();
        }

        private void comboBoxLayerSettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            var LayerMapping = m_exportData.ExportLayerMapping;
        }

        /// <summary>
        /// Modify installed LayerMapping Dictionary via Custom mapping file
        /// </summary>
        /// <param name="newstring">Path of the custom mapping file</param>

        private void modifyLayerMappings(String newstring)
        {
            // The data applies the mapping file and returns the index to select, which must be
            // valid for the combo's current list.
            var selindex = m_exportData.modifyLayerMappings(newstring);
            comboBoxLayerSettings.SelectedIndex = selindex;
        }
        private void comboBoxLayersAndProperties_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void textBoxSaveAs_Leave(object sender, EventArgs e)
        {

            // Validating on leave refreshes XMLExists and the export type so the radio buttons
            // follow a typed path; an invalid path shows its message each time focus leaves.
            // Without an earlier export only a full export is possible, so the form takes that type.
            ValidateExportFolder();
            // When an earlier export exists, the user's current radio choice is kept even though
            // the data now holds eXREFOnly.
            if (!m_exportData.XMLExists)
                m_eExportType = m_exportData.ExportType;
            SetVisibility();
        }
    }
}
