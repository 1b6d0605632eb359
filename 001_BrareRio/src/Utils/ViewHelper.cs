using Autodesk.Revit.DB;

namespace BrareRio.Utils {
    public static class ViewHelper {
        /// <summary>
        /// The first 3D view of the document that is not a template, or null.
        /// </summary>
        public static View3D getFirst3DView(Document doc)
        {
            foreach (View3D view in new FilteredElementCollector(doc).OfClass(typeof(View3D)))
            {
                if (!view.IsTemplate)
                {
                    return view;
                }
            }
            return null;
        }
    }
}
