// Stand-in for Revit's API (Autodesk.Revit.DB): lines and arcs with real evaluation, distance
// and intersection. Written from the project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
  public enum SetComparisonResult { Disjoint, Overlap, Subset, Superset, Equal, BothEmpty, LeftEmpty, RightEmpty }

  public partial class IntersectionResult
  {
    public XYZ XYZPoint { get; set; }
    /// <summary>U is the parameter on the first curve, V the one on the second (or the face UV).</summary>
    public UV UVPoint { get; set; }
    public double Parameter { get; set; }
    public double Distance { get; set; }
  }

  public partial class IntersectionResultArray : APIArray<IntersectionResult> { }

  public abstract partial class Curve : GeometryObject
  {
    internal const double Tol = 1e-9;
    protected double m_t0, m_t1;

    public bool IsBound { get; protected set; } = true;
    public virtual bool IsCyclic { get { return false; } }

    /// <summary>The point at a raw parameter.</summary>
    protected abstract XYZ at(double t);
    /// <summary>The first and second derivatives at a raw parameter.</summary>
    protected abstract XYZ[] derivatives(double t);
    /// <summary>The raw parameter of the point of the whole (unbounded) curve nearest to p.</summary>
    protected abstract double nearest(XYZ p);
    public abstract Curve get_Transformed(Transform t);

    public double get_EndParameter(int i)
    {
      if (!IsBound) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve is unbound.");
      return i == 0 ? m_t0 : m_t1;
    }

    public XYZ get_EndPoint(int i) { return at(get_EndParameter(i)); }

    public double Length { get { return IsBound ? ApproximateLength : double.PositiveInfinity; } }
    protected abstract double ApproximateLength { get; }

    public XYZ Evaluate(double parameter, bool normalized) { return at(raw(parameter, normalized)); }

    public Transform ComputeDerivatives(double parameter, bool normalized)
    {
      double scale = normalized ? m_t1 - m_t0 : 1;
      XYZ[] d = derivatives(raw(parameter, normalized));
      Transform t = Transform.Identity;
      t.Origin = Evaluate(parameter, normalized);
      t.BasisX = d[0] * scale;
      t.BasisY = d[1] * scale * scale;
      t.BasisZ = t.BasisX.CrossProduct(t.BasisY);
      return t;
    }

    private double raw(double parameter, bool normalized)
    {
      if (!normalized) return parameter;
      if (!IsBound) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve is unbound.");
      return m_t0 + parameter * (m_t1 - m_t0);
    }

    public virtual IList<XYZ> Tessellate()
    {
      return new List<XYZ> { get_EndPoint(0), get_EndPoint(1) };
    }

    /// <summary>Points at most 10 degrees of parameter apart, for curves whose parameter is an angle.</summary>
    protected IList<XYZ> tessellateByAngle()
    {
      int n = Math.Max(2, (int)Math.Ceiling((m_t1 - m_t0) / (Math.PI / 18)));
      var pts = new List<XYZ>();
      for (int i = 0; i <= n; i++) pts.Add(at(m_t0 + (m_t1 - m_t0) * i / n));
      return pts;
    }

    /// <summary>The raw parameter of the point of this curve (with its bounds) nearest to p.</summary>
    internal double clampedNearest(XYZ p)
    {
      double t = nearest(p);
      if (!IsBound || inRange(t)) return t;
      return p.DistanceTo(at(m_t0)) <= p.DistanceTo(at(m_t1)) ? m_t0 : m_t1;
    }

    public double Distance(XYZ point) { return point.DistanceTo(at(clampedNearest(point))); }

    /// <summary>The raw parameter of a point known to lie on the curve.</summary>
    internal virtual double parameterOf(XYZ p) { return nearest(p); }

    internal bool inRange(double t)
    {
      return !IsBound || (t >= m_t0 - Tol && t <= m_t1 + Tol);
    }

    internal bool contains(XYZ p)
    {
      return p.DistanceTo(at(nearest(p))) < 1e-7 && inRange(parameterOf(p));
    }

    /// <summary>
    /// Disjoint: no common point. Overlap: common points, each given with this curve's parameter
    /// in U and the other's in V. Equal, Subset and Superset: the curves share a stretch, and this
    /// one is the same as, inside, or around the other.
    /// </summary>
    public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
    {
      resultArray = new IntersectionResultArray();
      List<XYZ> points;
      if (CurveIntersector.coincide(this, curve))
      {
        bool thisInOther = CurveIntersector.within(this, curve), otherInThis = CurveIntersector.within(curve, this);
        if (thisInOther && otherInThis) return SetComparisonResult.Equal;
        if (thisInOther) return SetComparisonResult.Subset;
        if (otherInThis) return SetComparisonResult.Superset;
        points = CurveIntersector.sharedEnds(this, curve);
      }
      else
        points = CurveIntersector.crossings(this, curve);

      foreach (XYZ p in points)
      {
        if (!contains(p) || !curve.contains(p)) continue;
        if (resultArray.Cast<IntersectionResult>().Any(r => r.XYZPoint.IsAlmostEqualTo(p, 1e-7))) continue;
        double u = parameterOf(p), v = curve.parameterOf(p);
        resultArray.Append(new IntersectionResult { XYZPoint = p, UVPoint = new UV(u, v), Parameter = u });
      }
      return resultArray.IsEmpty ? SetComparisonResult.Disjoint : SetComparisonResult.Overlap;
    }
  }

  public partial class Line : Curve
  {
    internal Line(XYZ origin, XYZ direction, double t0, double t1, bool bound)
    {
      Origin = origin;
      Direction = direction.Normalize();
      m_t0 = t0;
      m_t1 = t1;
      IsBound = bound;
    }

    /// <summary>For a bound line, the start point.</summary>
    public XYZ Origin { get; }
    /// <summary>Unit length.</summary>
    public XYZ Direction { get; }

    protected override XYZ at(double t) { return Origin + Direction * t; }
    protected override XYZ[] derivatives(double t) { return new[] { Direction, XYZ.Zero }; }
    protected override double nearest(XYZ p) { return (p - Origin).DotProduct(Direction); }
    protected override double ApproximateLength { get { return m_t1 - m_t0; } }

    public override Curve get_Transformed(Transform t)
    {
      if (!IsBound) return new Line(t.OfPoint(Origin), t.OfVector(Direction), 0, 0, false);
      XYZ a = t.OfPoint(get_EndPoint(0)), b = t.OfPoint(get_EndPoint(1));
      return new Line(a, b - a, 0, a.DistanceTo(b), true);
    }
  }

  public partial class Arc : Curve
  {
    internal Arc(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
    {
      Center = center;
      Radius = radius;
      XDirection = xAxis.Normalize();
      Normal = xAxis.CrossProduct(yAxis).Normalize();
      YDirection = Normal.CrossProduct(XDirection);
      m_t0 = startAngle;
      m_t1 = endAngle;
    }

    public XYZ Center { get; }
    public double Radius { get; }
    public XYZ XDirection { get; }
    public XYZ YDirection { get; }
    public XYZ Normal { get; }
    public override bool IsCyclic { get { return true; } }

    protected override XYZ at(double t)
    {
      return Center + (XDirection * Math.Cos(t) + YDirection * Math.Sin(t)) * Radius;
    }

    protected override XYZ[] derivatives(double t)
    {
      return new[] { (XDirection * -Math.Sin(t) + YDirection * Math.Cos(t)) * Radius, (XDirection * -Math.Cos(t) - YDirection * Math.Sin(t)) * Radius };
    }

    /// <summary>The angle of p, taken into [start, start + 2 pi).</summary>
    internal double angleOf(XYZ p)
    {
      XYZ d = p - Center;
      double a = Math.Atan2(d.DotProduct(YDirection), d.DotProduct(XDirection));
      while (a < m_t0 - Tol / Radius) a += 2 * Math.PI;
      while (a >= m_t0 + 2 * Math.PI - Tol / Radius) a -= 2 * Math.PI;
      return a;
    }

    protected override double nearest(XYZ p)
    {
      double a = angleOf(p);
      if (a <= m_t1 + Tol / Radius) return a;
      // Outside the arc's range: the nearer of the two ends, measured round the circle.
      return (a - m_t1) < (m_t0 + 2 * Math.PI - a) ? a : a - 2 * Math.PI;
    }

    internal override double parameterOf(XYZ p) { return angleOf(p); }
    protected override double ApproximateLength { get { return Radius * (m_t1 - m_t0); } }

    public override IList<XYZ> Tessellate() { return tessellateByAngle(); }

    public override Curve get_Transformed(Transform t)
    {
      XYZ x = t.OfVector(XDirection), y = t.OfVector(YDirection);
      return new Arc(t.OfPoint(Center), Radius * x.GetLength(), m_t0, m_t1, x, y);
    }
  }

  /// <summary>The point sets that Curve.Intersect filters through both curves' bounds.</summary>
  internal static class CurveIntersector
  {
    const double Tol = 1e-7;

    /// <summary>Both curves lie on the same line or circle.</summary>
    internal static bool coincide(Curve a, Curve b)
    {
      Line la = a as Line, lb = b as Line;
      Arc aa = a as Arc, ab = b as Arc;
      if (la != null && lb != null)
        return la.Direction.CrossProduct(lb.Direction).IsZeroLength() && lb.Origin.DistanceTo(la.Origin + la.Direction * (lb.Origin - la.Origin).DotProduct(la.Direction)) < Tol;
      if (aa != null && ab != null)
        return aa.Center.IsAlmostEqualTo(ab.Center, Tol) && Math.Abs(aa.Radius - ab.Radius) < Tol && aa.Normal.CrossProduct(ab.Normal).IsZeroLength();
      return false;
    }

    /// <summary>For coinciding curves: every point of a lies on b.</summary>
    internal static bool within(Curve a, Curve b)
    {
      if (!a.IsBound) return !b.IsBound;
      if (!b.IsBound) return true;
      if (!b.contains(a.get_EndPoint(0)) || !b.contains(a.get_EndPoint(1))) return false;
      // Both ends of an arc may lie on b while its middle runs round the other side.
      return b.contains(a.Evaluate(0.5, true));
    }

    /// <summary>For coinciding curves that are not nested: the ends of each that lie on the other.</summary>
    internal static List<XYZ> sharedEnds(Curve a, Curve b)
    {
      var pts = new List<XYZ>();
      foreach (Curve c in new[] { a, b })
        if (c.IsBound) { pts.Add(c.get_EndPoint(0)); pts.Add(c.get_EndPoint(1)); }
      return pts;
    }

    /// <summary>The crossing points of the unbounded curves.</summary>
    internal static List<XYZ> crossings(Curve a, Curve b)
    {
      Line la = a as Line, lb = b as Line;
      Arc aa = a as Arc, ab = b as Arc;
      if (la != null && lb != null) return lineLine(la.Origin, la.Direction, lb.Origin, lb.Direction);
      if (la != null && ab != null) return lineCircle(la.Origin, la.Direction, ab);
      if (aa != null && lb != null) return lineCircle(lb.Origin, lb.Direction, aa);
      if (aa != null && ab != null) return circleCircle(aa, ab);
      throw new NotSupportedException("Intersection of " + a.GetType().Name + " and " + b.GetType().Name);
    }

    static List<XYZ> lineLine(XYZ p, XYZ d, XYZ q, XYZ e)
    {
      var pts = new List<XYZ>();
      XYZ n = d.CrossProduct(e);
      if (n.IsZeroLength()) return pts;
      // Closest points of the two lines; they meet when these coincide.
      double s = (q - p).CrossProduct(e).DotProduct(n) / n.DotProduct(n);
      double t = (q - p).CrossProduct(d).DotProduct(n) / n.DotProduct(n);
      XYZ a = p + d * s, b = q + e * t;
      if (a.DistanceTo(b) < Tol) pts.Add(a);
      return pts;
    }

    static List<XYZ> lineCircle(XYZ p, XYZ d, Arc c)
    {
      var pts = new List<XYZ>();
      double dn = d.DotProduct(c.Normal), off = (p - c.Center).DotProduct(c.Normal);
      if (Math.Abs(dn) > 1e-12)
      {
        // The line pierces the circle's plane at one point.
        XYZ q = p - d * (off / dn);
        if (Math.Abs(q.DistanceTo(c.Center) - c.Radius) < Tol) pts.Add(q);
        return pts;
      }
      if (Math.Abs(off) > Tol) return pts;
      // In the plane: |p + t d - c|^2 = r^2
      XYZ w = p - c.Center;
      double b = w.DotProduct(d), cc = w.DotProduct(w) - c.Radius * c.Radius, disc = b * b - cc;
      if (disc < -Tol) return pts;
      double root = Math.Sqrt(Math.Max(0, disc));
      pts.Add(p + d * (-b - root));
      if (root > 1e-12) pts.Add(p + d * (-b + root));
      return pts;
    }

    static List<XYZ> circleCircle(Arc a, Arc b)
    {
      var pts = new List<XYZ>();
      if (!a.Normal.CrossProduct(b.Normal).IsZeroLength())
      {
        // Different planes: the points lie on the line where the planes meet.
        XYZ dir = a.Normal.CrossProduct(b.Normal).Normalize();
        XYZ inA = dir.CrossProduct(a.Normal);
        double dn = inA.DotProduct(b.Normal);
        XYZ p = a.Center + inA * ((b.Center - a.Center).DotProduct(b.Normal) / dn);
        foreach (XYZ q in lineCircle(p, dir, a))
          if (Math.Abs(q.DistanceTo(b.Center) - b.Radius) < Tol) pts.Add(q);
        return pts;
      }
      if (Math.Abs((b.Center - a.Center).DotProduct(a.Normal)) > Tol) return pts;
      double dist = a.Center.DistanceTo(b.Center);
      if (dist < Tol || dist > a.Radius + b.Radius + Tol || dist < Math.Abs(a.Radius - b.Radius) - Tol) return pts;
      XYZ u = (b.Center - a.Center) / dist, v = a.Normal.CrossProduct(u);
      double x = (a.Radius * a.Radius - b.Radius * b.Radius + dist * dist) / (2 * dist);
      double h = Math.Sqrt(Math.Max(0, a.Radius * a.Radius - x * x));
      pts.Add(a.Center + u * x + v * h);
      if (h > 1e-12) pts.Add(a.Center + u * x - v * h);
      return pts;
    }
  }
}
