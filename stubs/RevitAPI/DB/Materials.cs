// Stand-in for Revit's API (Autodesk.Revit.DB, DB.Structure): the structural data of materials.
// A material points at a property set element, which holds either a typed structural asset or
// plain parameters. Values are in Revit's internal units, as the host sets them. Written from
// the project's calls.
namespace Autodesk.Revit.DB.Structure
{
  public enum StructuralMaterialType { Undefined, Steel, Concrete, Wood, Other, Generic }
}

namespace Autodesk.Revit.DB
{
  public enum StructuralAssetClass { Undefined, Generic, Metal, Concrete, Wood }

  public partial class Material
  {
    /// <summary>The id of the material's structural property set element.</summary>
    public ElementId StructuralAssetId { get; set; } = ElementId.InvalidElementId;
  }

  public partial class StructuralAsset
  {
    public StructuralAsset(string name, StructuralAssetClass assetClass) { Name = name; StructuralAssetClass = assetClass; }
    public string Name { get; set; }
    public StructuralAssetClass StructuralAssetClass { get; }
    public string SubClass { get; set; }
    public XYZ ShearModulus { get; set; } = XYZ.Zero;
    public XYZ YoungModulus { get; set; } = XYZ.Zero;
    public XYZ ThermalExpansionCoefficient { get; set; } = XYZ.Zero;
    public double UnitWeight { get; set; }
    public double MinimumYieldStress { get; set; }
    public double MinimumTensileStrength { get; set; }
    public double ConcreteCompression { get; set; }
  }

  /// <summary>Holds a structural asset, or with none only the parameters the host adds to it.</summary>
  public partial class PropertySetElement : Element
  {
    private readonly StructuralAsset m_asset;
    public PropertySetElement(Document document, StructuralAsset asset) : base(document) { m_asset = asset; }
    public StructuralAsset GetStructuralAsset() { return m_asset; }
  }

  public partial class CompoundStructure
  {
    /// <summary>The index of the layer whose material the structural analysis uses; -1 for none.</summary>
    public int StructuralMaterialIndex { get; set; } = -1;

    /// <summary>The layer's material, or the invalid id for an index that names no layer.</summary>
    public ElementId GetMaterialId(int layerIdx)
    {
      return layerIdx >= 0 && layerIdx < m_layers.Count ? m_layers[layerIdx].MaterialId : ElementId.InvalidElementId;
    }
  }
}
