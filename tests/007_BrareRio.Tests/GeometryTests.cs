/*
 * Checks the geometry helpers on shapes built in memory from lines, loops and extrusions.
 * Collectors and filters gather edges, faces and solids, and ElementGeometry measures elements of
 * several kinds. Plane and polygon calculations, curve networks with point-in-region tests,
 * oriented boxes and analytical projection types are covered as well. Each test instance gets a
 * new application and document, and small builders turn coordinate lists into closed loops, prisms
 * and curve arrays. Calls that need a command context go through inCommand, which clears the
 * command data in the Application singleton afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;
using Xunit;

namespace BrareRio.Tests
{
  /// <summary>007's geometry helpers on shapes built in the Revit stand-in.</summary>
  public class GeometryTests
  {
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so each test gets a new application
    /// and document, and elements created in one test never reach another test's collectors.
    /// </summary>
    readonly Autodesk.Revit.ApplicationServices.Application m_app = new Autodesk.Revit.ApplicationServices.Application();
    readonly Document m_doc;

    public GeometryTests() { m_doc = new Document(m_app, "/tmp/geometry.rvt"); }

    /// <summary>
    /// subExecute is the hook that ExternalCommandBase.Execute calls; here it only runs the job and
    /// reports success.
    /// </summary>
    class CmdRun : ExternalCommandBase
    {
      private readonly Action m_job;
      public CmdRun(Action job) { m_job = job; }
      protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements) { m_job(); return Result.Succeeded; }
    }

    /// <summary>Runs a job as a command of the active document, which gives 007 its command context.</summary>
    void inCommand(Action job)
    {
      // The active UI document is the test's own document, so the command context refers to m_doc.
      var uiApp = new UIApplication(m_app) { ActiveUIDocument = new UIDocument(m_doc) };
      string message = "";
      // The finally block clears the command data even if the job throws, so the Application
      // singleton keeps no context left over for later tests.
      try { new CmdRun(job).Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()); }
      finally { Application.instance().setExternalCommandData(null); }
    }

    /// <summary>
    /// The true flag asks for a bound line between the two points, at height z.
    /// </summary>
    Line line(double x0, double y0, double x1, double y1, double z = 0) { return m_app.Create.NewLine(new XYZ(x0, y0, z), new XYZ(x1, y1, z), true); }

    /// <summary>The closed loop of lines through the points (x, y) at height z.</summary>
    List<Curve> loop(double z, params double[] xy)
    {
      var pts = new List<XYZ>();
      // Reads the numbers as x, y pairs; 0,0, 1,0, 1,1 gives three points.
      for (int i = 0; i < xy.Length; i += 2) pts.Add(new XYZ(xy[i], xy[i + 1], z));
      // Each point joins the next and the last wraps round to the first, so three points give a
      // closed triangle.
      return pts.Select((p, i) => (Curve)m_app.Create.NewLine(p, pts[(i + 1) % pts.Count], true)).ToList();
    }

    static IList<CurveLoop> curveLoops(List<Curve>[] loops)
    {
      // Copies each list into a CurveLoop in order, so each curve has to end where the next one
      // starts.
      return loops.Select(l => { var c = new CurveLoop(); l.ForEach(c.Append); return c; }).ToList();
    }

    /// <summary>The loops extruded upwards; the first is the outline, the others holes.</summary>
    static Solid prism(double height, params List<Curve>[] loops)
    {
      return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops(loops), XYZ.BasisZ, height);
    }

    static GeometryElement geometry(params GeometryObject[] objects) { return new GeometryElement(objects); }

    static CurveArray curveArray(IEnumerable<Curve> curves)
    {
      var a = new CurveArray();
      foreach (Curve c in curves) a.Append(c);
      return a;
    }

    /// <summary>
    /// Edge lengths rounded to 9 places and sorted, so the assertions ignore both edge order and
    /// rounding noise.
    /// </summary>
    static double[] lengths(IEnumerable<GeometryObject> edges) { return edges.Select(e => Math.Round(((Edge)e).AsCurve().Length, 9)).OrderBy(l => l).ToArray(); }

    static void assertXYZ(double x, double y, double z, XYZ actual)
    {
      // Compares to 1e-9 and names both points in the failure message.
      Assert.True(actual.IsAlmostEqualTo(new XYZ(x, y, z), 1e-9), "expected (" + x + ", " + y + ", " + z + "), got " + actual);
    }

    [Fact]
    public void CollectorsAndFiltersPickEdgesFacesAndSolids()
    {
      // A 1 x 2 x 3 box: 6 faces and 12 edges, four each of length 1 along X, 2 along Y and 3
      // along Z.
      var wall = new Wall(m_doc) { Geometry = geometry(prism(3, loop(0, 0, 0, 1, 0, 1, 2, 0, 2))) };
      Assert.Equal(6, new FaceCollector().collectGeometryObjects(wall.Geometry).Count);
      Assert.IsType<Solid>(new SolidCollector().collectGeometryObjects(wall.Geometry).Single());

      var edges = new EdgeCollector();
      Assert.Equal(12, edges.collectGeometryObjects(wall.Geometry).Count);
      // Keeps the edges that are orthogonal to both X and Z, which are the four edges of length 2
      // along Y.
      var alongY = new EdgeOrthogonalityFilter(XYZ.BasisX, XYZ.BasisZ);
      edges.addFilter(alongY);
      // Filters added to one collector all apply; these edges belong to the wall, so they pass the
      // generating-element filter.
      edges.addFilter(new GeneratingElementFilter(wall));
      Assert.Equal(new[] { 2.0, 2, 2, 2 }, lengths(edges.collectGeometryObjects(wall.Geometry)));
      // Inverting the direction filter keeps the other eight edges, the ones along X and Z.
      alongY.Inverted = true;
      Assert.Equal(new[] { 1.0, 1, 1, 1, 3, 3, 3, 3 }, lengths(edges.collectGeometryObjects(wall.Geometry)));
      var others = new EdgeCollector();
      // Another wall generated none of these edges, so nothing passes.
      others.addFilter(new GeneratingElementFilter(new Wall(m_doc)));
      Assert.Empty(others.collectGeometryObjects(wall.Geometry));

      // A family instance turned a quarter about Z and moved 10 along X: its symbol's edges along
      // Y (length 2) lie along X in the model, and its edges along X (length 1) along Y.
      Transform turned = Transform.get_Rotation(XYZ.Zero, XYZ.BasisZ, Math.PI / 2);
      turned.Origin = new XYZ(10, 0, 0);
      var column = new FamilyInstance(m_doc) { Geometry = geometry(new GeometryInstance(geometry(prism(3, loop(0, 0, 0, 1, 0, 1, 2, 0, 2))), turned)) };
      var symbolEdges = new EdgeCollector();
      symbolEdges.addFilter(new EdgeOrthogonalityFilter(XYZ.BasisX, XYZ.BasisZ));
      // Without conversion the filter sees symbol coordinates, so it still finds the edges of
      // length 2 along Y.
      Assert.Equal(new[] { 2.0, 2, 2, 2 }, lengths(symbolEdges.collectGeometryObjects(column.Geometry)));
      // With conversion the filter sees model coordinates, so the edges of length 1 pass instead.
      symbolEdges.setConvertFromSymbolToInstanceCoordinates(true);
      IList<GeometryObject> modelEdges = symbolEdges.collectGeometryObjects(column.Geometry);
      Assert.Equal(new[] { 1.0, 1, 1, 1 }, lengths(modelEdges));
      // The symbol spans x from 0 to 1 and y from 0 to 2; turned, it spans x from -2 to 0, and
      // moved by 10 it spans x from 8 to 10.
      Assert.All(modelEdges, e => Assert.InRange(((Edge)e).AsCurve().get_EndPoint(0).X, 8 - 1e-9, 10 + 1e-9));

      // Two instances and no solid of the element's own: the symbol geometry of both counts.
      GeometryElement pair = geometry(new GeometryInstance(geometry(prism(1, loop(0, 0, 0, 1, 0, 1, 1))), turned),
        new GeometryInstance(geometry(prism(2, loop(0, 0, 0, 1, 0, 1, 1, 0, 1))), Transform.Identity));
      // A triangular prism has 9 edges and 5 faces and the box has 12 and 6, which makes 21 edges,
      // 11 faces and 2 solids.
      Assert.Equal(21, new EdgeCollector().collectGeometryObjects(pair).Count);
      Assert.Equal(11, new FaceCollector().collectGeometryObjects(pair).Count);
      Assert.Equal(2, new SolidCollector().collectGeometryObjects(pair).Count);
    }

    [Fact]
    public void FiltersRefuseBadInputAndAThrowingFilterRejects()
    {
      // Two directions along the same axis, one of them of length 2, are refused.
      Assert.Throws<ArgumentException>(() => new EdgeOrthogonalityFilter(XYZ.BasisZ * 2, XYZ.BasisZ));
      Assert.Throws<ArgumentNullException>(() => new GeneratingElementFilter(null));
      var wall = new Wall(m_doc) { Geometry = geometry(prism(1, loop(0, 0, 0, 1, 0, 1, 1, 0, 1))) };
      // GeneratingElementFilter reads edge references only, so it throws on faces, which the
      // collector counts as failing.
      var faces = new FaceCollector();
      faces.addFilter(new GeneratingElementFilter(new Wall(m_doc)));
      Assert.Empty(faces.collectGeometryObjects(wall.Geometry));
    }

    [Fact]
    public void ElementGeometryMeasuresEachKindOfElement()
    {
      // Each element measures a different source: a location curve, a location point or a beam
      // system profile.
      var floorPlane = new Plane(XYZ.BasisZ, XYZ.Zero);
      var beam = new FamilyInstance(m_doc) { Location = new LocationCurve { Curve = line(0, 0, 4, 0, 2) } };
      var other = new Wall(m_doc) { Location = new LocationCurve { Curve = line(0, 5, 0, 9) } };
      var column = new FamilyInstance(m_doc) { Location = new LocationPoint { Point = new XYZ(1, 1, 5) } };
      var beams = new BeamSystem(m_doc) { Profile = curveArray(loop(7, 0, 0, 2, 0, 2, 2)) };
      ElementGeometry beamGeometry = ElementGeometry.createGeometry(beam);
      // The beam line runs at z = 2, so its distance from the floor plane is 2.
      Assert.Equal(2.0, beamGeometry.distanceToPlane(floorPlane), 9);
      // Two location curves compare by length: 4 along X at z = 2 equals 4 along Y from (0, 5) to
      // (0, 9).
      Assert.True(beamGeometry.isGeometricallyEqual(ElementGeometry.createGeometry(other)));
      // A curve compares unequal to a point and to a beam system profile.
      Assert.False(beamGeometry.isGeometricallyEqual(ElementGeometry.createGeometry(column)));
      Assert.False(beamGeometry.isGeometricallyEqual(ElementGeometry.createGeometry(beams)));
      Assert.Equal(5.0, ElementGeometry.createGeometry(column).distanceToPlane(floorPlane), 9);
      // The profile loop lies at z = 7.
      Assert.Equal(7.0, ElementGeometry.createGeometry(beams).distanceToPlane(floorPlane), 9);

      // An analytical curve comes before the location, unless it has no curves.
      beam.AnalyticalModel = new AnalyticalModel(m_doc) { Curves = new List<Curve> { m_app.Create.NewLine(new XYZ(0, 0, 1), new XYZ(0, 0, 4), true) } };
      // The analytical line runs from z = 1 to z = 4, and the 2.5 reported is the height of its
      // midpoint.
      Assert.Equal(2.5, ElementGeometry.createGeometry(beam).distanceToPlane(floorPlane), 9);
      beam.AnalyticalModel.Curves.Clear();
      // With the curves cleared, the measure falls back to the location line at z = 2.
      Assert.Equal(2.0, ElementGeometry.createGeometry(beam).distanceToPlane(floorPlane), 9);

      // A family instance cut down to 2 x 2 x 1 from its family's 2 x 2 x 2, placed at (10, 0, 3).
      Transform placed = Transform.get_Translation(new XYZ(10, 0, 3));
      var cut = new FamilyInstance(m_doc)
      {
        Geometry = geometry(prism(1, loop(3, 10, 0, 12, 0, 12, 2, 10, 2))),
        OriginalGeometry = geometry(new GeometryInstance(geometry(prism(2, loop(0, 0, 0, 2, 0, 2, 2, 0, 2))), placed))
      };
      // Both the cut geometry and the original one start at z = 3.
      Assert.Equal(3.0, ElementGeometry.createGeometry(cut).distanceToPlane(floorPlane), 9);
      // The cut geometry holds 2 * 2 * 1 = 4; the original family geometry holds 2 * 2 * 2 = 8.
      Assert.Equal(4.0, ElementGeometry.calculateElementVolume(cut), 9);
      Assert.Equal(8.0, ElementGeometry.calculateOriginalElementVolume(cut), 9);
      // The transform is read from the geometry instance in the original geometry; the cut
      // geometry has no instance and gives a zero origin.
      assertXYZ(10, 0, 3, ElementGeometry.getSymbolToInstanceTransformation(cut.OriginalGeometry).Origin);
      assertXYZ(0, 0, 0, ElementGeometry.getSymbolToInstanceTransformation(cut.Geometry).Origin);
    }

    [Fact]
    public void GeometryComparisonLeavesSolidsUnequalAndComparesNestedElements()
    {
      // of puts one geometry object into a fresh wall and measures it.
      Func<GeometryObject, ElementGeometry> of = o => ElementGeometry.createGeometry(new Wall(m_doc) { Geometry = geometry(o) });
      // Faces are never compared equal, so solids, even the same box twice, are not.
      Assert.False(of(prism(1, loop(0, 0, 0, 2, 0, 2, 2))).isGeometricallyEqual(of(prism(1, loop(0, 0, 0, 2, 0, 2, 2)))));
      // Nested geometry elements compare their curves by length.
      ElementGeometry nested = of(geometry(line(0, 0, 5, 0)));
      // Both lines are 5 long, though in different places and directions, so they compare equal; a
      // line of length 6 does not.
      Assert.True(nested.isGeometricallyEqual(of(geometry(line(1, 1, 1, 6)))));
      Assert.False(nested.isGeometricallyEqual(of(geometry(line(0, 0, 6, 0)))));
    }

    [Fact]
    public void PlaneAndPolygonHelpersComputeTheRightNumbers()
    {
      // A horizontal plane at z = 2.
      var plane = new Plane(XYZ.BasisZ, new XYZ(0, 0, 2));
      // (1, 1, 5) lies 3 above it.
      Assert.Equal(3.0, GeometryHelper.distanceToPlane(plane, new XYZ(1, 1, 5)));
      Assert.True(GeometryHelper.liesInPlane(plane, new XYZ(3, 4, 2)));
      Assert.True(GeometryHelper.liesInPlane(plane, line(0, 0, 1, 1, 7)));
      assertXYZ(1, 1, 2, GeometryHelper.orthoProjectIntoPlane(plane, new XYZ(1, 1, 5)));
      // Projecting a line returns its two end points moved to z = 2.
      IList<XYZ> projected = GeometryHelper.orthoProjectIntoPlane(plane, m_app.Create.NewLine(XYZ.Zero, new XYZ(2, 0, 4), true));
      assertXYZ(0, 0, 2, projected[0]);
      assertXYZ(2, 0, 2, projected[1]);
      // Opposite directions count as parallel.
      Assert.True(GeometryHelper.isParallel(XYZ.BasisX, -XYZ.BasisX));
      Assert.True(GeometryHelper.isOrthogonal(XYZ.BasisX, XYZ.BasisY));
      // The ray from (1, 1, 0) along (0, 1, 1) reaches z = 2 after 2 steps, at (1, 3, 2).
      assertXYZ(1, 3, 2, GeometryHelper.intersect(plane, new XYZ(1, 1, 0), new XYZ(0, 1, 1)));

      var square = new List<XYZ> { new XYZ(0, 0, 0), new XYZ(2, 0, 0), new XYZ(2, 2, 0), new XYZ(0, 2, 0) };
      // The sign follows the normal: the square runs counter-clockwise seen from +Z, which gives
      // +4, and the same square seen from -Z gives -4.
      Assert.Equal(4.0, GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(square, XYZ.BasisZ), 9);
      Assert.Equal(-4.0, GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(square, -XYZ.BasisZ), 9);
      // The normal follows the winding, counter-clockwise about +Z.
      assertXYZ(0, 0, 1, GeometryHelper.calculateSurfaceNormal(square));
      // The L of the squares [0,2]x[0,1] and [0,1]x[1,2] has its centre at (5/6, 5/6).
      var l = new List<XYZ> { new XYZ(0, 0, 0), new XYZ(2, 0, 0), new XYZ(2, 1, 0), new XYZ(1, 1, 0), new XYZ(1, 2, 0), new XYZ(0, 2, 0) };
      // The squares have areas 2 and 1 with centres (1, 0.5) and (0.5, 1.5), so the centre is ((2
      // + 0.5) / 3, (1 + 1.5) / 3) = (5/6, 5/6).
      assertXYZ(5.0 / 6, 5.0 / 6, 0, GeometryHelper.calculateCenterOfGravityOfPolygon(l));
      // A square standing in the plane x = 0 is turned flat and back.
      var standing = new List<XYZ> { new XYZ(0, 0, 0), new XYZ(0, 2, 0), new XYZ(0, 2, 2), new XYZ(0, 0, 2) };
      assertXYZ(0, 1, 1, GeometryHelper.calculateCenterOfGravityOfPolygon(standing));
      // Raised to z = 5 and wound clockwise, the square keeps its centre in its own plane.
      assertXYZ(1, 1, 5, GeometryHelper.calculateCenterOfGravityOfPolygon(Enumerable.Reverse(square).Select(p => p + new XYZ(0, 0, 5)).ToList()));

      // A half disc of radius 1 (about 1.56 as tessellated) is larger than the unit square.
      var halfDisc = curveArray(new Curve[] { m_app.Create.NewArc(XYZ.Zero, 1, 0, Math.PI, XYZ.BasisX, XYZ.BasisY), line(-1, 0, 1, 0) });
      var loops = new CurveArrArray();
      loops.Append(curveArray(loop(0, 0, 0, 1, 0, 1, 1, 0, 1)));
      loops.Append(halfDisc);
      // The square's area is 1 and the tessellated half disc's is about 1.56, so the half disc's
      // own CurveArray object is returned.
      Assert.Same(halfDisc, GeometryHelper.determineLargestAreaLoop(loops));
    }

    [Fact]
    public void PolygonHelpersRefuseDegenerateInput()
    {
      var plane = new Plane(XYZ.BasisZ, XYZ.Zero);
      // A direction parallel to the plane never meets it.
      Assert.Throws<InvalidOperationException>(() => GeometryHelper.intersect(plane, XYZ.Zero, XYZ.BasisX));
      // Only lines can be projected into a plane; arcs are refused.
      Assert.Throws<NotSupportedException>(() => GeometryHelper.orthoProjectIntoPlane(plane, m_app.Create.NewArc(XYZ.Zero, 1, 0, 1, XYZ.BasisX, XYZ.BasisY)));
      // Two points give no surface normal.
      Assert.Throws<ArgumentException>(() => GeometryHelper.calculateSurfaceNormal(new List<XYZ> { XYZ.Zero, XYZ.BasisX }));
      // Three collinear points enclose no area, so they have no centre of gravity.
      Assert.Throws<ArgumentException>(() => GeometryHelper.calculateCenterOfGravityOfPolygon(new List<XYZ> { XYZ.Zero, XYZ.BasisX, XYZ.BasisX * 2 }));
      // An empty loop array has no largest loop.
      Assert.Throws<ArgumentException>(() => GeometryHelper.determineLargestAreaLoop(new CurveArrArray()));
      var unbound = new CurveArrArray();
      unbound.Append(curveArray(loop(0, 0, 0, 1, 0, 1, 1)));
      unbound.Append(curveArray(new Curve[] { m_app.Create.NewLineUnbound(XYZ.Zero, XYZ.BasisX) }));
      // A loop made of an unbound line has no area that can be measured.
      Assert.Throws<InvalidOperationException>(() => GeometryHelper.determineLargestAreaLoop(unbound));
    }

    [Fact]
    public void OuterFacesAndEdgesLeaveOutTheHole()
    {
      // A 3 x 3 x 1 block with a 1 x 1 hole: of its 10 faces, the 4 in the hole are inside.
      var tube = new Wall(m_doc) { Geometry = geometry(prism(1, loop(0, 0, 0, 3, 0, 3, 3, 0, 3), loop(0, 1, 1, 2, 1, 2, 2, 1, 2))) };
      // Until a 3D view named {3D} exists, the outer faces cannot be determined, so the view is
      // created after the failing call.
      Assert.Throws<Exception>(() => GeometryHelper.determineOuterFaces(m_doc, tube, tube.Geometry));
      new View3D(m_doc) { Name = "{3D}" };

      IList<Face> faces = GeometryHelper.determineOuterFaces(m_doc, tube, tube.Geometry);
      Assert.Equal(6, faces.Count);
      // The four outer sides are 3 x 1 each, and the top and bottom are 9 - 1 = 8 each.
      Assert.Equal(4 * 3 + 2 * 8, faces.Sum(f => f.Area), 9);
      // Top and bottom give their outer loop only.
      IList<Edge> edges = GeometryHelper.determineOuterEdges(m_doc, tube, tube.Geometry);
      // Edges are gathered face by face, so shared edges count twice. Each of the four sides has 4
      // edges totalling 8, and the top and bottom add their outer loops of 12 each.
      Assert.Equal(24, edges.Count);
      Assert.Equal(2 * 12 + 4 * 8, edges.Sum(e => e.AsCurve().Length), 9);
    }

    [Fact]
    public void CurveNetworksGiveTheirIntersectionsAndRegions()
    {
      // a runs along X from 0 to 4, b crosses it at x = 1, inA lies inside a and copyOfB repeats
      // b.
      Line a = line(0, 0, 4, 0), b = line(1, -1, 1, 3), inA = line(1, 0, 3, 0), copyOfB = line(1, -1, 1, 3);
      Arc arc = m_app.Create.NewArc(new XYZ(3, 0, 0), 1, 0, Math.PI, XYZ.BasisX, XYZ.BasisY);
      var curves = new List<Curve> { a, b, arc, inA, copyOfB };
      Dictionary<Curve, List<Curve>> equal, contained;
      // Results are curve parameters: lines are measured from their start and the arc by angle. b
      // meets a one unit past (1, -1); the arc meets a at 0 at (4, 0) and at pi at (2, 0).
      // Overlaps between a and inA, and between b and its copy, add no points; they are reported
      // in equal and contained instead.
      Dictionary<Curve, List<double>> points = CurveGeometryHelper.calculateAllIntersections(curves, out equal, out contained);
      Assert.Equal(new[] { 1.0, 2, 4 }, points[a]);
      Assert.Equal(new[] { 1.0 }, points[b]);
      Assert.Equal(new[] { 0, Math.PI }, points[arc]);
      Assert.Equal(new[] { 0.0, 1 }, points[inA]);
      Assert.Equal(new[] { copyOfB }, equal[b]);
      Assert.Equal(new[] { b }, equal[copyOfB]);
      Assert.Equal(new[] { a }, contained.Keys);
      Assert.Contains(inA, contained[a]);
      // The overload without out parameters gives the same points.
      Assert.Equal(points[a], CurveGeometryHelper.calculateAllIntersections(curves)[a]);

      // The region L: [0,4]x[0,2] and [0,2]x[2,4].
      List<Curve> region = loop(0, 0, 0, 4, 0, 4, 2, 2, 2, 2, 4, 0, 4);
      bool[] inside = null;
      inCommand(() => inside = new[]
      {
        CurveGeometryHelper.isPointInPlanarRegion(new XYZ(1, 3, 0), region),
        CurveGeometryHelper.isPointInPlanarRegion(new XYZ(3, 3, 0), region),
        CurveGeometryHelper.isPointInPlanarRegion(new XYZ(4, 1, 0), region),
        CurveGeometryHelper.isCurveInPlanarRegion(line(1, 3, 1, 1), region),
        CurveGeometryHelper.isCurveInPlanarRegion(line(1, 3, 3, 3), region),
        CurveGeometryHelper.isCurveInPlanarRegion(line(1, 3, 3, 1.5), region),
        CurveGeometryHelper.isCurveInPlanarRegion(line(0, 1, 0, 3), region),
      });
      // (1, 3) lies in the upper arm, (3, 3) lies outside beside it, and (4, 1) on the boundary
      // counts as inside. A curve counts as inside only when all of it is: the segment at x = 1
      // is, the two that run into the empty corner are not, and the boundary segment on x = 0 is.
      Assert.Equal(new[] { true, false, true, true, false, false, true }, inside);

      IList<XYZ> polygon = CurveGeometryHelper.toPolygon(curveArray(new Curve[] { m_app.Create.NewArc(XYZ.Zero, 1, 0, Math.PI, XYZ.BasisX, XYZ.BasisY), line(-1, 0, 1, 0) }));
      // The arc yields 19 points at 10 degree steps, and the closing line adds none, since its
      // ends are the arc's ends. The area is 18 triangles of 0.5 * sin(10 degrees), which is 9 *
      // sin(pi / 18).
      Assert.Equal(19, polygon.Count);
      Assert.Equal(9 * Math.Sin(Math.PI / 18), GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(polygon, XYZ.BasisZ), 9);
    }

    [Fact]
    public void RegionTestsMergeVerticesAndRefuseBadInput()
    {
      // A ray from (2, 1) upwards leaves the diamond through its top vertex, which two sides share.
      List<Curve> diamond = loop(0, 2, 0, 4, 2, 2, 4, 0, 2);
      bool inside = false;
      // Passing through the shared top vertex counts as a single crossing, so the point is inside.
      inCommand(() => inside = CurveGeometryHelper.isPointInPlanarRegion(new XYZ(2, 1, 0), diamond));
      Assert.True(inside);
      // Unbound curves are refused, both in the region and as the curve being tested.
      Assert.Throws<ArgumentException>(() => CurveGeometryHelper.isPointInPlanarRegion(XYZ.Zero, new List<Curve> { m_app.Create.NewLineUnbound(XYZ.BasisY, XYZ.BasisX) }));
      Assert.Throws<ArgumentException>(() => CurveGeometryHelper.isCurveInPlanarRegion(m_app.Create.NewLineUnbound(XYZ.Zero, XYZ.BasisX), diamond));
      // A single curve is refused with ArgumentOutOfRangeException.
      Assert.Throws<ArgumentOutOfRangeException>(() => CurveGeometryHelper.calculateAllIntersections(new List<Curve> { diamond[0] }));
      Assert.Throws<InvalidOperationException>(() => CurveGeometryHelper.toPolygon(curveArray(new Curve[] { m_app.Create.NewLineUnbound(XYZ.Zero, XYZ.BasisX) })));
    }

    [Fact]
    public void AreaLoadLoopsComeOutInOrder()
    {
      List<Curve> outer = loop(0, 0, 0, 4, 0, 4, 4, 0, 4), hole = loop(0, 1, 1, 2, 1, 2, 2, 1, 2);
      var load = new AreaLoad(m_doc) { Loops = new List<IList<Curve>> { hole, outer } };
      // The loops come out in their stored order, hole first; they are not sorted by size.
      CurveArrArray loops = LoadHelper.extractLoops(load);
      Assert.Equal(2, loops.Size);
      Assert.Equal(hole, loops[0].Cast<Curve>());
      Assert.Equal(outer, loops[1].Cast<Curve>());
    }

    [Fact]
    public void OrientedBoxTurnsRefitsAndDrawsItsEdges()
    {
      var box = new BoundingBox(new BoundingBoxXYZ { Min = XYZ.Zero, Max = new XYZ(2, 4, 6) });
      // The box comes back centred: the half sizes become Min and the centre becomes the transform
      // origin, so (0,0,0)-(2,4,6) gives Min (-1, -2, -3) and origin (1, 2, 3).
      BoundingBoxXYZ centred = box.getAsBoundingBoxXYZ();
      assertXYZ(-1, -2, -3, centred.Min);
      assertXYZ(1, 2, 3, centred.Transform.Origin);
      // X and Z must be orthogonal, and (1, 0, 1) is not orthogonal to X.
      Assert.Throws<ArgumentException>(() => box.setCoordinateSystemFromXAndZ(XYZ.BasisX, new XYZ(1, 0, 1)));
      // With the box's X along model Y, the extents swap: 4 along the new X and 2 along the new Y.
      box.setCoordinateSystemFromXAndZ(XYZ.BasisY, XYZ.BasisZ);
      BoundingBoxXYZ turned = box.getAsBoundingBoxXYZ();
      assertXYZ(-2, -1, -3, turned.Min);
      assertXYZ(2, 1, 3, turned.Max);
      assertXYZ(0, 1, 0, turned.Transform.BasisX);
      // The corner points, in model coordinates, still span the original box.
      IList<XYZ> corners = box.getCornerPoints(true);
      assertXYZ(0, 0, 0, new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z)));
      assertXYZ(2, 4, 6, new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z)));

      // A 2 x 2 x 2 cube turned 45 degrees about Z and refitted to the model axes.
      var cube = new BoundingBox(new BoundingBoxXYZ { Min = new XYZ(-1, -1, -1), Max = new XYZ(1, 1, 1) });
      // Refitted after the 45 degree turn, the box encloses the turned square, whose half width is
      // now sqrt(2).
      cube.rotate(XYZ.BasisZ, Math.PI / 4);
      cube.setCoordinateSystemFromXAndZ(XYZ.BasisX, XYZ.BasisZ);
      assertXYZ(Math.Sqrt(2), Math.Sqrt(2), 1, cube.getAsBoundingBoxXYZ().Max);

      // Drawing gives the 12 edges and the three axis marks of 1, 2 and 3 tenths of the diagonal.
      var uiApp = new UIApplication(m_app) { ActiveUIDocument = new UIDocument(m_doc) };
      var transaction = new Transaction(m_doc);
      var creator = new Creator(uiApp, transaction);
      // A model line of zero length is refused.
      Assert.Throws<ArgumentException>(() => creator.newModelLine(XYZ.BasisX, XYZ.BasisX));
      box.draw(creator);
      transaction.Commit();
      List<Line> lines = new FilteredElementCollector(m_doc).OfClass(typeof(ModelCurve)).Cast<ModelCurve>().Select(m => (Line)m.GeometryCurve).ToList();
      Assert.Equal(15, lines.Count);
      Assert.Equal(new[] { 2.0, 2, 2, 2, 4, 4, 4, 4, 6, 6, 6, 6 }, lines.Take(12).Select(c => Math.Round(c.Length, 9)).OrderBy(x => x));
      // The diagonal of a 2 x 4 x 6 box is sqrt(4 + 16 + 36) = sqrt(56), and the marks are 0.1,
      // 0.2 and 0.3 of it; the first lies along the box's X, which is now model Y.
      double s = Math.Sqrt(56) / 10;
      Assert.Equal(new[] { s, 2 * s, 3 * s }, lines.Skip(12).Select(c => Math.Round(c.Length, 9)), new Tolerance());
      assertXYZ(0, 1, 0, lines[12].Direction);
    }

    [Fact]
    public void OrientedBoxOffTheOriginTurnsAboutItsCentre()
    {
      var box = new BoundingBox(new BoundingBoxXYZ { Min = new XYZ(1, 2, 0), Max = new XYZ(5, 4, 1) });
      // The corners come in this order: round the face at x = 1 first, then round the face at x =
      // 5.
      Assert.Equal(new[] { new XYZ(1, 2, 0), new XYZ(1, 2, 1), new XYZ(1, 4, 1), new XYZ(1, 4, 0), new XYZ(5, 4, 0), new XYZ(5, 4, 1), new XYZ(5, 2, 1), new XYZ(5, 2, 0) },
        box.getCornerPoints(true), new XYZComparer());
      // The turn keeps the centre (3, 3, 0.5) fixed.
      box.rotate(XYZ.BasisZ, Math.PI / 6);
      // The corners of box coordinates (-+2, -+1, -+0.5), turned 30 degrees about the centre (3, 3, 0.5).
      Assert.Equal(new[] { new XYZ(1.767949, 1.133975, 0), new XYZ(1.767949, 1.133975, 1), new XYZ(0.767949, 2.866025, 1), new XYZ(0.767949, 2.866025, 0),
        new XYZ(4.232051, 4.866025, 0), new XYZ(4.232051, 4.866025, 1), new XYZ(5.232051, 3.133975, 1), new XYZ(5.232051, 3.133975, 0) },
        box.getCornerPoints(true), new XYZComparer());

      var transaction = new Transaction(m_doc);
      box.draw(new Creator(new UIApplication(m_app) { ActiveUIDocument = new UIDocument(m_doc) }, transaction));
      transaction.Commit();
      List<Line> lines = new FilteredElementCollector(m_doc).OfClass(typeof(ModelCurve)).Cast<ModelCurve>().Select(m => (Line)m.GeometryCurve).ToList();
      Assert.Equal(new[] { 1.0, 1, 1, 1, 2, 2, 2, 2, 4, 4, 4, 4 }, lines.Take(12).Select(l => Math.Round(l.Length, 9)).OrderBy(x => x));
      Assert.Equal(15, lines.Count);
      // All three axis marks start at the box centre.
      Assert.All(lines.Skip(12), l => assertXYZ(3, 3, 0.5, l.get_EndPoint(0)));
    }

    class XYZComparer : IEqualityComparer<XYZ>
    {
      /// <summary>
      /// GetHashCode returns 0, so every pair of points is checked by Equals and points that differ
      /// only slightly still match.
      /// </summary>
      public bool Equals(XYZ a, XYZ b) { return a.IsAlmostEqualTo(b, 1e-6); }
      public int GetHashCode(XYZ p) { return 0; }
    }

    class Tolerance : IEqualityComparer<double>
    {
      public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-9; }
      public int GetHashCode(double d) { return 0; }
    }

    [Fact]
    public void AnalyticalProjectionComesFromTheModelOrTheGeometry()
    {
      var floor = new Floor(m_doc) { AnalyticalModel = new AnalyticalModel(m_doc) };
      floor.AnalyticalModel.SetAnalyticalProjectionType(AnalyticalElementSelector.Whole, AnalyticalDirection.Any, AnalyticalProjectionType.Top);
      var wall = new Wall(m_doc) { AnalyticalModel = new AnalyticalModel(m_doc) };
      wall.AnalyticalModel.SetAnalyticalProjectionType(AnalyticalElementSelector.Whole, AnalyticalDirection.Z, AnalyticalProjectionType.Bottom);
      // The floor's type is set for direction Any and the wall's for Z, and each comes back as
      // set.
      Assert.Equal(AnalyticalProjectionType.Top, Parameters.getAnalyticalProjectionType(floor));
      Assert.Equal(AnalyticalProjectionType.Bottom, Parameters.getAnalyticalProjectionType(wall));

      // A slab 4 x 3 x 0.5 whose analytical surface is a sheet at its top, bottom or middle.
      var slab = new Floor(m_doc) { Geometry = geometry(prism(0.5, loop(0, 0, 0, 4, 0, 4, 3, 0, 3))), AnalyticalModel = new AnalyticalModel(m_doc) };
      var found = new List<AnalyticalProjectionType>();
      inCommand(() =>
      {
        // Sheets at the top (0.5), the bottom (0) and the middle (0.25) of the 0.5 thick slab give
        // Top, Bottom and Center.
        foreach (double z in new[] { 0.5, 0, 0.25 })
        {
          slab.AnalyticalModel.Geometry = geometry(GeometryCreationUtilities.CreateSheetGeometry(curveLoops(new[] { loop(z, 0, 0, 4, 0, 4, 3, 0, 3) })));
          found.Add(Parameters.getAnalyticalProjectionTypeFromGeometry(slab, XYZ.BasisZ));
        }
      });
      Assert.Equal(new[] { AnalyticalProjectionType.Top, AnalyticalProjectionType.Bottom, AnalyticalProjectionType.Center }, found.ToArray());
    }

    [Fact]
    public void AnalyticalProjectionFallsBackOrRefuses()
    {
      var wall = new Wall(m_doc) { AnalyticalModel = new AnalyticalModel(m_doc) };
      var column = new FamilyInstance(m_doc) { AnalyticalModel = new AnalyticalModel(m_doc) };
      column.AnalyticalModel.SetAnalyticalProjectionType(AnalyticalElementSelector.Whole, AnalyticalDirection.Any, AnalyticalProjectionType.Top);
      // A column set for Any gives None, and so does an element with nothing set.
      Assert.Equal(AnalyticalProjectionType.None, Parameters.getAnalyticalProjectionType(wall));
      Assert.Equal(AnalyticalProjectionType.None, Parameters.getAnalyticalProjectionType(column));
      Assert.Equal(AnalyticalProjectionType.None, Parameters.getAnalyticalProjectionType(new Floor(m_doc)));

      // A floor without an analytical model is refused, and so is a zero direction.
      Assert.Throws<ArgumentException>(() => Parameters.getAnalyticalProjectionTypeFromGeometry(new Floor(m_doc), XYZ.BasisZ));
      Assert.Throws<ArgumentException>(() => Parameters.getAnalyticalProjectionTypeFromGeometry(wall, XYZ.Zero));
      // A model whose geometry is a whole solid has no single face.
      wall.AnalyticalModel.Geometry = geometry(prism(1, loop(0, 0, 0, 1, 0, 1, 1, 0, 1)));
      // With no single face to place, the result is Center.
      Assert.Equal(AnalyticalProjectionType.Center, Parameters.getAnalyticalProjectionTypeFromGeometry(wall, XYZ.BasisZ));
    }
  }
}
