// Plays Revit's part for the framework library 007: subscribes 007's forwarders to the session's
// events, registers a plugin, raises document events through the stand-in, and runs a command
// through ExternalCommandBase.
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace BrareRio.Example
{
  /// <summary>
  /// Overrides three plugin hooks, so each printed line shows which event reached the plugin.
  /// </summary>
  class PrintingPlugin : ApplicationPlugin
  {
    /// <summary>
    /// A new Guid for each instance gives this plugin an AddInId no other plugin shares.
    /// </summary>
    public PrintingPlugin() : base(new AddInId(Guid.NewGuid()), "", "PrintingPlugin") { }
    public override void OnDocumentOpened(object sender, DocumentOpenedEventArgs e) { Console.WriteLine(Name + ": opened " + e.Document.Title); }
    public override void OnDocumentSaving(object sender, DocumentSavingEventArgs e) { Console.WriteLine(Name + ": saving " + e.Document.Title); }
    public override void OnDocumentSwitched(UIApplication uiApp, Document doc) { Console.WriteLine(Name + ": switched to " + doc.Title); }
  }

  class CmdReport : ExternalCommandBase
  {
    protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
    {
      // The document comes from 007's Application singleton rather than from revit, so the title
      // and path printed show which document it holds while the command runs.
      Document doc = Application.instance().RevitDocument;
      Console.WriteLine("Command runs in " + doc.Title + " (" + doc.PathName + ")");
      GeometryReport.print(doc);
      return Result.Succeeded;
    }
  }

  class Program
  {
    static int Main(string[] args)
    {
      string folder = args.Length > 0 ? args[0] : System.IO.Path.GetTempPath();
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uiApp = new UIApplication(app);
      var first = new Document(app, System.IO.Path.Combine(folder, "First.rvt"));
      var second = new Document(app, System.IO.Path.Combine(folder, "Second.rvt"));
      // Each document gets its own 3D view, both named "{3D}", so the activation below moves
      // between documents.
      View firstView = new View3D(first) { Name = "{3D}" }, secondView = new View3D(second) { Name = "{3D}" };

      // As an add-in's OnStartup does, 007's forwarders are subscribed to the session's events.
      var startup = new UIControlledApplication(app);
      var events = startup.ControlledApplication;
      // Each session event is wired to the forwarder of the same name on the singleton; an event
      // left out here would never reach its forwarder.
      events.DocumentSaving += Application.instance().OnDocumentSaving;
      events.DocumentSaved += Application.instance().OnDocumentSaved;
      events.DocumentSavingAs += Application.instance().OnDocumentSavingAs;
      events.DocumentSavedAs += Application.instance().OnDocumentSavedAs;
      events.DocumentClosing += Application.instance().OnDocumentClosing;
      events.DocumentClosed += Application.instance().OnDocumentClosed;
      events.DocumentOpened += Application.instance().OnDocumentOpened;
      // ViewActivated is a UI event, so it is subscribed on the UIControlledApplication and not on
      // its ControlledApplication.
      startup.ViewActivated += Application.instance().OnViewActivated;

      // The plugin is added before any event is raised, so it is present for all three events
      // below.
      Application.instance().addPlugin(new PrintingPlugin());
      events.Raise(new DocumentOpenedEventArgs(first));
      events.Raise(new DocumentSavingEventArgs(first));
      // The two views belong to different documents, so this activation is the document switch
      // that OnDocumentSwitched is written for.
      startup.Raise(new ViewActivatedEventArgs(firstView, secondView));

      // The active UI document is second, not first, so the command runs in a document other than
      // the one the events used.
      uiApp.ActiveUIDocument = new UIDocument(second);
      string message = "";
      Result result = new CmdReport().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
      Console.WriteLine("Result: " + result);
      return result == Result.Succeeded ? 0 : 1;
    }
  }
}
