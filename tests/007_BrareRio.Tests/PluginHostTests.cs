/*
 * Checks the shared Application object that passes Revit document and view events on to registered
 * plugins, and the base classes that set up command and updater context. Application.instance() is
 * shared by all tests, so every plugin name carries a fresh Guid to keep getPlugin lookups apart.
 * RecordingPlugin logs each forwarded call as a string. CmdProbe reads the context while its
 * command runs, and Updater captures the document it is handed.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Xunit;

namespace BrareRio.Tests
{
  public class PluginHostTests
  {
    /// <summary>
    /// Calls keeps the forwarded events in arrival order; the saving, saving-as and switching
    /// entries carry the title or path, so the test also sees which arguments were passed on.
    /// </summary>
    class RecordingPlugin : ApplicationPlugin
    {
      public readonly List<string> Calls = new List<string>();
      /// <summary>
      /// The name given to the base is the one getPlugin is later asked for through a.Name.
      /// </summary>
      public RecordingPlugin(string name) : base(new AddInId(Guid.NewGuid()), "", name) { }
      public override void OnDocumentSaving(object sender, DocumentSavingEventArgs e) { Calls.Add("Saving " + e.Document.Title); }
      public override void OnDocumentSaved(object sender, DocumentSavedEventArgs e) { Calls.Add("Saved"); }
      public override void OnDocumentSavingAs(object sender, DocumentSavingAsEventArgs e) { Calls.Add("SavingAs " + e.PathName); }
      public override void OnDocumentSavedAs(object sender, DocumentSavedAsEventArgs e) { Calls.Add("SavedAs"); }
      public override void OnDocumentClosing(object sender, DocumentClosingEventArgs e) { Calls.Add("Closing"); }
      public override void OnDocumentClosed(object sender, DocumentClosedEventArgs e) { Calls.Add("Closed"); }
      public override void OnDocumentOpened(object sender, DocumentOpenedEventArgs e) { Calls.Add("Opened"); }
      public override void OnDocumentSwitched(UIApplication uiApp, Document doc) { Calls.Add("Switched " + doc.Title); }
    }

    /// <summary>
    /// subExecute runs inside Execute; it records the document and UI document seen through the
    /// singleton and checks them against the command data and the command's own RevitDocument.
    /// </summary>
    class CmdProbe : ExternalCommandBase
    {
      public Document Seen;
      public UIDocument SeenUIDocument;
      public bool Fails;
      protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
      {
        // Fails makes it throw before recording anything, to check that the context is still
        // cleared when the command throws.
        if (Fails) throw new InvalidOperationException("failed");
        Seen = Application.instance().RevitDocument;
        SeenUIDocument = Application.instance().RevitUIDocument;
        Assert.Same(revit.Application, Application.instance().RevitUIApplication);
        Assert.Same(Seen, RevitDocument);
        message = "done";
        // Cancelled is distinctive enough to show that Execute returns subExecute's result
        // unchanged.
        return Result.Cancelled;
      }
    }

    /// <summary>
    /// subExecute records the document the base exposes during execution; the other two overrides
    /// return fixed values.
    /// </summary>
    class Updater : DynamicUpdaterBase
    {
      public Document Seen;
      public Updater(string name) : base(new AddInId(Guid.NewGuid()), Guid.NewGuid(), name) { }
      protected override void subExecute(UpdaterData data) { Seen = RevitDocument; }
      protected override string subGetAdditionalInformation() { return "info"; }
      protected override ChangePriority subGetChangePriority() { return ChangePriority.Structure; }
    }

    [Fact]
    public void EveryForwarderReachesEveryPlugin()
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var doc = new Document(app, "/tmp/plugins.rvt");
      var a = new RecordingPlugin("PluginA" + Guid.NewGuid());
      var b = new RecordingPlugin("PluginB" + Guid.NewGuid());
      Application.instance().addPlugin(a);
      Application.instance().addPlugin(b);

      // Each forwarder is called once in a fixed order, so the expected list checks both delivery
      // and order for both plugins.
      Application.instance().OnDocumentSaving(app, new DocumentSavingEventArgs(doc));
      Application.instance().OnDocumentSaved(app, new DocumentSavedEventArgs(doc));
      Application.instance().OnDocumentSavingAs(app, new DocumentSavingAsEventArgs(doc, "/tmp/x.rvt"));
      Application.instance().OnDocumentSavedAs(app, new DocumentSavedAsEventArgs(doc, "/tmp/plugins.rvt"));
      Application.instance().OnDocumentClosing(app, new DocumentClosingEventArgs(doc));
      // The closed event carries a number rather than a document, since the document is gone by
      // then.
      Application.instance().OnDocumentClosed(app, new DocumentClosedEventArgs(1));
      Application.instance().OnDocumentOpened(app, new DocumentOpenedEventArgs(doc));

      var expected = new[] { "Saving plugins", "Saved", "SavingAs /tmp/x.rvt", "SavedAs", "Closing", "Closed", "Opened" };
      Assert.Equal(expected, a.Calls);
      Assert.Equal(expected, b.Calls);
      // Lookup is by name; empty, null and unknown names give null instead of throwing.
      Assert.Same(a, Application.instance().getPlugin(a.Name));
      Assert.Null(Application.instance().getPlugin(""));
      Assert.Null(Application.instance().getPlugin(null));
      Assert.Null(Application.instance().getPlugin("unknown"));
    }

    [Fact]
    public void ViewActivationSwitchesDocumentOnlyAcrossDocuments()
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uiApp = new UIApplication(app);
      var first = new Document(app, "/tmp/first.rvt");
      var second = new Document(app, "/tmp/second.rvt");
      // plan and section belong to the first document, other to the second.
      View plan = new View3D(first), section = new View3D(first), other = new View3D(second);
      var plugin = new RecordingPlugin("Switch" + Guid.NewGuid());
      Application.instance().addPlugin(plugin);
      var activated = new List<View>();
      EventHandler<ViewActivatedEventArgs> onActivated = (s, e) => activated.Add(e.CurrentActiveView);
      Application.instance().ViewActivated += onActivated;

      // No view to plan switches to first, plan to section stays in the same document, and section
      // to other switches to second; the cancelled step back to plan causes no switch, though
      // ViewActivated still receives it.
      Application.instance().OnViewActivated(uiApp, new ViewActivatedEventArgs(null, plan));
      Application.instance().OnViewActivated(uiApp, new ViewActivatedEventArgs(plan, section));
      Application.instance().OnViewActivated(uiApp, new ViewActivatedEventArgs(section, other));
      Application.instance().OnViewActivated(uiApp, new ViewActivatedEventArgs(other, plan) { Status = EventStatus.Cancelled });
      // Unsubscribing keeps later events on the shared singleton out of this list.
      Application.instance().ViewActivated -= onActivated;

      Assert.Equal(new[] { "Switched first", "Switched second" }, plugin.Calls);
      Assert.Equal(new[] { plan, section, other, plan }, activated);
    }

    [Fact]
    public void CommandContextHoldsOnlyWhileTheCommandRuns()
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uiApp = new UIApplication(app) { ActiveUIDocument = new UIDocument(new Document(app, "/tmp/cmd.rvt")) };
      var cmd = new CmdProbe();
      string message = "";

      // Execute returns what subExecute returned and passes the message back through ref.
      Assert.Equal(Result.Cancelled, cmd.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));

      Assert.Equal("done", message);
      Assert.Same(uiApp.ActiveUIDocument.Document, cmd.Seen);
      Assert.Same(uiApp.ActiveUIDocument, cmd.SeenUIDocument);
      // A command that throws leaves no context behind either.
      cmd.Fails = true;
      Assert.Throws<InvalidOperationException>(() => cmd.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));
      // With no command running, each context property throws rather than returning null.
      Assert.Throws<Exception>(() => Application.instance().RevitDocument);
      Assert.Throws<Exception>(() => Application.instance().RevitUIApplication);
      Assert.Throws<Exception>(() => Application.instance().RevitUIDocument);
    }

    [Fact]
    public void UpdaterKeepsItsIdAndHandsOnTheData()
    {
      var updater = new Updater("Positions");
      var doc = new Document(new Autodesk.Revit.ApplicationServices.Application());

      // Execute makes the data's document available to subExecute through RevitDocument.
      updater.Execute(new UpdaterData(doc));

      Assert.Same(doc, updater.Seen);
      Assert.NotEqual(Guid.Empty, updater.GetUpdaterId().GetGUID());
      // A null name throws ArgumentNullException, an empty one ArgumentException.
      Assert.Throws<ArgumentNullException>(() => new Updater(null));
      Assert.Throws<ArgumentException>(() => new Updater(""));
    }
  }
}
