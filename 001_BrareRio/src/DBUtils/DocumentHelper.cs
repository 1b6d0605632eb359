using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Looks elements up by id; an id that finds nothing, or an element of another type, gives null.
    /// </summary>
    public static class DocumentHelper
    {
        public static T getElement<T>(Document doc, ElementId id) where T : Element
        {
            return getElement(doc, id) as T;
        }

        public static Element getElement(Document doc, ElementId id)
        {
            return doc.GetElement(id);
        }
    }
}
