using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB.Events;
namespace BrareRio
{
  /// <summary>
  /// The BrareRio global Revit application
  /// </summary>
  public class Application
  {
    #region global environment
    #region private vars

    /// <summary>
    /// Lazily created and never reset; not guarded for concurrent first access.
    /// </summary>
    private static Application s_instance = null;
    private string m_name;
    Dictionary<string, ApplicationPlugin> m_plugins;
    ExternalCommandData m_externalCommandData;

    private event EventHandler<DocumentSavingEventArgs> m_DocumentSavingHandler;
    private event EventHandler<DocumentSavedEventArgs> m_DocumentSavedHandler;
    private event EventHandler<DocumentSavingAsEventArgs> m_DocumentSavingAsHandler;
    private event EventHandler<DocumentSavedAsEventArgs> m_DocumentSavedAsHandler;
    private event EventHandler<DocumentClosingEventArgs> m_DocumentClosingHandler;
    private event EventHandler<DocumentClosedEventArgs> m_DocumentClosedHandler;
    private event EventHandler<DocumentOpenedEventArgs> m_DocumentOpenedHandler;
    private event EventHandler<ViewActivatedEventArgs> m_ViewActivatedHandler;
    private event DocumentSwitchedHandler m_DocumentSwitchedHandler;
    #endregion private vars

    /// <summary>
    /// retrieve the global singleton instance of this class
    /// </summary>
    /// <returns>the global singelton</returns>
    public static Application instance()
    {
      // The first caller creates the instance; every later call returns the same object.
      if (s_instance == null) { s_instance = new Application(); }

      return s_instance;
    }


    #endregion global environment
    #region public vars

    /// <summary>
    /// The global name for the environment
    /// </summary>
    public string Name
    {
      get { return m_name; }
      set { m_name = value; }
    }

    /// <summary>
    /// The Path to the FEAstructure application
    /// </summary>
    public string FEAPath { get; set; } 

    /// <summary>
    /// The Ribbon Panel of the BrareRio internal Addins and 
    /// the default BrareRio for Revit installation (single admin machine!)
    /// </summary>
    public List<RibbonPanel> RibbonPanels = new List<RibbonPanel>();
    #endregion public vars
    #region 
    #endregion static operatoions

    private Application()
    {
      // Default environment name until a caller sets Name.
      m_name = "BrareRio for Revit";
      m_plugins = new Dictionary<string, ApplicationPlugin>();
    }

    #region public operations

    /// <summary>Register a new applicationplugin</summary>
    /// <param name="plugin">an applicationplugin instance</param>
    public void addPlugin(ApplicationPlugin plugin)
    {
      if (plugin == null) { return; }

      // Keyed by Name, so a second plugin with the same name makes Dictionary.Add throw before any
      // event is wired, and a null Name throws as well.
      m_plugins.Add(plugin.Name, plugin);

      // Each plugin's handlers are appended to the shared events, so plugins run in registration
      // order; nothing here ever unsubscribes them.
      DocumentSaving += plugin.OnDocumentSaving;
      DocumentSaved += plugin.OnDocumentSaved;
      DocumentSavingAs += plugin.OnDocumentSavingAs;
      DocumentSavedAs += plugin.OnDocumentSavedAs;
      DocumentClosing += plugin.OnDocumentClosing;
      DocumentClosed += plugin.OnDocumentClosed;
      DocumentOpened += plugin.OnDocumentOpened;
      DocumentSwitched += plugin.OnDocumentSwitched;
    }

    /// <summary>
    /// Retrieve an applicationplugin by it's unique name
    /// </summary>
    /// <param name="id">the unique name of the plugin</param>
    /// <returns>An applicationplugin instance or 'null' if the plugin wasnt found</returns>
    public ApplicationPlugin getPlugin(string id)
    {
      // Null and empty names return null instead of letting the dictionary throw on a null key.
      if (string.IsNullOrEmpty(id)) { return null; }

      ApplicationPlugin plugin = null;

      if (!m_plugins.TryGetValue(id, out plugin)) { return null; }

      return plugin;
    }

    /// <summary>Set the context for an external command</summary>
    /// <param name="data">a data object that holds Revit information about the context</param>
    public void setExternalCommandData(ExternalCommandData data)
    {
      // The Revit accessors below throw until this has been set once; the stored context is kept
      // for later calls.
      m_externalCommandData = data;
    }

    /// <summary>
    /// Event fired when a document is saving
    /// </summary>
    public event System.EventHandler<DocumentSavingEventArgs> DocumentSaving
    {
      add
      {
        m_DocumentSavingHandler += value;
      }
      remove
      {
        m_DocumentSavingHandler -= value;
      }
    }

    /// <summary>
    /// Event fired when a document has been saved
    /// </summary>
     public event EventHandler<DocumentSavedEventArgs> DocumentSaved
     {
       add { m_DocumentSavedHandler += value; }
       remove { m_DocumentSavedHandler -= value; }
     }

    /// <summary>
    /// Event fired when a document is saved to a new name
    /// </summary>
     public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs
     {
       add { m_DocumentSavingAsHandler += value; }
       remove { m_DocumentSavingAsHandler -= value; }
     }

    /// <summary>
    /// Event fired when a document has been saved to a new name
    /// </summary>
     public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs
     {
       add { m_DocumentSavedAsHandler += value; }
       remove { m_DocumentSavedAsHandler -= value; }
     }

