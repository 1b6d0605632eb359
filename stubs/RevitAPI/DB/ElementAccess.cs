// Stand-in for Revit's API (Autodesk.Revit.DB): an element's parameter by the GUID of its shared
// parameter, and the later name of the geometry detail levels. Written from the project's calls.
using System;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public partial class Element
  {
    /// <summary>The parameter of the shared parameter with that GUID, or null.</summary>
    public Parameter get_Parameter(Guid guid)
    {
      return Parameters.m_items.FirstOrDefault(p => p.Definition is ExternalDefinition && ((ExternalDefinition)p.Definition).GUID == guid);
    }
  }

  /// <summary>Later versions name the detail levels ViewDetailLevel; both set Options.DetailLevel.</summary>
  public static partial class ViewDetailLevel
  {
    public const DetailLevels Fine = DetailLevels.Fine;
  }
}
