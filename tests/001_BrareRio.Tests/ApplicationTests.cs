extern alias lib001;
using System;
using System.IO;
using System.Reflection;
using DialogResult = System.Windows.Forms.DialogResult;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using lib001::BrareRio;
using lib001::BrareRio.DBUtils;
using Xunit;
using BrareRioApp = lib001::BrareRio.Application;
using Registry = lib001::BrareRio.Registry;

namespace Lib001Tests
{
  public class ApplicationTests
  {
    /// <summary>
    /// A static accessor, so every test works on the same instance and sees whatever earlier tests
    /// registered with it.
    /// </summary>
    static BrareRioApp App { get { return BrareRioApp.instance(); } }

    [Fact]
    public void DocumentEventsReachPluginsInTheirContextOnceAndSkipFamilies()
    {
      // The second argument is the plugin's format version; the stamping test below compares
      // versions 1 and 3.
      var plugin = new RecordingPlugin(Guid.NewGuid(), 1);
      App.addPlugin(plugin);
      var events = Host.UI.ControlledApplication;
      // Subscribing again, from this or another session, adds no second forwarding.
      App.subscribeForRevitEvents(Host.UI);
      var other = new UIControlledApplication(Host.App);
      App.subscribeForRevitEvents(other);

      var doc = new Document(Host.App, "/tmp/dispatch.rvt");
      // The trailing true makes a family document; its six events below are raised like the
      // project's, yet none of them may reach the plugin.
      var family = new Document(Host.App, "", true);
      foreach (Document d in new[] { doc, family })
      {
        events.Raise(new DocumentOpenedEventArgs(d));
        events.Raise(new DocumentSavingEventArgs(d));
        events.Raise(new DocumentSavedEventArgs(d));
        events.Raise(new DocumentSavingAsEventArgs(d, "/tmp/copy.rvt"));
        events.Raise(new DocumentSavedAsEventArgs(d, "/tmp/dispatch.rvt"));
        events.Raise(new DocumentClosingEventArgs(d));
      }
      // Closed carries only a number (42 here), so the plugin records it without a document name
      // or context.
      events.Raise(new DocumentClosedEventArgs(42));
      // Raised on the second session: were its subscription to forward as well, a second "Opened"
      // entry would appear.
      other.ControlledApplication.Raise(new DocumentOpenedEventArgs(doc));

      // Seven entries, all for the project document and each once, although the application
      // subscribed twice; "in context" means the plugin saw the event's document as current during
      // the call.
      Assert.Equal(new[] { "Opened dispatch in context", "Saving dispatch in context", "Saved dispatch in context",
        "SavingAs dispatch in context", "SavedAs dispatch in context", "Closing dispatch in context", "Closed 42" }, plugin.Calls);
      // After Closing and Closed nothing is left on the context, so reading the current document
      // is expected to throw.
      Assert.Throws<Exception>(() => App.RevitDocument);
    }

    [Fact]
    public void ViewActivationSwitchesDocumentsAndProgressIsPassedOn()
    {
      var plugin = new RecordingPlugin(Guid.NewGuid(), 1);
      App.addPlugin(plugin);
      Document a = new Document(Host.App, "/tmp/a.rvt"), b = new Document(Host.App, "/tmp/b.rvt");
      View a1 = new View3D(a), a2 = new View3D(a), b1 = new View3D(b);
      var seen = new System.Collections.Generic.List<string>();
      EventHandler<ViewActivatedEventArgs> onView = (s, e) => seen.Add("view " + e.Document.Title);
      EventHandler<ProgressChangedEventArgs> onProgress = (s, e) => seen.Add("progress " + e.Caption);
      App.ViewActivated += onView;
      App.ProgressChanged += onProgress;
      try
      {
        Host.UI.Raise(new ViewActivatedEventArgs(null, a1));
        // Both views belong to document a, so listeners hear of it, but the plugin gets no second
        // "Switched a".
        Host.UI.Raise(new ViewActivatedEventArgs(a1, a2));
        // A failed activation still reaches ViewActivated listeners ("view b" appears twice) but
        // makes no switch; the only "Switched b" comes from the next raise.
        Host.UI.Raise(new ViewActivatedEventArgs(a2, b1) { Status = EventStatus.Failed });
        Host.UI.Raise(new ViewActivatedEventArgs(a2, b1));
        Host.UI.ControlledApplication.Raise(new ProgressChangedEventArgs("Loading", 50));
      }
      finally
      {
        // Removed so that events raised by later tests do not add to this test's list.
        App.ViewActivated -= onView;
        App.ProgressChanged -= onProgress;
      }
      Assert.Equal(new[] { "view a", "view a", "view b", "view b", "progress Loading" }, seen);
      Assert.Equal(new[] { "Switched a", "Switched b" }, plugin.Calls);
    }

