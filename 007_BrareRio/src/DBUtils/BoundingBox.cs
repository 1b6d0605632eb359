/*
 * Wraps a Revit BoundingBoxXYZ in a private copy whose transform origin sits at the box centre, so
 * Min and Max stay symmetric about the local origin and rotations turn the box about its own
 * centre. setCoordinateSystemFromXAndZ and rotate change only the orientation. The former also
 * refits Min and Max so the new axis-aligned local box encloses the old one. getCornerPoints
 * yields the eight corners in a fixed order, which draw relies on to emit the twelve edges and
 * three axis markers through the Creator.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using BrareRio.Utils;

namespace BrareRio.DBUtils
{
  public class BoundingBox
  {
    /// <summary>
    /// Private copy built in the constructor; getAsBoundingBoxXYZ hands out a fresh object, so
    /// callers never hold this instance.
    /// </summary>
    BoundingBoxXYZ m_box = null;

    public BoundingBox(BoundingBoxXYZ box)
    {
      if(box == null) throw new System.ArgumentNullException();
      m_box = new BoundingBoxXYZ();
      m_box.Min = box.Min;
      m_box.Max = box.Max;
      m_box.Transform = box.Transform;

      // for computation purpose reset origin to center of bounding box
      XYZ center = getCenterPoint();
      Transform t = Transform.get_Translation(center);
      m_box.Transform = m_box.Transform.Multiply(t);
      Transform tr = Transform.get_Translation(-center);
      m_box.Min = tr.OfPoint(m_box.Min);
      m_box.Max = tr.OfPoint(m_box.Max);
    }

    public BoundingBoxXYZ getAsBoundingBoxXYZ()
    {
      BoundingBoxXYZ box = new BoundingBoxXYZ();
      box.Min = m_box.Min;
      box.Max = m_box.Max;
      box.Transform = m_box.Transform;
      return box;
    }

    /// <summary>
    /// Replaces the box orientation with axes x, y and z, where y = z × x gives a right-handed
    /// frame, without moving the centre.
    /// </summary>
    public void setCoordinateSystemFromXAndZ(XYZ x, XYZ z)
    {
      if( x==null || z==null ) throw new System.ArgumentNullException();
      x = x.Normalize(); z = z.Normalize();
      if(!GeometryHelper.isOrthogonal(x, z))
        throw new System.ArgumentException("x and z must be orthogonal");

      // construct new transform
      Transform N = Transform.Identity;
      N.set_Basis(0, x);
      N.set_Basis(2, z);
      N.set_Basis(1, z.CrossProduct(x));

      // get transformation from old to new
      Transform oldInverse = m_box.Transform.Inverse;
      oldInverse.Origin = XYZ.Zero;
      Transform rot = oldInverse.Multiply(N);

      // apply transformation to old bounding box and fit tightly
      XYZ fitMin, fitMax;
      getMinMaxForTightlyFitRotation(rot, out fitMin, out fitMax);
      m_box.Min = fitMin;
      m_box.Max = fitMax;
      m_box.Transform = m_box.Transform.Multiply(rot);
    }

    public void rotate(XYZ axis, double angle)
    {
      // The rotation is composed onto the existing transform, so axis and angle add to any earlier
      // orientation instead of replacing it.
      Transform rot = Transform.get_Rotation( m_box.Transform.Origin, axis, angle );
      Debug.rvt_assert( rot.Origin.IsAlmostEqualTo(XYZ.Zero) );
      rot.Origin = XYZ.Zero;
      m_box.Transform = m_box.Transform.Multiply(rot);
    }

    public void draw(Creator creator)
    {
      IList<XYZ> pts = getCornerPoints(true);
      // Corner order from getCornerPoints makes legs 0-1 through 6-7 seven box edges; the loop
      // below adds 0-3, 2-5 and 4-7, and the last line adds 1-6 and 0-7, giving twelve.
      for(int iLeg=0; iLeg<7; ++iLeg)
        creator.newModelLine(pts[iLeg], pts[iLeg+1]);
      for(int iLeg=0; iLeg<5; iLeg+=2)
        creator.newModelLine(pts[iLeg], pts[iLeg+3]);
      creator.newModelLine(pts[1], pts[6]); creator.newModelLine(pts[0], pts[7]);

      // Draw Dir Axis
      Transform inv;
      // A transform that cannot be inverted ends drawing after the box edges, without the axis
      // markers.
      try {
        inv = m_box.Transform.Inverse;
      }
      catch { return; }

      XYZ origin = getCenterPoint();
      // Marker length unit is a tenth of the diagonal; X, Y and Z get 1, 2 and 3 units so the axes
      // can be told apart.
      double s = m_box.Max.DistanceTo(m_box.Min) / 10;

      creator.newModelLine(origin, origin + m_box.Transform.BasisX.Normalize() * s);
      creator.newModelLine(origin, origin + m_box.Transform.BasisY.Normalize() * s*2);
      creator.newModelLine(origin, origin + m_box.Transform.BasisZ.Normalize() * s*3);
    }

    /// <summary>
    /// Order is Min, then corners walking round to Max and back down; draw depends on this
    /// sequence. With false, points stay in local, centre-origin coordinates.
    /// </summary>
    public IList<XYZ> getCornerPoints(bool modelCoordinates)
    {
      XYZ p0 = m_box.Min, p1 = m_box.Max;

      List<XYZ> result = new List<XYZ>();
      result.Add(p0);
      XYZ p2 = new XYZ(p0.X, p0.Y, p1.Z); result.Add(p2);
      XYZ p3 = new XYZ(p0.X, p1.Y, p1.Z); result.Add(p3);
      XYZ p4 = new XYZ(p0.X, p1.Y, p0.Z); result.Add(p4);
      XYZ p5 = new XYZ(p1.X, p1.Y, p0.Z); result.Add(p5);
      result.Add(p1);
      XYZ p6 = new XYZ(p1.X, p0.Y, p1.Z); result.Add(p6);
      XYZ p7 = new XYZ(p1.X, p0.Y, p0.Z); result.Add(p7);
      return modelCoordinates ? result.Select(p => m_box.Transform.OfPoint(p)).ToList() : result;
    }

    private XYZ getCenterPoint()
    {
      XYZ min, max;
      getMinMaxInModelCoordinates(out min, out max);
      // Midpoint of the model-space min and max, reached as half the diagonal length along its
      // direction: min (0,0,0), max (4,2,2) gives (2,1,1).
      XYZ D = (max - min).Normalize();
      double t = min.DistanceTo(max);
      XYZ cCenter = min + D*t/2;
      return cCenter;
    }

    private void getMinMaxInModelCoordinates(out XYZ min, out XYZ max)
    {
      min = m_box.Transform.OfPoint(m_box.Min);
      max = m_box.Transform.OfPoint(m_box.Max);
    }

    /// <summary>
    /// Gives the axis-aligned extents of the current local corners after expressing them in the
    /// rotated frame. If the rotation cannot be inverted, min and max both stay zero.
    /// </summary>
    private void getMinMaxForTightlyFitRotation(Transform xform, out XYZ min, out XYZ max)
    {
      min = XYZ.Zero;
      max = XYZ.Zero;

      xform.Origin = XYZ.Zero;
      try {
        xform = xform.Inverse;
        xform.Origin = XYZ.Zero;
      }
      catch { return; }

      IList<XYZ> cornerPts = getCornerPoints(false);
      List<XYZ> transPts = new List<XYZ>();
      foreach (var pt in cornerPts)
        transPts.Add( xform.OfPoint(pt) );

      // Infinite seeds make the first corner set every bound, so all eight corners are compared
      // alike.
      double xMin = double.PositiveInfinity;
      double yMin = double.PositiveInfinity;
      double zMin = double.PositiveInfinity;
      double xMax = double.NegativeInfinity;
      double yMax = double.NegativeInfinity;
      double zMax = double.NegativeInfinity;
      foreach (var pt in transPts)
      {
        xMin = System.Math.Min(xMin, pt.X);
        yMin = System.Math.Min(yMin, pt.Y);
        zMin = System.Math.Min(zMin, pt.Z);
        xMax = System.Math.Max(xMax, pt.X);
        yMax = System.Math.Max(yMax, pt.Y);
        zMax = System.Math.Max(zMax, pt.Z);
      }
      min = new XYZ(xMin, yMin, zMin);
      max = new XYZ(xMax, yMax, zMax);
    }
  }
}
