using Autodesk.Revit.ApplicationServices;
using System;
using System.Drawing;
using System.Data;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace BrareRio.BIMTools.Export2SOFiCAD
{
  public partial class ExportWithViewsForm : Form
  {
    public enum ExportType { eFull, eXREFOnly, eMasterOnly };
    #region CLASS VARIABLES
    ExportDWGData m_exportData;
    ExportType m_eExportType;
    System.Resources.ResourceManager m_resMgr;
    LanguageType m_languageType;

    #endregion
    #region CONSTRUCTOR
    public ExportWithViewsForm(ExportDWGData data, bool contain3DView, System.Resources.ResourceManager resMgr, LanguageType lt)
    {
      m_exportData = data;
      // Work on a copy of the export type so that changing the radio buttons does not touch the
      // data until Save.
      m_eExportType = data.ExportType;
      m_resMgr = resMgr;
      m_languageType = lt;
      InitializeComponent();
      InitializeControls();
    }
    #endregion

    #region CLASS METHODS
    #region EVENTHANDLERS
    private void buttonSelectViews_Click(object sender, EventArgs e)
    {
      using (SelectViewsForm svf = new SelectViewsForm(m_exportData.SelectViewsData, m_resMgr))
      {
        while (DialogResult.Retry == svf.ShowDialog()) ;
        SetVisibility();
      }
    }

    private void buttonBrowser_Click(object sender, EventArgs e)
    {
      string fileName = String.Empty;
      int selectedIndex = -1; // equal to -1 if last selected one is not DWG/DXF file, otherwise it has its own index
      DialogResult dialogResult = MainData.ShowSaveDialog(m_exportData, ref fileName, ref selectedIndex);
      if (DialogResult.Cancel != dialogResult)
      {
        textBoxSaveAs.Text = fileName;
        ValidateExportFolder();

        m_exportData.ExportFileVersion = m_exportData.EnumFileVersion[selectedIndex - 1];
        m_exportData.ExportFileName = Path.GetFileNameWithoutExtension(fileName);
        m_exportData.ExportFolder = Path.GetDirectoryName(fileName);
        // This must follow ValidateExportFolder above, because that call resets the data's export
        // type from whether the XML and DWG files exist.
        m_eExportType = m_exportData.ExportType;
        string layerFile1 = MainData.LayerFile(m_exportData.ExportFolder, Path.GetFileNameWithoutExtension(m_exportData.ExportFileName),
          m_languageType);
        modifyLayerMappings(layerFile1);
        SetVisibility();
      }
    }

    private void buttonSave_Click(object sender, EventArgs e)
    {
      // Validation also stores the file name and folder in the export data, so it has to run
      // before Export.
      if(ValidateExportFolder())
      {
        // Each combo's selected index is used as an index into the matching Enum array, so every
        // DataSource list must keep the same order and length as its Enum array.
        m_exportData.ExportLayersAndProperties = m_exportData.EnumLayersAndProperties[comboBoxLayersAndProperties.SelectedIndex];
        m_exportData.ExportLayerMapping = m_exportData.EnumLayerMapping[comboBoxLayerSettings.SelectedIndex];
        m_exportData.ExportLineScaling = m_exportData.EnumLineScaling[comboBoxLinetypeScaling.SelectedIndex];
        m_exportData.ExportCoorSystem = m_exportData.EnumCoorSystem[comboBoxCoorSystem.SelectedIndex];
        m_exportData.ExportFileVersion = m_exportData.EnumFileVersion[comboBoxAcadFileFormat.SelectedIndex];
        m_exportData.ExportUnit = m_exportData.EnumUnits[comboBoxDWGUnit.SelectedIndex];
        m_exportData.ExportAreas = checkBoxExportingAreas.Checked;
        // The chosen range is kept in the form's field while the dialog is open and is written
        // back to the data only here.
        m_exportData.ExportType = m_eExportType;

        try
        {
          bool bRet = m_exportData.Export();
          if (!bRet)
          {
            string sMess = m_resMgr.GetString("CANNOT_EXPORT");
            string sMess1 = sMess.Replace("{0}", m_exportData.ExportFileName);
            MessageBox.Show(sMess1, "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Abort tells the caller the export failed, as distinct from Cancel, which the Cancel
            // button returns.
            DialogResult = DialogResult.Abort;
            Close();
            return;
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.ToString(), m_resMgr.GetString("Export_Failed"),
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
          DialogResult = DialogResult.Abort;
          Close();
          return;
        }
        DialogResult = DialogResult.OK;
        Close();
        SetVisibility();
      }
    }

    private void buttonTemplate_Click(object sender, EventArgs e)
    {
      string fileName = String.Empty;
      DialogResult dialogResult = MainData.ShowTemplateDialog(m_exportData, ref fileName, m_resMgr);
      if (DialogResult.Cancel != dialogResult)
      {
        textBoxTemplate.Text = fileName;
        m_exportData.TemplateFile = fileName;
        string layerFile3 = MainData.LayerFile(m_exportData.ExportFolder, Path.GetFileNameWithoutExtension(m_exportData.ExportFileName),
          m_languageType);
        modifyLayerMappings(layerFile3);
      }
    }

    private void button1_Click(object sender, EventArgs e)
    {
      string fileName = String.Empty;
      DialogResult dialogResult = MainData.ShowLayerFileDialog(m_exportData, ref fileName, m_resMgr);
      if (DialogResult.Cancel != dialogResult)
      {
        modifyLayerMappings(fileName);
        comboBoxLayerSettings.DataSource = m_exportData.LayerMapping;
        comboBoxLayerSettings.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// All three radio buttons share this handler through Click, so it reads every button instead
    /// of using the sender.
    /// </summary>
    private void radioButton1_CheckedChanged(object sender, EventArgs e)
    {
      if (radioButton1.Checked) m_eExportType = ExportType.eFull;
      if (radioButton3.Checked) m_eExportType = ExportType.eMasterOnly;
      if (radioButton2.Checked) m_eExportType = ExportType.eXREFOnly;
      SetVisibility();
    }

    private void comboBoxLayerSettings_SelectedIndexChanged(object sender, EventArgs e)
    {
      string name = m_exportData.ExportLayerMapping;
    }
    private void modifyLayerMappings(string newstring)
    {
      int newIndex = m_exportData.modifyLayerMappings(newstring);
      // Select the entry that the export data reports as the position of the new layer mapping.
      comboBoxLayerSettings.SelectedIndex = newIndex;
    }
    private void comboBoxLayersAndProperties_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    private void textBoxSaveAs_Leave(object sender, EventArgs e)
    {
      ValidateExportFolder();
      SetVisibility();
    }
    #endregion

    #region HELPERS
    private void InitializeControls()
    {
      textBoxSaveAs.Text = m_exportData.ExportFolder + "\\" + m_exportData.ExportFileName;
      comboBoxLayersAndProperties.DataSource = m_exportData.LayersAndProperties;
      comboBoxLayersAndProperties.SelectedIndex = 0;
      comboBoxLayerSettings.DataSource = m_exportData.LayerMapping;
      comboBoxLayerSettings.SelectedIndex = 0;
      comboBoxLinetypeScaling.DataSource = m_exportData.LineScaling;
      // Index 2 assumes the line scaling list has at least three entries.
      comboBoxLinetypeScaling.SelectedIndex = 2; //Scaling depending on printing size
      comboBoxCoorSystem.DataSource = m_exportData.CoorSystem;
      comboBoxCoorSystem.SelectedIndex = 0;

      comboBoxDWGUnit.DataSource = m_exportData.Units;
      comboBoxDWGUnit.SelectedIndex = 0;

      comboBoxAcadFileFormat.DataSource = m_exportData.EnumFileVersion;
      comboBoxAcadFileFormat.SelectedIndex = 0;
      textBoxTemplate.Text = m_exportData.TemplateFolder + "\\" + m_exportData.TemplateFile;
      SetVisibility();
    }

    private void SetVisibility()
    {
      radioButton1.Checked = m_eExportType == ExportType.eFull;
      radioButton2.Checked = m_eExportType == ExportType.eXREFOnly;
      // Reference-only and master-only are enabled only when ValidateExportFolder found the
      // earlier XML and DWG output.
      radioButton2.Enabled = m_exportData.XMLExists;
      radioButton3.Enabled = m_exportData.XMLExists;
      buttonSelectViews.Enabled = m_eExportType == ExportType.eXREFOnly;
      if (m_eExportType == ExportType.eXREFOnly)
      {
        // When the counts match, every printable view is selected, so the label says all views.
        if (m_exportData.SelectViewsData.PrintableViews.Size == m_exportData.SelectViewsData.SelectedViews.Size)
          label1.Text = m_resMgr.GetString("ALL_VIEWS");
        else
          label1.Text = m_resMgr.GetString("SELECTED_VIEWS");
      }
      else
      {
        label1.Text = "";
      }
    }

    private bool ValidateExportFolder()
    {
      string fullFileName = textBoxSaveAs.Text;
      if (string.IsNullOrEmpty(fullFileName)) //not specify export folder
      {
        MessageBox.Show(m_resMgr.GetString("Please_specify_the_folder_and_file_name"), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        textBoxSaveAs.Focus();
        return false;
      }

      // A path with no backslash has no folder part, which GetDirectoryName would need below.
      if (!fullFileName.Contains("\\"))//not specify file name
      {
        MessageBox.Show(m_resMgr.GetString("Please specify file name!"), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        textBoxSaveAs.Focus();
        return false;
      }

      string folder = Path.GetDirectoryName(fullFileName);
      if (!Directory.Exists(folder)) //not exist
      {
        MessageBox.Show(m_resMgr.GetString("The_specified_folder_does_not_exist"), "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        textBoxSaveAs.Focus();
        return false;
      }
      m_exportData.ExportFileName = Path.GetFileNameWithoutExtension(fullFileName);
      m_exportData.ExportFolder = folder;
      string xmlName = MainData.xmlFileName(m_exportData.ExportFolder,
        Path.GetFileNameWithoutExtension(m_exportData.ExportFileName));
      string xrefName = m_exportData.ExportFolder + "\\"
              + Path.GetFileNameWithoutExtension(m_exportData.ExportFileName) + ".dwg";
      // Both the XML file and a DWG with the same base name in the export folder must exist before
      // the reference-only and master-only options are offered.
      m_exportData.XMLExists = (System.IO.File.Exists(xmlName) && System.IO.File.Exists(xrefName));
      // Default to reference-only when earlier output is found, otherwise to a full export. Only
      // the data's type is set here, not the form's own field.
      m_exportData.ExportType = m_exportData.XMLExists ? ExportType.eXREFOnly : ExportType.eFull;
      return true;
    }


    #endregion
    #endregion
  }
}
