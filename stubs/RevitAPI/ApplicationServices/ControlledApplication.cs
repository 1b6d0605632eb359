// Stand-in for Revit's API (Autodesk.Revit.ApplicationServices, DB.Events, UI): the session
// events that an add-in subscribes to at start-up. Revit raises them as it saves, opens and
// closes documents; here the host (a test or example) plays that part through Raise. Written
// from the project's calls.
using System;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.ApplicationServices
{
  /// <summary>The session as an add-in sees it at start-up; its events come with the application as sender.</summary>
  public partial class ControlledApplication
  {
    private readonly Application m_application;
    internal ControlledApplication(Application application) { m_application = application; }

    public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
    public event EventHandler<DocumentSavedEventArgs> DocumentSaved;
    public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;
    public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;
    public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
    public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
    public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

    public void Raise(DocumentSavingEventArgs e) { DocumentSaving?.Invoke(m_application, e); }
    public void Raise(DocumentSavedEventArgs e) { DocumentSaved?.Invoke(m_application, e); }
    public void Raise(DocumentSavingAsEventArgs e) { DocumentSavingAs?.Invoke(m_application, e); }
    public void Raise(DocumentSavedAsEventArgs e) { DocumentSavedAs?.Invoke(m_application, e); }
    public void Raise(DocumentClosingEventArgs e) { DocumentClosing?.Invoke(m_application, e); }
    public void Raise(DocumentClosedEventArgs e) { DocumentClosed?.Invoke(m_application, e); }
    public void Raise(DocumentOpenedEventArgs e) { DocumentOpened?.Invoke(m_application, e); }
    public void Raise(ProgressChangedEventArgs e) { ProgressChanged?.Invoke(m_application, e); }
  }
}

namespace Autodesk.Revit.UI
{
  public partial class UIControlledApplication
  {
    private Autodesk.Revit.ApplicationServices.ControlledApplication m_controlledApplication;
    public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication
    {
      get { return m_controlledApplication ?? (m_controlledApplication = new Autodesk.Revit.ApplicationServices.ControlledApplication(m_application)); }
    }

    /// <summary>Raised with the UI application as sender.</summary>
    public event EventHandler<ViewActivatedEventArgs> ViewActivated;
    public void Raise(ViewActivatedEventArgs e) { ViewActivated?.Invoke(new UIApplication(m_application), e); }
  }
}

namespace Autodesk.Revit.DB.Events
{
  /// <summary>A step of a long operation, such as loading a file.</summary>
  public partial class ProgressChangedEventArgs : RevitAPIEventArgs
  {
    public ProgressChangedEventArgs(string caption, int position) { Caption = caption; }
    public string Caption { get; }
  }}
