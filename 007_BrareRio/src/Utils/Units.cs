/*
 * Converts between feet and metres or millimetres at 0.3048 m per foot, and converts a point's
 * coordinates from feet to metres.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Utils
{
  public static class Units
  {
    public static double FT_2_M_FAC = 0.3048;

    public static double ft2m(double ftVal)
    {
      return ftVal * Units.FT_2_M_FAC;
    }

    public static double m2ft(double mVal)
    {
      return mVal / Units.FT_2_M_FAC;
    }

    public static double ft2mm(double ftVal)
    {
      return Units.ft2m(ftVal) * 1000.0;
    }

    public static double mm2ft(double mmVal)
    {
      // For example, mm2ft(304.8) first gives 0.3048 m, and then 0.3048 / 0.3048 = 1 foot.
      return Units.m2ft(mmVal / 1000.0);
    }

    public static XYZ pt2m(XYZ pt)
    {
      var x = Units.ft2m(pt.X);
      var y = Units.ft2m(pt.Y);
      var z = Units.ft2m(pt.Z);
      return new XYZ(x, y, z);
    }
  }
}
