using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

using Math = BrareRio.Utils.Math;
using SystemMath = System.Math;


namespace BrareRio.DBUtils
{
  /// <summary>
  /// CurveGeometryHelper class.
  /// </summary>
  public static class CurveGeometryHelper
  {
    /// <summary>
    /// Calculates the intersection parameters of a list of curves.
    /// </summary>
    public static Dictionary<Curve, List<double>> calculateAllIntersections(IList<Curve> curves)
    {
      // The overload discards the equal and contained curve maps; only curves with crossing points
      // appear in the result.
      Dictionary<Curve, List<Curve>> equalCurves;
      Dictionary<Curve, List<Curve>> containedCurves;
      return calculateAllIntersections(curves, out equalCurves, out containedCurves);
    }

    /// <summary>
    /// Calculates the intersection points of a list of curves.
    /// Note that in many cases this method will not find the right intersections as the Autodesk.Revit.DB.Curve.Intersect
    /// method seems to return wrong results in a number of cases. Similar problems occur with the Extrude method.
    /// </summary>
    /// <returns>Dictionary<Curve, List<double>></returns>
    public static Dictionary<Curve, List<double>> calculateAllIntersections(IList<Curve> curves, out Dictionary<Curve, List<Curve>> equalCurves, out Dictionary<Curve, List<Curve>> containedCurves)
    {
      if (curves == null)
      {
        throw new ArgumentNullException();
      }

      if (curves.Count <= 1)
      {
        throw new ArgumentOutOfRangeException("The Curve array must contain at least two curves.");
      }

      // SortedSet both orders each curve's parameters ascending and drops exact duplicates, so a
      // crossing reported twice adds one entry.
      Dictionary<Curve, SortedSet<double>> tmpContainer = new Dictionary<Curve, SortedSet<double>>();
      equalCurves = new Dictionary<Curve, List<Curve>>();
      containedCurves = new Dictionary<Curve, List<Curve>>();

      // Every ordered pair is tested in both directions, so each crossing is recorded once on each
      // curve with that curve's own parameter.
      foreach (Curve curve0 in curves)
      {
        Debug.rvt_assert(curve0 != null);

        if (curve0 == null)
        {
          continue;
        }

        foreach (Curve curve1 in curves)
        {
          Debug.rvt_assert(curve1 != null);

          if (curve1 == null)
          {
            continue;
          }

          // Reference comparison: a curve is never intersected with itself, but two distinct
          // objects with the same geometry are, and land in equalCurves.
          if (curve0 == curve1)
          {
            continue;
          }

          IntersectionResultArray resultsArray = new IntersectionResultArray();
          SetComparisonResult intersectionType = SetComparisonResult.BothEmpty;

          try
          {
            // A throwing Intersect call skips only this pair; the remaining pairs are still
            // processed.
            intersectionType = curve0.Intersect(curve1, out resultsArray);
          }
          catch
          {
            Debug.rvt_assert(false);
            continue;
          }

          switch (intersectionType)
          {
            case SetComparisonResult.Disjoint:
              {
                /* do nothing */
              } break;

            case SetComparisonResult.Overlap:
              {
                if (!tmpContainer.ContainsKey(curve0))
                {
                  tmpContainer.Add(curve0, new SortedSet<double>());
                }

                Debug.rvt_assert(!resultsArray.IsEmpty);

                foreach (IntersectionResult result in resultsArray)
                {
                  // U is the parameter on curve0, the receiver of Intersect, so the stored values
                  // locate the crossings along curve0.
                  tmpContainer[curve0].Add(result.UVPoint.U);
                }
              } break;

            case SetComparisonResult.Superset:
              {
                if (!containedCurves.ContainsKey(curve0))
                {
                  containedCurves.Add(curve0, new List<Curve>());
                }

                containedCurves[curve0].Add(curve1);
              } break;

            case SetComparisonResult.Subset:
              {
                Debug.rvt_assert(resultsArray.IsEmpty || resultsArray.Size == 1);

                // A subset result without a point means curve0 lies wholly inside curve1, so it is
                // recorded under curve1 as the containing curve.
                if (resultsArray.IsEmpty)
                {
                  if (!containedCurves.ContainsKey(curve1))
                  {
                    containedCurves.Add(curve1, new List<Curve>());
                  }

                  containedCurves[curve1].Add(curve0);

                  // This continue moves to the next curve1; nothing is added to tmpContainer for
                  // this pair.
                  continue;
                }

                if (!tmpContainer.ContainsKey(curve0))
                {
                  tmpContainer.Add(curve0, new SortedSet<double>());
                }

                tmpContainer[curve0].Add(resultsArray[0].UVPoint.U);
              } break;

            case SetComparisonResult.Equal:
              {
                if (!equalCurves.ContainsKey(curve0))
                {
                  equalCurves.Add(curve0, new List<Curve>());
                }

                equalCurves[curve0].Add(curve1);
              } break;

            default:
              {
                // This shouldn't happen ...
                Debug.rvt_assert(false);
              } break;
          }
        }
      }

      // Curves with no recorded crossing have no key here, so callers must treat a missing key as
      // no intersections.
      Dictionary<Curve, List<double>> orderedContainer = new Dictionary<Curve, List<double>>();

      foreach (KeyValuePair<Curve, SortedSet<double>> entry in tmpContainer)
      {
        orderedContainer[entry.Key] = new List<double>();

        foreach (double u in entry.Value) // Ordering is done automaticaly by the SortedSet<> ...
        {
          orderedContainer[entry.Key].Add(u);
        }
      }

      return orderedContainer;
    }

