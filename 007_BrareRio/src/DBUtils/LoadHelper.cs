/*
 * Copies the curve loops of a structural area load into a new CurveArrArray. It keeps the order of
 * the loops and the order of the curves in each loop, so loop i gets curves 0 to get_NumCurves(i)
 * - 1 of the load.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using g = BrareRio.Utils;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils
{
  public static class LoadHelper
  {
    /// <summary>
    /// Extracts all curve loops of the area load.
    /// </summary>
    public static CurveArrArray extractLoops(AreaLoad al)
    {
      if (al == null)
        throw new ArgumentNullException();

      var loops = new CurveArrArray();
      for (int i = 0; i < al.NumLoops; i++)
      {
        CurveArray curLoop = new CurveArray();
        for (int j = 0; j < al.get_NumCurves(i); j++)
        {
          Curve curve = al.get_Curve(i, j);
          curLoop.Append(curve);
        }
        loops.Append(curLoop);
      }
      return loops;
    }
  }
}
