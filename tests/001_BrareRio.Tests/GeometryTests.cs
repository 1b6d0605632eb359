extern alias lib001;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using lib001::BrareRio.DBUtils;
using Xunit;

namespace Lib001Tests
{
  public class GeometryTests
  {
    /// <summary>
    /// Builds a point; z defaults to 0 so plan points need only two numbers.
    /// </summary>
    static XYZ P(double x, double y, double z = 0) { return new XYZ(x, y, z); }
    static Autodesk.Revit.Creation.Application Create { get { return Host.App.Create; } }

    [Fact]
    public void PlanesPointsAndEachCurveKind()
    {
      var plane = new Plane(XYZ.BasisZ, P(0, 0, 2));
      // Distance is signed along the normal: the plane is z = 2 facing +Z, so z = 5 gives 3 and z
      // = -1 gives -3.
      Assert.Equal(3, GeometryHelper.distanceToPlane(plane, P(1, 1, 5)), 12);
      Assert.Equal(-3, GeometryHelper.distanceToPlane(plane, P(1, 1, -1)), 12);
      Assert.True(GeometryHelper.liesInPlane(plane, P(3, 4, 2)));
      Assert.True(GeometryHelper.liesInPlane(plane, (Curve)Host.Line(0, 0, 3, 1, 2)));
      // This line climbs from z 2 to z 3, so only its start lies in the plane.
      Assert.False(GeometryHelper.liesInPlane(plane, (Curve)Create.NewLine(P(0, 0, 2), P(1, 0, 3), true)));
      Assert.True(GeometryHelper.liesInPlane(plane, (Curve)Create.NewArc(P(1, 1, 2), 1, 0, Math.PI, XYZ.BasisX, XYZ.BasisY)));
      // Same arc, but spanned by X and Z, so it stands upright and leaves the plane.
      Assert.False(GeometryHelper.liesInPlane(plane, (Curve)Create.NewArc(P(1, 1, 2), 1, 0, Math.PI, XYZ.BasisX, XYZ.BasisZ)));
      Assert.True(GeometryHelper.liesInPlane(plane, (Curve)Create.NewEllipse(P(0, 0, 2), 2, 1, XYZ.BasisX, XYZ.BasisY, 0, 2 * Math.PI)));
      // Parallel to the plane but one unit above it.
      Assert.False(GeometryHelper.liesInPlane(plane, (Curve)Create.NewEllipse(P(0, 0, 3), 2, 1, XYZ.BasisX, XYZ.BasisY, 0, 2 * Math.PI)));
      var controlPoints = new List<XYZ> { P(0, 0, 2), P(1, 1, 2), P(2, 0, 2) };
      // Spline curves of both kinds are expected to be refused with NotImplementedException.
      Assert.Throws<NotImplementedException>(() => GeometryHelper.liesInPlane(plane, (Curve)Create.NewHermiteSpline(controlPoints, false)));
      Assert.Throws<NotImplementedException>(() => GeometryHelper.liesInPlane(plane, (Curve)Create.NewNurbSpline(controlPoints, new List<double> { 1, 1, 1 })));

      Assert.True(P(1, 2, 2).IsAlmostEqualTo(GeometryHelper.orthoProjectIntoPlane(plane, P(1, 2, 7))));
      // A line is projected as its two end points, each dropped straight onto z = 2.
      IList<XYZ> projected = GeometryHelper.orthoProjectIntoPlane(plane, Create.NewLine(P(0, 0, 0), P(1, 1, 5), true));
      Assert.True(P(0, 0, 2).IsAlmostEqualTo(projected[0]) && P(1, 1, 2).IsAlmostEqualTo(projected[1]));
      Assert.True(GeometryHelper.isParallel(XYZ.BasisZ, -XYZ.BasisZ) && GeometryHelper.isOrthogonal(XYZ.BasisX, XYZ.BasisY));
      // From (1,1,0) along +Z the ray meets z = 2 at (1,1,2); along +X it runs parallel to the
      // plane and the call throws.
      Assert.True(P(1, 1, 2).IsAlmostEqualTo(GeometryHelper.intersect(plane, P(1, 1, 0), P(0, 0, 1))));
      Assert.Throws<InvalidOperationException>(() => GeometryHelper.intersect(plane, P(1, 1, 0), XYZ.BasisX));
    }

