/*
 * Converts stresses to MPa by dividing by FT_2_M_FAC and a million, and unit weights to kN/m³ by
 * dividing by its square and a thousand.
 */
using BrareRio.Utils;

namespace BrareRio.DBUtils.detail
{
    internal static class UnitConverter
    {
        public static double toMegaPascal(double val)
        {
            return val / BrareRio.Utils.Units.FT_2_M_FAC * 0.000001;
        }

        public static double toKiloNewtonPerCubicMeter(double val)
        {
            return val / (BrareRio.Utils.Units.FT_2_M_FAC*BrareRio.Utils.Units.FT_2_M_FAC) * 0.001;
        }
    }
}
