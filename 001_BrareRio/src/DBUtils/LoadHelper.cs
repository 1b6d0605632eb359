/*
 * Reads structural load data from Revit elements. It copies an area load's curve loops into a
 * CurveArrArray, and follows parameters from a load to its load case, and from a load case to its
 * number and its load nature. getLoadCase and getLoadNature both read an ElementId parameter and
 * resolve it in the element's own document, so getLoadNature can be fed the result of getLoadCase
 * once that result is checked for null. Failures are asserted and logged rather than thrown.
 */
using System;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Analysis;


namespace BrareRio.DBUtils {
    public static class LoadHelper {

        #region Load Stuff

        /// <summary>
        /// Extracts the loops of a AreaLoad element as CurveArrArray.
        /// </summary>
        public static CurveArrArray extractLoops(AreaLoad al) {

            if (al == null)
                throw new ArgumentNullException();

            CurveArrArray outlines = new CurveArrArray();
            // Index i runs over the loops and j over the curves of loop i, so each CurveArray
            // keeps that loop's curve order.
            for (int i = 0; i < al.NumLoops; i++) {

                CurveArray outline = new CurveArray();
                for (int j = 0; j < al.get_NumCurves(i); j++) {
                    outline.Append(al.get_Curve(i, j));
                }
                outlines.Append(outline);
            }

            return outlines;
        }


        /// <summary>
        /// Returns the LoadCase of a given LoadBase. 
        /// </summary>
        static public LoadCase getLoadCase(LoadBase load) {

            if (load == null)
                throw new ArgumentNullException();

            ElementId loadCaseId = ElementId.InvalidElementId;

            // Only the resulting id is checked, not the return value of readParameter; an id still
            // equal to InvalidElementId counts as failure.
            Parameters.readParameter(load, BuiltInParameter.LOAD_CASE_PARAM, out loadCaseId);

            if (loadCaseId == ElementId.InvalidElementId) {
                Debug.rvt_assert(false);
                Application.instance().logError("LoadHelper.getLoadCase(): Failed to determine load case.");
                return null;
            }

            // The id is resolved in load.Document, the document the load belongs to.
            LoadCase loadCase = DocumentHelper.getElement<LoadCase>(load.Document, loadCaseId);

            return loadCase;
        }


        /// <summary>
        /// Returns the number of the given LoadCase as obtained by its corresponding parameter.
        /// </summary>
        static public int getLoadCaseNumber(LoadCase loadCase) {

            if (loadCase == null)
                throw new ArgumentNullException();

            int nr = 0;

            bool ok = Parameters.readParameter(loadCase, BuiltInParameter.HOST_LOAD_CASE_PARAM, out nr);
            // A failed read is asserted and logged, yet nr is still returned rather than null or
            // an exception.
            if (!ok) {
                Debug.rvt_assert(false);
                Application.instance().logError("LoadHelper.getLoadCaseNumber(): Failed to determine load case number.");
            }

            return nr;
        }


        /// <summary>
        /// Returns the nature of the given LoadCase as obtained by its corresponding parameter.
        /// </summary>
        static public LoadNature getLoadNature(LoadCase loadCase) {

            if (loadCase == null)
                throw new ArgumentNullException();

            ElementId loadNatureId = ElementId.InvalidElementId;
           
            // Same pattern as getLoadCase: the nature id is checked for InvalidElementId, then
            // looked up in the load case's document.
            Parameters.readParameter(loadCase, BuiltInParameter.HOST_LOAD_CASE_NATURE_PARAM, out loadNatureId);

            if (loadNatureId == ElementId.InvalidElementId) {
                Debug.rvt_assert(false);
                Application.instance().logError("LoadHelper.getLoadNature(): Failed to determine load nature.");
                return null;
            }

            LoadNature loadNature = DocumentHelper.getElement<LoadNature>(loadCase.Document, loadNatureId);

            return loadNature;
        }


        #endregion
    }
}
