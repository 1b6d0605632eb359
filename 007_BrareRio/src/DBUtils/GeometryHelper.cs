using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.Utils;
using Math = BrareRio.Utils.Math;

namespace BrareRio.DBUtils
{
  public static class GeometryHelper
  {
    public static double distanceToPlane(Plane plane, XYZ pt)
    {
      // Signed distance along the normal: positive on the side the normal points to. Only a true
      // distance when the normal has unit length.
      var dist = plane.Normal.DotProduct(pt) - plane.Normal.DotProduct(plane.Origin);
      return dist;
    }

    public static bool liesInPlane(Plane plane, XYZ pt)
    {
      // Uses the fixed 1e-11 tolerance from Math.isEqual, so points off the plane by rounding
      // noise count as outside.
      return Math.isEqual(distanceToPlane(plane, pt), 0);
    }

    public static bool liesInPlane(Plane plane, Line line)
    {
      // Only checks that the line runs parallel to the plane, not that any point of it lies in the
      // plane.
      return isOrthogonal(plane.Normal, line.Direction);
    }

    public static XYZ orthoProjectIntoPlane(Plane plane, XYZ pt)
    {
      // Returns the same point unchanged when it already lies in the plane, which avoids a
      // needless subtraction.
      if (liesInPlane(plane, pt))
        return pt;
      double dist = distanceToPlane(plane, pt);
      // Moves the point back along the normal by its signed distance. For example, with normal
      // (0,0,1), origin (0,0,2) and point (1,1,5), the distance is 3 and the result is (1,1,2).
      var p = pt - plane.Normal * dist;
      return p;
    }

    public static IList<XYZ> orthoProjectIntoPlane(Plane plane, Curve curve)
    {
      var l = new List<XYZ>();
      if (curve is Line)
      {
        l.Add(orthoProjectIntoPlane(plane, curve.get_EndPoint(0)));
        l.Add(orthoProjectIntoPlane(plane, curve.get_EndPoint(1)));
        return l;
      }
      // Arcs and splines would need tessellation, so any curve that is not a Line is rejected.
      throw new NotSupportedException("Only lines are supported.");
    }

    public static bool isParallel(XYZ a, XYZ b)
    {
      var val = a.DotProduct(b);
      // Both vectors must be unit length. Otherwise the dot product of parallel vectors is not ±1.
      return Math.isEqual(System.Math.Abs(val), 1.0);
    }

    public static bool isOrthogonal(XYZ a, XYZ b)
    {
      var val = a.DotProduct(b);
      return Math.isEqual(val, 0.0);
    }

    public static XYZ intersect(Plane plane, XYZ pt, XYZ direction)
    {
      if (plane == null || pt == null || direction == null)
        throw new ArgumentNullException();

      // A direction orthogonal to the normal would make the denominator below zero.
      if (isOrthogonal(plane.Normal, direction))
        throw new InvalidOperationException("Direction of line must not be orthogonal to plane normal.");

      double d = distanceToPlane(plane, XYZ.Zero);
      // d here is -n·origin, so this solves n·(pt + λ·dir) = n·origin for λ.
      double lambda = -(plane.Normal.DotProduct(pt) + d) / (plane.Normal.DotProduct(direction));
      var intersecPt = pt + lambda * direction;
      return intersecPt;
    }

    /// <summary>
    /// Calculates the signed area of a 3D polygon.
    /// READ: http://en.wikipedia.org/wiki/Shoelace_formula
    /// READ: http://stackoverflow.com/questions/1165647/how-to-determine-if-a-list-of-polygon-points-are-in-clockwise-order#
    /// </summary>
    public static double calculateSignedAreaOf3DPlanarPolygon(IList<XYZ> polygon, XYZ normal)
    {
      if (polygon == null)
        throw new ArgumentNullException();
      if (polygon.Count < 2)
        throw new ArgumentException("Polygon must have at least two points.");

      var points = new List<XYZ>(polygon);
      // A closing duplicate point is added only when it is missing, so the last edge is never
      // counted twice.
      bool isClosed = points.First().IsAlmostEqualTo(points.Last());
      if (!isClosed)
        points.Add(points[0]);

      var vectors = new List<XYZ>();
      for (int i = 0; i < points.Count - 1; i++)
      {
        var diff = points[i + 1] - points[i];
        // Zero-length edges are dropped. Repeated points then leave the cross-product sum
        // unchanged.
        if (!diff.IsZeroLength())
          vectors.Add(diff);
      }

      var sum = new XYZ();
      var pos = new XYZ();
      for (int i = 0; i < vectors.Count; i++)
      {
        // Positions are taken relative to the first point, so the translation of the polygon does
        // not affect the sum.
        sum += pos.CrossProduct(vectors[i]);
        pos += vectors[i];
      }

      // The sign follows the winding relative to the normal: counter-clockwise seen from the
      // normal side gives a positive area. For example, the unit square wound counter-clockwise
      // with normal +Z gives 1.0.
      double area = normal.Normalize().DotProduct(sum) * 0.5;
      return area;
    }

