/*
 * Used by createCollector when a material has no property set element; collect always returns
 * false with a freshly constructed MaterialProperties.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils.detail
{
	internal class MaterialPropertyCollectorDummy : MaterialPropertyCollector
	{
        public MaterialPropertyCollectorDummy()
        {
        }

        public override bool collect(out MaterialProperties properties)
        {
            properties = new MaterialProperties();
            return false;
        }
    }
}
