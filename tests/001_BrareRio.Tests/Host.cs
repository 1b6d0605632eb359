/*
 * Gives the tests one shared Revit application. The library's application singleton subscribes to
 * its events the first time Host is used. Helpers answer a modal form, run code under a pushed
 * document context, and build lines and closed loops. RecordingPlugin overrides the plugin hooks
 * so each appends one entry to Calls, letting tests check the order of events and whether each
 * hook ran while its document was current.
 */
extern alias lib001;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using lib001::BrareRio;
using BrareRioApp = lib001::BrareRio.Application;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Lib001Tests
{
  /// <summary>Plays Revit: one session, whose events 001 subscribes to once per process.</summary>
  static class Host
  {
    public static readonly RevitApp App = new RevitApp();
    public static readonly UIControlledApplication UI = new UIControlledApplication(App);

    /// <summary>
    /// The field initialisers create App and UI before this body runs, and it runs once per
    /// process, so every test shares one subscription.
    /// </summary>
    static Host() { BrareRioApp.instance().subscribeForRevitEvents(UI); }

    /// <summary>Runs show, answers the message box it opens with result, and returns the box's caption.</summary>
    public static string Answer(DialogResult result, Action show)
    {
      string caption = null;
      // A Windows Forms timer ticks on the thread pumping messages, so its handler runs while
      // show() waits in its modal loop.
      using (var timer = new Timer { Interval = 100 })
      {
        timer.Tick += (s, e) =>
        {
          if (System.Windows.Forms.Application.OpenForms.Count == 0) return;
          // Stopping first keeps a later tick from answering a second form; if no form ever opens,
          // caption stays null.
          timer.Stop();
          Form box = System.Windows.Forms.Application.OpenForms[0];
          caption = box.Text;
          box.DialogResult = result;
        };
        timer.Start();
        show();
      }
      return caption;
    }

    public static void InContext(Document doc, Action body)
    {
      BrareRioApp.instance().pushRevitDocumentContext(doc);
      // The finally pops the context even when body throws, so a failing assertion leaves no
      // document current for later tests.
      try { body(); }
      finally { BrareRioApp.instance().popRevitDocumentContext(); }
    }

    public static Line Line(double x0, double y0, double x1, double y1, double z = 0)
    {
      return App.Create.NewLine(new XYZ(x0, y0, z), new XYZ(x1, y1, z), true);
    }

    /// <summary>The closed loop of lines through the points.</summary>
    public static CurveLoop Loop(params XYZ[] pts)
    {
      var loop = new CurveLoop();
      // The modulo closes the loop: points A, B, C give lines A-B, B-C and C-A.
      for (int i = 0; i < pts.Length; i++) loop.Append(App.Create.NewLine(pts[i], pts[(i + 1) % pts.Length], true));
      return loop;
    }
  }

  /// <summary>A plugin that records its hooks, with the document context each one ran in.</summary>
  class RecordingPlugin : ApplicationPlugin
  {
    public readonly List<string> Calls = new List<string>();
    public readonly List<int> Upgrades = new List<int>();
    public Document CancelSavesOf;

    public RecordingPlugin(Guid id, int formatVersion) : base(new AddInId(id), "Plugin " + Guid.NewGuid(), formatVersion) { }

    private void record(string hook, Document doc)
    {
      Calls.Add(hook + " " + doc.Title + (BrareRioApp.instance().RevitDocument == doc ? " in context" : ""));
    }

    /// <summary>
    /// Records before cancelling, so a cancelled save of CancelSavesOf still shows up in Calls.
    /// </summary>
    protected override void subOnDocumentSaving(object sender, DocumentSavingEventArgs e) { record("Saving", e.Document); if (e.Document == CancelSavesOf) e.Cancel(); }
    protected override void subOnDocumentSaved(object sender, DocumentSavedEventArgs e) { record("Saved", e.Document); }
    protected override void subOnDocumentSavingAs(object sender, DocumentSavingAsEventArgs e) { record("SavingAs", e.Document); }
    protected override void subOnDocumentSavedAs(object sender, DocumentSavedAsEventArgs e) { record("SavedAs", e.Document); }
    protected override void subOnDocumentClosing(object sender, DocumentClosingEventArgs e) { record("Closing", e.Document); }
    protected override void subOnDocumentClosed(object sender, DocumentClosedEventArgs e) { Calls.Add("Closed " + e.DocumentId); }
    protected override void subOnDocumentOpened(object sender, DocumentOpenedEventArgs e) { record("Opened", e.Document); }
    protected override void subOnDocumentSwitched(UIApplication uiApp, Document doc) { Calls.Add("Switched " + doc.Title); }
    protected override void upgradeFromFormatVersion(Document doc, int documentFormatVersion) { Upgrades.Add(documentFormatVersion); }
  }
}