    [Fact]
    public void DocumentContextStacksAndIsEmptyWithoutPush()
    {
      Document a = new Document(Host.App, "/tmp/outer.rvt"), b = new Document(Host.App, "/tmp/inner.rvt");
      // Pushes nest: the last pushed document is current until it is popped, then the one below it
      // returns.
      App.pushRevitDocumentContext(a);
      App.pushRevitDocumentContext(b);
      Assert.Same(b, App.RevitDocument);
      Assert.Same(b, App.RevitUIDocument.Document);
      Assert.Same(Host.App, App.RevitUIApplication.Application);
      App.popRevitDocumentContext();
      Assert.Same(a, App.RevitDocument);
      App.popRevitDocumentContext();
      // One pop more than pushes; the test expects this extra pop on an empty context not to
      // throw.
      App.popRevitDocumentContext();

      Assert.Throws<Exception>(() => App.RevitDocument);
      // With the context empty the document getter throws, while the UI application and UI
      // document getters give null.
      Assert.Null(App.RevitUIApplication);
      Assert.Null(App.RevitUIDocument);
    }

    [Fact]
    public void LogEntriesGoToTheFirstFreeLogFileInTemp()
    {
      // Log files are numbered from 0 upward; n picks the file for number n.
      Func<int, string> file = n => Path.Combine(Path.GetTempPath(), "BrareRio_Extensions_For_Revit_Log_" + n + ".txt");
      int taken = 0;
      while (File.Exists(file(taken))) taken++;
      // Claims the first free number with an empty file, so the instance made below must probe
      // past it; free is then the next number not on disk, which is where its log is expected.
      File.WriteAllText(file(taken), "");
      int free = taken + 1;
      while (File.Exists(file(free))) free++;
      // A second instance, as the next process would make, probes past every file that exists.
      var log = (BrareRioApp)Activator.CreateInstance(typeof(BrareRioApp), true);
      // The writer is taken out through reflection only so it can be disposed in the finally block
      // before the files are deleted.
      var stream = (StreamWriter)typeof(BrareRioApp).GetField("m_logFileStream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(log);
      try
      {
        var wall = new Wall(new Document(Host.App, "/tmp/log.rvt")) { Name = "W1" };
        log.logMessage("opened");
        log.logWarning("odd", wall);
        log.logError("failed", new InvalidOperationException("boom"));
        // A null element is passed on purpose; the call must still write the CRITICAL line.
        log.logCritical("lost", (Element)null);
        string text;
        // FileShare.ReadWrite is needed because the instance's writer still holds the file open.
        using (var reader = new StreamReader(new FileStream(file(free), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
          text = reader.ReadToEnd();
        Assert.StartsWith("BrareRio Extensions For Revit\t", text);
        Assert.Contains("\tMessage:\topened", text);
        // A warning about an element adds a line after the message with the element's name,
        // integer id and unique id.
        Assert.Contains("\tWarning:\todd" + System.Environment.NewLine + "Element: Name W1 Id " + wall.Id.IntegerValue + " GUID " + wall.UniqueId, text);
        Assert.Contains("\tError:\tfailed" + System.Environment.NewLine + "Exception message: boom", text);
        Assert.Contains("\tCRITICAL:\tlost", text);
      }
      finally
      {
        stream.Dispose();
        File.Delete(file(taken));
        File.Delete(file(free));
      }
    }

    [Fact]
    public void SavingStampsVersionsAndOpeningUpgradesOlderStamps()
    {
      var id = Guid.NewGuid();
      var v1 = new RecordingPlugin(id, 1);
      App.addPlugin(v1);
      var doc = new Document(Host.App, "/tmp/stamped.rvt");
      // One save stamps two parameters on the project information: one for the application and one
      // named after the plugin's GUID.
      Host.UI.ControlledApplication.Raise(new DocumentSavingEventArgs(doc));
      Assert.NotNull(doc.ProjectInformation.get_Parameter("001_BrareRio_VersionInfo").AsString());
      Assert.NotNull(doc.ProjectInformation.get_Parameter(id + "_VersionInfo").AsString());

      // The plugin comes in a newer format: opening the document upgrades from the stored format.
      var v3 = new RecordingPlugin(id, 3);
      App.addPlugin(v3);
      // The second document carries no stamp, so opening it asks no plugin to upgrade.
      Host.UI.ControlledApplication.Raise(new DocumentOpenedEventArgs(doc));
      Host.UI.ControlledApplication.Raise(new DocumentOpenedEventArgs(new Document(Host.App, "/tmp/unstamped.rvt")));
      // Only v3, whose format is newer than the stored 1, is asked to upgrade, and from format 1;
      // v1 matches the stored format and gets no call.
      Assert.Equal(new[] { 1 }, v3.Upgrades);
      Assert.Empty(v1.Upgrades);

      // A save that a plugin cancels is stamped neither by that plugin nor by the application.
      var cancelled = new Document(Host.App, "/tmp/cancelled.rvt");
      // This plugin cancels saves of the given document only, so other tests' saves go on as
      // before.
      var canceller = new RecordingPlugin(Guid.NewGuid(), 1) { CancelSavesOf = cancelled };
      App.addPlugin(canceller);
      Host.UI.ControlledApplication.Raise(new DocumentSavingEventArgs(cancelled));
      // The parameter itself is missing, not just empty: a cancelled save creates neither stamp.
      Assert.Null(cancelled.ProjectInformation.get_Parameter("001_BrareRio_VersionInfo"));
      Assert.Null(cancelled.ProjectInformation.get_Parameter(canceller.Id.GetGUID() + "_VersionInfo"));
    }

    [Serializable]
    public struct Stamp { public string Text; public int Number; }

    [Fact]
    public void ProjectDictionaryWritesInTheCallersTransactionAndMissingKeysThrow()
    {
      var doc = new Document(Host.App, "/tmp/dictionary.rvt");
      var dictionary = new ProjectDictionaryAccess(doc);
      Stamp read;
      // Writing with no open transaction is expected to fail.
      Assert.ThrowsAny<Exception>(() => dictionary.serializeToDictionary("k", new Stamp()));
      using (var t = new Transaction(doc, "write"))
      {
        t.Start();
        dictionary.serializeToDictionary("k", new Stamp { Text = "a", Number = 7 });
        t.RollBack();
      }
      // The rolled-back write left nothing behind, so reading the key is expected to throw.
      Assert.ThrowsAny<Exception>(() => dictionary.deserializeFromDictionary("k", out read));
      using (var t = new Transaction(doc, "write"))
      {
        t.Start();
        dictionary.serializeToDictionary("k", new Stamp { Text = "a", Number = 7 });
        // A second write to the same key replaces the first; reading through a new access object
        // shows the value is kept in the document, not in the first object.
        dictionary.serializeToDictionary("k", new Stamp { Text = "b", Number = 8 });
        t.Commit();
      }
      new ProjectDictionaryAccess(doc).deserializeFromDictionary("k", out read);
      Assert.Equal("b", read.Text);
      Assert.Equal(8, read.Number);
    }

    [Fact]
    public void UIHelpersCaptionMessagesWithThePluginName()
    {
      var plugin = new RecordingPlugin(Guid.NewGuid(), 1);
      bool yes = false;
      // Host.Answer clicks the given button on the next message box, and its result is compared
      // with the dialog's caption: the plugin name, then ": " and a title when one is given or
      // implied.
      Assert.Equal(plugin.Name + ": Error", Host.Answer(DialogResult.OK, () => plugin.UI.showError("failed")));
      Assert.Equal(plugin.Name + ": Check", Host.Answer(DialogResult.OK, () => plugin.UI.showWarning("odd", "Check")));
      Assert.Equal(plugin.Name, Host.Answer(DialogResult.OK, () => plugin.UI.showInfo("done")));
      Assert.Equal(plugin.Name, Host.Answer(DialogResult.Yes, () => yes = plugin.UI.yesno("Go on?")));
      Assert.True(yes);
      // With an explicit title the caption differs, so only the returned answer is checked here.
      Host.Answer(DialogResult.No, () => yes = plugin.UI.yesno("Go on?", "Question"));
      Assert.False(yes);
    }

    [Fact]
    public void RegistryAndProcessInformation()
    {
      const string machineKey = @"Software\BrareRio001Tests";
      using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(machineKey))
        key.SetValue("InstallDir", @"C:\BrareRio");
      var user = Microsoft.Win32.Registry.CurrentUser;
      // Records whether the user's key was there before, so the finally block removes the whole
      // tree only if this test created it.
      bool existed = user.OpenSubKey(@"Software\BrareRio") != null;
      var config = user.CreateSubKey(@"Software\BrareRio\2012\General\Konfiguration");
      var root = user.CreateSubKey(@"Software\BrareRio");
      object oldLanguage = config.GetValue("Language"), oldExperimental = root.GetValue("Experimental");
      try
      {
        Assert.Equal(@"C:\BrareRio", Registry.GetKeyValue32(machineKey, "InstallDir"));
        // A value that is missing gives an empty string, not null or an exception.
        Assert.Equal("", Registry.GetKeyValue32(machineKey, "Missing"));
        config.SetValue("Language", "de");
        Assert.Equal("de", Registry.readBrarerioLanguage());
        root.SetValue("Experimental", 1, Microsoft.Win32.RegistryValueKind.DWord);
        Assert.True(Registry.isExperimentalModeEnabled());
        // The flag is read from a DWORD and from a string value alike: 1 counts as on, "0" as off.
        root.SetValue("Experimental", "0");
        Assert.False(Registry.isExperimentalModeEnabled());
      }
      finally
      {
        Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(machineKey);
        Action<Microsoft.Win32.RegistryKey, string, object> restore = (key, name, value) =>
        {
          if (value == null) key.DeleteValue(name, false); else key.SetValue(name, value);
        };
        if (!existed) user.DeleteSubKeyTree(@"Software\BrareRio");
        else { restore(config, "Language", oldLanguage); restore(root, "Experimental", oldExperimental); }
      }

      // The process information dialog is also answered through Host.Answer; only its caption is
      // checked.
      Assert.Equal("BrareRio: Thread/Process Information", Host.Answer(DialogResult.OK, lib001::BrareRio.Threading.Information.showProcessInformation));
    }
  }
}
