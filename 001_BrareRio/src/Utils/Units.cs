using System;
using Autodesk.Revit.DB;

namespace BrareRio.Utils {
    public static class Units {

        /// <summary>
        /// The factor is exact (1 ft = 0.3048 m). The field is public static and not readonly, so
        /// it can be changed at runtime.
        /// </summary>
        public static double FT_2_M_FAC = 0.3048;


        /// <summary>
        /// Converts feet to meters.
        /// </summary>
        public static double ft2m(double ftVal) {
            return ftVal * FT_2_M_FAC;
        }

        /// <summary>
        /// Converts meters to feet.
        /// </summary>
        public static double m2ft(double mVal) {
            return mVal / FT_2_M_FAC;
        }

        /// <summary>
        /// Converts feet to millimeters.
        /// </summary>
        public static double ft2mm(double ftVal) {
            // Example: 1 ft gives 0.3048 m, which is 304.8 mm.
            return ft2m(ftVal) * 1e3;
        }

        /// <summary>
        /// Converts millimeters to feet.
        /// </summary>
        public static double mm2ft(double mmVal) {
            return m2ft(mmVal / 1e3);
        }

        /// <summary>
        /// Converts XYZ point in feet to meters.
        /// </summary>
        public static XYZ pt2m(XYZ pt) {

            // Converts every coordinate from feet to meters. The result is a new XYZ.
            double x = Utils.Units.ft2m(pt.X);
            double y = Utils.Units.ft2m(pt.Y);
            double z = Utils.Units.ft2m(pt.Z);

            return new XYZ(x, y, z);
        }


        public static double rad2deg(double rad) {
            return rad / System.Math.PI * 180.0;
        }

        public static double deg2rad(double deg) {
            return deg / 180.0 * System.Math.PI;
        }
    }
}
