// Stand-in for Revit's API (Autodesk.Revit.DB): the dynamic updater types. Written from the
// project's calls.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
  public enum ChangePriority { Annotations, DetailComponents, RoomsSpacesZones, Views, GridsLevelsReferencePlanes, FloorsRoofsStructuralWalls, Structure, MEPAccessoriesFittingsSegmentsWires, MEPFixtures, MEPSystems, MEPCalculations, InteriorWalls, DoorsOpeningsWindows, FreeStandingComponents, Rebar, ConnectionsJoints }

  public partial class AddInId
  {
    private readonly Guid m_guid;
    public AddInId(Guid val) { m_guid = val; }
    public Guid GetGUID() { return m_guid; }
  }

  public partial class UpdaterId
  {
    private readonly AddInId m_addInId;
    private readonly Guid m_guid;
    public UpdaterId(AddInId addInId, Guid updaterGuid) { m_addInId = addInId; m_guid = updaterGuid; }
    public AddInId GetAddInId() { return m_addInId; }
    public Guid GetGUID() { return m_guid; }
  }

  /// <summary>What changed in a document, as the host reports it to an updater.</summary>
  public partial class UpdaterData
  {
    private readonly Document m_document;
    private readonly ICollection<ElementId> m_added, m_modified, m_deleted;

    public UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
    {
      m_document = document;
      m_added = added;
      m_modified = modified;
      m_deleted = deleted;
    }

    public Document GetDocument() { return m_document; }
    public ICollection<ElementId> GetAddedElementIds() { return m_added; }
    public ICollection<ElementId> GetModifiedElementIds() { return m_modified; }
    public ICollection<ElementId> GetDeletedElementIds() { return m_deleted; }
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
