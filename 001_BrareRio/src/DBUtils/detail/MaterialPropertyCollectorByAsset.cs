/*
 * Fills a MaterialProperties record from a StructuralAsset, which createCollector chooses when the
 * material's property set element yields one. The asset's class is mapped onto
 * StructuralMaterialType, and stresses, moduli and unit weight are converted with UnitConverter.
 * Any exception is logged and turned into a false result.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils.detail
{
	internal class MaterialPropertyCollectorByAsset : MaterialPropertyCollector
	{
        private StructuralAsset m_asset = null;

        public MaterialPropertyCollectorByAsset(StructuralAsset asset)
        {
            if (asset == null)
                throw new ArgumentNullException();
            m_asset = asset;
        }

        public override bool collect(out MaterialProperties properties)
        {
            properties = new MaterialProperties();
            try 
	        {
                // Metal becomes Steel, and any class not named in a case becomes Other rather than
                // Undefined.
                switch (m_asset.StructuralAssetClass)
                {
                    case StructuralAssetClass.Undefined:
                        properties.Class = StructuralMaterialType.Undefined;
                        break;
                    case StructuralAssetClass.Metal:
                        properties.Class = StructuralMaterialType.Steel;
                        break;
                    case StructuralAssetClass.Wood:
                        properties.Class = StructuralMaterialType.Wood;
                        break;
                    case StructuralAssetClass.Concrete:
                        properties.Class = StructuralMaterialType.Concrete;
                        break;
                    case StructuralAssetClass.Generic:
                        properties.Class = StructuralMaterialType.Generic;
                        break;
                    default:
                        properties.Class = StructuralMaterialType.Other;
                        break;
                }
            
                // Copied as the asset holds it, with no mapping.
                properties.SubClass = m_asset.SubClass;

                // ShearModulus and YoungModulus are directional, and only their X components are
                // kept.
                properties.ShearModulusX        = UnitConverter.toMegaPascal(m_asset.ShearModulus.X);
                properties.UnitWeight           = UnitConverter.toKiloNewtonPerCubicMeter(m_asset.UnitWeight);
                properties.YoungModulusX        = UnitConverter.toMegaPascal(m_asset.YoungModulus.X);
                properties.YieldStress          = UnitConverter.toMegaPascal(m_asset.MinimumYieldStress);
                properties.TensileStrength      = UnitConverter.toMegaPascal(m_asset.MinimumTensileStrength);

                // Taken from the X component only and copied without unit conversion.
                properties.ThermalExpansionCoefficientX = m_asset.ThermalExpansionCoefficient.X;
                properties.ConcreteCompression = UnitConverter.toMegaPascal(m_asset.ConcreteCompression);

                return true;
            }
            catch (Exception e)
	        {
                // Callers receive false, but any fields assigned before the exception stay in the
                // out value.
                Debug.rvt_assert(false);
                Application.instance().logError("Failed to determine material properties from Asset.", e);
                return false;
			}
        }
    }
}
