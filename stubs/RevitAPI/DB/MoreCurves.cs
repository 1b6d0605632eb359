// Stand-in for Revit's API (Autodesk.Revit.DB, Creation): ellipses with real evaluation, the
// spline kinds that the project tells apart, curve copies and reflections, and curve loops made
// from a list. Written from the project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB
{
  public partial class Ellipse : Curve
  {
    internal Ellipse(XYZ center, double radiusX, double radiusY, XYZ xAxis, XYZ yAxis, double param0, double param1)
    {
      Center = center;
      RadiusX = radiusX;
      RadiusY = radiusY;
      XDirection = xAxis.Normalize();
      Normal = xAxis.CrossProduct(yAxis).Normalize();
      YDirection = Normal.CrossProduct(XDirection);
      m_t0 = param0;
      m_t1 = param1;
    }

    public XYZ Center { get; }
    public double RadiusX { get; }
    public double RadiusY { get; }
    public XYZ XDirection { get; }
    public XYZ YDirection { get; }
    public XYZ Normal { get; }
    public override bool IsCyclic { get { return true; } }

    protected override XYZ at(double t) { return Center + XDirection * (RadiusX * Math.Cos(t)) + YDirection * (RadiusY * Math.Sin(t)); }

    protected override XYZ[] derivatives(double t)
    {
      return new[] { XDirection * (-RadiusX * Math.Sin(t)) + YDirection * (RadiusY * Math.Cos(t)), XDirection * (-RadiusX * Math.Cos(t)) - YDirection * (RadiusY * Math.Sin(t)) };
    }

    /// <summary>Sampled round the whole ellipse, then refined by golden-section search; in [start, start + 2 pi).</summary>
    protected override double nearest(XYZ p)
    {
      Func<double, double> dist = t => p.DistanceTo(at(t));
      const int n = 72;
      double step = 2 * Math.PI / n, best = m_t0;
      for (int i = 1; i < n; i++) if (dist(m_t0 + i * step) < dist(best)) best = m_t0 + i * step;
      double lo = best - step, hi = best + step, g = (Math.Sqrt(5) - 1) / 2;
      for (int i = 0; i < 80; i++)
      {
        double a = hi - g * (hi - lo), b = lo + g * (hi - lo);
        if (dist(a) < dist(b)) hi = b; else lo = a;
      }
      double r = (lo + hi) / 2;
      while (r < m_t0) r += 2 * Math.PI;
      while (r >= m_t0 + 2 * Math.PI) r -= 2 * Math.PI;
      return r;
    }

    /// <summary>Simpson's rule over the speed.</summary>
    protected override double ApproximateLength
    {
      get
      {
        const int n = 256;
        double h = (m_t1 - m_t0) / n, sum = 0;
        for (int i = 0; i <= n; i++)
          sum += (i == 0 || i == n ? 1 : i % 2 == 1 ? 4 : 2) * derivatives(m_t0 + i * h)[0].GetLength();
        return sum * h / 3;
      }
    }

    public override IList<XYZ> Tessellate() { return tessellateByAngle(); }

    public override Curve get_Transformed(Transform t)
    {
      XYZ x = t.OfVector(XDirection * RadiusX), y = t.OfVector(YDirection * RadiusY);
      return new Ellipse(t.OfPoint(Center), x.GetLength(), y.GetLength(), x, y, m_t0, m_t1);
    }
  }

  /// <summary>
  /// The splines are kept as their control points. The project only tells them apart from the
  /// other curve kinds, so this stand-in does not evaluate them.
  /// </summary>
  public abstract partial class Spline : Curve
  {
    internal Spline(IList<XYZ> controlPoints) { ControlPoints = controlPoints.ToList(); }
    public IList<XYZ> ControlPoints { get; }
    private Exception unsupported() { return new NotSupportedException("The stand-in does not evaluate " + GetType().Name + "."); }
    protected override XYZ at(double t) { throw unsupported(); }
    protected override XYZ[] derivatives(double t) { throw unsupported(); }
    protected override double nearest(XYZ p) { throw unsupported(); }
    protected override double ApproximateLength { get { throw unsupported(); } }
    public override Curve get_Transformed(Transform t) { throw unsupported(); }
  }

  public partial class HermiteSpline : Spline { internal HermiteSpline(IList<XYZ> controlPoints) : base(controlPoints) { } }
  public partial class NurbSpline : Spline { internal NurbSpline(IList<XYZ> controlPoints) : base(controlPoints) { } }

  public abstract partial class Curve
  {
    public Curve Clone() { return get_Transformed(Transform.Identity); }
  }

  public partial class Transform
  {
    /// <summary>The mirror image in the plane.</summary>
    public static Transform get_Reflection(Plane plane)
    {
      XYZ n = plane.Normal;
      Transform t = new Transform();
      for (int i = 0; i < 3; i++) t.m_basis[i] = t.m_basis[i] - n * (2 * t.m_basis[i].DotProduct(n));
      t.Origin = n * (2 * plane.Origin.DotProduct(n));
      return t;
    }
  }

  public partial class CurveLoop
  {
    /// <summary>Each curve must start where the one before it ends; the loop may stay open.</summary>
    public static CurveLoop Create(IList<Curve> curves)
    {
      var loop = new CurveLoop();
      for (int i = 0; i < curves.Count; i++)
      {
        if (i > 0 && !curves[i - 1].get_EndPoint(1).IsAlmostEqualTo(curves[i].get_EndPoint(0)))
          throw new Autodesk.Revit.Exceptions.ArgumentException("The curves are not contiguous.");
        loop.Append(curves[i]);
      }
      return loop;
    }
  }
}

namespace Autodesk.Revit.Creation
{
  public partial class Application
  {
    /// <summary>An ellipse from param0 to param1 (radians, counter-clockwise about xVec x yVec).</summary>
    public Ellipse NewEllipse(XYZ center, double radX, double radY, XYZ xVec, XYZ yVec, double param0, double param1)
    {
      if (radX <= 0 || radY <= 0 || param1 <= param0) throw new Autodesk.Revit.Exceptions.ArgumentException("The ellipse is degenerate.");
      return new Ellipse(center, radX, radY, xVec, yVec, param0, param1);
    }

    public HermiteSpline NewHermiteSpline(IList<XYZ> controlPoints, bool periodic) { return new HermiteSpline(controlPoints); }
    public NurbSpline NewNurbSpline(IList<XYZ> controlPoints, IList<double> weights) { return new NurbSpline(controlPoints); }
  }
}

namespace Autodesk.Revit.DB
{
  public static partial class GeometryCreationUtilities
  {
    /// <summary>
    /// A sheet: a solid of one planar face bounded by loops of curves, the first the outer one,
    /// as Revit gives an analytical surface. For the host to build such geometry.
    /// </summary>
    public static Solid CreateSheetGeometry(IList<CurveLoop> loops)
    {
      return new Solid(new List<PlanarFace> { new PlanarFace(loops.Select(l => l.m_curves.ToList()).ToList()) });
    }
  }
}
