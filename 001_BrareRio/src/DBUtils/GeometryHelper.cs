using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Analysis;


namespace BrareRio.DBUtils {
    public static class GeometryHelper {

        #region Basic Geometry

        /// <summary>
        /// Deteermines the distance between a point an a plane. The point can be in front of the plane
        /// in the normal direction of the plane or behind the plane, i.e. the returned value is signed.
        /// </summary>
        public static double distanceToPlane(Plane plane, XYZ pt) {

            // Signed distance n·pt − n·origin. It equals the true distance only when plane.Normal
            // is unit length; Plane is taken as normalized here.
            double d = plane.Normal.DotProduct(pt) - plane.Normal.DotProduct(plane.Origin);

            return d;
        }


        /// <summary>
        /// Returns whether the given point lies in the given plane.
        /// </summary>
        public static bool liesInPlane(Plane plane, XYZ pt) {
            
            // Uses the absolute tolerance of Math.isEqual (1e-11 in model units), so a point a
            // hair off the plane counts as outside.
            return BrareRio.Utils.Math.isEqual(distanceToPlane(plane, pt), 0);

        }

        /// <summary>
        /// Dispatches on the runtime type. Hermite and NURBS splines, and any other curve type,
        /// throw NotImplementedException.
        /// </summary>
        public static bool liesInPlane(Plane plane, Curve curve) {
            
            if (curve is Arc)
                return liesInPlane(plane, curve as Arc);
            if (curve is Ellipse)
                return liesInPlane(plane, curve as Ellipse);
            if (curve is HermiteSpline)
                return liesInPlane(plane, curve as HermiteSpline);
            if (curve is Line)
                return liesInPlane(plane, curve as Line);
            if (curve is NurbSpline)
                return liesInPlane(plane, curve as NurbSpline);

            throw new NotImplementedException();
        }


        public static bool liesInPlane(Plane plane, Line line) {

            // A line lies in the plane when its direction is perpendicular to the normal and one
            // point of it is in the plane.
            return isOrthogonal(plane.Normal, line.Direction) && liesInPlane(plane, line.Origin);
        }


        public static bool liesInPlane(Plane plane, Arc arc) {

            // An arc lies in the plane when its own normal is parallel or antiparallel to the
            // plane normal and its center is in the plane.
            return isParallel(plane.Normal, arc.Normal) && liesInPlane(plane, arc.Center);
        }

        public static bool liesInPlane(Plane plane, Ellipse ellipse) {

            return isParallel(plane.Normal, ellipse.Normal) && liesInPlane(plane, ellipse.Center);
        }

        public static bool liesInPlane(Plane plane, HermiteSpline spline) {

            throw new NotImplementedException();
        }

        public static bool liesInPlane(Plane plane, NurbSpline spline) {

            throw new NotImplementedException();
        }


        /// <summary>
        /// Returns the orthogonal projection of a point into a plane.
        /// </summary>
        public static XYZ orthoProjectIntoPlane(Plane plane, XYZ pt) {

            // Points already in the plane are returned unchanged, so the result is the same
            // instance, not a copy.
            if (liesInPlane(plane, pt))
                return pt;

            double d = distanceToPlane(plane, pt);
            // Moves the point back along the normal by its signed distance, e.g. d = 2 gives pt −
            // 2·n. This assumes a unit normal.
            XYZ proj = pt - plane.Normal*d;

            return proj;
        }

       

        /// <summary>
        /// Returns the orthogonal projection of a curve into a plane.
        /// </summary>
        public static IList<XYZ> orthoProjectIntoPlane(Plane plane, Curve curve) {

            if (plane == null || curve == null)
                throw new ArgumentNullException();

            List<XYZ> curveProj = new List<XYZ>();

            // Only lines are projected, as their two end points. Every other curve type throws.
            if (curve is Line) {
                curveProj.Add(orthoProjectIntoPlane(plane, curve.get_EndPoint(0)));
                curveProj.Add(orthoProjectIntoPlane(plane, curve.get_EndPoint(1)));
                return curveProj;
            }
            
            throw new NotImplementedException();
        }