    /// <summary>
    /// Determines whether a point lies in the planar region bounded by the specified curves.
    /// </summary>
    public static bool isPointInPlanarRegion(XYZ pt, IList<Curve> region)
    {
      if (pt == null || region == null)
      {
        throw new ArgumentNullException();
      }

      // Check if the point lies on a boundary curve first ...
      foreach (Curve curve in region)
      {
        if (curve == null || !curve.IsBound)
        {
          throw new ArgumentException("Region boundary contains a null curve or an unbound curve.");
        }

        // A point on the boundary counts as inside and returns before the normal is computed, so a
        // region of fewer than three curves can still succeed here.
        if (Math.isZero(curve.Distance(pt)))
        {
          return true;
        }
      }

      // Calculate the normal of the planar region ...
      Debug.rvt_assert(region.Count >= 3);
      XYZ normal = new XYZ();

      List<XYZ> regionScribingPoints = new List<XYZ>();

      foreach (Curve curve in region)
      {
        // Only the start point of each curve is used, which assumes the curves run head to tail;
        // arcs contribute their chords only.
        regionScribingPoints.Add(curve.get_EndPoint(0));
      }

      normal = GeometryHelper.calculateSurfaceNormal(regionScribingPoints);

      Debug.rvt_assert(!normal.IsZeroLength());

      if (normal.IsZeroLength())
      {
        throw new InvalidOperationException("Failed to calculate the normal of the region plane.");
      }

      // Construct a line in the plane of the region going through the point ...
      XYZ lineDirection = new XYZ();

      // Crossing the normal with an axis gives a direction lying in the region's plane; BasisY is
      // used when the normal is along X, where the X cross product would be zero.
      if (!GeometryHelper.isParallel(normal, XYZ.BasisX))
      {
        lineDirection = normal.CrossProduct(XYZ.BasisX);
      }
      else
      {
        lineDirection = normal.CrossProduct(XYZ.BasisY);
      }

      // The ray runs 100000 units from the point in one direction only; boundary beyond that
      // length is not counted.
      Line testLine = Application.instance().RevitUIApplication.Application.Create.NewLine(pt, pt + (lineDirection * 100000), true);

      // Now just find all intersections of the test line with the curves of
      // the region boundary ...
      List<double> parametersOnTestLine = new List<double>();

      foreach (Curve curve in region)
      {
        IntersectionResultArray resultsArray = new IntersectionResultArray();
        SetComparisonResult intersectionType = SetComparisonResult.BothEmpty;

        try
        {
          intersectionType = testLine.Intersect(curve, out resultsArray); // Running an intersection test because Curve::Project will work on unbound curves to ...
        }
        catch
        {
          Debug.rvt_assert(false);
          continue;
        }

        switch (intersectionType)
        {
          case SetComparisonResult.Disjoint:
            { // Nothing to do ...
            } break;

          case SetComparisonResult.Overlap:
            {
              Debug.rvt_assert(!resultsArray.IsEmpty);

              foreach (IntersectionResult result in resultsArray)
              {
                double parameter = result.UVPoint.U;
                bool isDuplicate = false;

                // A crossing at a shared vertex is reported by both adjacent curves; merging
                // parameters within tolerance counts it once, so the odd/even test is not thrown
                // off.
                foreach (double u in parametersOnTestLine)
                {
                  if (Math.isEqual(u, parameter))
                  {
                    isDuplicate = true;
                    break;
                  }
                }

                if (!isDuplicate)
                {
                  parametersOnTestLine.Add(parameter);
                }
              }
            } break;

          case SetComparisonResult.Superset:
            {
              Debug.rvt_assert(false); // Should not happen ...
            } break;

          case SetComparisonResult.Subset:
            {
              Debug.rvt_assert(false); // Should not happen ...
            } break;

          case SetComparisonResult.Equal:
            {
              Debug.rvt_assert(false); // Should not happen ...
            } break;

          default:
            {
              // This shouldn't happen ...
              Debug.rvt_assert(false);
            } break;
        }
      }

      // The point is inside the region boundary if the number of intersections
      // with its boundary is odd:
      return parametersOnTestLine.Count % 2 == 1;
    }


