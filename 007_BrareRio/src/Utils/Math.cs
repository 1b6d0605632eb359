/*
 * Compares doubles with a fixed absolute tolerance of 1e-11: values closer than that count as
 * equal. The strict and non-strict orderings check this equality first.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Utils
{
  public class Math
  {
    private static double GL_EPS_F = 0.00000000001;

    public static bool isEqual(double a, double b)
    {
      return System.Math.Abs(a - b) < GL_EPS_F;
    }

    public static bool isAlmostEqualTo(double a, double b, double tol)
    {
      return System.Math.Abs(a - b) < tol;
    }

    public static bool isZero(double a)
    {
      return isEqual(a, 0.0);
    }

    public static bool isLessOrEqual(double a, double b)
    {
      if (isEqual(a, b))
        return true;

      return a < b;
    }

    /// <summary>
    /// For example, isLess(1.0, 1.0 + 1e-12) is false because the difference is within the
    /// tolerance, while a plain &lt; would be true.
    /// </summary>
    public static bool isLess(double a, double b)
    {
      if (isEqual(a, b))
        return false;

      return a < b;
    }

    public static bool isGreaterOrEqual(double a, double b)
    {
      if (isEqual(a, b))
        return true;

      return a > b;
    }

    public static bool isGreater(double a, double b)
    {
      if (isEqual(a, b))
        return false;

      return a > b;
    }
  }
}