    [Fact]
    public void PolygonAreaCentroidNormalAndLargestLoop()
    {
      var square = new List<XYZ> { P(0, 0), P(2, 0), P(2, 2), P(0, 2) };
      // The 2×2 square runs counter-clockwise seen from +Z, giving +4; against -Z the sign flips;
      // repeating the first point at the end leaves the area unchanged.
      Assert.Equal(4, GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(square, XYZ.BasisZ), 12);
      Assert.Equal(-4, GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(square, -XYZ.BasisZ), 12);
      Assert.Equal(4, GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(square.Concat(new[] { P(0, 0) }).ToList(), XYZ.BasisZ), 12);
      Assert.True(XYZ.BasisZ.IsAlmostEqualTo(GeometryHelper.calculateSurfaceNormal(square)));
      Assert.True(P(1, 1, 5).IsAlmostEqualTo(GeometryHelper.calculateCenterOfGravityOfPolygon(square.Select(p => p + P(0, 0, 5)).ToList())));
      // Reversing the order of the points leaves the centroid where it was.
      Assert.True(P(1, 1).IsAlmostEqualTo(GeometryHelper.calculateCenterOfGravityOfPolygon(Enumerable.Reverse(square).ToList())));

      // An L-shaped polygon standing in the XZ plane: area 3, centroid (5/6, 0, 5/6).
      var upright = new List<XYZ> { P(0, 0, 0), P(2, 0, 0), P(2, 0, 1), P(1, 0, 1), P(1, 0, 2), P(0, 0, 2) };
      Assert.Equal(3, Math.Abs(GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(upright, XYZ.BasisY)), 12);
      // Worked: the 2×1 block has area 2 and centroid (1, 0.5) in x and z, the 1×1 block on top
      // has area 1 and centroid (0.5, 1.5); x = (2·1 + 1·0.5)/3 = 5/6 and z = (2·0.5 + 1·1.5)/3 =
      // 5/6.
      Assert.True(P(5.0 / 6, 0, 5.0 / 6).IsAlmostEqualTo(GeometryHelper.calculateCenterOfGravityOfPolygon(upright), 1e-9));
      // Three points on one line enclose no area, so no centroid exists and an ArgumentException
      // is expected.
      Assert.Throws<ArgumentException>(() => GeometryHelper.calculateCenterOfGravityOfPolygon(new List<XYZ> { P(0, 0), P(1, 0), P(2, 0) }));

      var loops = new CurveArrArray();
      foreach (double size in new[] { 1.0, 3.0, 2.0 })
      {
        var loop = new CurveArray();
        foreach (Curve c in Host.Loop(P(0, 0), P(size, 0), P(0, size))) loop.Append(c);
        loops.Append(loop);
      }
      // The right triangles have legs 1, 3 and 2, so areas 0.5, 4.5 and 2; the second loop, index
      // 1, is the largest.
      Assert.Same(loops[1], GeometryHelper.determineLargestAreaLoop(loops));
    }

    [Fact]
    public void OuterFacesAndEdgesOfASlabWithAHole()
    {
      var doc = new Document(Host.App, "/tmp/hull.rvt");
      var slab = new Floor(doc);
      var outline = Host.Loop(P(0, 0), P(10, 0), P(10, 10), P(0, 10));
      var hole = Host.Loop(P(4, 4), P(4, 6), P(6, 6), P(6, 4));
      slab.Geometry = new GeometryElement(new GeometryObject[] { GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { outline, hole }, XYZ.BasisZ, 1) });
      // The document has no view yet, and the call is expected to throw; the views are created
      // only after this.
      Assert.Throws<Exception>(() => GeometryHelper.determineOuterFaces(doc, slab, slab.Geometry));
      new View3D(doc) { IsTemplate = true };
      new View3D(doc);

      IList<Face> faces = GeometryHelper.determineOuterFaces(doc, slab, slab.Geometry);
      // Top, bottom and four outer sides: the walls of the hole, which lie at x 4 or 6, must not
      // be among the faces.
      Assert.Equal(6, faces.Count);
      Assert.DoesNotContain(faces, f => ((PlanarFace)f).Origin.X == 4 || ((PlanarFace)f).Origin.X == 6);
      IList<Edge> edges = GeometryHelper.determineOuterEdges(doc, slab, slab.Geometry);
      // 24 edges for six faces of four edges each: an edge shared by two outer faces is listed
      // once for each, and no edge of the hole appears.
      Assert.Equal(6 * 4, edges.Count);
      Assert.All(edges, e => Assert.All(e.Tessellate(), p => Assert.True(p.X == 0 || p.X == 10 || p.Y == 0 || p.Y == 10)));
    }