    /// <summary>
    /// Calculates the center of gravity of a polygon assuming that its
    /// face lies in plane.
    /// READ: http://de.wikipedia.org/wiki/Geometrischer_Schwerpunkt
    /// READ: http://de.wikipedia.org/wiki/Gaußsche_Trapezformel
    /// </summary>
    public static XYZ calculateCenterOfGravityOfPolygon(IList<XYZ> polygon)
    {
      if (polygon == null)
        throw new ArgumentNullException();
      if (polygon.Count < 2)
        throw new ArgumentException("Polygon must have at least two points.");

      // Points have to be closed again.
      var points = new List<XYZ>(polygon);
      bool isClosed = points.First().IsAlmostEqualTo(points.Last());
      if (!isClosed)
        points.Add(points[0]);

      // The normal comes from the caller's list, so it needs at least three points even though two
      // pass the earlier check.
      var normal = calculateSurfaceNormal(polygon);
      double area = calculateSignedAreaOf3DPlanarPolygon(points, normal);

      // The division by 6·area below needs a non-zero area.
      if (Math.isZero(area))
        throw new ArgumentException("Polygon has a zero area.");

      Transform t = Transform.Identity;
      // Rotates the polygon's normal onto +Z so a 2D formula can be used. When they are already
      // parallel the cross product would be zero, so identity is kept; a normal along -Z is turned
      // over about X, so the polygon runs counter-clockwise like its positive signed area.
      if (!isParallel(normal, XYZ.BasisZ))
        t = Transform.get_Rotation(XYZ.Zero, normal.CrossProduct(XYZ.BasisZ), normal.AngleTo(XYZ.BasisZ));
      else if (normal.Z < 0)
        t = Transform.get_Rotation(XYZ.Zero, XYZ.BasisX, System.Math.PI);

      // Apply transform to points.
      var projPoints = new List<XYZ>();
      foreach (var p in points)
      {
        var projPoint = t.OfPoint(p);
        projPoints.Add(projPoint);
      }

      // Gaußsche Trapezformel
      double x = 0;
      double y = 0;
      for (int i = 0; i < projPoints.Count - 1; i++)
      {
        double x_i = projPoints[i].X;
        double y_i = projPoints[i].Y;
        double x_i1 = projPoints[i + 1].X;
        double y_i1 = projPoints[i + 1].Y;

        x += (x_i + x_i1) * (x_i * y_i1 - x_i1 * y_i);
        y += (y_i + y_i1) * (x_i * y_i1 - x_i1 * y_i);
      }

      // The rotated polygon runs counter-clockwise, so the sums and the area are both positive.
      x /= 6.0 * area;
      y /= 6.0 * area;

      // Z is the rotated polygon's height, so the centre stays in the polygon's plane when it is
      // mapped back.
      var center = new XYZ(x, y, projPoints[0].Z);

      // Apply inverse transformation to center (back transformation).
      center = t.Inverse.OfPoint(center);

      return center;
    }


