// Stand-in for Revit's API (Autodesk.Revit.UI): the UI session, commands, the ribbon and task
// dialogs. A dialog writes to the console. Written from the project's calls; the public
// constructors are how a host (a test or example) plays Revit's part.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
  public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

  public interface IExternalCommand
  {
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
  }

  public interface IExternalApplication
  {
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
  }

  public partial class UIApplication
  {
    public UIApplication(Autodesk.Revit.ApplicationServices.Application application) { Application = application; }
    public Autodesk.Revit.ApplicationServices.Application Application { get; }
    public UIDocument ActiveUIDocument { get; set; }
  }

  public partial class UIDocument
  {
    public UIDocument(Document document) { Document = document; }
    public Document Document { get; }
    public Autodesk.Revit.UI.Selection.Selection Selection { get { return m_selection ?? (m_selection = new Autodesk.Revit.UI.Selection.Selection()); } }
    private Autodesk.Revit.UI.Selection.Selection m_selection;
  }

  public partial class ExternalCommandData
  {
    public ExternalCommandData(UIApplication application) { Application = application; }
    public UIApplication Application { get; }
  }

  public partial class UIControlledApplication
  {
    public UIControlledApplication(Autodesk.Revit.ApplicationServices.Application application) { m_application = application; }
    private readonly Autodesk.Revit.ApplicationServices.Application m_application;

    public RibbonPanel CreateRibbonPanel(string panelName)
    {
      return new RibbonPanel(panelName);
    }
  }

  public partial class RibbonPanel
  {
    private readonly List<RibbonItem> m_items = new List<RibbonItem>();
    internal RibbonPanel(string name) { Name = name; }
    public string Name { get; }

    /// <summary>
    /// Only PushButtonData is handled here: any other item data, such as a pulldown or split
    /// button, fails the cast, whereas Revit's AddItem accepts those kinds as well.
    /// </summary>
    public RibbonItem AddItem(RibbonItemData itemData)
    {
      var button = new PushButton((PushButtonData)itemData);
      m_items.Add(button);
      return button;
    }

    public IList<RibbonItem> GetItems() { return new List<RibbonItem>(m_items); }
  }

  public abstract partial class RibbonItemData
  {
    protected RibbonItemData(string name) { Name = name; }
    public string Name { get; }
  }

  public partial class PushButtonData : RibbonItemData
  {
    public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
    {
      Text = text;
      AssemblyName = assemblyName;
      ClassName = className;
    }
    public string Text { get; set; }
    public string AssemblyName { get; set; }
    public string ClassName { get; set; }
  }

  public abstract partial class RibbonItem
  {
    public string Name { get; protected set; }
  }

  public partial class PushButton : RibbonItem
  {
    internal PushButton(PushButtonData data) { Name = data.Name; ItemText = data.Text; AssemblyName = data.AssemblyName; ClassName = data.ClassName; }
    public string ItemText { get; set; }
    public string AssemblyName { get; }
    public string ClassName { get; }
  }

  public enum TaskDialogResult { None, Ok, Cancel, Retry, Yes, No, Close }

  public partial class TaskDialog
  {
    /// <summary>Writes the dialog to the console, where it is closed at once.</summary>
    public static TaskDialogResult Show(string title, string mainInstruction)
    {
      Console.WriteLine("[TaskDialog] " + title + ": " + mainInstruction);
      return TaskDialogResult.Close;
    }
  }
}

namespace Autodesk.Revit.UI.Events
{
  using Autodesk.Revit.DB.Events;

  public partial class ViewActivatedEventArgs : RevitAPIEventArgs
  {
    public ViewActivatedEventArgs(View previousActiveView, View currentActiveView)
    {
      PreviousActiveView = previousActiveView;
      CurrentActiveView = currentActiveView;
    }
    public View PreviousActiveView { get; }
    public View CurrentActiveView { get; }
    public Document Document { get { return CurrentActiveView.Document; } }
  }
}

namespace Autodesk.Revit.UI.Selection
{
  public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement }

  public interface ISelectionFilter
  {
    bool AllowElement(Element elem);
    bool AllowReference(Reference reference, XYZ position);
  }

  /// <summary>The user's clicks are the references that the host queued; with none left, the pick is cancelled.</summary>
  public partial class Selection
  {
    internal Selection() { }
    public Queue<Reference> QueuedPicks { get; } = new Queue<Reference>();

    /// <summary>
    /// The object type is ignored and each queued reference is returned as it stands, whereas Revit
    /// limits what the user may pick to the given kind of object.
    /// </summary>
    public Reference PickObject(ObjectType objectType, string statusPrompt)
    {
      Console.WriteLine("[Pick] " + statusPrompt);
      if (QueuedPicks.Count > 0) return QueuedPicks.Dequeue();
      throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user cancelled the pick.");
    }
  }
}