    /// <summary>
    /// Calculates whether a curve is completely (i.e. also including its end points) contained in a planar region.
    /// </summary>
    public static bool isCurveInPlanarRegion(Curve curve, IList<Curve> region)
    {
      if (curve == null || region == null)
      {
        throw new ArgumentNullException();
      }

      if (!curve.IsBound)
      {
        throw new ArgumentException("Curve must not be unbound.");
      }

      // Check first if the end points of the curve are in the region ...
      if (!isPointInPlanarRegion(curve.get_EndPoint(0), region))
      {
        return false;
      }

      if (!isPointInPlanarRegion(curve.get_EndPoint(1), region))
      {
        return false;
      }

      // Next check that there are no intersections with the boundary of the region or that if there
      // are intersections then they are tangent to the curve ...
      foreach (Curve curve2 in region)
      {
        if (curve2 == null || !curve2.IsBound)
        {
          throw new ArgumentException("Region boundary contains a null curve or an unbound curve.");
        }

        IntersectionResultArray resultsArray = new IntersectionResultArray();
        SetComparisonResult intersectionType = SetComparisonResult.BothEmpty;

        try
        {
          intersectionType = curve.Intersect(curve2, out resultsArray); // Running an intersection test because Curve::Project will work on unbound curves to ...
        }
        catch
        {
          Debug.rvt_assert(false);
          continue;
        }

        switch (intersectionType)
        {
          case SetComparisonResult.Disjoint:
            { // Nothing to do ...
            } break;

          case SetComparisonResult.Overlap:
            {
              Debug.rvt_assert(!resultsArray.IsEmpty);

              foreach (IntersectionResult result in resultsArray)
              {
                // Touching the boundary at the curve's own end points is allowed, since those
                // points already passed the region test.
                if (!Math.isEqual(result.UVPoint.U, curve.get_EndParameter(0)) && !Math.isEqual(result.UVPoint.U, curve.get_EndParameter(1)))
                {
                  Transform curveDeriv = curve.ComputeDerivatives(result.UVPoint.U, false);
                  Transform curve2Deriv = curve2.ComputeDerivatives(result.UVPoint.V, false);

                  // An interior crossing is accepted only when the first derivatives are parallel
                  // and the curve's second derivative is zero, i.e. a straight curve grazing the
                  // boundary tangentially; anything else means the curve leaves the region.
                  if (!GeometryHelper.isParallel(curveDeriv.BasisX, curve2Deriv.BasisX) || !curveDeriv.BasisY.IsZeroLength())
                  {
                    // Don't emit a warning here because Intersect seems to always produce wrong results anyway.
                    // Especially when both curves are cylindrical.
                    return false;
                  }
                }
              }
            } break;

          case SetComparisonResult.Superset:
            {
              Debug.rvt_assert(false); // Should not happen ...
            } break;

          case SetComparisonResult.Subset:
            {
              Debug.rvt_assert(resultsArray.Size == 1); // Can this case really occur ...?
            } break;

          case SetComparisonResult.Equal:
            {
              // Coinciding with a boundary curve ends the whole check as inside, without testing
              // the remaining boundary curves.
              return true;
            }

          default:
            {
              // This shouldn't happen ...
              Debug.rvt_assert(false);
            } break;
        }
      }

      return true;
    }