    public static IList<Edge> determineOuterEdges(Document doc, Element element, GeometryElement geomElem)
    {
      if (doc == null || element == null)
        throw new ArgumentNullException();

      var edges = new List<Edge>();

      var outerFaces = determineOuterFaces(doc, element, geomElem);
      foreach (var face in outerFaces)
      {
        var edgeLoops = face.EdgeLoops;
        if (edgeLoops.Size <= 0)
        {
          Debug.rvt_assert(false);
          continue;
        }

        // Add all edges if there is only one loop.
        if (edgeLoops.Size == 1)
        {
          foreach (var e in edgeLoops[0])
            edges.Add(e as Edge);
          continue;
        }

        XYZ normal;
        var planarFace = face as PlanarFace;
        if (planarFace != null)
          normal = planarFace.Normal;
        else
        {
          Debug.rvt_assert(false);
          continue;
        }

        // Determine the edge loop that encloses the largest area.
        double maxArea = double.NegativeInfinity;
        EdgeArray chosenEdgeLoop = null;
        foreach (EdgeArray edgeLoop in edgeLoops)
        {
          var loop = new List<XYZ>();
          foreach (var e in edgeLoop)
            loop.AddRange((e as Edge).Tessellate());

          double area = System.Math.Abs(calculateSignedAreaOf3DPlanarPolygon(loop, normal));
          if (area > maxArea)
          {
            maxArea = area;
            chosenEdgeLoop = edgeLoop;
          }
        }

        foreach (var e in chosenEdgeLoop)
          edges.Add(e as Edge);
      }
      return edges;
    }

    /// <summary>
    /// This function is implemented in an error-prone way. It assumes that an element is parallel
    /// to the x, y, or z-axes. Hence, the method should only be used in areas where this assumption
    /// holds.
    /// </summary>
    public static IList<Face> determineOuterFaces(Document doc, Element element, GeometryElement geomElem)
    {
      if (doc == null || element == null)
        throw new ArgumentNullException();

      // Only faces found on the axis-aligned bounding box are reported. Elements rotated against
      // the axes give unreliable results.
      var faceColl = new FaceCollector();
      var allFaces = faceColl.collectGeometryObjects(geomElem);

      // Get 3D View.
      View3D view = null;
      var collector = new FilteredElementCollector(doc);
      collector.OfClass(typeof(View3D));
      // The first non-template 3D view is used both for the bounding box and for ray casting.
      foreach (var cand in collector)
      {
        var v3d = cand as View3D;
        if (v3d != null && v3d.IsTemplate == false)
        {
          view = v3d;
          break;
        }
      }
      if (view == null)
        throw new Exception("Failed to determine 3d view.");

      var planes = new List<Plane>();
      // Construct bounding planes around bounding box.
      var bb = element.get_BoundingBox(view);
      // One plane through Min and one through Max for each axis gives the six sides of the box.
      planes.Add(new Plane(XYZ.BasisX, bb.Min));
      planes.Add(new Plane(XYZ.BasisY, bb.Min));
      planes.Add(new Plane(XYZ.BasisZ, bb.Min));
      planes.Add(new Plane(XYZ.BasisX, bb.Max));
      planes.Add(new Plane(XYZ.BasisY, bb.Max));
      planes.Add(new Plane(XYZ.BasisZ, bb.Max));
      Debug.rvt_assert(planes.Count == 6);

      var facesOut = new List<Face>();
      foreach (var facex in allFaces)
      {
        var face = facex as Face;
        Debug.rvt_assert(face != null);
        if (face == null)
          continue;

        // Determine outer face by projecting face center onto bounding volume.
        // Check if face center intersects with bounding plane (first hit)
        foreach (var bpl in planes)
        {
          if (isNearestIntersectedFace(doc, view, element, bpl, face))
          {
            facesOut.Add(face);
            break;
          }
        }
      }
      return facesOut;
    }

