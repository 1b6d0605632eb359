/*
 * Drives the export command's dialogs by passing Run one action per form, in the order the forms
 * appear. Ok(messages) answers a message box and collects its text for the assertions. The tests
 * cover the messages for bad targets, the view selection dialog, how a typed target changes the
 * offered modes depending on an earlier export under that name, and how Help finds its manual.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.BIMTools.Export2SOFiCAD;
using Xunit;
using static BrareRio.Tests.Host;

namespace BrareRio.Tests
{
  public class DialogTests
  {
    [Fact]
    public void AnInvalidTargetGivesItsMessageAndExportsNothing()
    {
      string folder = Folder();
      var messages = new List<string>();
      ViewSheet sheet;
      // Each invalid target yields one message and leaves the form open for the next attempt;
      // Cancel then ends the command.
      Result result = Run(Project(folder, out sheet),
        f => { Find<TextBox>(f, "textBoxSaveAs").Text = ""; Click(f, "buttonSave"); }, Ok(messages),
        f => { Find<TextBox>(f, "textBoxSaveAs").Text = "Plan.dwg"; Click(f, "buttonSave"); }, Ok(messages),
        f => { Find<TextBox>(f, "textBoxSaveAs").Text = folder + "\\missing\\Plan.dwg"; Click(f, "buttonSave"); }, Ok(messages),
        f => Click(f, "buttonCancel"));

      Assert.Equal(Result.Cancelled, result);
      Assert.Equal(new[] { "Please specify the folder and file name of the export file.", "A file name must be specified.", "The specified folder was not found." }, messages);
      // Cancelling writes no file, not even a log.
      Assert.Empty(Files(folder));
    }

    [Fact]
    public void SelectingNoViewAsksAgainAndOnlyTheSelectedViewIsReferenced()
    {
      string folder = Folder();
      // An earlier sheet description and master drawing under the default name make this a
      // repeated export.
      File.WriteAllText(Path.Combine(folder, "Tower_A1_01.xml"), "<Sheet/>");
      File.WriteAllText(Path.Combine(folder, "Tower_A1_01.dwg"), "master");
      var messages = new List<string>();
      string label = null;
      ViewSheet sheet;
      Result result = Run(Project(folder, out sheet),
        f => Click(f, "buttonSelectViews"),
        f =>
        {
          var list = f.Controls.OfType<CheckedListBox>().Single();
          // Unchecking every view and accepting is refused with a message, after which the
          // selection dialog appears again.
          for (int i = 0; i < list.Items.Count; i++)
            list.SetItemChecked(i, false);
          ((Button)f.AcceptButton).PerformClick();
        },
        Ok(messages),
        f =>
        {
          // This time only the second entry, the section view, is checked.
          f.Controls.OfType<CheckedListBox>().Single().SetItemChecked(1, true);
          ((Button)f.AcceptButton).PerformClick();
        },
        f => { label = Find<Label>(f, "label1").Text; Click(f, "buttonSave"); });

      Assert.Equal(Result.Succeeded, result);
      Assert.Equal(new[] { "At least one view should be selected." }, messages);
      Assert.Equal("Selected Views/Sheets", label);
      XElement xml = XElement.Load(Path.Combine(folder, "Tower_A1_01.xml"));
      Assert.Equal(new[] { "Section 1_North_ West" }, xml.Element("Views").Elements("View").Select(v => (string)v.Element("Name")));
      // A view drawing is named after the target, an underscore and the view; the plan gets none
      // because it was not selected.
      Assert.Equal(new[] { "Tower_A1_01.dwg", "Tower_A1_01.log", "Tower_A1_01.xml", "Tower_A1_01_Section 1_North_ West.dwg" }, Files(folder));
    }

    [Fact]
    public void ATypedTargetTakesTheTypeOfItsOwnEarlierExport()
    {
      string folder = Folder();
      foreach (string name in new[] { "Tower_A1_01", "Plan.v2" })
      {
        File.WriteAllText(Path.Combine(folder, name + ".xml"), "<Sheet/>");
        File.WriteAllText(Path.Combine(folder, name + ".dwg"), "master");
      }
      bool xrefEnabled = false;
      ViewSheet sheet;
      Action<Form> type(string target) => f =>
      {
        var box = Find<TextBox>(f, "textBoxSaveAs");
        box.Text = folder + "\\" + target;
        // Calls the protected OnLeave through reflection to raise Leave, the point at which the
        // form re-evaluates a typed target, before saving.
        typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
        xrefEnabled = Find<RadioButton>(f, "radioButton2").Enabled;
        Click(f, "buttonSave");
      };

      // No earlier export at the new target: references only is no longer offered, and a full export runs.
      Assert.Equal(Result.Succeeded, Run(Project(folder, out sheet), type("New.dwg")));
      Assert.False(xrefEnabled);
      Assert.Equal("eFull", (string)XElement.Load(Path.Combine(folder, "New.xml")).Element("Mode"));

      // A dot in the name is kept when looking for the earlier export and when writing the new one.
      Assert.Equal(Result.Succeeded, Run(Project(folder, out sheet), type("Plan.v2.dwg")));
      // Plan.v2 has its own earlier export, so references only is enabled and chosen; a name cut
      // at the first dot would not match it.
      Assert.True(xrefEnabled);
      Assert.Equal("eXREFOnly", (string)XElement.Load(Path.Combine(folder, "Plan.v2.xml")).Element("Mode"));
      Assert.Contains("Plan.v2.log", Files(folder));
    }

    [Fact]
    public void HelpOpensThePdfOrSaysItIsNotInstalled()
    {
      string folder = Folder();
      var messages = new List<string>();
      ViewSheet sheet;
      Run(Project(folder, out sheet), f => Click(f, "button2"), Ok(messages), f => Click(f, "buttonCancel"));
      // Without the registry entry for the application, the Help button only shows this message.
      Assert.Equal(new[] { "Please refer to the SOFiCAD on-line user's manual (HTML5 format) and install appropriate SOFiCAD version to view Help." }, messages);

      // With SOFiCAD registered the PDF is opened; here it is a script that notes its opening.
      string pdf = Path.Combine(folder, "Export2SOFiCAD_0.pdf"), opened = Path.Combine(folder, "opened");
      // The PDF is a shell script that writes its own path, $0, into a file named opened beside
      // it, which shows what was launched.
      File.WriteAllText(pdf, "#!/bin/sh\necho \"$0\" > \"$(dirname \"$0\")/opened\"\n");
      System.Diagnostics.Process.Start("chmod", "+x \"" + pdf + "\"").WaitForExit();
      // The registry entry points at the test folder only inside this using scope, so openHelpPdf
      // looks for the manual there.
      using (Registries.SOFiCADPath("SOFiCAD182x64.ARX", folder))
        CmdHelp.openHelpPdf("Export2SOFiCAD_0.pdf");
      // The opening runs in another process, so the test polls up to 50 times at 100 ms, about 5
      // s, for the marker file.
      for (int i = 0; i < 50 && !File.Exists(opened); i++)
        System.Threading.Thread.Sleep(100);
      Assert.Equal(pdf, File.ReadAllText(opened).Trim());
    }
  }
}
