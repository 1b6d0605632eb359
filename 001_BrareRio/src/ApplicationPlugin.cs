/*
 * Serves as an abstract base for a Revit add-in: it routes Revit document events to overridable
 * hooks and stamps saved documents with a version record keyed by the add-in's GUID. Each public
 * On* handler calls its protected sub* hook. The save and save-as handlers then write a
 * VersionInfo in their own transaction unless the event has been cancelled. On open, a stored
 * record with an older format number triggers upgradeFromFormatVersion before the open hook runs.
 * The nested UIHelpers class shows message boxes whose captions start with the add-in name.
 */
using System;
using System.Windows.Forms;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB;

using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace BrareRio
{
  /// <summary>
  /// Base class to support Add-In behavior
  /// </summary>
  public abstract class ApplicationPlugin
  {
    /// <summary>
    /// Starts empty and is set by the constructor; UIHelpers reads Name at each call, so renaming
    /// later changes dialog captions.
    /// </summary>
    private string m_name = "";

    public UIHelpers UI {
      get;
      private set;
    }

    public Environment AddinEnvironment {
      get;
      set;
    }

    public string Name {
      get { return m_name; }
      set { m_name = value; }
    }
    
    private readonly string m_basePath;
    public string BasePath {
      get { return m_basePath; }
    }

    private AddInId m_id;
    public AddInId Id {
      get { return m_id; }
    }

    /// <summary>
    /// Format number of this add-in's stored data; it is written on every save and compared with a
    /// document's stored number on open.
    /// </summary>
    protected readonly int FORMAT_VERSION;

    protected ApplicationPlugin(AddInId id, string name, int formatVersion)
    {
      m_id = id;
      m_name = name;
      FORMAT_VERSION = formatVersion;
      // Uses the assembly of the concrete subclass type, so BasePath is that subclass's folder.
      m_basePath = Path.GetDirectoryName(this.GetType().Assembly.Location);

      UI = new UIHelpers(this);
    }

    ///////////////////
    //
    // the default event calls
    //

    public void OnDocumentSaving(object sender, DocumentSavingEventArgs e)
    {
      // The hook runs first so a subclass can cancel the save; the version stamp is written only
      // if the event is still not cancelled.
      subOnDocumentSaving(sender, e);

      if (!e.IsCancelled()) {
        // Changing the document needs an open transaction, so the stamp gets its own one,
        // committed before the save goes on.
        using (Transaction trans = new Transaction(e.Document)) {
          trans.Start("Saving Plugin VersionInfo");
          saveVersionInfoToDocument(e.Document);
          trans.Commit();
        }
      }
    }
    public void OnDocumentSaved(object sender, DocumentSavedEventArgs e)
    {
      subOnDocumentSaved(sender, e);
    }

    public void OnDocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
    {
      // Same order as OnDocumentSaving: hook first, then the stamp only if not cancelled.
      subOnDocumentSavingAs(sender, e);  
      if (!e.IsCancelled()) {
        using (Transaction trans = new Transaction(e.Document)) {
          trans.Start("Saving Plugin VersionInfo");
          saveVersionInfoToDocument(e.Document);
          trans.Commit();
        }
      }
    }
    public void OnDocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
    {
      subOnDocumentSavedAs(sender, e);
    }

    public void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
    {
      subOnDocumentClosing(sender, e);
    }
    public void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
    {
      subOnDocumentClosed(sender, e);
    }

    public void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
    {
      VersionInfo vi;
      // Returns false only when reading throws, and that path also asserts and logs.
      if(loadVersionInfoFromDocument(e.Document, out vi))
      {//found 'our' entries in the doc?
        // Example: with FORMAT_VERSION 3 and a stored 1, upgradeFromFormatVersion(doc, 1) runs; a
        // stored 3 or higher skips it. The upgrade runs before subOnDocumentOpened, so the hook
        // sees the upgraded data.
        if(this.FORMAT_VERSION > vi.FormatVersion)
          this.upgradeFromFormatVersion(e.Document, vi.FormatVersion);
      }

      subOnDocumentOpened(sender, e);
    }

    public void OnDocumentSwitched(UIApplication uiApp, Document doc)
    {
      subOnDocumentSwitched(uiApp, doc);
    }

    ///////////////////
    //
    // virtual event code STUBs
    //

    // Generally best to put the Real Actual Guts of the the event handler methods in these subXXX methods.
    // Also the bulk of the code from the real entrance points.
    protected virtual void subOnDocumentSaving(object sender, DocumentSavingEventArgs e)
    {
    }
    protected virtual void subOnDocumentSaved(object sender, DocumentSavedEventArgs e)
    {
    }
    protected virtual void subOnDocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
    {
    }
    protected virtual void subOnDocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
    {
    }
    protected virtual void subOnDocumentClosing(object sender, DocumentClosingEventArgs e)
    {
    }
    protected virtual void subOnDocumentClosed(object sender, DocumentClosedEventArgs e)
    {
    }
    protected virtual void subOnDocumentOpened(object sender, DocumentOpenedEventArgs e)
    {
    }
    protected virtual void subOnDocumentSwitched(UIApplication uiApp, Document doc)
    {
    }

    /// <summary>
    /// The default does nothing; documentFormatVersion is the older number read from the document.
    /// </summary>
    protected virtual void upgradeFromFormatVersion(Document doc, int documentFormatVersion)
    {
    }

    //
    ///////////////////

    private void saveVersionInfoToDocument(Document doc)
    {
      try {
        VersionInfo vi = new VersionInfo();
        // GetExecutingAssembly gives the assembly that holds this base class, which can differ
        // from the subclass assembly used for BasePath.
        vi.AssemblyVersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        vi.FormatVersion = this.FORMAT_VERSION;
        DBUtils.ProjectDictionaryAccess pda = new DBUtils.ProjectDictionaryAccess(doc);
        // The key is the add-in GUID plus "_VersionInfo", so add-ins built on this base keep
        // separate records in one document; loading uses the same key.
        pda.serializeToDictionary(this.m_id.GetGUID().ToString() + "_VersionInfo", vi);
      }
      catch (Exception e) {
        // Failures are asserted and logged but not rethrown, so a failed stamp does not stop the
        // save.
        Debug.rvt_assert(false);
        Application.instance().logError("Failed to save VersionInfo.", e);
      }
    }
    private bool loadVersionInfoFromDocument(Document doc, out VersionInfo vi)
    {
      try {
        DBUtils.ProjectDictionaryAccess pda = new DBUtils.ProjectDictionaryAccess(doc);
        pda.deserializeFromDictionary<VersionInfo>(this.m_id.GetGUID().ToString() + "_VersionInfo", out vi);
        return true;
      }
      catch (Exception e) {
        Debug.rvt_assert(false);
        Application.instance().logError("Failed to load VersionInfo.", e);
        // The out parameter must be assigned on every path, so a fresh VersionInfo goes back with
        // false.
        vi = new VersionInfo();
        return false;
      }
    }

    public class UIHelpers
    {
      private ApplicationPlugin m_addin;

      internal UIHelpers(ApplicationPlugin addin)
      {
        this.m_addin = addin;
      }

      public void showError(string message)
      {
        // The caption is Name plus ": Error"; for a Name of "Rio" the title reads "Rio: Error".
        MessageBox.Show(message, m_addin.Name + ": Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }

      public void showError(string message, string caption)
      {
        MessageBox.Show(message, m_addin.Name + ": " + caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }

      public void showWarning(string message)
      {
        MessageBox.Show(message, m_addin.Name + ": Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }

      public void showWarning(string message, string caption)
      {
        MessageBox.Show(message, m_addin.Name + ": " + caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }

      public void showInfo(string message)
      {
        MessageBox.Show(message, m_addin.Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
      }

      public void showInfo(string message, string caption)
      {
        MessageBox.Show(message, m_addin.Name + ": " + caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
      }

      /// <summary>
      /// Shows Yes and No buttons and returns true when the user picks Yes; the caption is the bare
      /// Name.
      /// </summary>
      public bool yesno(string message)
      {
        DialogResult result = MessageBox.Show(message, m_addin.Name, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        return (result == DialogResult.Yes || result == DialogResult.OK);
      }
      public bool yesno(string message, string caption)
      {
        DialogResult result = MessageBox.Show(message, m_addin.Name + ": " + caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        return (result == DialogResult.Yes || result == DialogResult.OK);
      }

    }
  }
}