        /// <summary>
        /// Returns whether two vectrors are parallel.
        /// </summary>
        public static bool isParallel(XYZ a, XYZ b) {

            double val = a.DotProduct(b);

            // |a·b| = 1 only holds for unit vectors, so both inputs must be normalized. Opposite
            // directions also count as parallel.
            return BrareRio.Utils.Math.isEqual(Math.Abs(val), 1);
        }


        /// <summary>
        /// Returns whether two vectrors are orthogonal.
        /// </summary>
        public static bool isOrthogonal(XYZ a, XYZ b) {

            double val = a.DotProduct(b);

            return BrareRio.Utils.Math.isEqual(val, 0);
        }
        
        /// <summary>
        /// Determines the intersection point of a plane and a line.
        /// Throws an exception if the line direction is orthogonal to the plane normal or if the 
        /// intersection point cannot be determined.
        /// </summary>
        public static XYZ intersect(Plane plane, XYZ pt, XYZ direction) {

            if (plane == null || pt == null || direction == null)
                throw new ArgumentNullException();

            // Line must not be parallel to plane.
            if (isOrthogonal(plane.Normal, direction))
                throw new InvalidOperationException("Direction of line must not be orthogonal to plane normal.");

            // distanceToPlane at the origin gives −n·o, the constant term of the plane equation
            // n·x − n·o = 0.
            double planeShift = distanceToPlane(plane, XYZ.Zero);
            // Solves n·(pt + λ·dir) − n·o = 0 for λ. The orthogonality check above keeps the
            // denominator nonzero.
            double lambda = -(plane.Normal.DotProduct(pt) + planeShift) / plane.Normal.DotProduct(direction);
            
            XYZ intersection = pt + lambda * direction;

            return intersection;
        }

        #endregion


        #region Polygon (planar) Geometry

        /// <summary>
        /// Determines the signed area of a planar polygon with respect to the given normal.
        /// </summary>
        public static double calculateSignedAreaOf3DPlanarPolygon(IList<XYZ> polygon, XYZ normal) {

            if (polygon == null)
                throw new ArgumentNullException();

            if (polygon.Count < 2)
                throw new ArgumentException("Polygon must have at least two points.");

            List<XYZ> p = new List<XYZ>(polygon);
            // The ring is closed by repeating the first point, so callers may pass open or already
            // closed rings.
            bool isClosed = p[0].IsAlmostEqualTo(p[p.Count - 1]);

            if (!isClosed) {
                // Add first point again to close polygon:
                p.Add(p[0]);
            }

            List<XYZ> vects = new List<XYZ>();
            for (int i = 0; i < p.Count - 1; i++) {

                XYZ v = p[i + 1] - p[i];

                // Zero-length segments, such as repeated points, are dropped so they add nothing
                // to the cross-product sum.
                if (!v.IsZeroLength())
                    vects.Add(v);

            }

            XYZ areaVect = new XYZ();
            XYZ pos = new XYZ();
            // Sums the cross products of each vertex, taken relative to the first, with its
            // outgoing edge. This gives twice the area vector, e.g. (0,0,2) for the unit square.
            for (int i = 0; i < vects.Count; i++) {

                areaVect += pos.CrossProduct(vects[i]);
                pos += vects[i];
            }

            // Half the projection onto the normal gives the signed area: positive when the
            // vertices run counter-clockwise about the normal.
            double area = normal.Normalize().DotProduct(areaVect) * 0.5;

            return area;
        }