    [Fact]
    public void CurveNetworksRegionsAndChains()
    {
      Line l1 = Host.Line(0, 0, 4, 0), l2 = Host.Line(2, -1, 2, 3), l3 = Host.Line(0, 0, 4, 0), l4 = Host.Line(1, 0, 3, 0);
      Dictionary<Curve, List<Curve>> equal, contained;
      var crossings = CurveGeometryHelper.calculateAllIntersections(new List<Curve> { l1, l2, l3, l4 }, out equal, out contained);
      // l1 runs 4 units along x and l2 crosses it at (2,0); the values are distances from each
      // curve's start, 2 on l1 and 1 on l2, which starts at y = -1.
      Assert.Equal(new[] { 2.0 }, crossings[l1]);
      Assert.Equal(new[] { 1.0 }, crossings[l2]);
      Assert.Equal(new[] { l3 }, equal[l1]);
      // l3 repeats l1 exactly, so it is reported as equal, and l4 lies inside l1, so it is
      // reported as contained; neither shows up as a crossing.
      Assert.Contains(l4, contained[l1]);
      // A single curve is expected to be refused with ArgumentOutOfRangeException.
      Assert.Throws<ArgumentOutOfRangeException>(() => CurveGeometryHelper.calculateAllIntersections(new List<Curve> { l1 }));

      var square = Host.Loop(P(0, 0), P(2, 0), P(2, 2), P(0, 2)).ToList();
      Host.InContext(new Document(Host.App, "/tmp/region.rvt"), () =>
      {
        Assert.True(CurveGeometryHelper.isPointInPlanarRegion(P(1, 1), square));
        // A point on the square's edge counts as inside.
        Assert.True(CurveGeometryHelper.isPointInPlanarRegion(P(2, 1), square));
        Assert.False(CurveGeometryHelper.isPointInPlanarRegion(P(3, 1), square));
        Assert.True(CurveGeometryHelper.isCurveInPlanarRegion(Host.Line(0.5, 0.5, 1.5, 1.5), square));
        // This line starts inside but ends at x 3, outside the square.
        Assert.False(CurveGeometryHelper.isCurveInPlanarRegion(Host.Line(1, 1, 3, 1), square));
      });

      // The first curve keeps its direction; the others are reversed and put before or after it.
      var chain = CurveGeometryHelper.makeContiguous(new List<Curve> { Host.Line(0, 0, 1, 0), Host.Line(0, 0, 0, 1), Host.Line(1, 1, 1, 0), Host.Line(0, 1, 1, 1) });
      Assert.Equal(4, chain.Count);
      // The modulo also checks that the last curve ends where the first begins, so the chain is
      // closed.
      for (int i = 0; i < 4; i++) Assert.True(chain[i].get_EndPoint(1).IsAlmostEqualTo(chain[(i + 1) % 4].get_EndPoint(0)));
      Assert.Contains(chain, c => c.get_EndPoint(0).IsAlmostEqualTo(P(0, 0)) && c.get_EndPoint(1).IsAlmostEqualTo(P(1, 0)));
      var array = new CurveArray();
      foreach (Curve c in chain) array.Append(c);
      Assert.Equal(4, CurveGeometryHelper.toPolygon(array).Count);
      Assert.Equal(chain, CurveGeometryHelper.toCurveList(array));
      Assert.Equal(4, CurveGeometryHelper.toCurveLoop(CurveGeometryHelper.toCurveList(array)).Count());
      var apart = new List<Curve> { Host.Line(0, 0, 1, 0), Host.Line(5, 5, 6, 5) };
      // Two lines that share no end point cannot be chained or looped, and both calls give null.
      Assert.Null(CurveGeometryHelper.makeContiguous(apart));
      Assert.Null(CurveGeometryHelper.toCurveLoop(apart));

      Arc half = Create.NewArc(P(0, 0), 1, 0, Math.PI, XYZ.BasisX, XYZ.BasisY), circle = Create.NewArc(P(0, 0), 1, 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY);
      Curve reversed = CurveGeometryHelper.reverseCurve(half);
      // The reversed half circle runs from (-1,0) to (1,0) and still passes through (0,1) at its
      // middle, so the same points are traversed backwards.
      Assert.True(reversed.get_EndPoint(0).IsAlmostEqualTo(P(-1, 0)) && reversed.get_EndPoint(1).IsAlmostEqualTo(P(1, 0)) && reversed.Evaluate(0.5, true).IsAlmostEqualTo(P(0, 1)));
      Assert.True(CurveGeometryHelper.reverseCurve(l1).get_EndPoint(0).IsAlmostEqualTo(P(4, 0)));
      // Only the arc spanning the full 2π counts as a circle.
      Assert.True(CurveGeometryHelper.isCircle(circle) && !CurveGeometryHelper.isCircle(half) && !CurveGeometryHelper.isCircle(l1));
      Assert.True(CurveGeometryHelper.reverseCurve(circle).get_EndPoint(0).IsAlmostEqualTo(P(1, 0)));
      // Reversing a partial ellipse is expected to throw.
      Assert.Throws<InvalidOperationException>(() => CurveGeometryHelper.reverseCurve(Create.NewEllipse(P(0, 0), 2, 1, XYZ.BasisX, XYZ.BasisY, 0, 1)));

      var ground = new Plane(XYZ.BasisZ, XYZ.Zero);
      Assert.True(CurveGeometryHelper.intersectsPlane(Create.NewLine(P(0, 0, -1), P(0, 0, 1), true), ground));
      Assert.False(CurveGeometryHelper.intersectsPlane(Create.NewLine(P(0, 0, 3), P(0, 1, 4), true), ground));
      // A start at z = 1e-12 counts as touching the ground plane.
      Assert.True(CurveGeometryHelper.intersectsPlane(Create.NewLine(P(0, 0, 1e-12), P(1, 0, 1), true), ground));

      var doc = new Document(Host.App, "/tmp/projection.rvt");
      // Dropping z maps (0,0,5)–(3,4,6) onto (0,0)–(3,4).
      var flat = (Line)CurveGeometryHelper.orthoProjectIntoPlane(Create.NewLine(P(0, 0, 5), P(3, 4, 6), true), ground, doc);
      Assert.True(flat.get_EndPoint(0).IsAlmostEqualTo(P(0, 0)) && flat.get_EndPoint(1).IsAlmostEqualTo(P(3, 4)));
      var unbound = (Line)CurveGeometryHelper.orthoProjectIntoPlane(Create.NewLineUnbound(P(0, 3, 5), P(1, 0, 1)), ground, doc);
      // For the unbound line the origin loses its z and the direction (1,0,1) becomes the unit x
      // direction.
      Assert.True(!unbound.IsBound && unbound.Origin.IsAlmostEqualTo(P(0, 3)) && unbound.Direction.IsAlmostEqualTo(XYZ.BasisX));
      // A vertical line projects to a single point, so no line results and null is expected.
      Assert.Null(CurveGeometryHelper.orthoProjectIntoPlane(Create.NewLine(P(0, 0, 5), P(0, 0, 6), true), ground, doc));
      // Arcs are expected to be refused with ArgumentException.
      Assert.Throws<ArgumentException>(() => CurveGeometryHelper.orthoProjectIntoPlane(half, ground, doc));
    }

