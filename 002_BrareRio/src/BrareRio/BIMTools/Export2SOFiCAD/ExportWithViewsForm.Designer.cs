namespace BrareRio.BIMTools.Export2SOFiCAD
{
  partial class ExportWithViewsForm
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportWithViewsForm));
      this.textBoxSaveAs = new System.Windows.Forms.TextBox();
      this.labelSaveAs = new System.Windows.Forms.Label();
      this.buttonSave = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.buttonBrowser = new System.Windows.Forms.Button();
      this.buttonSelectViews = new System.Windows.Forms.Button();
      this.groupBoxRange = new System.Windows.Forms.GroupBox();
      this.label1 = new System.Windows.Forms.Label();
      this.radioButton3 = new System.Windows.Forms.RadioButton();
      this.radioButton2 = new System.Windows.Forms.RadioButton();
      this.radioButton1 = new System.Windows.Forms.RadioButton();
      this.Details = new System.Windows.Forms.GroupBox();
      this.button1 = new System.Windows.Forms.Button();
      this.buttonTemplate = new System.Windows.Forms.Button();
      this.textBoxTemplate = new System.Windows.Forms.TextBox();
      this.comboBoxAcadFileFormat = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.checkBoxExportingAreas = new System.Windows.Forms.CheckBox();
      this.comboBoxDWGUnit = new System.Windows.Forms.ComboBox();
      this.labelDWGUnit = new System.Windows.Forms.Label();
      this.comboBoxCoorSystem = new System.Windows.Forms.ComboBox();
      this.labelCoorSystem = new System.Windows.Forms.Label();
      this.comboBoxLinetypeScaling = new System.Windows.Forms.ComboBox();
      this.labelLinetypeScaling = new System.Windows.Forms.Label();
      this.comboBoxLayerSettings = new System.Windows.Forms.ComboBox();
      this.labelLayerSettings = new System.Windows.Forms.Label();
      this.comboBoxLayersAndProperties = new System.Windows.Forms.ComboBox();
      this.labelLayersAndProperties = new System.Windows.Forms.Label();
      this.button2 = new System.Windows.Forms.Button();
      this.groupBoxRange.SuspendLayout();
      this.Details.SuspendLayout();
      this.SuspendLayout();
      // 
      // textBoxSaveAs
      // 
      resources.ApplyResources(this.textBoxSaveAs, "textBoxSaveAs");
      this.textBoxSaveAs.Name = "textBoxSaveAs";
      this.textBoxSaveAs.Leave += new System.EventHandler(this.textBoxSaveAs_Leave);
      // 
      // labelSaveAs
      // 
      resources.ApplyResources(this.labelSaveAs, "labelSaveAs");
      this.labelSaveAs.Name = "labelSaveAs";
      // 
      // buttonSave
      // 
      resources.ApplyResources(this.buttonSave, "buttonSave");
      this.buttonSave.Name = "buttonSave";
      this.buttonSave.UseVisualStyleBackColor = true;
      this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      resources.ApplyResources(this.buttonCancel, "buttonCancel");
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      // 
      // buttonBrowser
      // 
      resources.ApplyResources(this.buttonBrowser, "buttonBrowser");
      this.buttonBrowser.Name = "buttonBrowser";
      this.buttonBrowser.UseVisualStyleBackColor = true;
      this.buttonBrowser.Click += new System.EventHandler(this.buttonBrowser_Click);
      // 
      // buttonSelectViews
      // 
      resources.ApplyResources(this.buttonSelectViews, "buttonSelectViews");
      this.buttonSelectViews.Name = "buttonSelectViews";
      this.buttonSelectViews.UseVisualStyleBackColor = true;
      this.buttonSelectViews.Click += new System.EventHandler(this.buttonSelectViews_Click);
      // 
      // groupBoxRange
      // 
      this.groupBoxRange.Controls.Add(this.label1);
      this.groupBoxRange.Controls.Add(this.radioButton3);
      this.groupBoxRange.Controls.Add(this.radioButton2);
      this.groupBoxRange.Controls.Add(this.radioButton1);
      this.groupBoxRange.Controls.Add(this.buttonSelectViews);
      resources.ApplyResources(this.groupBoxRange, "groupBoxRange");
      this.groupBoxRange.Name = "groupBoxRange";
      this.groupBoxRange.TabStop = false;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // radioButton3
      // 
      resources.ApplyResources(this.radioButton3, "radioButton3");
      this.radioButton3.Name = "radioButton3";
      this.radioButton3.TabStop = true;
      this.radioButton3.UseVisualStyleBackColor = true;
      this.radioButton3.Click += new System.EventHandler(this.radioButton1_CheckedChanged);
      // 
      // radioButton2
      // 
      resources.ApplyResources(this.radioButton2, "radioButton2");
      this.radioButton2.Name = "radioButton2";
      this.radioButton2.TabStop = true;
      this.radioButton2.UseVisualStyleBackColor = true;
      this.radioButton2.Click += new System.EventHandler(this.radioButton1_CheckedChanged);
      // 
      // radioButton1
      // 
      resources.ApplyResources(this.radioButton1, "radioButton1");
      this.radioButton1.Name = "radioButton1";
      this.radioButton1.TabStop = true;
      this.radioButton1.UseVisualStyleBackColor = true;
      this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
      this.radioButton1.Click += new System.EventHandler(this.radioButton1_CheckedChanged);
      // 
      // Details
      // 
      this.Details.Controls.Add(this.button1);
      this.Details.Controls.Add(this.buttonTemplate);
      this.Details.Controls.Add(this.textBoxTemplate);
      this.Details.Controls.Add(this.comboBoxAcadFileFormat);
      this.Details.Controls.Add(this.label3);
      this.Details.Controls.Add(this.label2);
      this.Details.Controls.Add(this.checkBoxExportingAreas);
      this.Details.Controls.Add(this.comboBoxDWGUnit);
      this.Details.Controls.Add(this.labelDWGUnit);
      this.Details.Controls.Add(this.comboBoxCoorSystem);
      this.Details.Controls.Add(this.labelCoorSystem);
      this.Details.Controls.Add(this.comboBoxLinetypeScaling);
      this.Details.Controls.Add(this.labelLinetypeScaling);
      this.Details.Controls.Add(this.comboBoxLayerSettings);
      this.Details.Controls.Add(this.labelLayerSettings);
      this.Details.Controls.Add(this.comboBoxLayersAndProperties);
      this.Details.Controls.Add(this.labelLayersAndProperties);
      resources.ApplyResources(this.Details, "Details");
      this.Details.Name = "Details";
      this.Details.TabStop = false;
      // 
      // button1
      // 
      resources.ApplyResources(this.button1, "button1");
      this.button1.Name = "button1";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // buttonTemplate
      // 
      resources.ApplyResources(this.buttonTemplate, "buttonTemplate");
      this.buttonTemplate.Name = "buttonTemplate";
      this.buttonTemplate.UseVisualStyleBackColor = true;
      this.buttonTemplate.Click += new System.EventHandler(this.buttonTemplate_Click);
      // 
      // textBoxTemplate
      // 
      resources.ApplyResources(this.textBoxTemplate, "textBoxTemplate");
      this.textBoxTemplate.Name = "textBoxTemplate";
      // 
      // comboBoxAcadFileFormat
      // 
      this.comboBoxAcadFileFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxAcadFileFormat.FormattingEnabled = true;
      resources.ApplyResources(this.comboBoxAcadFileFormat, "comboBoxAcadFileFormat");
      this.comboBoxAcadFileFormat.Name = "comboBoxAcadFileFormat";
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // checkBoxExportingAreas
      // 
      resources.ApplyResources(this.checkBoxExportingAreas, "checkBoxExportingAreas");
      this.checkBoxExportingAreas.Name = "checkBoxExportingAreas";
      this.checkBoxExportingAreas.UseVisualStyleBackColor = true;
      // 
      // comboBoxDWGUnit
      // 
      this.comboBoxDWGUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxDWGUnit.FormattingEnabled = true;
      resources.ApplyResources(this.comboBoxDWGUnit, "comboBoxDWGUnit");
      this.comboBoxDWGUnit.Name = "comboBoxDWGUnit";
      // 
      // labelDWGUnit
      // 
      resources.ApplyResources(this.labelDWGUnit, "labelDWGUnit");
      this.labelDWGUnit.Name = "labelDWGUnit";
      // 
      // comboBoxCoorSystem
      // 
      this.comboBoxCoorSystem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxCoorSystem.FormattingEnabled = true;
      resources.ApplyResources(this.comboBoxCoorSystem, "comboBoxCoorSystem");
      this.comboBoxCoorSystem.Name = "comboBoxCoorSystem";
      // 
      // labelCoorSystem
      // 
      resources.ApplyResources(this.labelCoorSystem, "labelCoorSystem");
      this.labelCoorSystem.Name = "labelCoorSystem";
      // 
      // comboBoxLinetypeScaling
      // 
      this.comboBoxLinetypeScaling.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxLinetypeScaling.FormattingEnabled = true;
      resources.ApplyResources(this.comboBoxLinetypeScaling, "comboBoxLinetypeScaling");
      this.comboBoxLinetypeScaling.Name = "comboBoxLinetypeScaling";
      // 
      // labelLinetypeScaling
      // 
      resources.ApplyResources(this.labelLinetypeScaling, "labelLinetypeScaling");
      this.labelLinetypeScaling.Name = "labelLinetypeScaling";
      // 
      // comboBoxLayerSettings
      // 
      this.comboBoxLayerSettings.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxLayerSettings.FormattingEnabled = true;
      resources.ApplyResources(this.comboBoxLayerSettings, "comboBoxLayerSettings");
      this.comboBoxLayerSettings.Name = "comboBoxLayerSettings";
      this.comboBoxLayerSettings.SelectedIndexChanged += new System.EventHandler(this.comboBoxLayerSettings_SelectedIndexChanged);
      // 
      // labelLayerSettings
      // 
      resources.ApplyResources(this.labelLayerSettings, "labelLayerSettings");
      this.labelLayerSettings.Name = "labelLayerSettings";
      // 
      // comboBoxLayersAndProperties
      // 
      this.comboBoxLayersAndProperties.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxLayersAndProperties.DropDownWidth = 350;
      this.comboBoxLayersAndProperties.FormattingEnabled = true;
      resources.ApplyResources(this.comboBoxLayersAndProperties, "comboBoxLayersAndProperties");
      this.comboBoxLayersAndProperties.Name = "comboBoxLayersAndProperties";
      this.comboBoxLayersAndProperties.SelectedIndexChanged += new System.EventHandler(this.comboBoxLayersAndProperties_SelectedIndexChanged);
      // 
      // labelLayersAndProperties
      // 
      resources.ApplyResources(this.labelLayersAndProperties, "labelLayersAndProperties");
      this.labelLayersAndProperties.Name = "labelLayersAndProperties";
      // 
      // button2
      // 
      resources.ApplyResources(this.button2, "button2");
      this.button2.Name = "button2";
      this.button2.UseVisualStyleBackColor = true;
      this.button2.Click += new System.EventHandler(this.button2_Click);
      // 
      // ExportWithViewsForm
      // 
      this.AcceptButton = this.buttonSave;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.Controls.Add(this.button2);
      this.Controls.Add(this.Details);
      this.Controls.Add(this.groupBoxRange);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonBrowser);
      this.Controls.Add(this.buttonSave);
      this.Controls.Add(this.labelSaveAs);
      this.Controls.Add(this.textBoxSaveAs);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ExportWithViewsForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.groupBoxRange.ResumeLayout(false);
      this.groupBoxRange.PerformLayout();
      this.Details.ResumeLayout(false);
      this.Details.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.TextBox textBoxSaveAs;
    private System.Windows.Forms.Label labelSaveAs;
    private System.Windows.Forms.Button buttonSave;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Button buttonBrowser;
    private System.Windows.Forms.Button buttonSelectViews;
    private System.Windows.Forms.GroupBox groupBoxRange;
    private System.Windows.Forms.GroupBox Details;
    private System.Windows.Forms.Button buttonTemplate;
    private System.Windows.Forms.TextBox textBoxTemplate;
    private System.Windows.Forms.ComboBox comboBoxAcadFileFormat;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.CheckBox checkBoxExportingAreas;
    private System.Windows.Forms.ComboBox comboBoxDWGUnit;
    private System.Windows.Forms.Label labelDWGUnit;
    private System.Windows.Forms.ComboBox comboBoxCoorSystem;
    private System.Windows.Forms.Label labelCoorSystem;
    private System.Windows.Forms.ComboBox comboBoxLinetypeScaling;
    private System.Windows.Forms.Label labelLinetypeScaling;
    private System.Windows.Forms.ComboBox comboBoxLayerSettings;
    private System.Windows.Forms.Label labelLayerSettings;
    private System.Windows.Forms.ComboBox comboBoxLayersAndProperties;
    private System.Windows.Forms.Label labelLayersAndProperties;
    private System.Windows.Forms.RadioButton radioButton3;
    private System.Windows.Forms.RadioButton radioButton2;
    private System.Windows.Forms.RadioButton radioButton1;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button button2;
  }
}
