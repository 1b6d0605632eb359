// Stand-in for Revit's API (Autodesk.Revit.DB): points, vectors, transforms, planes and boxes.
// Written from the project's calls; the arithmetic is real.
using System;

namespace Autodesk.Revit.DB
{
  public partial class XYZ
  {
    public const double Tolerance = 1e-9;

    public XYZ() : this(0, 0, 0) { }
    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public static XYZ Zero { get { return new XYZ(); } }
    public static XYZ BasisX { get { return new XYZ(1, 0, 0); } }
    public static XYZ BasisY { get { return new XYZ(0, 1, 0); } }
    public static XYZ BasisZ { get { return new XYZ(0, 0, 1); } }

    public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
    public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    public static XYZ operator -(XYZ a) { return new XYZ(-a.X, -a.Y, -a.Z); }
    public static XYZ operator *(XYZ a, double s) { return new XYZ(a.X * s, a.Y * s, a.Z * s); }
    public static XYZ operator *(double s, XYZ a) { return a * s; }
    public static XYZ operator /(XYZ a, double s) { return new XYZ(a.X / s, a.Y / s, a.Z / s); }


    public double DotProduct(XYZ o) { return X * o.X + Y * o.Y + Z * o.Z; }
    public XYZ CrossProduct(XYZ o) { return new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X); }
    public double GetLength() { return Math.Sqrt(DotProduct(this)); }
    public double DistanceTo(XYZ o) { return (this - o).GetLength(); }
    public bool IsZeroLength() { return GetLength() < Tolerance; }

    /// <summary>A zero vector stays zero.</summary>
    public XYZ Normalize()
    {
      double l = GetLength();
      return l < Tolerance ? new XYZ() : this / l;
    }

    /// <summary>Angle in [0, pi].</summary>
    public double AngleTo(XYZ o)
    {
      double c = Normalize().DotProduct(o.Normalize());
      return Math.Acos(Math.Max(-1, Math.Min(1, c)));
    }

    /// <summary>Counter-clockwise angle in [0, 2 pi) from this to o, seen against the normal.</summary>
    public double AngleOnPlaneTo(XYZ o, XYZ normal)
    {
      XYZ n = normal.Normalize();
      XYZ a = (this - n * DotProduct(n)).Normalize();
      XYZ b = (o - n * o.DotProduct(n)).Normalize();
      double angle = Math.Atan2(a.CrossProduct(b).DotProduct(n), a.DotProduct(b));
      return angle < 0 ? angle + 2 * Math.PI : angle;
    }

    public bool IsAlmostEqualTo(XYZ o) { return IsAlmostEqualTo(o, Tolerance); }
    public bool IsAlmostEqualTo(XYZ o, double tolerance) { return DistanceTo(o) < tolerance; }

    public override string ToString()
    {
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.#########}, {1:0.#########}, {2:0.#########})", X, Y, Z);
    }
  }

  public partial class UV
  {
    public UV() : this(0, 0) { }
    public UV(double u, double v) { U = u; V = v; }
    public double U { get; }
    public double V { get; }
    public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1})", U, V); }
  }

  /// <summary>An affine transform: a point p maps to Origin + BasisX p.X + BasisY p.Y + BasisZ p.Z.</summary>
  public partial class Transform
  {
    private readonly XYZ[] m_basis = { XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ };

    private Transform() { }

    /// <summary>A fresh identity each time, so callers may change it.</summary>
    public static Transform Identity { get { return new Transform(); } }

    public XYZ Origin { get; set; } = XYZ.Zero;
    public XYZ BasisX { get { return m_basis[0]; } set { m_basis[0] = value; } }
    public XYZ BasisY { get { return m_basis[1]; } set { m_basis[1] = value; } }
    public XYZ BasisZ { get { return m_basis[2]; } set { m_basis[2] = value; } }
    public void set_Basis(int i, XYZ value) { m_basis[i] = value; }

    public static Transform get_Translation(XYZ v)
    {
      Transform t = new Transform();
      t.Origin = v;
      return t;
    }

    /// <summary>Rotation by angle (right hand) about the axis through origin.</summary>
    public static Transform get_Rotation(XYZ origin, XYZ axis, double angle)
    {
      XYZ k = axis.Normalize();
      Transform t = new Transform();
      for (int i = 0; i < 3; i++)
      {
        XYZ v = i == 0 ? XYZ.BasisX : i == 1 ? XYZ.BasisY : XYZ.BasisZ;
        // Rodrigues' formula
        t.m_basis[i] = v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
      }
      t.Origin = origin - t.OfVector(origin);
      return t;
    }

    public XYZ OfVector(XYZ v) { return BasisX * v.X + BasisY * v.Y + BasisZ * v.Z; }
    public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }

    /// <summary>this * right: applies right first.</summary>
    public Transform Multiply(Transform right)
    {
      Transform t = new Transform();
      for (int i = 0; i < 3; i++)
        t.m_basis[i] = OfVector(right.m_basis[i]);
      t.Origin = OfPoint(right.Origin);
      return t;
    }

    public double Determinant
    {
      get { return BasisX.DotProduct(BasisY.CrossProduct(BasisZ)); }
    }

    public Transform Inverse
    {
      get
      {
        double det = Determinant;
        if (Math.Abs(det) < 1e-12)
          throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transform is not invertible.");
        // Rows of the inverse are the cross products of the columns divided by the determinant.
        XYZ r0 = BasisY.CrossProduct(BasisZ) / det, r1 = BasisZ.CrossProduct(BasisX) / det, r2 = BasisX.CrossProduct(BasisY) / det;
        Transform t = new Transform();
        t.m_basis[0] = new XYZ(r0.X, r1.X, r2.X);
        t.m_basis[1] = new XYZ(r0.Y, r1.Y, r2.Y);
        t.m_basis[2] = new XYZ(r0.Z, r1.Z, r2.Z);
        t.Origin = -t.OfVector(Origin);
        return t;
      }
    }
  }

  public partial class Plane
  {
    public Plane(XYZ normal, XYZ origin)
    {
      Normal = normal.Normalize();
      Origin = origin;
      XYZ helper = Math.Abs(Normal.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
      XVec = helper.CrossProduct(Normal).Normalize();
    }

    public Plane(XYZ xVec, XYZ yVec, XYZ origin)
    {
      XVec = xVec.Normalize();
      Normal = xVec.CrossProduct(yVec).Normalize();
      Origin = origin;
    }

    public XYZ Normal { get; }
    public XYZ Origin { get; }
    public XYZ XVec { get; }
  }

  public partial class BoundingBoxXYZ
  {
    public XYZ Min { get; set; } = XYZ.Zero;
    public XYZ Max { get; set; } = XYZ.Zero;
    public Transform Transform { get; set; } = Transform.Identity;
  }

  public partial class BoundingBoxUV
  {
    public BoundingBoxUV() { }
    public BoundingBoxUV(double minU, double minV, double maxU, double maxV)
    {
      Min = new UV(minU, minV);
      Max = new UV(maxU, maxV);
    }
    public UV Min { get; set; } = new UV();
    public UV Max { get; set; } = new UV();
  }
}
