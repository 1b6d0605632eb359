// Stand-in for Revit's API (Autodesk.Revit.DB): element geometry. Solids are bounded by planar
// faces; their faces, edges, volumes and ray hits are computed for real. Written from the
// project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public enum DetailLevels { Coarse, Medium, Fine, Undefined }

  /// <summary>Later versions name the detail levels ViewDetailLevel; both set Options.DetailLevel.</summary>
  public static partial class ViewDetailLevel
  {
    /// <summary>
    /// Only Fine is given here, unlike Revit, where ViewDetailLevel is an enum that also names
    /// Coarse, Medium and Undefined.
    /// </summary>
    public const DetailLevels Fine = DetailLevels.Fine;
  }
  public enum ElementReferenceType { REFERENCE_TYPE_NONE, REFERENCE_TYPE_LINEAR, REFERENCE_TYPE_SURFACE, REFERENCE_TYPE_FOREIGN, REFERENCE_TYPE_INSTANCE, REFERENCE_TYPE_CUT_EDGE, REFERENCE_TYPE_MESH }

  public partial class Options
  {
    public bool ComputeReferences { get; set; }
    public DetailLevels DetailLevel { get; set; } = DetailLevels.Medium;
  }

  public partial class Reference
  {
    internal Reference(ElementId id, ElementReferenceType type, string stable)
    {
      ElementId = id;
      ElementReferenceType = type;
      m_stable = stable;
    }

    /// <summary>A reference to a whole element.</summary>
    public Reference(Element element) : this(element.Id, ElementReferenceType.REFERENCE_TYPE_NONE, "") { }

    internal readonly string m_stable;
    public ElementId ElementId { get; }
    public ElementReferenceType ElementReferenceType { get; }

    /// <summary>
    /// The document argument is ignored in this stub, and the string is the element's integer id
    /// joined to the stamped path, unlike Revit, whose stable representations are built from the
    /// element's unique id.
    /// </summary>
    public string ConvertToStableRepresentation(Document document)
    {
      return ElementId.IntegerValue + ":" + m_stable;
    }
  }

  public partial class ReferenceWithContext
  {
    private readonly Reference m_reference;
    internal ReferenceWithContext(Reference reference, double proximity) { m_reference = reference; Proximity = proximity; }
    public double Proximity { get; }
    public Reference GetReference() { return m_reference; }
  }

  public abstract partial class GeometryObject
  {
    /// <summary>A copy moved by t, keeping the references.</summary>
    internal virtual GeometryObject transformed(Transform t) { return this; }
    /// <summary>Gives references to this object and its parts, named after path.</summary>
    internal virtual void stamp(ElementId id, string path) { }
    internal virtual GeometryObject find(string stable) { return null; }
    /// <summary>Model-space faces and points, for ray casting and bounding boxes.</summary>
    internal virtual void collect(List<PlanarFace> faces, List<XYZ> points) { }
  }

  public partial class GeometryObjectArray : APIArray<GeometryObject>
  {
    internal GeometryObjectArray(IEnumerable<GeometryObject> items) { m_items.AddRange(items); }
  }

  public partial class GeometryElement : GeometryObject
  {
    public GeometryElement(IEnumerable<GeometryObject> objects) { Objects = new GeometryObjectArray(objects); }
    public GeometryObjectArray Objects { get; }

    internal override GeometryObject transformed(Transform t) { return new GeometryElement(Objects.m_items.Select(o => o.transformed(t))); }
    internal override void stamp(ElementId id, string path)
    {
      for (int i = 0; i < Objects.Size; i++) Objects[i].stamp(id, path + i + "/");
    }
    internal override GeometryObject find(string stable)
    {
      foreach (GeometryObject o in Objects.m_items)
      {
        GeometryObject found = o.find(stable);
        if (found != null) return found;
      }
      return null;
    }
    internal override void collect(List<PlanarFace> faces, List<XYZ> points)
    {
      foreach (GeometryObject o in Objects.m_items) o.collect(faces, points);
    }
  }

  public partial class GeometryInstance : GeometryObject
  {
    private readonly GeometryElement m_symbolGeometry;

    public GeometryInstance(GeometryElement symbolGeometry, Transform transform)
    {
      m_symbolGeometry = symbolGeometry;
      Transform = transform;
    }

    /// <summary>From symbol to instance coordinates.</summary>
    public Transform Transform { get; }
    public GeometryElement GetSymbolGeometry() { return m_symbolGeometry; }
    public GeometryElement GetSymbolGeometry(Transform transform) { return (GeometryElement)m_symbolGeometry.transformed(transform); }
    public GeometryElement GetInstanceGeometry() { return GetSymbolGeometry(Transform); }

    internal override GeometryObject transformed(Transform t) { return new GeometryInstance(m_symbolGeometry, t.Multiply(Transform)); }
    internal override void stamp(ElementId id, string path) { m_symbolGeometry.stamp(id, path); }
    internal override GeometryObject find(string stable) { return m_symbolGeometry.find(stable); }
    internal override void collect(List<PlanarFace> faces, List<XYZ> points) { GetInstanceGeometry().collect(faces, points); }
  }

  public partial class Point : GeometryObject
  {
    public Point(XYZ coord) { Coord = coord; }
    public XYZ Coord { get; }
    internal override GeometryObject transformed(Transform t) { return new Point(t.OfPoint(Coord)); }
    internal override void collect(List<PlanarFace> faces, List<XYZ> points) { points.Add(Coord); }
  }

  public partial class Edge : GeometryObject
  {
    private readonly Curve m_curve;
    internal Edge(Curve curve) { m_curve = curve; }
    public Reference Reference { get; internal set; }
    public Curve AsCurve() { return m_curve; }
    public IList<XYZ> Tessellate() { return m_curve.Tessellate(); }
  }

  public partial class EdgeArray : APIArray<Edge>
  {
    internal EdgeArray(IEnumerable<Edge> items) { m_items.AddRange(items); }
  }

  public partial class EdgeArrayArray : APIArray<EdgeArray>
  {
    internal EdgeArrayArray(IEnumerable<EdgeArray> items) { m_items.AddRange(items); }
  }

  public partial class FaceArray : APIArray<Face>
  {
    internal FaceArray(IEnumerable<Face> items) { m_items.AddRange(items); }
  }

  public abstract partial class Face : GeometryObject
  {
    public Reference Reference { get; internal set; }
    public abstract EdgeArrayArray EdgeLoops { get; }
    public abstract double Area { get; }
    public abstract BoundingBoxUV GetBoundingBox();
    public abstract XYZ Evaluate(UV params_);
    public abstract bool IsInside(UV point);
    public abstract XYZ ComputeNormal(UV point);
    public abstract SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results);
  }

  /// <summary>
  /// A planar face bounded by loops of curves: the first loop is the outer one, wound
  /// counter-clockwise about the normal, which points out of the solid. UV is measured from
  /// Origin, the first point of the outer loop, along get_Vector(0), its first edge, and
  /// get_Vector(1).
  /// </summary>
  public partial class PlanarFace : Face
  {
    private readonly List<List<Curve>> m_loops;
    private readonly EdgeArrayArray m_edgeLoops;

    internal PlanarFace(List<List<Curve>> loops)
    {
      m_loops = loops;
      m_edgeLoops = new EdgeArrayArray(loops.Select(l => new EdgeArray(l.Select(c => new Edge(c)))));
      List<XYZ> outer = polygon(loops[0]);
      XYZ n = XYZ.Zero;
      for (int i = 0; i < outer.Count; i++) n += outer[i].CrossProduct(outer[(i + 1) % outer.Count]);
      Normal = n.Normalize();
      Origin = outer[0];
      XYZ x = loops[0][0].get_EndPoint(1) - Origin;
      XVector = (x - Normal * x.DotProduct(Normal)).Normalize();
      YVector = Normal.CrossProduct(XVector);
    }

    public XYZ Normal { get; }
    public XYZ Origin { get; }
    internal XYZ XVector { get; }
    internal XYZ YVector { get; }
    public XYZ get_Vector(int i) { return i == 0 ? XVector : YVector; }
    public override EdgeArrayArray EdgeLoops { get { return m_edgeLoops; } }
    internal IEnumerable<List<Curve>> Loops { get { return m_loops; } }

    /// <summary>The loop's tessellated points, without repeating the first one.</summary>
    internal static List<XYZ> polygon(List<Curve> loop)
    {
      var pts = new List<XYZ>();
      foreach (Curve c in loop)
      {
        IList<XYZ> t = c.Tessellate();
        for (int i = 0; i < t.Count - 1; i++) pts.Add(t[i]);
      }
      return pts;
    }

    /// <summary>Sum over the loops of the Newell area vectors; holes count against the outer loop.</summary>
    internal XYZ AreaVector
    {
      get
      {
        XYZ sum = XYZ.Zero;
        foreach (List<Curve> loop in m_loops)
        {
          List<XYZ> p = polygon(loop);
          for (int i = 0; i < p.Count; i++) sum += p[i].CrossProduct(p[(i + 1) % p.Count]);
        }
        return sum * 0.5;
      }
    }

    public override double Area { get { return Math.Abs(AreaVector.DotProduct(Normal)); } }

    private UV project(XYZ p)
    {
      XYZ d = p - Origin;
      return new UV(d.DotProduct(XVector), d.DotProduct(YVector));
    }

    public override BoundingBoxUV GetBoundingBox()
    {
      List<UV> uvs = m_loops.SelectMany(l => polygon(l)).Select(project).ToList();
      return new BoundingBoxUV(uvs.Min(p => p.U), uvs.Min(p => p.V), uvs.Max(p => p.U), uvs.Max(p => p.V));
    }

    public override XYZ Evaluate(UV params_) { return Origin + XVector * params_.U + YVector * params_.V; }
    public override XYZ ComputeNormal(UV point) { return Normal; }

    /// <summary>Even-odd rule over all loops; points on a boundary count as inside.</summary>
    public override bool IsInside(UV point)
    {
      XYZ p = Evaluate(point);
      if (m_loops.SelectMany(l => l).Any(c => c.Distance(p) < 1e-9)) return true;
      bool inside = false;
      foreach (List<Curve> loop in m_loops)
      {
        List<UV> poly = polygon(loop).Select(project).ToList();
        for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
          if ((poly[i].V > point.V) != (poly[j].V > point.V)
            && point.U < (poly[j].U - poly[i].U) * (point.V - poly[i].V) / (poly[j].V - poly[i].V) + poly[i].U)
            inside = !inside;
      }
      return inside;
    }

    /// <summary>A line meets the face at one point, or not at all; a line in the face's plane is Disjoint.</summary>
    public override SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results)
    {
      results = new IntersectionResultArray();
      Line line = curve as Line;
      // Curves other than lines throw in this stub, unlike Revit, whose Face.Intersect takes any
      // curve.
      if (line == null) throw new NotSupportedException("Only lines can be intersected with a face.");
      double dn = line.Direction.DotProduct(Normal);
      if (Math.Abs(dn) < 1e-12) return SetComparisonResult.Disjoint;
      double t = (Origin - line.Origin).DotProduct(Normal) / dn;
      XYZ q = line.Origin + line.Direction * t;
      UV uv = project(q);
      if (!line.inRange(t) || !IsInside(uv)) return SetComparisonResult.Disjoint;
      results.Append(new IntersectionResult { XYZPoint = q, UVPoint = uv, Parameter = t });
      return SetComparisonResult.Overlap;
    }

    internal override GeometryObject transformed(Transform t)
    {
      var face = new PlanarFace(m_loops.Select(l => l.Select(c => c.get_Transformed(t)).ToList()).ToList());
      face.Reference = Reference;
      for (int i = 0; i < m_edgeLoops.Size; i++)
        for (int j = 0; j < m_edgeLoops[i].Size; j++)
          face.m_edgeLoops[i][j].Reference = m_edgeLoops[i][j].Reference;
      return face;
    }
  }

  public partial class Solid : GeometryObject
  {
    private readonly List<PlanarFace> m_faces;
    private readonly List<Edge> m_edges = new List<Edge>();

    internal Solid(List<PlanarFace> faces)
    {
      m_faces = faces;
      // Each geometric edge is listed once, although the two faces beside it both hold it.
      foreach (Edge e in faces.SelectMany(f => f.EdgeLoops.m_items.SelectMany(l => l.m_items)))
        if (!m_edges.Any(o => sameEdge(o, e))) m_edges.Add(e);
    }

    private static bool sameEdge(Edge a, Edge b)
    {
      Curve ca = a.AsCurve(), cb = b.AsCurve();
      return ca.GetType() == cb.GetType() && Math.Abs(ca.Length - cb.Length) < 1e-9
        && ((ca.get_EndPoint(0).IsAlmostEqualTo(cb.get_EndPoint(0)) && ca.get_EndPoint(1).IsAlmostEqualTo(cb.get_EndPoint(1)))
        || (ca.get_EndPoint(0).IsAlmostEqualTo(cb.get_EndPoint(1)) && ca.get_EndPoint(1).IsAlmostEqualTo(cb.get_EndPoint(0))));
    }

    public FaceArray Faces { get { return new FaceArray(m_faces); } }
    public EdgeArray Edges { get { return new EdgeArray(m_edges); } }

    /// <summary>Divergence theorem over the planar faces; a sheet, whose edges are not all shared by two faces, has none.</summary>
    public double Volume
    {
      get { return m_faces.Sum(f => f.EdgeLoops.m_items.Sum(l => l.Size)) < 2 * m_edges.Count ? 0 : m_faces.Sum(f => f.Origin.DotProduct(f.AreaVector)) / 3.0; }
    }

    internal override GeometryObject transformed(Transform t)
    {
      var solid = new Solid(m_faces.Select(f => (PlanarFace)f.transformed(t)).ToList());
      for (int i = 0; i < m_edges.Count; i++) solid.m_edges[i].Reference = m_edges[i].Reference;
      return solid;
    }

    internal override void stamp(ElementId id, string path)
    {
      for (int i = 0; i < m_faces.Count; i++)
        m_faces[i].Reference = new Reference(id, ElementReferenceType.REFERENCE_TYPE_SURFACE, path + "f" + i);
      for (int i = 0; i < m_edges.Count; i++)
      {
        var r = new Reference(id, ElementReferenceType.REFERENCE_TYPE_LINEAR, path + "e" + i);
        foreach (Edge e in m_faces.SelectMany(f => f.EdgeLoops.m_items.SelectMany(l => l.m_items)))
          if (sameEdge(e, m_edges[i])) e.Reference = r;
      }
    }

    internal override GeometryObject find(string stable)
    {
      return (GeometryObject)m_faces.FirstOrDefault(f => f.Reference != null && f.Reference.m_stable == stable)
        ?? m_edges.FirstOrDefault(e => e.Reference != null && e.Reference.m_stable == stable);
    }

    internal override void collect(List<PlanarFace> faces, List<XYZ> points)
    {
      faces.AddRange(m_faces);
      foreach (PlanarFace f in m_faces) foreach (List<Curve> l in f.Loops) points.AddRange(PlanarFace.polygon(l));
    }
  }

  public partial class CurveLoop : IEnumerable<Curve>
  {
    internal readonly List<Curve> m_curves = new List<Curve>();
    /// <summary>
    /// Append accepts any curve in this stub, unlike Revit, which throws when the curve does not
    /// join the end of the loop.
    /// </summary>
    public void Append(Curve curve) { m_curves.Add(curve); }
    public IEnumerator<Curve> GetEnumerator() { return m_curves.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public static partial class GeometryCreationUtilities
  {
    /// <summary>
    /// The solid swept by planar loops of lines along a direction. The first loop is the outer
    /// boundary, the others are holes.
    /// </summary>
    public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
    {
      XYZ d = extrusionDir.Normalize() * extrusionDist;
      var faces = new List<PlanarFace>();
      var bottom = new List<List<Curve>>();
      var top = new List<List<Curve>>();
      for (int k = 0; k < profileLoops.Count; k++)
      {
        List<Curve> loop = profileLoops[k].m_curves;
        // Loops with arcs or other curves throw in this stub, unlike Revit, which extrudes planar
        // loops of any bounded curves.
        if (loop.Any(c => !(c is Line))) throw new NotSupportedException("Only loops of lines can be extruded.");
        List<XYZ> pts = loop.Select(c => c.get_EndPoint(0)).ToList();
        XYZ n = XYZ.Zero;
        for (int i = 0; i < pts.Count; i++) n += pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
        // The outer loop turns counter-clockwise about d, the holes clockwise.
        if ((n.DotProduct(d) > 0) != (k == 0)) pts.Reverse();
        Transform up = Transform.get_Translation(d);
        top.Add(pts.Select((p, i) => (Curve)line(up.OfPoint(p), up.OfPoint(pts[(i + 1) % pts.Count]))).ToList());
        var rev = Enumerable.Reverse(pts).ToList();
        bottom.Add(rev.Select((p, i) => (Curve)line(p, rev[(i + 1) % rev.Count])).ToList());
        for (int i = 0; i < pts.Count; i++)
        {
          XYZ a = pts[i], b = pts[(i + 1) % pts.Count];
          faces.Add(new PlanarFace(new List<List<Curve>> { new List<Curve> { line(a, b), line(b, b + d), line(b + d, a + d), line(a + d, a) } }));
        }
      }
      faces.Insert(0, new PlanarFace(top));
      faces.Insert(0, new PlanarFace(bottom));
      return new Solid(faces);
    }

    private static Line line(XYZ a, XYZ b) { return new Line(a, b - a, 0, a.DistanceTo(b), true); }
  }
}