    private static bool isNearestIntersectedFace(
      Document doc,
      View3D view,
      Element element,
      Plane boundingPlane,
      Face face)
    {
      var pFace = face as PlanarFace;
      if (pFace == null)
      {
        Debug.rvt_assert(false);
        return false;
      }

      // Face must not be orthogonal to boundingPlane.
      if (isOrthogonal(boundingPlane.Normal, pFace.Normal))
        return false;

      // Construct ray - start and end-point of ray.
      var faceCenterPt = pFace.Origin;
      var bb = pFace.GetBoundingBox();

      var xVec = pFace.get_Vector(0);
      var yVec = pFace.get_Vector(1);
      // Shifts from the face origin by half of the UV extent. This equals the geometric centre
      // only when UV starts at zero and the vectors are unit length.
      faceCenterPt += xVec * ((bb.Max.U - bb.Min.U) / 2.0);
      faceCenterPt += yVec * ((bb.Max.V - bb.Min.V) / 2.0);

      if (liesInPlane(boundingPlane, faceCenterPt))
        return true;

      // Drops the centre back along the face normal onto the bounding plane, which gives the start
      // of the ray.
      var intersecPt = intersect(boundingPlane, faceCenterPt, pFace.Normal);

      XYZ rayDirection = (faceCenterPt - intersecPt).Normalize();
      Debug.rvt_assert(!rayDirection.IsZeroLength());

      // Casts a ray from the bounding plane towards the face. The nearest hit on this element
      // tells whether the face is visible from that side.
      var proxRefs = doc.FindReferencesWithContextByDirection(intersecPt, rayDirection, view);

      var candProxRefs = new List<ReferenceWithContext>();
      foreach (var refCont in proxRefs)
      {
        // Filter all candidates of element.
        if (refCont.GetReference().ElementReferenceType != ElementReferenceType.REFERENCE_TYPE_SURFACE)
          continue;
        if (refCont.GetReference().ElementId != element.Id)
          continue;

        Face intersecFace;
        // References that cannot be resolved to a Face on this element are skipped rather than
        // aborting.
        try {
          intersecFace = element.GetGeometryObjectFromReference(refCont.GetReference()) as Face;
          if (intersecFace == null)
            continue;
        }
        catch {
          continue;
        }

        candProxRefs.Add(refCont);
      }

      // Choose minimum proximity.
      double minProx = double.PositiveInfinity;
      var closestReferences = new List<Reference>();
      foreach (var refcont in candProxRefs)
      {
        double prox = System.Math.Abs(refcont.Proximity);

        // All hits within tolerance of the minimum are kept, so coincident faces are all accepted.
        if (Math.isLess(prox, minProx))
        {
          minProx = prox;
          closestReferences.Clear();
          closestReferences.Add(refcont.GetReference());
        }
        else if (Math.isEqual(prox, minProx))
          closestReferences.Add(refcont.GetReference());
      }

      // Check if the nearest face was intersected.
      foreach (var refContInner in closestReferences)
        if (refContInner.ConvertToStableRepresentation(doc) == face.Reference.ConvertToStableRepresentation(doc))
          return true;

      return false;
    }

    /// <summary>
    /// This algorithm is from Fast Newell: "Practical Method to Compute the Normal of a Polygon"
    /// Assumptions: 1. All points in xyz plane, 2. face is at least a triangle.
    /// This algorithm is Newell's method. Points need not be unitized.
    /// </summary>
    public static XYZ calculateSurfaceNormal(IList<XYZ> points)
    {
      int nPts = points.Count;
      Debug.rvt_assert(nPts > 2);
      if (nPts <= 2)
        throw new ArgumentException("Polygon must have at least three points");

      double x = 0, y = 0, z = 0;
      // Newell's method wraps from the last point back to the first, so the input must not repeat
      // the first point at the end.
      for (int k = 0; k < nPts; k++)
      {
        XYZ p1 = points[k];
        XYZ p2 = points[(k + 1) % nPts];

        x += (p1.Y - p2.Y) * (p1.Z + p2.Z);
        y += (p1.Z - p2.Z) * (p1.X + p2.X);
        z += (p1.X - p2.X) * (p1.Y + p2.Y);
      }
      return new XYZ(x, y, z).Normalize();
    }

    public static CurveArray determineLargestAreaLoop(CurveArrArray loops)
    {
      if (loops == null)
        throw new ArgumentNullException();
      if (loops.IsEmpty)
        throw new ArgumentException();

      // A single loop is returned without tessellation.
      if (loops.Size == 1)
        return loops[0];

      double maxArea = double.NegativeInfinity;
      CurveArray chosenLoop = null;
      foreach (CurveArray curveLoop in loops)
      {
        var points = new List<XYZ>();
        foreach (var c in curveLoop)
        {
          var curve = c as Curve;
          if (!curve.IsBound)
            throw new InvalidOperationException("Unbound curve found.");
          var tess = curve.Tessellate();
          // Each tessellation's last point is skipped, because it equals the next curve's start.
          // This keeps the loop open for calculateSurfaceNormal.
          for (int i = 0; i < tess.Count - 1; i++)
            points.Add(tess[i]);
        }

        var normal = calculateSurfaceNormal(points);
        double area = System.Math.Abs(calculateSignedAreaOf3DPlanarPolygon(points, normal));
        if (area > maxArea)
        {
          chosenLoop = curveLoop;
          maxArea = area;
        }
      }
      Debug.rvt_assert(chosenLoop != null);
      return chosenLoop;
    }
  }
}