    /// <summary>
    /// Converts a CurveArray to a sequence of 3D points.
    /// </summary>
    public static IList<XYZ> toPolygon(CurveArray curves)
    {
      List<XYZ> retVal = new List<XYZ>();

      foreach (Curve curve in curves)
      {
        // We could use CurveArray::Triangulate here to get equally spaced
        // points on the curves - however we favor the intersection-points
        // with the other curves in the model ... (should be better to map
        // eg. the first and last end points of the contiguous curve to
        // elements in the structural model, if available ...)
        if (!curve.IsBound)
        {
          throw new InvalidOperationException("Unbound curve found.");
        }

        IList<XYZ> curvePoints = curve.Tessellate();

        // With contiguous curves, each curve's last tessellation point equals the next curve's
        // first. Example: segments A-B and B-C give A, B rather than A, B, B, C. For an open chain
        // the final end point is therefore absent.
        for (int i = 0; i < curvePoints.Count - 1; ++i) // Skipping the last point as it will just duplicate the start point of the next curve ...
        {
          retVal.Add(curvePoints[i]);
        }
      }

      return retVal;
    }

    /// <summary>
    /// Constructs a contiguous curve sequence from a list of curve objects and returns it. If the contiguous sequence
    /// does not contain all objects then NULL will be returned. Note that the returned sequence might not be closed.
    /// </summary>
    public static IList<Curve> makeContiguous(IList<Curve> curves)
    {
      if (curves == null)
      {
        throw new ArgumentNullException();
      }

      List<Curve> notMatchedCurves = new List<Curve>();

      foreach (Curve curve in curves)
      {
        if (!curve.IsBound)
        {
          throw new InvalidOperationException("Unbound curve found.");
        }

        notMatchedCurves.Add(curve);
      }

      IList<Curve> result = new List<Curve>();
      // The first input curve keeps its direction and anchors the chain; others are appended after
      // its end or prepended before its start, reversed when needed. An empty list fails here.
      result.Add(curves[0]);
      notMatchedCurves.Remove(curves[0]);

      try
      {
        // Construct the lists of matching curves at both sides of the start curve separately:
        while (true)
        {
          // The size of the sequence and therefor also the start and end points
          // can change every time we iterate ...
          XYZ seqStartPt = result[0].get_EndPoint(0);
          XYZ seqEndPt = result[result.Count - 1].get_EndPoint(1);

          // Start meeting end means the loop is closed, so no more curves can be attached.
          if (seqStartPt.IsAlmostEqualTo(seqEndPt))
          {
            break;
          }

          Curve matchingCurveFound = null;

          foreach (Curve curve in notMatchedCurves)
          {
            XYZ curveStartPt = curve.get_EndPoint(0);
            XYZ curveEndPt = curve.get_EndPoint(1);

            // The four tests run in order for each candidate, and the first match wins; with
            // several curves meeting at a point the chosen branch depends on list order.
            if (curveStartPt.IsAlmostEqualTo(seqEndPt))
            {
              result.Add(curve);
              matchingCurveFound = curve;
              break;
            }

            if (curveEndPt.IsAlmostEqualTo(seqStartPt))
            {
              result.Insert(0, curve);
              matchingCurveFound = curve;
              break;
            }

            if (curveEndPt.IsAlmostEqualTo(seqEndPt))
            {
              result.Add(reverseCurve(curve));
              matchingCurveFound = curve;
              break;
            }

            if (curveStartPt.IsAlmostEqualTo(seqStartPt))
            {
              result.Insert(0, reverseCurve(curve));
              matchingCurveFound = curve;
              break;
            }
          }

          if (matchingCurveFound == null)
          {
            break; // no more matching curves found ...
          }

          // The original object is removed, not the reversed copy added to the sequence.
          notMatchedCurves.Remove(matchingCurveFound);
        }
      }
      catch (Exception e)
      {
        Debug.rvt_assert(false);
        Application.instance().logError("Creation of contiguous CurveArray failed", e);
        return null;
      }

      // Leftover curves mean the input was not one connected chain, for example two separate
      // loops.
      if (notMatchedCurves.Count > 0)
      {
        return null;
      }

      return result; // success ...
    }

