/*
 * Tests the export application's startup and the export command end to end, on a project made by
 * Project(folder, out sheet). The command refuses unsaved projects and active views that are not
 * sheets. A first export writes one drawing per placed view plus a log and an XML sheet
 * description. An earlier export changes the default to references only, or allows master only,
 * and a chosen target, template and layer file reach both the drawing and the XML. Run answers the
 * dialogs with its actions in the order they appear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.BIMTools.Export2SOFiCAD;
using Microsoft.Win32;
using Xunit;
using static BrareRio.Tests.Host;

namespace BrareRio.Tests
{
  public class ExportTests
  {
    [Fact]
    public void StartAddsTheButtonAndCopiesTheLayerFiles()
    {
      // Layer files cached by earlier runs are deleted first, so the existence checks below prove
      // this startup copied them. The cache path is changed to forward slashes with no trailing
      // separator before listing.
      foreach (string file in Directory.GetFiles(UserDataCache.UserDataCachePath.Replace('\\', '/').TrimEnd('/'), "Export SOFiCAD_*"))
        File.Delete(file);
      var app = new Autodesk.Revit.ApplicationServices.Application();
      Result result;
      // A form shown during startup is answered Yes.
      using (Answer(f => f.DialogResult = DialogResult.Yes))
        result = new Export2SOFiCADApplication().OnStartup(new UIControlledApplication(app));

      Assert.Equal(Result.Succeeded, result);
      // The button is the only item of the last ribbon panel and names the export command class.
      var button = (PushButton)Application.instance().RibbonPanels.Last().GetItems().Single();
      Assert.Equal(typeof(CmdExport2SOFiCAD).FullName, button.ClassName);
      Assert.True(File.Exists(UserDataCache.UserDataCachePath + "Export SOFiCAD_0.txt"));
      Assert.True(File.Exists(UserDataCache.UserDataCachePath + "Export SOFiCAD_1.txt"));
    }

    [Fact]
    public void CommandStopsUnlessTheProjectIsSavedAndShowsASheet()
    {
      string folder = Folder();
      ViewSheet sheet;
      ExternalCommandData data = Project(folder, out sheet);
      Document doc = sheet.Document;
      string message = "";
      // An empty PathName counts as unsaved, and the failure text comes back through the ref
      // message.
      doc.PathName = "";
      Assert.Equal(Result.Failed, new CmdExport2SOFiCAD().Execute(data, ref message, new ElementSet()));
      Assert.Equal("Current project has not been saved yet.", message);
      doc.PathName = Path.Combine(folder, "Tower.rvt");
      // The project is saved now, but the active view is a placed plan rather than a sheet, so the
      // command fails again.
      doc.ActiveView = sheet.PlacedViews[0];
      Assert.Equal(Result.Failed, new CmdExport2SOFiCAD().Execute(data, ref message, new ElementSet()));
      Assert.Equal("No Sheet", message);
    }

    [Fact]
    public void SaveWritesEachViewAndTheSheetDescription()
    {
      string folder = Folder();
      ViewSheet sheet;
      ExternalCommandData data = Project(folder, out sheet);
      string shown = null, lineScaling = null;
      bool full = false, xrefEnabled = true, templateEnabled = true;
      Result result = Run(data, f =>
      {
        shown = Find<TextBox>(f, "textBoxSaveAs").Text;
        full = Find<RadioButton>(f, "radioButton1").Checked;
        xrefEnabled = Find<RadioButton>(f, "radioButton2").Enabled;
        templateEnabled = Find<TextBox>(f, "textBoxTemplate").Enabled;
        lineScaling = Find<ComboBox>(f, "comboBoxLinetypeScaling").Text;
        // Index 2 of the unit list gives Millimeter in the written drawing.
        Find<ComboBox>(f, "comboBoxDWGUnit").SelectedIndex = 2;
        Click(f, "buttonSave");
      });

      Assert.Equal(Result.Succeeded, result);
      // The default target joins the project folder, the project name and the sheet number with
      // its dot replaced: Tower and A1.01 give Tower_A1_01.dwg.
      Assert.Equal(folder + "\\Tower_A1_01.dwg", shown);
      Assert.True(full);
      // With no earlier export, full export is selected, references only is disabled and so is the
      // template box.
      Assert.False(xrefEnabled);
      Assert.False(templateEnabled);
      Assert.Equal("LT_SCALE_3", lineScaling);
      // A full export writes one drawing per placed view, named after the target and the view,
      // plus the log and the XML, but no master drawing.
      Assert.Equal(new[] { "Tower_A1_01.log", "Tower_A1_01.xml", "Tower_A1_01_Plan.dwg", "Tower_A1_01_Section 1_North_ West.dwg" }, Files(folder));
      string[] dwg = File.ReadAllLines(Path.Combine(folder, "Tower_A1_01_Plan.dwg"));
      Assert.Contains("View: Plan (" + sheet.PlacedViews[0].Id + ")", dwg);
      Assert.Contains("TargetUnit: Millimeter", dwg);
      Assert.Contains("FileVersion: R2010", dwg);
      Assert.Contains("Handled one View", File.ReadAllText(Path.Combine(folder, "Tower_A1_01.log")));

      XElement xml = XElement.Load(Path.Combine(folder, "Tower_A1_01.xml"));
      Assert.Equal("eFull", (string)xml.Element("Mode"));
      // With no layer file chosen, the second cached copy is used.
      Assert.Equal(UserDataCache.UserDataCachePath + "Export SOFiCAD_1.txt", (string)xml.Element("LayerFile"));
      Assert.Equal("\\sofstart.dwt", (string)xml.Element("Template"));
      // Each group is compared through its leaf values joined into one string, in element order.
      Assert.Equal("Project Name Tower Sheet Number A1.01", Leaves(xml.Element("Parameters")));
      Assert.Equal("0.0000 0.0000", Leaves(xml.Element("LLPaperCoord")));
      Assert.Equal("0.6096 0.4572", Leaves(xml.Element("URPaperCoord")));
      XElement[] views = xml.Element("Views").Elements("View").ToArray();
      Assert.Equal("Plan A1.01 Plans 100.0000 " + sheet.PlacedViews[0].UniqueId
        + " 0.0610 0.1524 0.3658 0.3048 -15240.0000 -7620.0000 15240.0000 7620.0000 0.0000 0.0000 0.0610 0.1372 0 UL", Leaves(views[0]));
      Assert.Equal("Section 1_North_ West Section 1_North_ West Plans 50.0000 " + sheet.PlacedViews[1].UniqueId
        + " 0.3962 0.1524 0.5486 0.3048 -3810.0000 -3810.0000 3810.0000 3810.0000 3048.0000 914.4000 0.5791 0.1524 90 UL", Leaves(views[1]));

      // The labels were hidden and the crop switched only inside the rolled back transaction.
      Assert.True(sheet.getVisibility(sheet.Document.Settings.Categories[BuiltInCategory.OST_ViewportLabel]));
      Element viewer = new FilteredElementCollector(sheet.Document).OfCategory(BuiltInCategory.OST_Viewers).First();
      Assert.Equal(1, viewer.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE).AsInteger());
    }

    [Fact]
    public void AnEarlierExportOffersReferencesOnlyOrTheMasterOnly()
    {
      string folder = Folder();
      File.WriteAllText(Path.Combine(folder, "Tower_A1_01.xml"), "<Sheet/>");
      File.WriteAllText(Path.Combine(folder, "Tower_A1_01.dwg"), "master");
      ViewSheet sheet;
      bool xref = false, masterEnabled = false, selectEnabled = false;
      string label = null;
      Result result = Run(Project(folder, out sheet), f =>
      {
        // An earlier sheet description and master drawing make references only the default and
        // enable master only and view selection.
        xref = Find<RadioButton>(f, "radioButton2").Checked;
        masterEnabled = Find<RadioButton>(f, "radioButton3").Enabled;
        selectEnabled = Find<Button>(f, "buttonSelectViews").Enabled;
        label = Find<Label>(f, "label1").Text;
        Click(f, "buttonSave");
      });

      Assert.Equal(Result.Succeeded, result);
      Assert.True(xref && masterEnabled && selectEnabled);
      Assert.Equal("All Model Sheets and Views", label);
      XElement xml = XElement.Load(Path.Combine(folder, "Tower_A1_01.xml"));
      // A references-only description holds only Mode, LayerFile and Views: no template,
      // parameters or paper coordinates.
      Assert.Equal(new[] { "Mode", "LayerFile", "Views" }, xml.Elements().Select(e => e.Name.LocalName));
      Assert.Equal("eXREFOnly", (string)xml.Element("Mode"));
      // Both placed views are still listed, and the section drawing is written.
      Assert.Equal(2, xml.Element("Views").Elements("View").Count());
      Assert.Contains("Tower_A1_01_Section 1_North_ West.dwg", Files(folder));

      // Removing the view drawings shows that master only writes none of them.
      foreach (string file in Directory.GetFiles(folder, "Tower_A1_01_*.dwg"))
        File.Delete(file);
      result = Run(Project(folder, out sheet), f =>
      {
        Find<RadioButton>(f, "radioButton3").PerformClick();
        Click(f, "buttonSave");
      });

      Assert.Equal(Result.Succeeded, result);
      xml = XElement.Load(Path.Combine(folder, "Tower_A1_01.xml"));
      Assert.Equal("eMasterOnly", (string)xml.Element("Mode"));
      // Master only keeps the paper coordinates and both views in the XML, but the folder ends up
      // with just the master drawing, log and XML.
      Assert.NotNull(xml.Element("LLPaperCoord"));
      Assert.Equal(2, xml.Element("Views").Elements("View").Count());
      Assert.Equal(new[] { "Tower_A1_01.dwg", "Tower_A1_01.log", "Tower_A1_01.xml" }, Files(folder));
    }

    [Fact]
    public void TheChosenTargetTemplateAndLayerFileAreExported()
    {
      string folder = Folder();
      File.WriteAllText(Path.Combine(folder, "my.dwt"), "");
      File.WriteAllText(Path.Combine(folder, "custom.txt"), "");
      string target = folder + "\\Plan2.dwg", template = folder + "\\my.dwt", layers = folder + "\\custom.txt";
      string shownTemplate = null, shownLayers = null, shownVersion = null;
      ViewSheet sheet;
      Result result;
      // The template registry path is set to the test folder only for this run. Browse, Template
      // and the layer button each open a chooser, answered by the Choose action that follows, and
      // the last action reads back what the form shows.
      using (Registries.AutoCADTemplatePath(folder))
        result = Run(Project(folder, out sheet),
          f => Click(f, "buttonBrowser"), Choose(target, 3),
          f => Click(f, "buttonTemplate"), Choose(template),
          f => Click(f, "button1"), Choose(layers),
          f =>
          {
            shownTemplate = Find<TextBox>(f, "textBoxTemplate").Text;
            shownLayers = Find<ComboBox>(f, "comboBoxLayerSettings").Text;
            shownVersion = Find<ComboBox>(f, "comboBoxAcadFileFormat").Text;
            Click(f, "buttonSave");
          });

      Assert.Equal(Result.Succeeded, result);
      Assert.Equal(template, shownTemplate);
      Assert.Equal(layers, shownLayers);
      Assert.Equal("R2004", shownVersion);
      string[] dwg = File.ReadAllLines(Path.Combine(folder, "Plan2_Plan.dwg"));
      // The chosen format and layer file are written into the drawing as well as shown in the
      // form.
      Assert.Contains("FileVersion: R2004", dwg);
      Assert.Contains("LayerMapping: " + layers, dwg);
      XElement xml = XElement.Load(Path.Combine(folder, "Plan2.xml"));
      Assert.Equal(layers, (string)xml.Element("LayerFile"));
      Assert.Equal(template, (string)xml.Element("Template"));

      // The next export reads the layer file back from the XML, while it exists.
      Assert.Equal(layers, MainData.LayerFile(folder, "Plan2", LanguageType.German));
      File.Delete(Path.Combine(folder, "custom.txt"));
      // Once the XML's layer file is gone, the German default is the first cached copy.
      Assert.Equal(UserDataCache.UserDataCachePath + "Export SOFiCAD_0.txt", MainData.LayerFile(folder, "Plan2", LanguageType.German));
    }
  }
}
