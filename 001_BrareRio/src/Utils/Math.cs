/*
 * Compares doubles with a fixed tolerance of 1e-11. The ordering tests check isEqual first, so
 * near-equal values count as equal rather than less or greater. isAlmostEqualTo takes a tolerance
 * from the caller instead.
 */
using System;
using System.Linq;

namespace BrareRio.Utils {
    public class Math {

        private static double GL_EPS_F = 1e-11;


        public static bool isEqual(double a, double b)
        {
            // Strict less-than: a difference of exactly 1e-11 is not equal.
            return System.Math.Abs(a - b) < GL_EPS_F;
        }


        public static bool isAlmostEqualTo(double a, double b, double tol)
        {
            return System.Math.Abs(a - b) < tol;
        }

        /// <summary>
        /// Returns whether the given value is approximately zero.
        /// </summary>
        public static bool isZero(double a) {
            return isEqual(a, 0);
        }

        public static bool isLessOrEqual(double a, double b) {

            if (isEqual(a, b))
                return true;
            return a < b;
        }
        /// <summary>
        /// isLess(1.0, 1.0 + 1e-12) is false although 1.0 is smaller.
        /// </summary>
        public static bool isLess(double a, double b) {

            if (isEqual(a, b))
                return false;
            return a < b;
        }
        public static bool isGreaterOrEqual(double a, double b) {

            if (isEqual(a, b))
                return true;
            return a > b;
        }
        public static bool isGreater(double a, double b) {

            if (isEqual(a, b))
                return false;
            return a > b;
        }

        public static bool IsNumeric(object Expression) {

            bool IsNum;
            double retNum;

            // The object is turned into a string and parsed with invariant culture; a null object
            // gives an empty string, which fails to parse.
            IsNum = Double.TryParse(Convert.ToString(Expression), 
                System.Globalization.NumberStyles.Any, 
                System.Globalization.NumberFormatInfo.InvariantInfo, 
                out retNum);
            return IsNum;
        }

    }
}
