using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils.detail
{
	/// <summary>
	/// Base for the strategies that read structural properties from a material, either from its
	/// structural asset, its property set element, or neither.
	/// </summary>
	internal abstract class MaterialPropertyCollector
	{
        /// <summary>
        /// Collects the material's properties.
        /// </summary>
        /// <param name="properties">Receives the material's properties.</param>
        /// <returns>true if successful</returns>
        public abstract bool collect(out MaterialProperties properties);

        /// <summary>
        /// Creates a MaterialPropertyCollector suitable to collect properties of the given material.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <returns>A MaterialPropertyCollector.</returns>
        /// <exception cref="System.ArgumentNullException">The material is null.</exception>
        public static MaterialPropertyCollector createCollector(Material material)
        {
            if (material == null)
                throw new ArgumentNullException();

            // A failure while resolving the asset id is treated the same as a missing asset, so it
            // falls through to the dummy collector.
            PropertySetElement propSetElem = null;
            try
            {
                ElementId aspectId = material.StructuralAssetId;
                propSetElem = DocumentHelper.getElement<PropertySetElement>(material.Document, aspectId);
            }
            catch (Exception)
            {
                // fails just means that the material asset is not available
                propSetElem = null;
            }

            if (propSetElem != null)
            {
                // The typed asset is preferred; when a property set has no asset, its built-in
                // parameters are read instead.
                StructuralAsset asset = propSetElem.GetStructuralAsset();
                if (asset != null)
                    return new MaterialPropertyCollectorByAsset(asset);
                else
                    return new MaterialPropertyCollectorByAspect(propSetElem);
            }

            // The dummy collector always reports failure, so callers receive Undefined properties.
            Application.instance().logWarning("Material does neither have a Structural Asset nor a Structural Aspect. The material properties cannot be determined.", material);
            return new MaterialPropertyCollectorDummy();
        }
    }
}