    /// <summary>
    /// Creates a new curve loop from the sepcifed list of curves. If there is no contiguous curve sequence contained in the list
    /// of specifed curves then NULL will be returned.
    /// </summary>
    public static CurveLoop toCurveLoop(IList<Curve> curves)
    {
      if (curves == null)
      {
        throw new ArgumentNullException();
      }

      if (curves.Count <= 1)
      {
        throw new ArgumentException("At least two input curves expected");
      }

      try
      {
        // A null sequence means not all curves connect; an open chain is passed on and can make
        // CurveLoop.Create throw, handled below.
        IList<Curve> curveSequence = makeContiguous(curves);

        if (curveSequence == null)
        {
          return null;
        }

        return Autodesk.Revit.DB.CurveLoop.Create(curveSequence);
      }
      catch (Exception e)
      {
        Debug.rvt_assert(false);
        Application.instance().logError("Creation of CurveLop failed", e);
        return null;
      }
    }

    /// <summary>
    /// Converts a CurveArray to a List.
    /// </summary>
    public static IList<Curve> toCurveList(CurveArray curveArray)
    {
      if (curveArray == null)
      {
        throw new ArgumentNullException();
      }

      IList<Curve> retVal = new List<Curve>(curveArray.Size);

      foreach (Curve curve in curveArray)
      {
        retVal.Add(curve);
      }

      return retVal;
    }

    /// <summary>
    /// Reverses a curve. This method preservers the continuity order of contiguous curves
    /// in that the end point of curve i will still be the start point of curve i+1, etc.
    /// Aside from this, the start point and end point of the curve will be swapped.
    /// </summary>
    public static Curve reverseCurve(Curve curve)
    {
      if (curve == null)
      {
        throw new ArgumentNullException();
      }

      if (!curve.IsBound)
      {
        throw new InvalidOperationException("Curve must be bound.");
      }

      // A full circle has coinciding end points, so swapping them changes nothing and a copy is
      // returned as is.
      if (isCircle(curve)) // Also covers ellipses ...
      {
        return curve.Clone();
      }

      if (curve is Line || curve is Arc)
      {
        // The curve is reflected across the plane through its parameter midpoint normal to the
        // tangent there, which maps each end onto the other. For a line from (0,0,0) to (2,0,0)
        // the plane is x = 1.
        XYZ pt = curve.Evaluate(0.5, true);
        XYZ dir = curve.ComputeDerivatives(0.5, true).BasisX;
        Plane reflectPlane = new Plane(dir, pt);

        Transform reflTrans = Transform.get_Reflection(reflectPlane);

        Curve result = curve.get_Transformed(reflTrans);

        Debug.rvt_assert(result.get_EndPoint(0).IsAlmostEqualTo(curve.get_EndPoint(1)));
        Debug.rvt_assert(result.get_EndPoint(1).IsAlmostEqualTo(curve.get_EndPoint(0)));

        return result;
      }

      if (curve is Ellipse)
      {  // Since we are handling the circle case explicitly before
         // this case here should never exhibit ...

        throw new InvalidOperationException("Not supported for ellipses.");
      }

      throw new NotSupportedException("Unsupported curve type.");
    }