    /// <summary>
    /// Event fired when a document is closing
    /// </summary>
     public event EventHandler<DocumentClosingEventArgs> DocumentClosing
     {
       add { m_DocumentClosingHandler += value; }
       remove { m_DocumentClosingHandler -= value; }
     }

    /// <summary>
    /// Event fired when a document has been closed
    /// </summary>
     public event EventHandler<DocumentClosedEventArgs> DocumentClosed
     {
       add { m_DocumentClosedHandler += value; }
       remove { m_DocumentClosedHandler -= value; }
     }

    /// <summary>
    /// Event fired when a document has been opened
    /// </summary>
     public event EventHandler<DocumentOpenedEventArgs> DocumentOpened
     {
       add { m_DocumentOpenedHandler += value; }
       remove { m_DocumentOpenedHandler -= value; }
     }

    /// <summary>Event fired when a new view is selected</summary>
     public event EventHandler<ViewActivatedEventArgs> ViewActivated
     {
       add { m_ViewActivatedHandler += value; }
       remove { m_ViewActivatedHandler -= value; }
     }

    /// <summary>Event fired when another document is opened to the front</summary>
    public event DocumentSwitchedHandler DocumentSwitched
    {
      add { m_DocumentSwitchedHandler += value; }
      remove { m_DocumentSwitchedHandler -= value; }
    }
      
    #endregion public operations
    #region helper

    /// <summary>
    /// These forwarders must be subscribed to the matching Revit events elsewhere; they only pass
    /// sender and arguments on to the registered plugins.
    /// </summary>
    public void OnDocumentSaving(Object sender, DocumentSavingEventArgs e)
    {
      // The null check avoids invoking an event with no subscribers, which would throw.
      if (m_DocumentSavingHandler != null) m_DocumentSavingHandler(sender, e);
    }
    public void OnDocumentSaved(Object sender, DocumentSavedEventArgs e)
    {
      if (m_DocumentSavedHandler != null) m_DocumentSavedHandler(sender, e);
    }
    public void OnDocumentSavingAs(Object sender, DocumentSavingAsEventArgs e)
    {
      if (m_DocumentSavingAsHandler != null) m_DocumentSavingAsHandler(sender, e);
    }
    public void OnDocumentSavedAs(Object sender, DocumentSavedAsEventArgs e)
    {
      if (m_DocumentSavedAsHandler != null) m_DocumentSavedAsHandler(sender, e);
    }
		public void OnDocumentClosing( Object sender, DocumentClosingEventArgs e )
    {
		  if (m_DocumentClosingHandler != null) m_DocumentClosingHandler(sender, e);
		}
    public void OnDocumentClosed(Object sender, DocumentClosedEventArgs e)
    {
		  if (m_DocumentClosedHandler != null) m_DocumentClosedHandler(sender, e);
		}
    public void OnDocumentOpened(Object sender, DocumentOpenedEventArgs e)
    {
      if (m_DocumentOpenedHandler != null) m_DocumentOpenedHandler(sender, e);
    }
    /// <summary>
    /// View activation is forwarded as is, and also used to derive the DocumentSwitched
    /// notification.
    /// </summary>
    public void OnViewActivated(Object sender, ViewActivatedEventArgs e)
    {
      if (m_ViewActivatedHandler != null) m_ViewActivatedHandler(sender, e);

      // Only a completed activation can signal a document switch.
      if (e.Status == EventStatus.Succeeded)
      {
        // A switch is a first view (no previous one) or another document, so changing
        // views inside one document raises nothing.
        if (e.PreviousActiveView == null
        || !e.PreviousActiveView.Document.Equals(e.CurrentActiveView.Document))
        {
          // The sender is cast to UIApplication, so this assumes Revit raised the event from its
          // UI application; another sender type throws an InvalidCastException.
          if (m_DocumentSwitchedHandler != null)
            m_DocumentSwitchedHandler((UIApplication)sender, e.CurrentActiveView.Document);
        }
      }
    }

    #endregion helper
    #region for the plugins

    public Document RevitDocument
    {
      get
      {
        if (m_externalCommandData == null)
        {
          throw new Exception("External command context is null.");
        }
        // ActiveUIDocument can be null when no document is open, in which case reading Document
        // throws.
        return m_externalCommandData.Application.ActiveUIDocument.Document;
      }
    }
    public UIApplication RevitUIApplication
    {
      get
      {
        if (m_externalCommandData == null)
        {
          throw new Exception("External command context is null.");
        }
        return m_externalCommandData.Application;
      }
    }
    public UIDocument RevitUIDocument
    {
      get
      {
        if (m_externalCommandData == null)
        {
          throw new Exception("External command context is null.");
        }
        return m_externalCommandData.Application.ActiveUIDocument;
      }
    }
    /// <summary>
    /// These logging calls do nothing at present; callers can use them without side effects.
    /// </summary>
    public void logMessage(string msg) { }
    public void logMessage(string msg, Element e) { }
    public void logWarning(string msg) { }
    public void logWarning(string msg, Element e) { }
    public void logError(string msg) { }
    public void logError(string msg, Element e) { }
    public void logError(string msg, Exception ex) { }

    #endregion for the plugins
    #region delegates / events

    /// <summary>Callback delegate to signal documentswitched event</summary>
    public delegate void DocumentSwitchedHandler(UIApplication uiApp, Document doc);
    
    #endregion delegates / events
  }
}
