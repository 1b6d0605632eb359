// Stand-in for Revit's API (Autodesk.Revit.DB.Structure): analytical models and area loads, as
// the host describes them. Written from the project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
  public enum AnalyticalProjectionType { None, Center, Top, Bottom, Off, Undefined }
  public enum AnalyticalCurveType { RawCurves, ActiveCurves, ApproximatedCurves, RigidLinkHead, RigidLinkTail }
  public enum AnalyticalElementSelector { Whole, WholeElement, StartOrBottom, EndOrTop }
  public enum AnalyticalDirection { Any, X, Y, Z, Horizontal, Vertical, Normal }

  /// <summary>The analytical model of an element: a point, curves, or a face given as its geometry.</summary>
  public partial class AnalyticalModel : Element
  {
    private readonly Dictionary<string, AnalyticalProjectionType> m_projections = new Dictionary<string, AnalyticalProjectionType>();

    public AnalyticalModel(Document document) : base(document) { }

    public XYZ Point { get; set; }
    public IList<Curve> Curves { get; set; } = new List<Curve>();

    public IList<Curve> GetCurves(AnalyticalCurveType curveType)
    {
      // ApproximatedCurves and the rigid-link types give an empty list in this stub, unlike Revit,
      // which returns those curves for the element.
      return curveType == AnalyticalCurveType.ActiveCurves || curveType == AnalyticalCurveType.RawCurves ? Curves.ToList() : new List<Curve>();
    }

    public bool IsSinglePoint() { return Point != null; }
    public bool IsSingleCurve() { return Point == null && Curves.Count == 1; }
    public XYZ GetPoint() { return Point; }
    public Curve GetCurve() { return IsSingleCurve() ? Curves[0] : null; }

    public void SetAnalyticalProjectionType(AnalyticalElementSelector selector, AnalyticalDirection direction, AnalyticalProjectionType projectionType)
    {
      m_projections[selector + "/" + direction] = projectionType;
    }

    /// <summary>A direction that the element has no projection for throws.</summary>
    public AnalyticalProjectionType GetAnalyticalProjectionType(AnalyticalElementSelector selector, AnalyticalDirection direction)
    {
      AnalyticalProjectionType t;
      if (!m_projections.TryGetValue(selector + "/" + direction, out t))
        throw new Autodesk.Revit.Exceptions.InvalidOperationException("The element has no projection in direction " + direction + ".");
      return t;
    }
  }

  public partial class AreaLoad : LoadBase
  {
    public AreaLoad(Document document) : base(document) { }
    public IList<IList<Curve>> Loops { get; set; } = new List<IList<Curve>>();
    public int NumLoops { get { return Loops.Count; } }
    public int get_NumCurves(int loop) { return Loops[loop].Count; }
    public Curve get_Curve(int loop, int index) { return Loops[loop][index]; }
  }
}