        /// <summary>
        /// Returns the center of gravity of a planar polygon.
        /// </summary>
        public static XYZ calculateCenterOfGravityOfPolygon(IList<XYZ> polygon) {

            if (polygon == null)
                throw new ArgumentNullException();

            if (polygon.Count < 2)
                throw new ArgumentException("Polygon must have at least two points.");

            List<XYZ> p = new List<XYZ>(polygon);
            bool isClosed = p[0].IsAlmostEqualTo(p[p.Count - 1]);

            if (!isClosed) {
                // Add first point again to close polygon:
                p.Add(p[0]);
            }

            // The normal comes from the caller's original points, while the area uses the closed
            // copy.
            XYZ normal = calculateSurfaceNormal(polygon);

            double signedArea = calculateSignedAreaOf3DPlanarPolygon(p, normal);

            if (BrareRio.Utils.Math.isZero(signedArea))
                throw new ArgumentException("Polygon has a zero area.");

            // Rotate polygon s.t. its normal is (0,0,1):
            Transform t = Transform.Identity;
            // Rotates the polygon into the XY plane so the 2D shoelace centroid formula applies.
            // The rotation axis would be zero if the normal were parallel to Z, which is why that
            // case keeps the identity transform; a normal along -Z is turned over about X, so the
            // polygon runs counter-clockwise like its positive signed area.
            if (!isParallel(normal, XYZ.BasisZ))
                t = Transform.get_Rotation(XYZ.Zero, normal.CrossProduct(XYZ.BasisZ), normal.AngleTo(XYZ.BasisZ));
            else if (normal.Z < 0)
                t = Transform.get_Rotation(XYZ.Zero, XYZ.BasisX, Math.PI);

            List<XYZ> p2 = new List<XYZ>();
            foreach (XYZ pt in p) {
                XYZ pt2 = t.OfPoint(pt);
                p2.Add(pt2);
            }

            double cx = 0;
            double cy = 0;

            for (int i = 0; i < p2.Count - 1; i++) {

                double xi = p2[i].X;
                double yi = p2[i].Y;
                double xi1 = p2[i + 1].X;
                double yi1 = p2[i + 1].Y;

                // Shoelace centroid terms. Each sum is later divided by 6·A, where A is the signed
                // area, so A and the sums share the same orientation sign.
                cx += (xi + xi1) * (xi * yi1 - xi1 * yi);
                cy += (yi + yi1) * (xi * yi1 - xi1 * yi);
            }

            cx /= (6 * signedArea);
            cy /= (6 * signedArea);


            // Z is the rotated polygon's height, so the centre stays in the polygon's plane when
            // it is mapped back.
            XYZ c = new XYZ(cx, cy, p2[0].Z);
            c = t.Inverse.OfPoint(c);            

            return c;
        }


        /// <summary>
        /// Returns the outer edges of the given element by determine the hull of its solids.
        /// </summary>
        public static IList<Edge> determineOuterEdges(Document doc, Element element, GeometryElement geomElem) {

            if (doc == null || element == null)
                throw new ArgumentNullException();

            var edges = new List<Edge>();

            var faces = determineOuterFaces(doc, element, geomElem);
            foreach (var face in faces) {

                var loops = face.EdgeLoops;
                if (loops.Size <= 0) {
                    Debug.rvt_assert(false);
                    continue;
                }

                // A face with a single loop has no holes, so all of its edges are outer edges.
                if (loops.Size == 1) {
                    foreach (var item in loops[0]) {
                        edges.Add(item as Edge);
                    }
                    continue;
                }


                XYZ n;
                var planarFace = face as PlanarFace;
                // Only planar faces have a single normal for the area test. Other faces with holes
                // are skipped.
                if (planarFace != null) {
                    n = planarFace.Normal;
                }
                else {
                    Debug.rvt_assert(false);
                    continue;
                }                
               
                // Check each closed curve loop in this face:
                double maxArea = double.NegativeInfinity;
                EdgeArray outerEdge = null;
                foreach (EdgeArray edgeArray in loops) {

                    // Determine polygon
                    var poly = new List<XYZ>();
                    foreach (Edge edge in edgeArray) {
                        poly.AddRange(edge.Tessellate());
                    }

                    // For each planar face the loop enclosing the largest area is taken as the
                    // outer boundary; the others are holes.
                    double area = System.Math.Abs(calculateSignedAreaOf3DPlanarPolygon(poly, n));
                    if (area > maxArea) {
                        outerEdge = edgeArray;
                        maxArea = area;
                    }
                }

                foreach (var item in outerEdge) {
                    edges.Add(item as Edge);
                }
            }
            return edges;
        }


