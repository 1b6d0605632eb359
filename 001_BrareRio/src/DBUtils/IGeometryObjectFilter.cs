/*
 * Declares a yes-or-no test that implementers apply to one Revit geometry object.
 */
using Autodesk.Revit.DB;

namespace BrareRio.DBUtils
{
    public interface IGeometryObjectFilter
    {
        bool passesFilter( GeometryObject geo );
    }
}
