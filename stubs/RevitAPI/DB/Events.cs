// Stand-in for Revit's API (Autodesk.Revit.DB.Events): the document events' arguments, which a
// host raises. Written from the project's calls.
using System;

namespace Autodesk.Revit.DB.Events
{
  public enum EventStatus { Succeeded, Failed, Cancelled }

  public abstract partial class RevitAPIEventArgs : EventArgs
  {
    public EventStatus Status { get; set; } = EventStatus.Succeeded;
  }

  public abstract partial class DocumentEventArgs : RevitAPIEventArgs
  {
    protected DocumentEventArgs(Document document) { m_document = document; }
    private readonly Document m_document;
    public Document Document { get { return m_document; } }
  }

  /// <summary>A handler of a pre-event may cancel what is about to happen.</summary>
  public abstract partial class RevitAPIPreDocEventArgs : DocumentEventArgs
  {
    private bool m_cancelled;
    protected RevitAPIPreDocEventArgs(Document document) : base(document) { }
    public void Cancel() { m_cancelled = true; }
    public bool IsCancelled() { return m_cancelled; }
  }

  public partial class DocumentSavingEventArgs : RevitAPIPreDocEventArgs { public DocumentSavingEventArgs(Document document) : base(document) { } }
  public partial class DocumentSavedEventArgs : DocumentEventArgs { public DocumentSavedEventArgs(Document document) : base(document) { } }
  public partial class DocumentClosingEventArgs : DocumentEventArgs { public DocumentClosingEventArgs(Document document) : base(document) { } }
  public partial class DocumentOpenedEventArgs : DocumentEventArgs { public DocumentOpenedEventArgs(Document document) : base(document) { } }

  public partial class DocumentSavingAsEventArgs : RevitAPIPreDocEventArgs
  {
    public DocumentSavingAsEventArgs(Document document, string pathName) : base(document) { PathName = pathName; }
    public string PathName { get; }
  }

  public partial class DocumentSavedAsEventArgs : DocumentEventArgs
  {
    /// <summary>
    /// This stub drops the original path, while Revit's arguments keep it in an OriginalPath
    /// property.
    /// </summary>
    public DocumentSavedAsEventArgs(Document document, string originalPath) : base(document) { }
  }

  /// <summary>The document is gone; only its id is left.</summary>
  public partial class DocumentClosedEventArgs : RevitAPIEventArgs
  {
    public DocumentClosedEventArgs(int documentId) { DocumentId = documentId; }
    public int DocumentId { get; }
  }
}
