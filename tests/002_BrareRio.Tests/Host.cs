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
using View = Autodesk.Revit.DB.View;

namespace BrareRio.Tests
{
  /// <summary>Plays Revit's and the user's part: a project with a sheet, and answers to the dialogs.</summary>
  static class Host
  {
    public static string Folder()
    {
      string folder = Path.Combine(Path.GetTempPath(), "exp002-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      return folder;
    }

    static BoundingBoxXYZ box(double x0, double y0, double x1, double y1) { return new BoundingBoxXYZ { Min = new XYZ(x0, y0, 0), Max = new XYZ(x1, y1, 0) }; }

    /// <summary>
    /// Tower.rvt in the folder, with sheet A1.01 (2 x 1.5 ft) holding a plan at 1:100 whose label
    /// is below it and a section at 1:50 whose label is right of it.
    /// </summary>
    public static ExternalCommandData Project(string folder, out ViewSheet sheet)
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var doc = new Document(app, Path.Combine(folder, "Tower.rvt"));
      doc.ProjectInformation.AddParameter(new InternalDefinition("Project Name"), "Tower");
      sheet = new ViewSheet(doc) { Name = "Plans", SheetNumber = "A1.01", Outline = new BoundingBoxUV(0, 0, 2, 1.5) };
      sheet.AddParameter(new InternalDefinition("Sheet Number", BuiltInParameter.SHEET_NUMBER), "A1.01");
      place(sheet, new View(doc), "Plan", 100, "A1.01", new BoundingBoxUV(-0.5, -0.25, 0.5, 0.25), box(0.2, 0.5, 1.2, 1), box(0.2, 0.45, 0.6, 0.5));
      var section = new ViewSection(doc) { Origin = new XYZ(10, 20, 3), RightDirection = XYZ.BasisX, UpDirection = XYZ.BasisZ, ViewDirection = -XYZ.BasisY };
      place(sheet, section, "Section 1/North, West", 50, "", new BoundingBoxUV(-0.25, -0.25, 0.25, 0.25), box(1.3, 0.5, 1.8, 1), box(1.8, 0.5, 1.9, 0.7));
      doc.ActiveView = sheet;
      return new ExternalCommandData(new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) });
    }

    static void place(ViewSheet sheet, View view, string name, int scale, string sheetNumber, BoundingBoxUV outline, BoundingBoxXYZ viewport, BoundingBoxXYZ label)
    {
      Categories cats = sheet.Document.Settings.Categories;
      view.Name = name;
      view.Scale = scale;
      view.Outline = outline;
      view.Category = cats[BuiltInCategory.OST_Views];
      view.AddParameter(new InternalDefinition("View Name", BuiltInParameter.VIEW_NAME), name);
      view.AddParameter(new InternalDefinition("Sheet Number", BuiltInParameter.VIEWPORT_SHEET_NUMBER), sheetNumber);
      view.AddParameter(new InternalDefinition("Sheet Name", BuiltInParameter.SHEET_NAME), sheet.Name);
      sheet.PlacedViews.Add(view);
      var viewer = new Element(sheet.Document) { Category = cats[BuiltInCategory.OST_Viewers], OwnerViewId = sheet.Id, LabelBox = label };
      viewer.AddParameter(new InternalDefinition("View Name", BuiltInParameter.VIEW_NAME), name);
      viewer.AddParameter(new InternalDefinition("Crop Region Visible", BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE), 1);
      viewer.set_BoundingBox(sheet, viewport);
    }

    /// <summary>Runs the command while the steps answer its dialogs.</summary>
    public static Result Run(ExternalCommandData data, params Action<Form>[] steps)
    {
      using (Answer(steps))
      {
        string message = "";
        return new CmdExport2SOFiCAD().Execute(data, ref message, new ElementSet());
      }
    }

    /// <summary>
    /// Each tick hands the newest open form to the next step, posted so that the tick ends before
    /// the step opens another dialog. Forms still open when the steps are used up are cancelled.
    /// </summary>
    public static IDisposable Answer(params Action<Form>[] steps)
    {
      var queue = new Queue<Action<Form>>(steps);
      var timer = new Timer { Interval = 150 };
      timer.Tick += (s, e) =>
      {
        FormCollection open = System.Windows.Forms.Application.OpenForms;
        if (open.Count == 0) return;
        Form form = open[open.Count - 1];
        Action<Form> step = queue.Count > 0 ? queue.Dequeue() : f => f.DialogResult = DialogResult.Cancel;
        form.BeginInvoke((Action)(() => step(form)));
      };
      timer.Start();
      return timer;
    }

    public static T Find<T>(Form form, string name) where T : Control { return (T)form.Controls.Find(name, true)[0]; }
    public static void Click(Form form, string name) { Find<Button>(form, name).PerformClick(); }

    /// <summary>Closes a message box with OK and keeps its text (Mono's message box form holds it in msgbox_text).</summary>
    public static Action<Form> Ok(List<string> messages)
    {
      return f =>
      {
        messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
        f.DialogResult = DialogResult.OK;
      };
    }

    static IEnumerable<Control> all(Control c) { return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(all(k))); }

    /// <summary>Answers a file dialog (Mono's: filter box, then file name box) with a path and a filter.</summary>
    public static Action<Form> Choose(string path, int filterIndex = 1)
    {
      return f =>
      {
        List<ComboBox> boxes = all(f).OfType<ComboBox>().ToList();
        boxes[0].SelectedIndex = filterIndex - 1;
        boxes[1].Text = path;
        all(f).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
      };
    }

    /// <summary>The leaf values of an XML element, in order, joined by blanks.</summary>
    public static string Leaves(XElement e) { return string.Join(" ", e.Descendants().Where(d => !d.HasElements).Select(d => d.Value)); }

    public static string[] Files(string folder) { return Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray(); }
  }
}

namespace BrareRio.Tests
{
  /// <summary>Registry keys that AutoCAD and SOFiCAD would have written; each is removed again.</summary>
  static class Registries
  {
    class Removal : IDisposable
    {
      public Microsoft.Win32.RegistryKey Root;
      public string Key;
      public void Dispose() { Root.DeleteSubKeyTree(Key, false); }
    }

    /// <summary>HKCU AutoCAD\R18.2 (CurVer ACAD-A001), its profile Default and General\TemplatePath.</summary>
    public static IDisposable AutoCADTemplatePath(string folder)
    {
      using (var release = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Autodesk\AutoCAD\R18.2"))
      using (var profiles = release.CreateSubKey(@"ACAD-A001\Profiles"))
      using (var general = profiles.CreateSubKey(@"Default\General"))
      {
        release.SetValue("CurVer", "ACAD-A001");
        profiles.SetValue("", "Default");
        general.SetValue("TemplatePath", folder);
      }
      return new Removal { Root = Microsoft.Win32.Registry.CurrentUser, Key = @"Software\Autodesk" };
    }

    /// <summary>HKLM App Paths\(name) with Path = folder.</summary>
    public static IDisposable SOFiCADPath(string name, string folder)
    {
      string key = @"Software\Microsoft\Windows\CurrentVersion\App Paths\" + name;
      using (var app = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key))
        app.SetValue("Path", folder);
      return new Removal { Root = Microsoft.Win32.Registry.LocalMachine, Key = key };
    }
  }
}
