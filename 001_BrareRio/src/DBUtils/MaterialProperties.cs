using Autodesk.Revit.DB.Structure;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Stores the values of a structural material in a convenient struct.
    /// </summary>
    public struct MaterialProperties
    {
        /// <summary>
        /// Structural material category; SubClass holds a free-form name within it.
        /// </summary>
        public StructuralMaterialType Class;
        public string SubClass;
        /// <summary>
        /// Plain value fields with no units or validation; a default instance leaves every value
        /// zero and SubClass null.
        /// </summary>
        public double ShearModulusX, UnitWeight, YoungModulusX, YieldStress,
                             TensileStrength, ThermalExpansionCoefficientX, ConcreteCompression;
    }
}
