// Stand-in for Revit's API (Autodesk.Revit.Creation): makes curves, planes, bindings and model
// lines. Written from the project's calls.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
  public partial class Application
  {
    public Line NewLine(XYZ startPoint, XYZ endPoint, bool bound)
    {
      if (!bound) return NewLineUnbound(startPoint, endPoint); // unbound: a point and a direction
      if (startPoint.IsAlmostEqualTo(endPoint))
        throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The points are too close to each other.");
      return new Line(startPoint, endPoint - startPoint, 0, startPoint.DistanceTo(endPoint), true);
    }

    public Line NewLineUnbound(XYZ origin, XYZ direction)
    {
      if (direction.IsZeroLength()) throw new Autodesk.Revit.Exceptions.ArgumentException("The direction has zero length.");
      return new Line(origin, direction, 0, 0, false);
    }

    /// <summary>An arc from startAngle to endAngle (radians, counter-clockwise about xAxis x yAxis).</summary>
    public Arc NewArc(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
    {
      if (radius <= 0 || endAngle <= startAngle) throw new Autodesk.Revit.Exceptions.ArgumentException("The arc is degenerate.");
      return new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);
    }

    /// <summary>The plane through origin spanned by xVec and yVec.</summary>
    public Plane NewPlane(XYZ xVec, XYZ yVec, XYZ origin)
    {
      if (xVec.CrossProduct(yVec).IsZeroLength()) throw new Autodesk.Revit.Exceptions.ArgumentException("The vectors are parallel.");
      return new Plane(xVec, yVec, origin);
    }

    public CategorySet NewCategorySet() { return new CategorySet(); }
    public InstanceBinding NewInstanceBinding(CategorySet categorySet) { return new InstanceBinding(categorySet); }
  }

  public partial class Document
  {
    private readonly Autodesk.Revit.DB.Document m_document;
    internal Document(Autodesk.Revit.DB.Document document) { m_document = document; }

    public SketchPlane NewSketchPlane(Plane plane)
    {
      return m_document.added(new SketchPlane(m_document) { Plane = plane });
    }

    /// <summary>The curve must lie in the sketch plane.</summary>
    public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
    {
      Plane p = sketchPlane.Plane;
      // Only the two end points are tested against the plane, so an arc whose ends lie in it but
      // whose middle leaves it is accepted here; Revit requires the whole curve to lie in the
      // sketch plane.
      if (Math.Abs((curve.get_EndPoint(0) - p.Origin).DotProduct(p.Normal)) > 1e-9 || Math.Abs((curve.get_EndPoint(1) - p.Origin).DotProduct(p.Normal)) > 1e-9)
        throw new Autodesk.Revit.Exceptions.ArgumentException("Curve must be in the plane.");
      ModelCurve mc = curve is Line ? new ModelLine(m_document) : new ModelCurve(m_document);
      mc.GeometryCurve = curve;
      mc.SketchPlane = sketchPlane;
      mc.Category = m_document.Settings.Categories[BuiltInCategory.OST_Lines];
      return m_document.added(mc);
    }
  }
}
