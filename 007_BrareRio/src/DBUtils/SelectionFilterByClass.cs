using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Utility class which allows users to specify selections by element classes only.
    /// The class T should be derived from Autodesk.Revit.DB.Element
    /// </summary>
    /// <typeparam name="T">Element class to select</typeparam>
    public sealed class SelectionFilterByClass<T> : ISelectionFilter
    {
        /// <summary>
        /// Default false, so only whole elements can be picked and sub-element references are
        /// refused.
        /// </summary>
        private bool m_allowReferences;

        #region Construction

        public SelectionFilterByClass()
        { }

        #endregion

        #region ISelectionFilter members

        public bool AllowElement(Element elem)
        {
            // A runtime type test, so subclasses of T are accepted too.
            return elem is T;            
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return m_allowReferences;
        }

        #endregion
    }
}
