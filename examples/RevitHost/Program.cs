// Plays Revit's part for the sheet export tool (002): builds a session and a saved project whose
// sheet and views come from the arguments, starts the add-in, runs its command and prints the
// result and the files written. With --press-enter, Enter is sent to each dialog that opens.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.BIMTools.Export2SOFiCAD;
using View = Autodesk.Revit.DB.View;

namespace BrareRio.RevitHost
{
  /// <summary>
  /// Builds the project in memory from the arguments, then runs the add-in's startup and its
  /// command as Revit would; the exit code is 0 for Succeeded, 1 for any other result and 2 for a
  /// usage error.
  /// </summary>
  class Program
  {
    /// <summary>
    /// Millimetres per foot: Revit's internal length unit is the foot, so a length in mm is divided
    /// by this; 3048 mm gives 10 ft.
    /// </summary>
    const double MM = 304.8;

    /// <summary>
    /// Parses a comma list in invariant culture, so "420,297" reads the same on any locale, then
    /// converts each value from mm to feet.
    /// </summary>
    static double[] numbers(string text) { return text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture) / MM).ToArray(); }

    static int Main(string[] args)
    {
      bool pressEnter = args.Contains("--press-enter");
      // The flag may stand anywhere; it is removed so that the positional arguments keep their
      // places.
      args = args.Where(a => a != "--press-enter").ToArray();
      if (args.Length < 4)
      {
        Console.WriteLine("usage: RevitHost.exe [--press-enter] <project.rvt> <sheet number> <sheet width,height mm> <view>...");
        Console.WriteLine("  view: name|scale|left,bottom,right,top mm on the sheet[|section origin x,y,z mm]");
        return 2;
      }
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var doc = new Document(app, Path.GetFullPath(args[0]));
      // The project's folder must exist, because the written files are looked for there at the
      // end.
      Directory.CreateDirectory(Path.GetDirectoryName(doc.PathName));
      Categories cats = doc.Settings.Categories;
      doc.ProjectInformation.AddParameter(new InternalDefinition("Project Name"), doc.Title);
      double[] size = numbers(args[2]);
      var sheet = new ViewSheet(doc) { Name = "Sheet " + args[1], SheetNumber = args[1], Category = cats[BuiltInCategory.OST_Sheets], Outline = new BoundingBoxUV(0, 0, size[0], size[1]) };
      sheet.AddParameter(new InternalDefinition("Sheet Number", BuiltInParameter.SHEET_NUMBER), args[1]);
      sheet.AddParameter(new InternalDefinition("Sheet Name", BuiltInParameter.SHEET_NAME), sheet.Name);
      foreach (string spec in args.Skip(3))
      {
        // A spec such as "Plan|100|10,10,200,150" gives name, scale and box on the sheet; a fourth
        // part makes it a section view with that origin.
        string[] part = spec.Split('|');
        double[] box = numbers(part[2]);
        View view = part.Length > 3 ? new ViewSection(doc) : new View(doc);
        view.Name = part[0];
        view.Scale = int.Parse(part[1]);
        view.Category = cats[BuiltInCategory.OST_Views];
        // The outline is centred on the view with the box's size: a box of 10,10,200,150 mm gives
        // half-sizes of 95 and 70 mm, in feet.
        view.Outline = new BoundingBoxUV(-(box[2] - box[0]) / 2, -(box[3] - box[1]) / 2, (box[2] - box[0]) / 2, (box[3] - box[1]) / 2);
        if (part.Length > 3)
        {
          double[] o = numbers(part[3]);
          view.Origin = new XYZ(o[0], o[1], o[2]);
          // A vertical section looking along −Y, with +X to the right and +Z up, so the three
          // directions are mutually perpendicular.
          view.RightDirection = XYZ.BasisX;
          view.UpDirection = XYZ.BasisZ;
          view.ViewDirection = -XYZ.BasisY;
        }
        view.AddParameter(new InternalDefinition("View Name", BuiltInParameter.VIEW_NAME), view.Name);
        view.AddParameter(new InternalDefinition("Sheet Number", BuiltInParameter.VIEWPORT_SHEET_NUMBER), sheet.SheetNumber);
        view.AddParameter(new InternalDefinition("Sheet Name", BuiltInParameter.SHEET_NAME), sheet.Name);
        sheet.PlacedViews.Add(view);
        // The viewport on the sheet, with its title label 10 mm high below it.
        var viewer = new Element(doc) { Category = cats[BuiltInCategory.OST_Viewers], OwnerViewId = sheet.Id };
        viewer.AddParameter(new InternalDefinition("View Name", BuiltInParameter.VIEW_NAME), view.Name);
        viewer.AddParameter(new InternalDefinition("Crop Region Visible", BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE), 0);
        // The viewport's box on the sheet is the spec box itself, in sheet coordinates at z = 0.
        viewer.set_BoundingBox(sheet, new BoundingBoxXYZ { Min = new XYZ(box[0], box[1], 0), Max = new XYZ(box[2], box[3], 0) });
        // The label starts at the viewport's left edge and runs 80 mm to the right.
        viewer.LabelBox = new BoundingBoxXYZ { Min = new XYZ(box[0], box[1] - 10 / MM, 0), Max = new XYZ(box[0] + 80 / MM, box[1], 0) };
      }
      doc.ActiveView = sheet;
      var uiApp = new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) };

      // A WinForms timer ticks on the UI thread, and the modal dialog's message loop keeps it
      // ticking while ShowDialog waits.
      var enter = new Timer { Interval = 1000 };
      enter.Tick += (s, e) =>
      {
        // Xvfb runs no window manager, so no window is active for SendKeys: the key goes to the
        // focused control through WinForms' own key handling instead.
        if (System.Windows.Forms.Application.OpenForms.Count == 0) return;
        // The form opened last is taken, so a dialog opened over the export form gets the key
        // first.
        Form form = System.Windows.Forms.Application.OpenForms[System.Windows.Forms.Application.OpenForms.Count - 1];
        Control focused = form.ActiveControl ?? form;
        Console.WriteLine("[Enter] " + form.Text);
        // 0x100 is WM_KEYDOWN; PreProcessMessage lets the focused control and its form handle
        // Return, which works the accept button or the focused button.
        Message key = Message.Create(focused.Handle, 0x100, (IntPtr)Keys.Return, IntPtr.Zero);
        focused.PreProcessMessage(ref key);
      };
      if (pressEnter) enter.Start();

      string folder = Path.GetDirectoryName(doc.PathName);
      // Set one second back, so a file written in the same second as the start, with a coarse time
      // stamp, still counts as new.
      DateTime started = DateTime.Now.AddSeconds(-1);
      var application = new Export2SOFiCADApplication();
      // Startup runs before the command, as it does when Revit loads the add-in, and the last
      // panel's name shows that one was added.
      Console.WriteLine("Start: " + application.OnStartup(new UIControlledApplication(app)) + ", ribbon panel " + Application.instance().RibbonPanels.Last().Name);
      string message = "";
      Result result = new CmdExport2SOFiCAD().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
      // Stopped once the command returns, so no key is sent after the dialogs have closed.
      enter.Stop();
      Console.WriteLine("Result: " + result + (message.Length > 0 ? " (" + message + ")" : ""));
      // Only files written since the start are listed, sorted by name, so older files in the
      // folder are left out.
      foreach (string file in Directory.GetFiles(folder).Where(f => File.GetLastWriteTime(f) >= started).OrderBy(f => f))
        Console.WriteLine("Written: " + file);
      return result == Result.Succeeded ? 0 : 1;
    }
  }
}