    /// <summary>
    /// Returns true if the specied curve is a circle. Uses Math::Equal to compare floating point values.
    /// </summary>
    public static bool isCircle(Curve crv)
    {
      if (crv == null)
      {
        throw new ArgumentNullException();
      }

      Arc arc = crv as Arc;

      if (arc == null)
      {
        return false; // not an arc ...
      }

      // A closed arc has length equal to its circumference; 2·π·r for r = 1 is about 6.283.
      return Math.isEqual(arc.Length, 2.0 * System.Math.PI * arc.Radius);
    }

    /// <summary>
    /// Determines whether a curve intersects a plane.
    /// </summary>
    public static bool intersectsPlane(Curve curve, Plane plane)
    {
      if (curve == null || plane == null)
      {
        throw new ArgumentNullException();
      }

      // First get the length of the curve. If the curve's end point is farther away from the plane then its length,
      // then it's safe to say that the curve doesn't intersect the plane - any shape of the curve in between the two
      // points wouldn't reach the plane. Otherwise the curve is tessellated and it is checked if any of the endpoints of
      // the tessellated segments change signs with respect to the plane:
      double crvLength = curve.Length;

      Application.instance().logWarning("Perfomrance wrning. Calling Curve.Tessellate().");
      IList<XYZ> pts = curve.Tessellate();
      // Sign gives -1, 0 or 1. The loop starts at the first point too, so a curve that starts on
      // the plane within the tolerance counts as intersecting it.
      int lastDistanceSign = SystemMath.Sign(GeometryHelper.distanceToPlane(plane, pts[0]));

      for (int i = 0; i < pts.Count; ++i)
      {
        double distance = GeometryHelper.distanceToPlane(plane, pts[i]);

        // First check if the curve has an end point that is too
        // far away from the plane to actually be a part of its
        // boundary ...
        if (Math.isLess(crvLength, distance))
        {
          return false;
        }

        if (Math.isZero(distance))
        {
          return true;
        }

        if (SystemMath.Sign(distance) != lastDistanceSign)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Calculates the orthogonal projection of a curve into a plane.
    /// </summary>
    public static Curve orthoProjectIntoPlane(Curve curve, Plane plane, Document doc)
    {
      if (plane == null || curve == null || doc == null)
      {
        throw new ArgumentNullException();
      }

      try
      {
        // https://www.sanfoundry.com/c-program-project-orthogonal-projection-point-line/
        // http://mathworld.wolfram.com/Point-PlaneDistance.html
        if (curve is Line)
        {
          Line line = (Line)curve;

          // A line along the plane normal projects to a single point, which cannot form a line, so
          // null is returned.
          if (GeometryHelper.isParallel(line.Direction, plane.Normal))
          {
            return null; // curve is normal to the plane ...
          }

          if (line.IsBound)
          {
            XYZ pt0Proj = GeometryHelper.orthoProjectIntoPlane(plane, line.get_EndPoint(0));
            XYZ pt1Proj = GeometryHelper.orthoProjectIntoPlane(plane, line.get_EndPoint(1));

            return doc.Application.Create.NewLine(pt0Proj, pt1Proj, bound: true);
          }
          else
          {
            // Get two points along the unbound line ...
            XYZ pt0 = line.Origin;
            // Any second point along the line works; 10 units only has to keep the two projections
            // apart enough for a stable direction.
            XYZ pt1 = line.Origin + 10.0 * line.Direction;

            // Calculate their projections ...
            XYZ pt0Proj = GeometryHelper.orthoProjectIntoPlane(plane, pt0);
            XYZ pt1Proj = GeometryHelper.orthoProjectIntoPlane(plane, pt1);

            // Connect them to yield the orhtographic projection ...
            XYZ direction = (pt1Proj - pt0Proj).Normalize();

            return doc.Application.Create.NewLine(pt0Proj, direction, bound: false);
          }
        }
      }
      catch (Exception e)
      {
        Debug.rvt_assert(false);
        Application.instance().logError("Projection of Line failed.", e);
        return null;
      }

      // Only lines are projected; every other curve type ends here after the try block.
      throw new ArgumentException("Unsupported curve type.");
    }
  }
}
