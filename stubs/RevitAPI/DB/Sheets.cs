// Stand-in for Revit's API (Autodesk.Revit.DB): a sheet, the solid of one planar face that Revit
// gives as an analytical surface. For a host building a model; written from the project's calls.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public partial class Solid
  {
    /// <summary>A sheet bounded by planar loops of curves: the first is the outline, whose winding gives the normal.</summary>
    public Solid(IList<CurveLoop> loops) : this(new List<PlanarFace> { new PlanarFace(loops.Select(l => l.m_curves.ToList()).ToList()) }) { }
  }
}
