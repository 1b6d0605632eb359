// Shows 007's geometry helpers on shapes built in the document: a block with a hole, a curve
// network, a region and an area load. Runs inside a command, which gives the region test its
// command context.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.DBUtils;

namespace BrareRio.Example
{
  static class GeometryReport
  {
    public static void print(Document doc)
    {
      var create = doc.Application.Create;
      // Turns a flat x,y list into a closed polygon of lines at z = 0: point i joins point i+1,
      // and the modulo wraps the last point back to the first, so {0,0, 3,0, 3,3, 0,3} gives four
      // lines round a 3 x 3 square.
      Func<double[], List<Curve>> loop = xy => Enumerable.Range(0, xy.Length / 2)
        .Select(i => (Curve)create.NewLine(new XYZ(xy[2 * i], xy[2 * i + 1], 0), new XYZ(xy[(2 * i + 2) % xy.Length], xy[(2 * i + 3) % xy.Length], 0), true)).ToList();
      // Invariant culture with at most three decimals keeps the output the same on every locale.
      Func<IEnumerable<double>, string> list = values => string.Join(", ", values.Select(v => v.ToString("0.###", CultureInfo.InvariantCulture)));

      var loops = new List<CurveLoop>();
      foreach (var curves in new[] { loop(new double[] { 0, 0, 3, 0, 3, 3, 0, 3 }), loop(new double[] { 1, 1, 2, 1, 2, 2, 1, 2 }) })
      {
        var curveLoop = new CurveLoop();
        curves.ForEach(curveLoop.Append);
        loops.Add(curveLoop);
      }
      // Extruded 1 high, the 3 x 3 loop with the 1 x 1 hole encloses 9 − 1 = 8, bounded by 4 outer
      // sides, 4 hole sides, top and bottom, 10 faces in all.
      var tube = new Wall(doc) { Geometry = new GeometryElement(new[] { GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ, 1) }) };
      Console.WriteLine("Block 3 x 3 x 1 with a 1 x 1 hole: volume " + list(new[] { ElementGeometry.calculateElementVolume(tube) })
        + ", " + GeometryHelper.determineOuterFaces(doc, tube, tube.Geometry).Count + " of " + new FaceCollector().collectGeometryObjects(tube.Geometry).Count
        + " faces outer, " + GeometryHelper.determineOuterEdges(doc, tube, tube.Geometry).Count + " outer edges");

      Curve baseLine = create.NewLine(XYZ.Zero, new XYZ(4, 0, 0), true);
      var network = new List<Curve> { baseLine, create.NewLine(new XYZ(1, -1, 0), new XYZ(1, 3, 0), true), create.NewArc(new XYZ(3, 0, 0), 1, 0, Math.PI, XYZ.BasisX, XYZ.BasisY) };
      // Geometrically the base line is met at (1,0) by the line x = 1, and at (2,0) and (4,0) by
      // the half circle of radius 1, where (4,0) is an end point of both curves.
      Console.WriteLine("Base line (0,0)-(4,0) met by the line x = 1 and a half circle round (3,0): at " + list(CurveGeometryHelper.calculateAllIntersections(network)[baseLine]));

      List<Curve> region = loop(new double[] { 0, 0, 4, 0, 4, 2, 2, 2, 2, 4, 0, 4 });
      // The L lacks the square [2,4]x[2,4], so (1,3) lies in the region and (3,3) in the cut-out
      // corner.
      Console.WriteLine("L region [0,4]x[0,2] + [0,2]x[2,4]: (1,3) inside " + CurveGeometryHelper.isPointInPlanarRegion(new XYZ(1, 3, 0), region)
        + ", (3,3) inside " + CurveGeometryHelper.isPointInPlanarRegion(new XYZ(3, 3, 0), region));

      // The small loop comes first, so the largest loop cannot be found by taking the first; the 4
      // x 4 loop has 4 lines and area 16.
      var load = new AreaLoad(doc) { Loops = new List<IList<Curve>> { loop(new double[] { 1, 1, 2, 1, 2, 2, 1, 2 }), loop(new double[] { 0, 0, 4, 0, 4, 4, 0, 4 }) } };
      CurveArray largest = GeometryHelper.determineLargestAreaLoop(LoadHelper.extractLoops(load));
      Console.WriteLine("Area load with loops 1 x 1 and 4 x 4: largest loop has " + largest.Size + " curves, area "
        + list(new[] { GeometryHelper.calculateSignedAreaOf3DPlanarPolygon(CurveGeometryHelper.toPolygon(largest), XYZ.BasisZ) }));
    }
  }
}
