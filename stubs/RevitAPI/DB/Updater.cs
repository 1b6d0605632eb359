// Stand-in for Revit's API (Autodesk.Revit.DB): the dynamic updater types. Written from the
// project's calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
  public enum ChangePriority { Structure }

  public partial class AddInId
  {
    private readonly Guid m_guid;
    public AddInId(Guid val) { m_guid = val; }
    public Guid GetGUID() { return m_guid; }
  }

  public partial class UpdaterId
  {
    private readonly Guid m_guid;
    public UpdaterId(AddInId addInId, Guid updaterGuid) { m_guid = updaterGuid; }
    public Guid GetGUID() { return m_guid; }
  }

  /// <summary>What changed in a document, as the host reports it to an updater.</summary>
  public partial class UpdaterData
  {
    private readonly Document m_document;

    public UpdaterData(Document document) { m_document = document; }

    public Document GetDocument() { return m_document; }
  }

  public interface IUpdater
  {
    void Execute(UpdaterData data);
    string GetAdditionalInformation();
    ChangePriority GetChangePriority();
    UpdaterId GetUpdaterId();
    string GetUpdaterName();
  }
}
