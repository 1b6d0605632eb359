/*
 * Defines the base every BrareRio addin derives from. It carries the addin's id, name and base
 * path, plus a UIHelpers object bound to the plugin for message boxes. Application.addPlugin
 * stores a plugin under its Name and subscribes its OnDocument methods to the shared document
 * events. A subclass therefore reacts to Revit document activity by overriding those virtual
 * no-ops. The environment is not built here and must be assigned through AddinEnvironment.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB.Events;

namespace BrareRio
{
  /// <summary>
  /// BrareRio Revit Addin.
  /// An addin must implement this interface to expose it's externalCommands
  /// </summary>
  public abstract class ApplicationPlugin
  {
    // plugin information
    private string m_name;
    private string m_basePath;
    private AddInId m_id;

    public UIHelpers UI 
    {
      get; private set;
    }

    /// <summary>
    /// Stays null until a caller assigns it; the constructor never creates one.
    /// </summary>
    public Environment AddinEnvironment { get; set; }

    /// <summary>
    /// Application.addPlugin reads this name once as the dictionary key, so a later change does not
    /// move the plugin to a new key; a second plugin with an equal name makes Dictionary.Add throw.
    /// </summary>
    public string Name
    {
      get { return m_name; }
      set { m_name = value; }
    }

    public string BasePath
    {
      get { return m_basePath; }
    }

    /// <summary>
    /// Only subclasses can change the base path after construction, since BasePath itself has no
    /// setter.
    /// </summary>
    protected void setBasePath(string basePath)
    {
      m_basePath = basePath;
    }

    public AddInId Id
    {
      get { return m_id; }
    }

    protected ApplicationPlugin(AddInId id, string path, string name)
    {
      m_id = id;
      m_name = name;
      m_basePath = path;

      // Created last so the helper holds this plugin and can read its Name for captions; UI is set
      // only here, so it is never null after construction.
      UI = new UIHelpers(this);
    }

    #region virtual funcs

    /// <summary>
    /// This function will called wenn an plugin is started
    /// </summary>
    public virtual void onStart()
    { 
    }

    /// <summary>
    /// This function will be called wenn an plugin is stopped
    /// </summary>
    public virtual void onStop()
    { 
    }

    /// <summary>
    /// Each handler does nothing by default; Application.addPlugin subscribes it, so an override
    /// runs whenever Application forwards the matching Revit event.
    /// </summary>
    public virtual void OnDocumentSaving(System.Object sender, DocumentSavingEventArgs e) { }
    public virtual void OnDocumentSaved(System.Object sender, DocumentSavedEventArgs e) { }
    public virtual void OnDocumentSavingAs(System.Object sender, DocumentSavingAsEventArgs e) { }
    public virtual void OnDocumentSavedAs(System.Object sender, DocumentSavedAsEventArgs e) { }
    public virtual void OnDocumentClosing(System.Object sender, DocumentClosingEventArgs e) { }
    public virtual void OnDocumentClosed(System.Object sender, DocumentClosedEventArgs e) { }
    public virtual void OnDocumentOpened(System.Object sender, DocumentOpenedEventArgs e) { }
    /// <summary>
    /// Not one of the standard document event handlers; Application raises it from view activation
    /// when the active document changes.
    /// </summary>
    public virtual void OnDocumentSwitched(UIApplication uiApp, Document doc) { }
    
    #endregion virtual funcs
    #region UI_Helper

    /// <summary>
    /// UIHelpers is an helper class for addins to display error
    /// and wanings
    /// </summary>
    public class UIHelpers
    {
      private ApplicationPlugin m_addin;
      /// <summary>
      /// Keeps the owning plugin, whose Name is read at each call, so a renamed plugin shows its
      /// new name in later captions.
      /// </summary>
      internal UIHelpers(ApplicationPlugin addin) { m_addin = addin; }

      #region public functions

      public void showError(string message)
      {
        MessageBox.Show(message, m_addin.Name + ": Error",
            MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      public void showError(string message, string caption)
      {
        // The caption overloads replace the fixed suffix, e.g. Name "Walls" and caption "Export"
        // give the title "Walls: Export".
        MessageBox.Show(message, m_addin.Name + ": " + caption,
            MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      public void showWarning(string message)
      {
        MessageBox.Show(message, m_addin.Name + ": Warning",
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
      public void showWarning(string message, string caption)
      {
        MessageBox.Show(message, m_addin.Name + ": " + caption,
            MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
      public void showInfo(string message)
      {
        MessageBox.Show(message, m_addin.Name,
            MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      public void showInfo(string message, string caption)
      {
        MessageBox.Show(message, m_addin.Name + ": " + caption,
            MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      public bool yesno(string message)
      {
        DialogResult result = MessageBox.Show(message, m_addin.Name,
            MessageBoxButtons.YesNo, MessageBoxIcon.Question);

        // True only when the user picks Yes; choosing No gives false.
        return (result == DialogResult.Yes || result == DialogResult.OK);
      }
      public bool yesno(string message, string caption)
      {
        DialogResult result = MessageBox.Show(message, m_addin.Name + ": " + caption,
            MessageBoxButtons.YesNo, MessageBoxIcon.Question);

        return (result == DialogResult.Yes || result == DialogResult.OK);
      }
      #endregion public functions
    }
    #endregion UI_Helper
  }
}
