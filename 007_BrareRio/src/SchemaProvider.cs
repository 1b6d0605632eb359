using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BrareRio
{
    /// <summary>
    /// Builds the extensible storage schemas used by the add-in.
    /// </summary>
    public sealed class SchemaProvider
    {
        public enum Schema
        {
            Positioning,
            NOD
        }

        private static SchemaProvider s_instance;

        public static SchemaProvider instance()
        {
            if (s_instance == null)
            {
                s_instance = new SchemaProvider();
            }
            return s_instance;
        }

        /// <summary>
        /// A schema already registered in the session is looked up and reused; it is built only
        /// when it is missing.
        /// </summary>
        public Autodesk.Revit.DB.ExtensibleStorage.Schema getSchema(Schema schema)
        {
            switch (schema)
            {
                case Schema.Positioning:
                    return createPositioningSchema();
                case Schema.NOD:
                    return createNODSchema();
                default:
                    throw new System.Exception("Unknown Schema.");
            }
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema createPositioningSchema()
        {
            // The GUID identifies the schema in stored data; changing it or any field makes
            // existing data unreadable under the new schema.
            Guid guid = new Guid("7A53D135-D887-41B1-91D4-11BF3D20518F");
            Autodesk.Revit.DB.ExtensibleStorage.Schema registered = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(guid);
            if (registered != null)
                return registered;
            SchemaBuilder schemaBuilder = new SchemaBuilder(guid);
            schemaBuilder.SetSchemaName("BrareRio_Schema_Positioning");
            schemaBuilder.SetVendorId("VENDORID");
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

            // Create a field to store category information
            FieldBuilder fieldBuilderCategory = schemaBuilder.AddSimpleField("Category", typeof(int));
            fieldBuilderCategory.SetDocumentation("The positioning string had been created using this category.");

            // Create a field to store element type
            FieldBuilder fieldBuilderElementType = schemaBuilder.AddSimpleField("ElementType", typeof(string));
            fieldBuilderElementType.SetDocumentation("The positioning string had been created using this element type.");

            // Create a field to store level information
            FieldBuilder fieldBuilderLevel = schemaBuilder.AddSimpleField("Level", typeof(string));
            fieldBuilderLevel.SetDocumentation("The positioning string had been created using this element level.");

            // Create a field to store brarerio level parameter information
            FieldBuilder fieldBuilderBrarerioLevel = schemaBuilder.AddSimpleField("BrarerioLevel", typeof(string));
            fieldBuilderBrarerioLevel.SetDocumentation("The positioning string had been created using this brarerio level parameter value.");

            // Create a field to store material information
            FieldBuilder fieldBuilderMaterial = schemaBuilder.AddSimpleField("Material", typeof(string));
            fieldBuilderMaterial.SetDocumentation("The positioning string had been created using this material.");

            // Create a field to store volume information
            FieldBuilder fieldBuilderVolume = schemaBuilder.AddSimpleField("Volume", typeof(double));
            // Volume is stored as a plain number with a custom unit type, with no unit conversion
            // applied.
            fieldBuilderVolume.SetUnitType(UnitType.UT_Custom);
            fieldBuilderVolume.SetDocumentation("The positioning string had been created using this element volume.");

            // Create a field to store info about the consider geometry setting
            FieldBuilder fieldBuilderConsGeom = schemaBuilder.AddSimpleField("ConsiderGeometrySetting", typeof(bool));
            fieldBuilderConsGeom.SetDocumentation("The positioning string had been created using this 'Consider Geometry' setting.");

            // Create a field to store info about the consider material setting
            FieldBuilder fieldBuilderConsMat = schemaBuilder.AddSimpleField("ConsiderMaterialSetting", typeof(bool));
            fieldBuilderConsMat.SetDocumentation("The positioning string had been created using this 'Consider Material' setting.");

            // Finally, release building for this schema
            return schemaBuilder.Finish();
        }

        private Autodesk.Revit.DB.ExtensibleStorage.Schema createNODSchema()
        {
            // The GUID identifies the schema in stored data; changing it or any field makes
            // existing data unreadable under the new schema.
            Guid guid = new Guid("602F34EE-B3B5-4E5C-85E2-7F3E6FE38D65");
            Autodesk.Revit.DB.ExtensibleStorage.Schema registered = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(guid);
            if (registered != null)
                return registered;
            SchemaBuilder schemaBuilder = new SchemaBuilder(guid);
            schemaBuilder.SetSchemaName("BrareRio_Schema_NOD");
            schemaBuilder.SetVendorId("VENDORID");
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

            // Create a field to store the NOD records
            FieldBuilder fieldBuilderRecordList = schemaBuilder.AddArrayField("RecordList", typeof(string));
            fieldBuilderRecordList.SetDocumentation("The NOD records, each stored as 'kwh-kwl-recordIdx//Base64 data'.");

            // Finally, release building for this schema
            return schemaBuilder.Finish();
        }
    }
}
