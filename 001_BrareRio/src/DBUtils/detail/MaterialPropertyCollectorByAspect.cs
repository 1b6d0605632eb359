/*
 * Fills a MaterialProperties record from the structural parameters of a PropertySetElement.
 * createCollector picks this path when the property set element gives no StructuralAsset. Each
 * value is read through Parameters.readParameter, which returns false when the parameter is
 * missing or has another storage type. Any value that cannot be read keeps what the
 * MaterialProperties constructor set, and the stresses, moduli and unit weight that are read go
 * through UnitConverter.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils.detail
{
	internal class MaterialPropertyCollectorByAspect : MaterialPropertyCollector
	{
        /// <summary>
        /// Set once in the constructor, which rejects null, so collect can use it without a null
        /// check.
        /// </summary>
        private PropertySetElement m_aspect = null;

        public MaterialPropertyCollectorByAspect(PropertySetElement aspect)
        {
            if (aspect == null)
                throw new ArgumentNullException();
            m_aspect = aspect;
        }

        public override bool collect(out MaterialProperties properties)
        {
            properties = new MaterialProperties();
            try
            {
                int type = 0;
                // The class parameter is stored as an integer and is cast straight to
                // StructuralMaterialType, so whatever number the parameter holds passes through
                // unchanged.
                if (Parameters.readParameter(m_aspect, BuiltInParameter.PHY_MATERIAL_PARAM_CLASS, out type))
                {
                    properties.Class = (StructuralMaterialType)type;
                }
                else
                {
                    properties.Class = StructuralMaterialType.Undefined;
                }

                // Read directly into the field; if the parameter is missing or is not a String
                // parameter, the field is set to an empty string.
                Parameters.readParameter(m_aspect, BuiltInParameter.PHY_MATERIAL_PARAM_SUBCLASS, out properties.SubClass);

                double val = 0.0;
                if (Parameters.readParameter(m_aspect, BuiltInParameter.PHY_MATERIAL_PARAM_SHEAR_MODULUS_X, out val))
                {
                    properties.ShearModulusX = UnitConverter.toMegaPascal(val);
                }

                val = 0.0;
                if (Parameters.readParameter(m_aspect, BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT, out val))
                {
                    properties.UnitWeight = UnitConverter.toKiloNewtonPerCubicMeter(val);
                }

                val = 0.0;
                if (Parameters.readParameter(m_aspect, BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MODULUS_X, out val))
                {
                    properties.YoungModulusX = UnitConverter.toMegaPascal(val);
                }
                
                val = 0.0;
                if (Parameters.readParameter(m_aspect, BuiltInParameter.PHY_MATERIAL_PARAM_MINIMUM_YIELD_STRESS, out val))
                {
                    properties.YieldStress = UnitConverter.toMegaPascal(val);
                }

                val = 0.0;
                if (Parameters.readParameter(m_aspect, BuiltInParameter.PHY_MATERIAL_PARAM_MINIMUM_TENSILE_STRENGTH, out val))
                {
                    properties.TensileStrength = UnitConverter.toMegaPascal(val);
                }

                val = 0.0;
                if (Parameters.readParameter(m_aspect, BuiltInParameter.PHY_MATERIAL_PARAM_THERM_EXPAN_COEFF_X, out val))
                {
                    // Copied without conversion, unlike the stresses and moduli around it.
                    properties.ThermalExpansionCoefficientX = val;
                }

                val = 0.0;
                if (Parameters.readParameter(m_aspect, BuiltInParameter.PHY_MATERIAL_PARAM_CONCRETE_COMPRESSION, out val))
                {
                    properties.ConcreteCompression = UnitConverter.toMegaPascal(val);
                }

                // Returns true even when none of the parameters could be read. Only an exception
                // gives false, and by then properties may already hold some values.
                return true;
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false);
                Application.instance().logError("Failed to determine material properties from Aspect.", e);
                return false;
			}
        }
    }
}