    [Fact]
    public void AnalyticalProjectionFromSettingsAndFromGeometry()
    {
      var doc = new Document(Host.App, "/tmp/analytical.rvt");
      var slab = new Floor(doc);
      slab.Geometry = new GeometryElement(new GeometryObject[] { GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { Host.Loop(P(0, 0), P(8, 0), P(8, 8), P(0, 8)) }, XYZ.BasisZ, 1) });
      slab.AnalyticalModel = new AnalyticalModel(doc);
      slab.AnalyticalModel.SetAnalyticalProjectionType(AnalyticalElementSelector.WholeElement, AnalyticalDirection.Vertical, AnalyticalProjectionType.Top);
      var wall = new Wall(doc) { AnalyticalModel = new AnalyticalModel(doc) };
      Assert.Equal(AnalyticalProjectionType.Top, Parameters.getAnalyticalProjectionType(slab));
      // The wall has an analytical model but no projection set, which gives Undefined.
      Assert.Equal(AnalyticalProjectionType.Undefined, Parameters.getAnalyticalProjectionType(wall));

      Func<double, AnalyticalProjectionType> surfaceAt = z =>
      {
        slab.AnalyticalModel.Geometry = new GeometryElement(new GeometryObject[] { GeometryCreationUtilities.CreateSheetGeometry(new List<CurveLoop> { Host.Loop(P(0, 0, z), P(8, 0, z), P(8, 8, z), P(0, 8, z)) }) });
        AnalyticalProjectionType result = AnalyticalProjectionType.Undefined;
        Host.InContext(doc, () => result = Parameters.getAnalyticalProjectionTypeFromGeometry(slab, XYZ.BasisZ));
        return result;
      };
      // The slab spans z 0 to 1: an analytical surface at its bottom gives Bottom, at its top Top,
      // and at mid-depth Off.
      Assert.Equal(AnalyticalProjectionType.Bottom, surfaceAt(0));
      Assert.Equal(AnalyticalProjectionType.Top, surfaceAt(1));
      Assert.Equal(AnalyticalProjectionType.Off, surfaceAt(0.5));
      // A zero direction, and a floor with no analytical model, are both expected to throw
      // ArgumentException.
      Assert.Throws<ArgumentException>(() => Parameters.getAnalyticalProjectionTypeFromGeometry(slab, XYZ.Zero));
      Assert.Throws<ArgumentException>(() => Parameters.getAnalyticalProjectionTypeFromGeometry(new Floor(doc), XYZ.BasisZ));
    }
  }
}
