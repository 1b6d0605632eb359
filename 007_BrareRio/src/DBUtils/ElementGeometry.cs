using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using GeometryObject = Autodesk.Revit.DB.GeometryObject;
using Point = Autodesk.Revit.DB.Point;
using Math = BrareRio.Utils.Math;


using System.Diagnostics;

using BrareRio.DBUtils;
using BrareRio.Utils;

namespace BrareRio.DBUtils
{
	#region  Element-based geometry

	/// <summary>
	/// Represents element geometry and various properties related to it.
	/// </summary>
	public abstract class ElementGeometry
	{
		#region Class implementation

		/// <summary>
		/// Creates the geometry representation of element
		/// using different properties and methods of <see cref="Autodesk.Revit.DB.Element"/>.
		/// </summary>
		/// <param name="elem">Element from which geometry is created.</param>
		/// <returns>Element geometry. Null, if geometry cannot be created from Element.</returns>
		/// <seealso cref="Autodesk.Revit.DB.Element"/>
		public static ElementGeometry createGeometry(Element elem)
		{
			// Any exception from the element queries is swallowed and reported as null, the same
			// result as an element with no usable geometry.
			try
			{
				// The checks run in a fixed priority: beam-system profile, then analytical model,
				// then location, then raw geometry, so an element that qualifies for several
				// always gets the earliest kind.
				if (elem is BeamSystem)
				{
					BeamSystem beamSystem = elem as BeamSystem;
					return new ProfileBasedGeometry(beamSystem.Profile);
				}

				// An analytical model is used only when it has at least one active curve; a model
				// with zero active curves falls through to the location check.
				if (elem.GetAnalyticalModel() != null
					&& elem.GetAnalyticalModel().GetCurves(AnalyticalCurveType.ActiveCurves).Count > 0)
				{
					return new AnalyticalModelBasedGeometry(elem.GetAnalyticalModel());
				}

				// A bare Location base object carries no point or curve, so only derived location
				// types such as LocationCurve or LocationPoint are accepted here.
				if (elem.Location != null && elem.Location.GetType() != typeof(Location))
				{
					return new LocationBasedGeometry(elem.Location);
				}

				/// Last, try to get geometry directly from Element.
				Options options = new Options();
				// References are requested here, unlike the volume methods, which turn them off.
				options.ComputeReferences = true;
				GeometryElement geometry = elem.get_Geometry(options);
				if (geometry != null)
				{
					return new GeometryElementBasedGeometry(geometry);
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Determines the transformation between <see cref="Autodesk.Revit.DB.FamilySymbol"/> and its <see cref="Autodesk.Revit.DB.FamilyInstance"/>.
		/// </summary>
		/// <param name="geometryElement">Geometry element.</param>
		/// <returns>Transformation between FamilySymbol and FamilyInstance.</returns>
		/// <exception cref="ArgumentNullException">geometryElement is null.</exception>
		/// <seealso cref="Autodesk.Revit.DB.GeometryElement"/>
		/// <seealso cref="Autodesk.Revit.DB.FamilySymbol"/>
		/// <seealso cref="Autodesk.Revit.DB.FamilyInstance"/>
		static public Transform getSymbolToInstanceTransformation(GeometryElement geometryElement)
		{
			if (geometryElement == null)
				throw new ArgumentNullException();

			// The first GeometryInstance found decides the transform; any later instances in the
			// same element are ignored.
			foreach (GeometryObject geometryObject in geometryElement.Objects)
			{
				GeometryInstance geometryInstance = geometryObject as GeometryInstance;
				if (geometryInstance != null)
				{
					return geometryInstance.Transform;
				}
			}

			/// Input could be a FamilyInstance without any associated geometry. Use identity transformation.
			return Transform.Identity;
		}

		/// <summary>
		/// Calculates element volume (integrated over all elements Solids).
		/// </summary>
		/// <param name="elem">The element to calculate volume of.</param>
		/// <returns>The element volume.</returns>
		/// <exception cref="ArgumentNullException">elem is null.</exception>
		static public double calculateElementVolume(Element elem)
		{
			if (elem == null)
				throw new ArgumentNullException();

			// An element with no solids yields a volume of 0.
			double volume = 0;
			Options options = new Options();
			options.ComputeReferences = false;
			// Fine detail level is requested so the solids summed below are the most detailed the
			// element provides.
			options.DetailLevel = DetailLevels.Fine;

			SolidCollector solidCollector = new SolidCollector();
			// The collector is expected to return only Solid objects, since each item is cast to
			// Solid without a check.
			IList<GeometryObject> solids = solidCollector.collectGeometryObjects(elem.get_Geometry(options));
			foreach (GeometryObject geom in solids)
			{
				Solid solid = (Solid)geom;
				volume += solid.Volume;
			}

			return volume;
		}

		/// <summary>
		/// Calculates the original volume of family instance (volume of associated family, integrated over all its elements Solids).
		/// </summary>
		/// <param name="elem">The family instance to calculate volume of.</param>
		/// <returns>The element volume.</returns>
		/// <exception cref="ArgumentNullException">The elem is null.</exception>
		static public double calculateOriginalElementVolume(FamilyInstance elem)
		{
			if (elem == null)
				throw new ArgumentNullException();

			double volume = 0;
			Options options = new Options();
			options.ComputeReferences = false;
			options.DetailLevel = DetailLevels.Fine;

			SolidCollector solidCollector = new SolidCollector();
			// Original geometry is taken in the family's own coordinates, so this volume excludes
			// changes made to the instance in the project, such as cuts or joins.
			IList<GeometryObject> solids = solidCollector.collectGeometryObjects(elem.GetOriginalGeometry(options));
			foreach (GeometryObject geom in solids)
			{
				Solid solid = (Solid)geom;
				volume += solid.Volume;
			}

			return volume;
		}

		/// <summary>
		/// Compares two element geometries.
		/// </summary>
		/// <param name="other">The element geometry to compare to.</param>
		/// <returns>True if this element geometry and other are geometrically equal.</returns>
		public bool isGeometricallyEqual(ElementGeometry other)
		{
			// Geometries of different concrete kinds, for example location-based against
			// profile-based, are never equal, so subEquals only ever sees its own kind.
			if (this.GetType() != other.GetType())
				return false;

			return subEquals(other);
		}

		/// <summary>
		/// Simple geometry based only on element location.
		/// </summary>
		private sealed class LocationBasedGeometry : ElementGeometry
		{
			#region Class implementation

			private Location m_location;

			private Curve m_curve;
			private XYZ m_point;

			public LocationBasedGeometry(Location location)
			{
				// The Location is kept as well as the extracted curve or point, because subEquals
				// reads the other side's Location directly.
				m_location = location;
				LocationCurve locCurve = m_location as LocationCurve;
				LocationPoint locPoint = m_location as LocationPoint;
				if (locCurve != null)
				{
					m_curve = locCurve.Curve;
				}
				else if (locPoint != null)
				{
					m_point = locPoint.Point;
				}
			}

			protected override bool subEquals(ElementGeometry other)
			{
				LocationBasedGeometry otherLocation = other as LocationBasedGeometry;
				// A point-based or curve-based geometry compared with one of the other location
				// kind returns false rather than throwing.
				if (m_location == null || otherLocation == null)
					return false;

				if (m_curve != null)
				{
					LocationCurve otherLocationCurve = otherLocation.m_location as LocationCurve;
					if (otherLocationCurve != null)
					{
						GeometryPrimitiv pr1 = GeometryPrimitiv.createPrimitiv(m_curve);
						GeometryPrimitiv pr2 = GeometryPrimitiv.createPrimitiv(otherLocationCurve.Curve);
						return pr1.isGeometricallyEqual(pr2);
					}
				}
				else if (m_point != null)
				{
					LocationPoint otherLocationPoint = otherLocation.m_location as LocationPoint;
					if (otherLocationPoint != null)
					{
						GeometryPrimitiv pr1 = GeometryPrimitiv.createPrimitiv(m_point);
						GeometryPrimitiv pr2 = GeometryPrimitiv.createPrimitiv(otherLocationPoint.Point);
						return pr1.isGeometricallyEqual(pr2);
					}
				}
				return false;
			}

			public override double distanceToPlane(Plane plane)
			{
				if (m_point != null)
					return GeometryHelper.distanceToPlane(plane, m_point);
				if (m_curve != null)
					return GeometryHelper.distanceToPlane(plane, m_curve.Evaluate(.5, true));

				// A location that is neither curve nor point falls back to the base distance of 0.
				return base.distanceToPlane(plane);
			}

			#endregion
		}

		/// <summary>
		/// Geometry defined by Element analytical model.
		/// </summary>
		private sealed class AnalyticalModelBasedGeometry : ElementGeometry
		{
			#region Class implementation

			public AnalyticalModel m_model;
			public AnalyticalModelBasedGeometry(AnalyticalModel model)
			{
				if (model == null)
					throw new ArgumentNullException();

				m_model = model;
			}

			protected override bool subEquals(ElementGeometry other)
			{
				AnalyticalModelBasedGeometry otherAnalyticalModelBased = other as AnalyticalModelBasedGeometry;
				if (m_model == null || otherAnalyticalModelBased == null)
					return false;

				AnalyticalModel otherModel = otherAnalyticalModelBased.m_model;
				// Curves are compared pairwise by index, so the same curves in a different order
				// count as different.
				IList<Curve> curves1 = m_model.GetCurves(AnalyticalCurveType.ActiveCurves);
				IList<Curve> curves2 = otherModel.GetCurves(AnalyticalCurveType.ActiveCurves);
				if (curves1.Count != curves2.Count)
					return false;

				// Both lists have equal count here, so indexing curves2 with i stays in range.
				for (int i = 0; i < curves1.Count; ++i)
				{
					Curve curve1 = curves1[i];
					Curve curve2 = curves2[i];

					GeometryPrimitiv pr1 = GeometryPrimitiv.createPrimitiv(curve1);
					GeometryPrimitiv pr2 = GeometryPrimitiv.createPrimitiv(curve2);
					if (!pr1.isGeometricallyEqual(pr2))
					{
						return false;
					}
				}

				return true;
			}

			public override double distanceToPlane(Plane plane)
			{
				// A single-point model is measured at its point and a single-curve model at the
				// curve midpoint; anything else is treated as a surface.
				if (m_model.IsSinglePoint())
					return GeometryHelper.distanceToPlane(plane, m_model.GetPoint());
				if (m_model.IsSingleCurve())
					return GeometryHelper.distanceToPlane(plane, m_model.GetCurve().Evaluate(.5, true));
				/// We have to get face here.
				Options opts = new Options();
				opts.ComputeReferences = false;
				opts.DetailLevel = DetailLevels.Fine;

				// The analytical model is read as an Element to get its face geometry; a null
				// result is an error, not a zero distance.
				GeometryElement geometry = ((Element)m_model).get_Geometry(opts);
				if (geometry == null)
					throw new InvalidOperationException();

				FaceCollector collector = new FaceCollector();
				IList<GeometryObject> faces = collector.collectGeometryObjects(geometry);
				Debug.rvt_assert(faces.Count == 1);
				// Zero faces throws; with more than one face only the first is measured.
				if (faces.Count <= 0)
					throw new InvalidOperationException();

				Face face = (Face)faces[0];
				/// Face is not necessarily a plane!
				/// Take a point out of it.
				XYZ pt = face.Evaluate(face.GetBoundingBox().Min);
				return GeometryHelper.distanceToPlane(plane, pt);
			}

			#endregion
		}

		/// <summary>
		/// Geometry defined directly by Element Geometry.
		/// </summary>
		private sealed class GeometryElementBasedGeometry : ElementGeometry
		{
			#region Class implementation

			public GeometryElement m_geometryElement;

			public GeometryElementBasedGeometry(GeometryElement geometry)
			{
				if (geometry == null)
					throw new ArgumentNullException();

				m_geometryElement = geometry;
			}

			protected override bool subEquals(ElementGeometry other)
			{
				GeometryElementBasedGeometry otherGeomBased = other as GeometryElementBasedGeometry;
				if (m_geometryElement == null || otherGeomBased == null)
					return false;

				GeometryElement otherGeometry = otherGeomBased.m_geometryElement;
				var objects1 = m_geometryElement.Objects;
				var objects2 = otherGeometry.Objects;
				// Objects are matched by position, so both geometries must list their objects in
				// the same order.
				if (objects1.Size != objects2.Size)
					return false;

				bool isEqual = true;
				for (int i = 0; i != objects1.Size; ++i)
				{
					GeometryObject obj1 = objects1[i];
					GeometryObject obj2 = objects2[i];

					// A type mismatch at any index ends the comparison at once.
					if (obj1.GetType() != obj2.GetType())
						return false;

					GeometryElement asGeometryObj1 = obj1 as GeometryElement;
					GeometryElement asGeometryObj2 = obj2 as GeometryElement;
					if (asGeometryObj1 != null && asGeometryObj2 != null)
					{
						// Nested geometry elements are compared recursively by wrapping each side
						// in its own geometry object.
						GeometryElementBasedGeometry geom1 = new GeometryElementBasedGeometry(asGeometryObj1);
						GeometryElementBasedGeometry geom2 = new GeometryElementBasedGeometry(asGeometryObj2);
						isEqual = isEqual && geom1.isGeometricallyEqual(geom2);
						continue;
					}

					/// We should never encounter real GeometryInstance here.
					/// Revit stores geometry of element as transformed into scene coordinates.
					GeometryInstance asGeomInstance1 = obj1 as GeometryInstance;
					GeometryInstance asGeomInstance2 = obj2 as GeometryInstance;
					// When both sides hold a GeometryInstance the elements are reported unequal
					// rather than compared.
					if (asGeomInstance1 != null && asGeomInstance2 != null)
						return false;

					GeometryPrimitiv prim1 = GeometryPrimitiv.createPrimitiv(obj1);
					GeometryPrimitiv prim2 = GeometryPrimitiv.createPrimitiv(obj2);
					isEqual = isEqual && prim1.isGeometricallyEqual(prim2);
				}

				return isEqual;
			}

			public override double distanceToPlane(Plane plane)
			{
				FaceCollector collector = new FaceCollector();
				IList<GeometryObject> faces = collector.collectGeometryObjects(m_geometryElement);
				// Raw geometry with no faces, for example only curves, cannot be measured and
				// throws.
				if (faces.Count <= 0)
					throw new InvalidOperationException();

				Face firstFace = (Face)faces[0];
				// As for analytical faces, the point measured is the face evaluated at its UV
				// bounding box Min.
				XYZ pt = firstFace.Evaluate(firstFace.GetBoundingBox().Min);
				return GeometryHelper.distanceToPlane(plane, pt);
			}

			#endregion
		}

		/// <summary>
		/// Geometry based on beam system profile.
		/// </summary>
		private sealed class ProfileBasedGeometry : ElementGeometry
		{
			#region Class implementation

			public CurveArray m_profile;
			public ProfileBasedGeometry(CurveArray profile)
			{
				if (profile == null)
					throw new ArgumentNullException();

				m_profile = profile;
			}

			protected override bool subEquals(ElementGeometry other)
			{
				ProfileBasedGeometry otherProfileBased = other as ProfileBasedGeometry;
				if (otherProfileBased == null)
					return false;

				// Profiles must hold the same number of curves, compared in the same order.
				if (m_profile.Size != otherProfileBased.m_profile.Size)
					return false;

				for (int i = 0; i != m_profile.Size; ++i)
				{
					Curve curve1 = m_profile[i];
					Curve curve2 = otherProfileBased.m_profile[i];

					GeometryPrimitiv pr1 = GeometryPrimitiv.createPrimitiv(curve1);
					GeometryPrimitiv pr2 = GeometryPrimitiv.createPrimitiv(curve2);
					if (!pr1.isGeometricallyEqual(pr2))
						return false;
				}

				return true;
			}

			public override double distanceToPlane(Plane plane)
			{
				// An empty profile has no point to measure from and throws.
				if (m_profile.IsEmpty)
					throw new InvalidOperationException();

				// The start point of the first profile curve stands for the whole beam system.
				return GeometryHelper.distanceToPlane(plane, m_profile[0].get_EndPoint(0));
			}

			#endregion
		}

		/// <summary>
		/// Utility class to wrap up the comparison of arbitrary geometry primitives.
		/// </summary>
		public abstract class GeometryPrimitiv
		{
			#region Class implementation

			protected GeometryPrimitiv()
			{ }

			protected abstract bool subEquals(GeometryPrimitiv other);

			/// <summary>
			/// Create geometry primitive from <see cref="Autodesk.Revit.DB.GeometryObject"/>.
			/// </summary>
			/// <param name="obj">Geometry object.</param>
			/// <returns>The geometry primitive of given type.</returns>
			/// <exception cref="ArgumentNullException">obj is null.</exception>
			/// <exception cref="ArgumentException">obj is not one of hadled GeometryObjects.</exception>
			/// <seealso cref="Autodesk.Revit.DB.GeometryObject"/>
			public static GeometryPrimitiv createPrimitiv(GeometryObject obj)
			{
				// Subclasses are tried in a fixed order; any type not listed, including a
				// GeometryElement or GeometryInstance, raises ArgumentException.
				if (obj == null)
					throw new ArgumentNullException();

				Curve asCurve = obj as Curve;
				if (asCurve != null)
					return new CurvePrimitiv(asCurve);

				Edge asEdge = obj as Edge;
				if (asEdge != null)
					return new EdgePrimitiv(asEdge);

				Face asFace = obj as Face;
				if (asFace != null)
					return new FacePrimitiv(asFace);

				Point asPoint = obj as Point;
				if (asPoint != null)
					return new PointPrimitiv(asPoint);

				Solid asSolid = obj as Solid;
				if (asSolid != null)
					return new SolidPrimitiv(asSolid);

				throw new ArgumentException("Unhandled GeometryObject");
			}

			/// <summary>
			/// Create geometry primitive from <see cref="Autodesk.Revit.DB.XYZ"/>.
			/// </summary>
			/// <param name="point">The point to create geometry primitive of.</param>
			/// <returns>The geometry primitive of given type.</returns>
			/// <seealso cref="Autodesk.Revit.DB.XYZ"/>
			public static GeometryPrimitiv createPrimitiv(XYZ point)
			{
				return new XYZPrimitiv(point);
			}

			/// <summary>
			/// Compares two geometry primitives.
			/// </summary>
			/// <param name="other">The geometry primitive to compare to.</param>
			/// <returns>True if this geometry primitive and other are geometrically equal.</returns>
			public bool isGeometricallyEqual(GeometryPrimitiv other)
			{
				// Primitives of different kinds are never equal, so each subEquals can assume the
				// other side is its own kind.
				if (this.GetType() != other.GetType())
					return false;

				return subEquals(other);
			}

			/// <summary>
			/// Returns the angle between two given vectors.
			/// </summary>
			/// <param name="vector">The second vecotr to calculate angle to.</param>
			/// <returns>The angle between two given vectors.</returns>
			public virtual double angleTo(XYZ vector)
			{
				throw new NotImplementedException();
			}

			/// <summary>
			/// Geometry primitive representing <see cref="Autodesk.Revit.DB.Curve"/>.
			/// </summary>
			private sealed class CurvePrimitiv : GeometryPrimitiv
			{
				private Curve m_curve;
				public CurvePrimitiv(Curve curve)
				{
					m_curve = curve;
				}

				protected override bool subEquals(GeometryPrimitiv other)
				{
					CurvePrimitiv asCurve = other as CurvePrimitiv;
					if (m_curve == null || asCurve == null || asCurve.m_curve == null)
						return false;

					// Curves are equal when their lengths match within the tolerance of
					// Math.isEqual, so two lines of length 10 in different places or directions
					// count as equal.
					return Math.isEqual(m_curve.Length, asCurve.m_curve.Length);
				}

				public override double angleTo(XYZ vector)
				{
					Line asLine = m_curve as Line;
					if (asLine != null)
						return asLine.Direction.AngleTo(vector);

					throw new NotImplementedException();
				}
			}

			/// <summary>
			/// Geometry primitive representing <see cref="Autodesk.Revit.DB.Edge"/>.
			/// </summary>
			private sealed class EdgePrimitiv : GeometryPrimitiv
			{
				private Edge m_edge;
				public EdgePrimitiv(Edge edge)
				{
					m_edge = edge;
				}

				protected override bool subEquals(GeometryPrimitiv other)
				{
					EdgePrimitiv asEdge = other as EdgePrimitiv;
					if (m_edge == null || asEdge == null || asEdge.m_edge == null)
						return false;

					// Edges are compared by converting each to a curve, so the curve rule applies:
					// only lengths are checked.
					GeometryPrimitiv thisCurve = GeometryPrimitiv.createPrimitiv(m_edge.AsCurve());
					GeometryPrimitiv otherCurve = GeometryPrimitiv.createPrimitiv(asEdge.m_edge.AsCurve());
					return thisCurve.isGeometricallyEqual(otherCurve);
				}

				public override double angleTo(XYZ vector)
				{
					GeometryPrimitiv curvePrimitiv = GeometryPrimitiv.createPrimitiv(m_edge.AsCurve());
					// The angle is that of the edge's curve, so only edges that are straight lines
					// give a result.
					return curvePrimitiv.angleTo(vector);
				}
			}

			/// <summary>
			/// Geometry primitive representing <see cref="Autodesk.Revit.DB.Face"/>.
			/// </summary>
			private sealed class FacePrimitiv : GeometryPrimitiv
			{
				private Face m_face;
				public FacePrimitiv(Face face)
				{
					m_face = face;
				}

				protected override bool subEquals(GeometryPrimitiv other)
				{
					FacePrimitiv asFace = other as FacePrimitiv;
					if (m_face == null || asFace == null || asFace.m_face == null)
						return false;

					EdgeArrayArray thisBoundary = m_face.EdgeLoops;
					EdgeArrayArray otherBoundary = asFace.m_face.EdgeLoops;
					if (thisBoundary.Size != otherBoundary.Size)
						return false;

					// Loops are matched by index and their edges by index, so loops or edges
					// listed in another order fail the comparison.
					for (int loopIndex = 0; loopIndex < thisBoundary.Size; ++loopIndex)
					{
						EdgeArray thisEdges = thisBoundary[loopIndex];
						EdgeArray otherEdges = otherBoundary[loopIndex];

						if (thisEdges.Size != otherEdges.Size)
							return false;

						for (int edgeIndex = 0; edgeIndex < thisEdges.Size; ++edgeIndex)
						{
							Edge thisEdge = thisEdges[edgeIndex];
							Edge otherEdge = otherEdges[edgeIndex];

							GeometryPrimitiv thisCurve = GeometryPrimitiv.createPrimitiv(thisEdge.AsCurve());
							GeometryPrimitiv otherCurve = GeometryPrimitiv.createPrimitiv(otherEdge.AsCurve());
							if (!thisCurve.isGeometricallyEqual(otherCurve))
								return false;
						}
					}

					/// Surfaces are not compared.
					return false;
				}
			}

			/// <summary>
			/// Geometry primitive representing <see cref="Autodesk.Revit.DB.Solid"/>.
			/// </summary>
			private sealed class SolidPrimitiv : GeometryPrimitiv
			{
				private Solid m_solid;
				public SolidPrimitiv(Solid solid)
				{
					m_solid = solid;
				}

				protected override bool subEquals(GeometryPrimitiv other)
				{
					SolidPrimitiv asSolid = other as SolidPrimitiv;
					if (m_solid == null || asSolid == null || asSolid.m_solid == null)
						return false;

					/// Testing number of edges and faces seems to be inefficient.
					/// Solid can be of same form but defined by different number of entities.
					/// We should instead use Solid.IsSame() or Solid.IsEqual() methods, but these functions deliver
					/// unsufficient results, even for Solids of the same Element!
					EdgeArray thisEdges = m_solid.Edges;
					// Edge and face counts must match before any pairwise comparison is made.
					EdgeArray otherEdges = asSolid.m_solid.Edges;
					if (thisEdges.Size != otherEdges.Size)
						return false;

					FaceArray thisFaces = m_solid.Faces;
					FaceArray otherFaces = asSolid.m_solid.Faces;
					if (thisFaces.Size != otherFaces.Size)
						return false;

					for (int edgeIndex = 0; edgeIndex < thisEdges.Size; ++edgeIndex)
					{
						// Edges are compared by position in each solid's edge list.
						GeometryPrimitiv thisEdge = GeometryPrimitiv.createPrimitiv(thisEdges[edgeIndex]);
						GeometryPrimitiv otherEdge = GeometryPrimitiv.createPrimitiv(otherEdges[edgeIndex]);

						if (!thisEdge.isGeometricallyEqual(otherEdge))
							return false;
					}

					for (int faceIndex = 0; faceIndex < thisEdges.Size; ++faceIndex)
					{
						GeometryPrimitiv thisFace = GeometryPrimitiv.createPrimitiv(thisFaces[faceIndex]);
						GeometryPrimitiv otherFace = GeometryPrimitiv.createPrimitiv(otherFaces[faceIndex]);

						if (!thisFace.isGeometricallyEqual(otherFace))
							return false;
					}

					return true;
				}
			}

			/// <summary>
			/// Geometry primitive representing <see cref="Autodesk.Revit.DB.Point"/>.
			/// </summary>
			private sealed class PointPrimitiv : GeometryPrimitiv
			{
				private Point m_point;
				public PointPrimitiv(Point point)
				{
					m_point = point;
				}

				protected override bool subEquals(GeometryPrimitiv other)
				{
					PointPrimitiv asPoint = other as PointPrimitiv;
					if (m_point == null || asPoint == null || asPoint.m_point == null)
						return false;

					/// Well, we do not have Point::IsEqualTo(...) here...
					return false;
				}
			}

			/// <summary>
			/// Geometry primitive representing <see cref="Autodesk.Revit.DB.XYZ"/>.
			/// </summary>
			private sealed class XYZPrimitiv : GeometryPrimitiv
			{
				private XYZ m_point;
				public XYZPrimitiv(XYZ point)
				{
					m_point = point;
				}

				protected override bool subEquals(GeometryPrimitiv other)
				{
					XYZPrimitiv asPoint = other as XYZPrimitiv;
					if (m_point == null || asPoint == null || asPoint.m_point == null)
						return false;

					// Points are equal when each coordinate matches within the tolerance of
					// Math.isEqual, checked per axis.
					return Math.isEqual(m_point.X, asPoint.m_point.X)
						&& Math.isEqual(m_point.Y, asPoint.m_point.Y)
						&& Math.isEqual(m_point.Z, asPoint.m_point.Z);
				}
			}

			#endregion
		}


		protected ElementGeometry()
		{ }

		protected abstract bool subEquals(ElementGeometry other);

		/// <summary>
		/// Return the number indicating how far the geometry is from the plane.
		/// </summary>
		/// <param name="plane">The plane to calculate distance to.</param>
		public virtual double distanceToPlane(Plane plane)
		{
			// The base implementation reports every geometry as lying on the plane; subclasses
			// override this with a measured distance.
			return 0.0;
		}

		#endregion
	}

	#endregion
}
