/*
 * Drives 001's Application through a scripted session. It subscribes the singleton to a
 * UIControlledApplication's events, registers a plugin, and raises open, save and close events on
 * one document in Revit's order. A second plugin with the same AddInId but data format 2 is then
 * added and the document opened again, so the plugin's format differs from the one stored by the
 * first session. printStamps reads back the version stamps kept in the project information to show
 * what each save left there.
 */
extern alias lib001;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using lib001::BrareRio;
using BrareRioApp = lib001::BrareRio.Application;
using RevitApp = Autodesk.Revit.ApplicationServices.Application;

namespace Lib001Example
{
  /// <summary>A plugin whose stored data has a format version; it upgrades documents of an older one.</summary>
  class ExamplePlugin : ApplicationPlugin
  {
    public ExamplePlugin(AddInId id, string name, int formatVersion) : base(id, name, formatVersion) { }

    protected override void subOnDocumentSaving(object sender, DocumentSavingEventArgs e)
    {
      Console.WriteLine("  {0}: saving {1}", Name, e.Document.Title);
    }

    protected override void subOnDocumentOpened(object sender, DocumentOpenedEventArgs e)
    {
      Console.WriteLine("  {0}: opened {1}", Name, e.Document.Title);
    }

    /// <summary>
    /// Prints the format found in the document next to the plugin's own FORMAT_VERSION, so the
    /// output shows which pair of versions led to the call.
    /// </summary>
    protected override void upgradeFromFormatVersion(Document doc, int documentFormatVersion)
    {
      Console.WriteLine("  {0}: upgradeFromFormatVersion({1}, {2}), to format {3}", Name, doc.Title, documentFormatVersion, FORMAT_VERSION);
    }
  }

  /// <summary>Plays Revit: a session whose events 001 subscribes to, and a document saved and opened again.</summary>
  static class Program
  {
    static void Main()
    {
      var revit = new RevitApp();
      var ui = new UIControlledApplication(revit);
      // Subscribing comes before any event is raised; an event raised earlier would find no
      // handler.
      BrareRioApp.instance().subscribeForRevitEvents(ui);
      var events = ui.ControlledApplication;
      // Both plugins use this id, so the second registration stands for a newer version of the
      // same add-in.
      var id = new AddInId(new Guid("3c5e8a4b-2f1d-4e7a-9b6c-0d1e2f3a4b5c"));
      BrareRioApp.instance().addPlugin(new ExamplePlugin(id, "Example 1.0", 1));

      var doc = new Document(revit, @"C:\Projects\Tower.rvt");
      Console.WriteLine("Open a new document (no stamps yet):");
      events.Raise(new DocumentOpenedEventArgs(doc));
      Console.WriteLine("Save it:");
      events.Raise(new DocumentSavingEventArgs(doc));
      // Saving and then Saved, as Revit raises them, so one save is complete before the stamps are
      // printed.
      events.Raise(new DocumentSavedEventArgs(doc));
      printStamps(doc);
      // The document is closed first, so the next DocumentOpened is a fresh open of the saved
      // document.
      events.Raise(new DocumentClosingEventArgs(doc));
      events.Raise(new DocumentClosedEventArgs(1));

      Console.WriteLine("Example 2.0 (the same add-in, data format 2) is loaded too, and the document is opened again:");
      BrareRioApp.instance().addPlugin(new ExamplePlugin(id, "Example 2.0", 2));
      events.Raise(new DocumentOpenedEventArgs(doc));
      Console.WriteLine("Save it again:");
      events.Raise(new DocumentSavingEventArgs(doc));
      printStamps(doc);
    }

    /// <summary>The version stamps kept in the document's project information.</summary>
    static void printStamps(Document doc)
    {
      foreach (Parameter p in doc.ProjectInformation.Parameters)
      {
        // Only string parameters whose name ends in _VersionInfo count as stamps; all others are
        // skipped.
        if (!p.Definition.Name.EndsWith("_VersionInfo") || p.AsString() == null) continue;
        // A stamp is Base64 of UTF-8 XML, and its child elements are matched by local name, so an
        // XML namespace on them does not matter.
        var stamp = XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(p.AsString())));
        // First throws when a stamp lacks the named element.
        Func<string, string> field = name => stamp.Elements().First(e => e.Name.LocalName == name).Value;
        Console.WriteLine("  stamp {0}: format {1}, assembly {2}", p.Definition.Name, field("FormatVersion"), field("AssemblyVersionString"));
      }
    }
  }
}
