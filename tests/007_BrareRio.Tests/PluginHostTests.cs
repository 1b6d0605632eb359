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
    class RecordingPlugin : ApplicationPlugin
    {
      public readonly List<string> Calls = new List<string>();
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

    [Fact]
    public void EveryForwarderReachesEveryPlugin()
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var doc = new Document(app, "/tmp/plugins.rvt");
      var a = new RecordingPlugin("PluginA" + Guid.NewGuid());
      var b = new RecordingPlugin("PluginB" + Guid.NewGuid());
      Application.instance().addPlugin(a);
      Application.instance().addPlugin(b);

      Application.instance().OnDocumentSaving(app, new DocumentSavingEventArgs(doc));
      Application.instance().OnDocumentSaved(app, new DocumentSavedEventArgs(doc));
      Application.instance().OnDocumentSavingAs(app, new DocumentSavingAsEventArgs(doc, "/tmp/x.rvt"));
      Application.instance().OnDocumentSavedAs(app, new DocumentSavedAsEventArgs(doc, "/tmp/plugins.rvt"));
      Application.instance().OnDocumentClosing(app, new DocumentClosingEventArgs(doc));
      Application.instance().OnDocumentClosed(app, new DocumentClosedEventArgs(1));
      Application.instance().OnDocumentOpened(app, new DocumentOpenedEventArgs(doc));

      var expected = new[] { "Saving plugins", "Saved", "SavingAs /tmp/x.rvt", "SavedAs", "Closing", "Closed", "Opened" };
      Assert.Equal(expected, a.Calls);
      Assert.Equal(expected, b.Calls);
      Assert.Same(a, Application.instance().getPlugin(a.Name));
      Assert.Null(Application.instance().getPlugin(""));
      Assert.Null(Application.instance().getPlugin(null));
    }
  }
}