        public static IList<Face> determineOuterFaces(Document doc, Element element, GeometryElement geomElem) {

            if (doc == null || element == null)
                throw new ArgumentNullException();


            // Split geometry into faces & edges:
            FaceCollector fc = new FaceCollector();
            // Symbol geometry is converted to instance coordinates so the faces line up with the
            // element's bounding box in the view.
            fc.setConvertFromSymbolToInstanceCoordinates(true);
            IList<GeometryObject> geomObjs = fc.collectGeometryObjects(geomElem);


            // Find 3D view:
            View3D view = BrareRio.Utils.ViewHelper.getFirst3DView(doc);
            if(view == null)
                throw new Exception("Failed to determine 3d view.");

            // Define planes:
            List<Plane> planes = new List<Plane>();

            // The six planes of the element's bounding box in the 3D view are used to find faces
            // on the element's outer hull.
            BoundingBoxXYZ bbox = element.get_BoundingBox(view);

            planes.Add(new Plane(XYZ.BasisX, bbox.Min));
            planes.Add(new Plane(XYZ.BasisY, bbox.Min));
            planes.Add(new Plane(XYZ.BasisZ, bbox.Min));

            planes.Add(new Plane(XYZ.BasisX, bbox.Max));
            planes.Add(new Plane(XYZ.BasisY, bbox.Max));
            planes.Add(new Plane(XYZ.BasisZ, bbox.Max));

            Debug.rvt_assert(planes.Count == 6);


            List<Face> outerFaces = new List<Face>();
            foreach (GeometryObject geomObj in geomObjs) {

                var face = geomObj as Autodesk.Revit.DB.Face;
                Debug.rvt_assert(face != null);

                if (face == null)
                    continue;

                foreach (var plane in planes) {

                    // Check whether normal of face is "near" the normal of the plane.
                    // If it is, we could have found a bb-face parallel to the face. 
                    // Check whether a 'ray' (orthogonal to the bb-face) passing through the center of the face 
                    // intersects the face.

                    if(isNearestIntersectedFace(doc, view, element, plane, face)) {
                        outerFaces.Add(face);
                        // A face is added once, at the first bounding plane that accepts it, so it
                        // never appears twice.
                        break;
                    }
                }
            }            

            return outerFaces;
        }

