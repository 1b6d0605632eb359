using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Utils;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Provides convenient functions for managing revit materials.
    /// </summary>
	public static class MaterialHelper
	{
        /// <summary>
        /// Gets the material of the given element.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <returns>The material's ID.</returns>
        public static ElementId getElementMaterial(Element elem)
        {
            // The type is looked up first because the compound-structure, type-parameter and type
            // material-parameter steps all read from it; a null type skips those steps.
            Element elem_type = DocumentHelper.getElement(elem.Document, elem.GetTypeId());
            {
                HostObjAttributes hostObjAttrib = elem_type as HostObjAttributes;
                if (hostObjAttrib != null)
                {
                    CompoundStructure cs = hostObjAttrib.GetCompoundStructure();
                    if (cs != null)
                    {
                        // try structural material first
                        ElementId matId = cs.GetMaterialId(cs.StructuralMaterialIndex);
                        // An invalid id here means no structural layer material is set, so the
                        // search falls through to the layers marked with the Structure function.
                        if (matId != ElementId.InvalidElementId)
                            return matId;
                        // if that doesn't work, we get the structure and look for the assigned material
                        foreach (CompoundStructureLayer layer in cs.GetLayers())
                        {
                            if (layer.Function == MaterialFunctionAssignment.Structure)
                            {
                                if (layer.MaterialId != ElementId.InvalidElementId)
                                    return layer.MaterialId;
                                // A structural layer without its own material takes the category
                                // material; if that is invalid too, the loop goes on to the next
                                // layer.
                                if (getCategoryMaterial(elem) != ElementId.InvalidElementId)
                                    return getCategoryMaterial(elem);
                            }
                        }
                    }
                }
            }

            {
                // If the element is an instance of a hosted family, we first check the instance's
                // parameter for the material type and if its valid, we use it.
                Parameter typeParam = elem.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_TYPE);
                if (typeParam != null)
                {
                    ElementId matId = ElementId.InvalidElementId;
                    // The instance parameter is read before the type's, so a material set on the
                    // instance overrides the type default.
                    if (Parameters.readParameter(typeParam, out matId) == true && matId != ElementId.InvalidElementId)
                        return matId;
                }

                // If that doesn't work, the parameter of the corresponding element type is checked.
                typeParam = elem_type != null ? elem_type.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_TYPE) : null;
                if (typeParam != null)
                {
                    ElementId matId = ElementId.InvalidElementId;
                    if (Parameters.readParameter(typeParam, out matId) == true && matId != ElementId.InvalidElementId)
                        return matId;
                }
            }

            {
                // we then get the materials used for the element's faces
                MaterialSet materials = elem.Materials;
                if (materials != null)
                {
                    // if there are no materials we use the material assigned to the element's category
                    if (materials.IsEmpty)
                    {
                        if (getCategoryMaterial(elem) != ElementId.InvalidElementId)
                        {
                            return getCategoryMaterial(elem);
                        }
                    }
                    // if there is exactly one material it is used
                    else if (materials.Size == 1)
                    {
                        // With exactly one face material the answer is unambiguous; two or more
                        // are left for the last step below.
                        foreach (Material material in materials)
                        {
                            if (material != null)
                            {
                                return material.Id;
                            }
                        }
                    }
                }
            }

            {
                // if that still doesn't work, we look for "parameter elements" in both
                // the type and the element itself and use the one with the first valid
                // material reference
                if (elem_type != null)
                {
                    // Type parameters are searched before instance parameters, and within each the
                    // first valid material reference in parameter order is returned.
                    IList<Parameter> paramElems = findMaterialParameters(elem_type);
                    foreach (Parameter param in paramElems)
                    {
                        if (param.AsElementId() != ElementId.InvalidElementId)
                        {
                            return param.AsElementId();
                        }
                    }
                }

                IList<Parameter> instanceParamElems = findMaterialParameters(elem);
                foreach (Parameter instanceParam in instanceParamElems)
                {
                    if (instanceParam.AsElementId() != ElementId.InvalidElementId)
                    {
                        return instanceParam.AsElementId();
                    }
                }
            }

            {
                // as a last resort we try our luck with the element's category
                if (getCategoryMaterial(elem) != ElementId.InvalidElementId)
                {
                    return getCategoryMaterial(elem);
                }
            }

            {
                // if we still don't have a material, we also accept multiple face materials, just using the first one
                MaterialSet materials = elem.Materials;
                // Only a set with two or more materials can reach this point, because an empty or
                // single-entry set would already have returned above unless its one entry was
                // null.
                if (materials != null && !materials.IsEmpty)
                {
                    // This warning is logged before the first entry is chosen, so it appears even
                    // when the choice ends up arbitrary.
                    Application.instance().logWarning(string.Format("Multiple materials found for element {0}", elem.Id));
                    foreach (Material material in materials)
                    {
                        if (material != null)
                        {
                            return material.Id;
                        }
                    }
                }
            }

            Application.instance().logWarning(string.Format("No material found for element {0}", elem.Id));
            // Callers must handle the invalid id, because getMaterialType maps it to Undefined.
            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Gets the structural material type of a given material.
        /// </summary>
        /// <param name="materialId">The ID of the material.</param>
        /// <param name="doc">The document containing the material.</param>
        /// <returns>The material's type. This is Undefined if any input parameter is invalid.</returns>
        public static StructuralMaterialType getMaterialType(ElementId materialId, Document doc)
        {
            // An invalid id returns Undefined early, without calling into the document.
            if (materialId == ElementId.InvalidElementId)
                return StructuralMaterialType.Undefined;

            try
            {
                // A non-material element casts to null, which the overload below turns into
                // Undefined.
                Material mat = doc.GetElement(materialId) as Material;
                return getMaterialType(mat);
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false);
                Application.instance().logError("Determining the material type failed.", e);
                return StructuralMaterialType.Undefined;
            }
        }

        /// <summary>
        /// Gets the structural material type of a given material.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <returns>The material's type. This is Undefined if the given material is null.</returns>
        public static StructuralMaterialType getMaterialType(Material material)
        {
            if (material == null)
                return StructuralMaterialType.Undefined;

            MaterialProperties properties = new MaterialProperties();
            // A collector that fails, including the one used when no structural data exists,
            // yields Undefined instead of a partly filled class.
            if (getMaterialProperties(material, out properties))
                return properties.Class;
            return StructuralMaterialType.Undefined;
        }

        /// <summary>
        /// Gets the given material's properties.
        /// </summary>
        /// <param name="material">The material.</param>
        /// <param name="properties">Receives the material properties if the material is valid.</param>
        /// <returns>True if the material is valid and its properties could be retrieved.</returns>
        public static bool getMaterialProperties(Material material, out MaterialProperties properties)
        {
            // The properties are initialised before any early return so the out value is always
            // defined with an Undefined class.
            properties = new MaterialProperties();
            properties.Class = StructuralMaterialType.Undefined;

            if (material == null)
                return false;

            try
            {
                // The collector is chosen from the material's structural data, and any exception
                // from it becomes false.
                detail.MaterialPropertyCollector collector = detail.MaterialPropertyCollector.createCollector(material);
                return collector.collect(out properties);
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false);
                Application.instance().logError(string.Format("Failed to determine properties of material {0}", material.Id), e);
                return false;
            }
        }

        private static ElementId getCategoryMaterial(Element elem)
        {
            if (elem != null && elem.Category != null)
            {
                Autodesk.Revit.DB.Material material = elem.Category.Material;
                if (material != null)
                {
                    return material.Id;
                }
            }
            return ElementId.InvalidElementId;
        }

        private static IList<Parameter> findMaterialParameters(Element elem)
        {
            List<Parameter> list = new List<Parameter>();
            if (elem == null)
            {
                return list;
            }

            foreach (Parameter parameter in elem.Parameters)
            {
                // only parameters referencing an element
                if (parameter.StorageType == StorageType.ElementId)
                {
                    Definition definition = parameter.Definition;
                    if (definition != null)
                    {
                        // make sure that we are only dealing with material parameters of the materials group...
                        if (definition.ParameterGroup == BuiltInParameterGroup.PG_MATERIALS && definition.ParameterType == ParameterType.Material)
                        {
                            list.Add(parameter);
                        }
                    }
                }
            }

            return list;
        }
    }
}
