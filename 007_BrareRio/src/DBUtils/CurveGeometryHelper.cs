/*
 * Provides static helpers over Revit curves for four jobs: finding where curves in a set cross one
 * another, testing whether a point lies in a planar region, testing whether a curve lies in a
 * planar region, and turning a curve loop into a point polygon. The crossing search runs Intersect
 * on every ordered pair and sorts each result into parameter lists, equal-curve maps or
 * containment maps. The point test casts a line from the point within the region plane and counts
 * distinct crossings with the boundary. The curve test first runs the point test on both
 * endpoints, then rejects any boundary crossing inside the curve. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    public static class CurveGeometryHelper
    {
        /// <summary>
        /// Runs the full search and discards the equal and contained maps, returning only the
        /// per-curve intersection parameters.
        /// </summary>
        public static Dictionary<Curve, List<double>> calculateAllIntersections(IList<Curve> curves)
        {
        Dictionary<Curve, List<Curve>> equalCurves, containedCurves;
        return calculateAllIntersections(curves, out equalCurves, out containedCurves);
        }

        /// <summary>
        /// Compares every ordered pair, so n curves cost n*(n-1) Intersect calls and each unordered
        /// pair is seen once from each side. Results are keyed on the curve being checked. Null
        /// curves are skipped, and fewer than two curves throws.
        /// </summary>
        public static Dictionary<Curve, List<double>> calculateAllIntersections(IList<Curve> curves, out Dictionary<Curve, List<Curve>> equalCurves, out Dictionary<Curve, List<Curve>> containedCurves)
        {
            if(curves == null)
                throw new System.ArgumentNullException();
            if(curves.Count <= 1)
                throw new System.ArgumentOutOfRangeException("The Curve array must contain at least two curves.");

            // A SortedSet keeps parameters ascending and drops exact repeats. If two different
            // curves cross this one at U = 0.5, it is stored once.
            var namedPointsDict = new Dictionary<Curve, SortedSet<double>>();

            equalCurves = new Dictionary<Curve, List<Curve>>();
            containedCurves = new Dictionary<Curve, List<Curve>>();

            foreach(Curve curveToCheck in curves)
            {
                Debug.rvt_assert(!(curveToCheck == null));
                if(curveToCheck == null)
                    continue;

                foreach(Curve curve in curves)
                {
                    Debug.rvt_assert(!(curve == null));
                    // Skips pairing a curve with itself.
                    if(curve == null || curveToCheck == curve)
                        continue;

                    var intersectionArr = new IntersectionResultArray();
                    var result = SetComparisonResult.BothEmpty;
                    // If Intersect throws, only this ordered pair is skipped. The reverse pair is
                    // still tried later.
                    try
                    {
                        result = curveToCheck.Intersect(curve, out intersectionArr);
                    }
                    catch
                    {
                        Debug.rvt_assert(false);
                        continue;
                    }

                    switch(result)
                    {
                        case SetComparisonResult.Disjoint:
                            continue;

                        // Records the parameters only on curveToCheck. The reverse visit records
                        // the same crossings on the other curve, in that curve's own
                        // parameterization.
                        case SetComparisonResult.Overlap:
                            {
                                if(!namedPointsDict.ContainsKey(curveToCheck))
                                    namedPointsDict.Add(curveToCheck, new SortedSet<double>());

                                Debug.rvt_assert(!intersectionArr.IsEmpty);
                                foreach(IntersectionResult parameter in intersectionArr)
                                    namedPointsDict[curveToCheck].Add(parameter.UVPoint.U);
                            }
                            break;

                        // Superset means curveToCheck contains curve, so the container is the key.
                        case SetComparisonResult.Superset:
                            {
                                if(!containedCurves.ContainsKey(curveToCheck))
                                    containedCurves.Add(curveToCheck, new List<Curve>());
                                // The pair's reverse visit, a Subset, lists it too; it is listed once.
                                if(!containedCurves[curveToCheck].Contains(curve))
                                    containedCurves[curveToCheck].Add(curve);
                            }
                            break;

                        // Subset means curveToCheck lies on curve. With no intersection point it
                        // is filed under the container, matching the Superset branch. With a
                        // single point it is handled as a point contact and that parameter is
                        // recorded.
                        case SetComparisonResult.Subset:
                            {
                                Debug.rvt_assert(intersectionArr.IsEmpty || intersectionArr.Size == 1);
                                if(intersectionArr.IsEmpty)
                                {
                                    if(!containedCurves.ContainsKey(curve))
                                        containedCurves.Add(curve, new List<Curve>());
                                    if(!containedCurves[curve].Contains(curveToCheck))
                                        containedCurves[curve].Add(curveToCheck);
                                }
                                else
                                {
                                    if(!namedPointsDict.ContainsKey(curveToCheck))
                                        namedPointsDict.Add(curveToCheck, new SortedSet<double>());
                                    namedPointsDict[curveToCheck].Add(intersectionArr[0].UVPoint.U);
            }
                            }
                            break;

                        // Not deduplicated. Because both directions are visited, an equal pair A
                        // and B appears as A -> [B] and as B -> [A].
                        case SetComparisonResult.Equal:
                            {
                                //curveToCheck and curve are equal
                                if(!equalCurves.ContainsKey(curveToCheck))
                                    equalCurves.Add(curveToCheck, new List<Curve>());
                                equalCurves[curveToCheck].Add(curve);
            }
                            break;

                        // Any other result, such as BothEmpty, is ignored apart from the assert.
                        default:
                            Debug.rvt_assert(false);
                            break;
                    }
                }
            }

            // Copies each sorted set into a list, keeping ascending order. A curve with no
            // recorded crossings gets no key at all, not an empty list.
            var output = new Dictionary<Curve, List<double>>();
            foreach(var distance in namedPointsDict)
            {
                output[distance.Key] = new List<double>();
                foreach(var value in distance.Value)
                {
                    output[distance.Key].Add(value);
                }
            }

            return output;
        }

        /// <summary>
        /// Decides inside or outside by casting a line in the region plane and counting crossings.
        /// Returns true as soon as the point lies on a boundary curve, so boundary points count as
        /// inside. Curves after such a hit are not validated.
        /// </summary>
        public static bool isPointInPlanarRegion(XYZ pt, IList<Curve> region)
        {
            if(pt == null || region == null)
                throw new System.ArgumentNullException();

            // Is point right on the boundary of the region?
            foreach(Curve curve in region)
            {
                if(curve == null || !curve.IsBound)
                    throw new System.ArgumentException("Region boundary contains a null curve or an unbound curve.");

                if(BrareRio.Utils.Math.isZero(curve.Distance(pt)))
                    return true;
            }

            Debug.rvt_assert(region.Count >= 3);

            // Calculate the normal of the region
            XYZ normal = new XYZ();
            // The normal comes from the start point of each boundary curve. A zero-length result
            // throws, because the ray direction below depends on it.
            List<XYZ> points = new List<XYZ>();
            foreach(Curve curve in region)
                points.Add(curve.get_EndPoint(0));
            normal = GeometryHelper.calculateSurfaceNormal(points);
            Debug.rvt_assert(!normal.IsZeroLength());
            if(normal.IsZeroLength())
                throw new System.InvalidOperationException("Failed to calculate the normal of the region plane.");

            // Calculate a vector that is orthogonal to the region plane normal vector
            XYZ orthogonal = new XYZ();
            // Crossing the normal with an axis gives a vector perpendicular to the normal, so it
            // lies in the region plane. BasisY is used when the normal is parallel to BasisX,
            // since that cross product would be zero. For example, normal (0,0,1) × BasisX =
            // (0,1,0).
            if(!GeometryHelper.isParallel(normal, XYZ.BasisX))
                orthogonal = normal.CrossProduct(XYZ.BasisX);
            else
                orthogonal = normal.CrossProduct(XYZ.BasisY);

            // The line is bound, running from pt to pt + 100000·orthogonal. Only boundary
            // crossings within that span are counted.
            var ray = Application.instance().RevitUIApplication.Application.Create.NewLine(pt, pt + orthogonal * 100000, true);

            // Count the number of intersection points between the line and the region boundary
            var intersections = new List<double>();
            foreach(Curve curve in region)
            {
                var intersectionArr = new IntersectionResultArray();
                var result = SetComparisonResult.BothEmpty;
                try
                {
                    result = ray.Intersect(curve, out intersectionArr);
                }
                catch
                {
                    Debug.rvt_assert(false);
                    continue;
                }

                switch(result)
                {
                    case SetComparisonResult.Disjoint:
                        continue;

                    case SetComparisonResult.Overlap:
                        {
                            Debug.rvt_assert(!intersectionArr.IsEmpty);
                            // Ray parameters within isEqual tolerance are merged. This makes a ray
                            // passing through a vertex shared by two adjacent boundary curves,
                            // both reporting parameter 7.2, count as one crossing.
                            foreach(IntersectionResult intersection in intersectionArr)
                            {
                                var parameter = intersection.UVPoint.U;
                                bool isAlreadyPresent = false;
                                foreach(double test in intersections)
                                {
                                    if(BrareRio.Utils.Math.isEqual(test, parameter))
                                    {
                                        isAlreadyPresent = true;
                                        break;
                                    }
                                }
                                if(!isAlreadyPresent)
                                    intersections.Add(parameter);
                            }
                        }
                        break;

                    // Containment and equality between the ray and a boundary curve add no
                    // crossings; that curve is skipped.
                    case SetComparisonResult.Subset:
                        Debug.rvt_assert(false);
                        continue;

                    case SetComparisonResult.Superset:
                        Debug.rvt_assert(false);
                        continue;

                    case SetComparisonResult.Equal:
                        Debug.rvt_assert(false);
                        continue;

                    default:
                        Debug.rvt_assert(false);
                        break;
                }
            }

            // An odd crossing count means inside, so 1 crossing gives true and 2 gives false.
            return((intersections.Count % 2 == 1));
        }
        /// <summary>
        /// Both endpoints must pass the point test, with boundary points accepted. After that, any
        /// intersection with a boundary curve at an interior point of the curve makes the result
        /// false.
        /// </summary>
        public static bool isCurveInPlanarRegion(Curve curve, IList<Curve> region)
        {
            if(curve == null || region == null)
                throw new System.ArgumentNullException();
            if(!curve.IsBound)
                throw new System.ArgumentException("Curve must not be unbound.");

            // Check if the curve endpoints are inside of the region
            if(!isPointInPlanarRegion(curve.get_EndPoint(0), region))
                return false;
            // The second endpoint is tested only if the first one passed.
            if(!isPointInPlanarRegion(curve.get_EndPoint(1), region))
                return false;

            // Check if the curve crosses the region boundary
            foreach(Curve bCurve in region)
            {
                if(bCurve == null || !bCurve.IsBound)
                    throw new System.ArgumentException("Region boundary contains a null curve or an unbound curve.");

                var intersectionArr = new IntersectionResultArray();
                var result = SetComparisonResult.BothEmpty;
                try
                {
                    result = curve.Intersect(bCurve, out intersectionArr);
                }
                catch
                {
                    Debug.rvt_assert(false);
                    continue;
                }

                switch(result)
                {
                    case SetComparisonResult.Disjoint:
                        continue;

                    case SetComparisonResult.Overlap:
                        {
                            Debug.rvt_assert(!intersectionArr.IsEmpty);
                            foreach(IntersectionResult intersection in intersectionArr)
                            {
                                // Hits at the curve's own end parameters are ignored, since the
                                // endpoints were already tested above.
                                if(BrareRio.Utils.Math.isEqual(intersection.UVPoint.U, curve.get_EndParameter(0)) ||
                                   BrareRio.Utils.Math.isEqual(intersection.UVPoint.U, curve.get_EndParameter(1)))
                                {
                                    // Intersection point is one of the vertices
                                    continue;
                                }
                                // ComputeDerivatives gives the first derivative in BasisX and the
                                // second in BasisY. Parallel tangents with a zero second
                                // derivative on the tested curve are treated as colinear contact,
                                // not a crossing.
                                var tf1 = curve.ComputeDerivatives(intersection.UVPoint.U, false);
                                var tf2 = bCurve.ComputeDerivatives(intersection.UVPoint.V, false);
                                if(GeometryHelper.isParallel(tf1.BasisX, tf2.BasisX) && tf1.BasisY.IsZeroLength())
                                {
                                    // Curves are colinear
                                    continue;
                                }
                                // Any other interior intersection means the curve leaves the
                                // region.
                                return false;
                            }
                        }
                        break;

                    case SetComparisonResult.Superset:
                        Debug.rvt_assert(false);
                        continue;

                    // The curve lies along this boundary curve. That is not a crossing, so the
                    // next boundary curve is checked.
                    case SetComparisonResult.Subset:
                        Debug.rvt_assert(intersectionArr.Size == 1);
                        continue;

                    // Returns true at once; the remaining boundary curves are not examined.
                    case SetComparisonResult.Equal:
                        return true;

                    default:
                        Debug.rvt_assert(false);
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Concatenates tessellated points while dropping each curve's last point, so consecutive
        /// curves that meet share a vertex once. For example, two curves tessellated to 3 points
        /// each give 4 points. Unbound curves throw.
        /// </summary>
        public static IList<XYZ> toPolygon(CurveArray curves)
        {
            var polygon = new List<XYZ>();
            foreach(Curve curve in curves)
            {
                if(!curve.IsBound)
                    throw new System.InvalidOperationException("Unbound curve found.");
                var points = curve.Tessellate();
                for(int i = 0; i < (points.Count - 1); ++i)
                    polygon.Add(points[i]);
            }
            return polygon;
        }
    }
}