        private static bool isNearestIntersectedFace(Document doc, View3D view, Element element, Plane boundingPlane, Face face) {

            if (face.Reference == null)
                return false;

            var planarFace = face as PlanarFace;
            if (planarFace == null) {
                Debug.rvt_assert(false);
                return false;
            }

            // A bounding plane whose normal is perpendicular to the face normal can't be reached
            // by a ray along that normal.
            if (isOrthogonal(boundingPlane.Normal, planarFace.Normal))
                return false;


            // Determine center of face:
            XYZ centerOfFace = null;
            try {

                var uvBBox = face.GetBoundingBox();

                // The center of the face's UV box is taken as the sample point. On faces with
                // holes this point may lie outside the face.
                UV centerPt = new UV(uvBBox.Min.U + System.Math.Abs(uvBBox.Max.U - uvBBox.Min.U) * 0.5, 
                                     uvBBox.Min.V + System.Math.Abs(uvBBox.Max.V - uvBBox.Min.V) * 0.5);
                centerOfFace = face.Evaluate(centerPt);

            } catch (Exception ex) {
                
                Debug.rvt_assert(false);
                Application.instance().logError("Failed to determine center of face.", ex);
                // If evaluating the face fails, the face origin is used as the sample point
                // instead.
                centerOfFace = planarFace.Origin;
            }


            // A face sample point lying on the bounding plane already touches the hull.
            if (liesInPlane(boundingPlane, centerOfFace))
                return true;


            // Determine intersection of ray with plane:
            XYZ pt = intersect(boundingPlane, centerOfFace, planarFace.Normal);
            // Casts from the bounding plane back toward the face, so the first hit on this element
            // is its outermost face in that direction.
            XYZ intersectDir = (centerOfFace - pt).Normalize();

            Debug.rvt_assert(!intersectDir.IsZeroLength());

            var refContexts = doc.FindReferencesWithContextByDirection(pt, intersectDir, view);

            List<ReferenceWithContext> faceRefContexts = new List<ReferenceWithContext>();

            foreach (var refContext in refContexts) {

                // Only surface references of this same element count. Hits on other elements are
                // ignored.
                if (refContext.GetReference().ElementReferenceType != ElementReferenceType.REFERENCE_TYPE_SURFACE)
                    continue;

                if (refContext.GetReference().ElementId != element.Id)
                    continue;

                try {

                    var rFace = element.GetGeometryObjectFromReference(refContext.GetReference()) as Face;
                    if (rFace == null)
                        continue;

                } catch {

                    // Fails for solids like footings with 4 sloped faces:
                    continue;
                }


                faceRefContexts.Add(refContext);
            }


            // Determine nearest referenced faces:
            double minDist = double.PositiveInfinity;
            List<Reference> nearestRefs = new List<Reference>();
            foreach (var refContext in faceRefContexts) {

                var dist = System.Math.Abs(refContext.Proximity);
                // Collects every reference tied for the smallest proximity, within tolerance, so
                // coincident faces all qualify.
                if (BrareRio.Utils.Math.isLess(dist, minDist)) {
                    minDist = dist;
                    nearestRefs.Clear();
                    nearestRefs.Add(refContext.GetReference());
                }
                else if (BrareRio.Utils.Math.isEqual(dist, minDist)) {
                    nearestRefs.Add(refContext.GetReference());
                }
            }

            // References are compared by their stable string form, because two Reference objects
            // for the same face need not be equal.
            string stableReference = planarFace.Reference.ConvertToStableRepresentation(doc);

            foreach (var nearestRef in nearestRefs) {
                if (nearestRef.ConvertToStableRepresentation(doc) == stableReference)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Determines the surface normal of a planar polygon. The elements of points are sorted in cw or ccw order (righthand rule).
        /// </summary>
        public static XYZ calculateSurfaceNormal(IList<XYZ> points) {

            int cnt = points.Count;
            // At least three points are needed. The sum wraps from the last point back to the
            // first, so the ring must be open.
            Debug.rvt_assert(cnt > 2);
            if(cnt <= 2)
                throw new ArgumentException("Polygon must have at least three points");

            double nx = 0.0d;
            double ny = 0.0d;
            double nz = 0.0d;

            for (int i = 0; i < cnt; i++) {
                XYZ v_i = points[i];
                XYZ v_ip = points[(i + 1) % cnt];

                // Newell's method: the sums give a normal that stays valid for slightly non-planar
                // or concave rings and follows the right-hand rule of the point order.
                nx += (v_i.Y - v_ip.Y) * (v_i.Z + v_ip.Z);
                ny += (v_i.Z - v_ip.Z) * (v_i.X + v_ip.X);
                nz += (v_i.X - v_ip.X) * (v_i.Y + v_ip.Y);
            }

            return new XYZ(nx, ny, nz).Normalize();
        }


        /// <summary>
        /// Determines the loop with the largest area of a set of closed loops.
        /// Returns null if no loop was found.
        /// </summary>
        public static CurveArray determineLargestAreaLoop(CurveArrArray loops) {

            if (loops == null)
                throw new ArgumentNullException();

            if (loops.IsEmpty)
                throw new ArgumentException();

            // A single loop is returned without its area being computed.
            if (loops.Size == 1)
                return loops[0];


            double maxArea = double.NegativeInfinity;
            CurveArray outerLoop = null;

            // Check each closed curve loop in this face:
            foreach (CurveArray loop in loops) {

                // Determine polygon
                List<XYZ> poly = new List<XYZ>();
                foreach (Curve curve in loop) {

                    if (!curve.IsBound) {
                        throw new InvalidOperationException("Unbound curve found.");
                    }

                    var pts = curve.Tessellate();
                    // The last tessellation point of each curve is skipped, because it repeats the
                    // first point of the next curve. This keeps the ring open for
                    // calculateSurfaceNormal.
                    for (int i = 0; i < pts.Count - 1; i++) {
                        poly.Add(pts[i]);
                    }
                }

                // Determine surface normal.
                XYZ n = calculateSurfaceNormal(poly);

                // Area:
                double area = System.Math.Abs(calculateSignedAreaOf3DPlanarPolygon(poly, n));
                // Absolute area is compared, so the winding of each loop does not matter.
                if (area > maxArea) {
                    outerLoop = loop;
                    maxArea = area;
                }
            }

            Debug.rvt_assert(outerLoop != null);

            return outerLoop;
        }

        #endregion

    }
}
