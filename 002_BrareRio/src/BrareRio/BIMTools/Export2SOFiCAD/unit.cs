using Autodesk.Revit.DB;

namespace BrareRio.BIMTools.Export2SOFiCAD
{
    /// <summary>
    /// Converts lengths between the API's feet and display units. Units not listed convert with
    /// factor 1.
    /// </summary>
    static class Unit
    {
        /// <summary>
        /// Feet to the target unit, e.g. 2 ft to millimeters gives 609.6.
        /// </summary>
        public static double ConvertFromAPI(DisplayUnitType to, double value)
        {
            // assume value is in feet
            return value = value * ImperialDutRatio(to);
        }

        /// <summary>
        /// Target unit back to feet, e.g. 304.8 mm gives 1.
        /// </summary>
        public static double ConvertToAPI(double value, DisplayUnitType from)
        {
            // convert value to feet (as assumed by API)
            return value = value / ImperialDutRatio(from);
        }

        /// <summary>
        /// Returns the factor that converts feet to the given DisplayUnitType.
        /// </summary>
        /// <param name="dut">Target display unit type.</param>
        /// <returns>Number of target units per foot.</returns>
        private static double ImperialDutRatio(DisplayUnitType dut)
        {
            switch (dut)
            {
                case DisplayUnitType.DUT_DECIMAL_FEET:
                case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                    return 1;

                case DisplayUnitType.DUT_DECIMAL_INCHES:
                case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                    return 12;

                case DisplayUnitType.DUT_METERS:
                    return 0.3048;

                case DisplayUnitType.DUT_CENTIMETERS:
                    return 30.48;

                case DisplayUnitType.DUT_MILLIMETERS:
                    return 304.8;
                // This uses the meter factor, so the result is plain meters.
                case DisplayUnitType.DUT_METERS_CENTIMETERS:
                    return 0.3048;

                // Non-length or unlisted units pass values through unchanged.
                default:
                    return 1;
            }
        }
    }
}
