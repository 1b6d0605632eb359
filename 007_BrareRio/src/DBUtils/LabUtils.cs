/*
 * Stores small per-project data in a hidden text parameter on the project information element. An
 * object is written with DataContractSerializer, Base64-encoded and set as the parameter's string,
 * then read back the reverse way. When the parameter is missing, GetOrCreateNODParameter creates
 * it through the shared-parameter chain (GetDefinition, GetSharedParamsFile,
 * GetOrCreateSharedParamsGroup, GetOrCreateSharedParamsDefinition) and binds it as an instance
 * parameter to the chosen categories. Most failures in that chain are shown with ErrorMsg and
 * turned into null or Result.Failed rather than thrown, so callers must check return values.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Joins the stored names into an assembly-qualified name (typeName "A.B" and assemblyName "C"
    /// give "A.B, C"); Type.GetType returns null when that name cannot be resolved.
    /// </summary>
    internal class SimpleSerializationBinder : System.Runtime.Serialization.SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
        }
    }

    /// <summary>
    /// Sample of how to implement a scheme of serializing data into a parameter via simple MemoryStream
    /// </summary>
    /// <remarks>
    /// We could use real Entity (requires external references), but we are going to ignore this for now
    /// </remarks>
    public static class LabUtils
    {
        public const string ParamGroupName = "BrareRio";
        public const string ParamName = "ElbenorExportDlg";

        /// <summary>
        /// Modal dialog used by the failure paths below; it blocks until the user dismisses it.
        /// </summary>
        public static void ErrorMsg(
            String msg)
        {
            TaskDialog.Show("Error:", msg);
        }

        /// <summary>
        /// Returns null when the project information element has no parameter of that name; the
        /// get-or-create and read paths rely on that null.
        /// </summary>
        public static Parameter GetNODParameter(
            Document doc,
            string paramName)
        {
            Element elem = GetProjectInfoElem(doc);
            Parameter para = Parameters.getParameterByName(elem, paramName);
            return para;
        }

        /// <summary>
        /// Looks up, creates if absent, then looks up again, because CreateSharedParameter only
        /// reports success and does not return the new Parameter. The parameter is a hidden Text
        /// instance parameter bound to the Project Information category under the shared group
        /// "BrareRio_NOD_Data".
        /// </summary>
        public static Parameter GetOrCreateNODParameter(
            Document doc,
            string paramName)
        {
            Parameter para = GetNODParameter(doc, paramName);
            if (para == null)
            {
                Result r = CreateSharedParameter(doc, "BrareRio_NOD_Data", paramName, ParameterType.Text, BuiltInCategory.OST_ProjectInformation, false);
                if (r != Result.Succeeded)
                {
                    throw new Exception("Failed to create NOD Parameter.");
                }
            }
            // A null here means binding reported success but the parameter still cannot be found
            // on the element.
            para = GetNODParameter(doc, paramName);
            if (para == null)
            {
                throw new Exception("Failed to create NOD Parameter.");
            }
            return para;
        }

        /// <summary>
        /// Returns every parameter of the project information element, built-in ones included, not
        /// only those created here.
        /// </summary>
        public static Autodesk.Revit.DB.ParameterSet GetAllNODParameters(
            Document doc)
        {
            Element elem = GetProjectInfoElem(doc);
            return elem.Parameters;
        }

        public static void DeleteNODParameter(
            Document doc,
            string paramName)
        {
            Parameter para = GetNODParameter(doc, paramName);
            if (para != null)
            {
                // Removing the definition's binding drops the parameter from every category it was
                // bound to, not only from the project information element.
                bool bRemoved = doc.ParameterBindings.Remove(para.Definition);
                Debug.rvt_assert(bRemoved);
            }
        }

        /// <summary>
        /// Returns null when there is no parameter, when it has no string value, or on any
        /// exception while decoding Base64 or deserializing (a type mismatch with T included), so a
        /// null result cannot tell these cases apart.
        /// </summary>
        public static T DeserializeFromNODParameter<T>(
            Document doc,
            string paramName) where T : class
        {
            try
            {
                Parameter para = GetNODParameter(doc, paramName);
                if (para == null)
                {
                    return null;
                }
                string paraValue = para.AsString();
                if (paraValue == null)
                {
                    return null;
                }
                MemoryStream memStream = new MemoryStream(Convert.FromBase64String(paraValue));
                memStream.Position = 0;
                System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(T));

                T retVal = (T)serializer.ReadObject(memStream);
                return retVal;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Mirror of DeserializeFromNODParameter: the XML is copied into a byte array,
        /// Base64-encoded so it fits a Text parameter, then written, creating the parameter first
        /// if needed. Both steps modify the document, so a Revit transaction must be open.
        /// </summary>
        public static void SerializeToNODParameter<T>(
            Document doc,
            string paramName,
            T obj) where T : class
        {
            //serialize
            System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(T));
            MemoryStream memStream = new MemoryStream();
            serializer.WriteObject(memStream, obj);
            // Rewind after writing; otherwise Read would start at the end and copy nothing.
            memStream.Position = 0;
            byte[] buf = new byte[memStream.Length];
            memStream.Read(buf, 0, (int)memStream.Length);
            memStream.Position = 0;
            string strBase64 = Convert.ToBase64String(buf);
            Parameter para = GetOrCreateNODParameter(doc, paramName);
            bool set = para.Set(strBase64);
            Debug.rvt_assert(set);
        }

        /// <summary>
        /// Convenience overload that wraps a single built-in category in a CategorySet and
        /// delegates.
        /// </summary>
        public static Result CreateSharedParameter(Document doc, string groupName, string paramName, ParameterType paramType, BuiltInCategory category, bool visible)
        {
            CategorySet catSet = doc.Application.Create.NewCategorySet();
            catSet.Insert(doc.Settings.Categories[category]);
            return CreateSharedParameter(doc, groupName, paramName, paramType, catSet, visible);
        }

        public static Result CreateSharedParameter(Document doc, string groupName, string paramName, ParameterType paramType, BuiltInCategory category, BuiltInParameterGroup builtInGroup, bool visible)
        {
            CategorySet catSet = doc.Application.Create.NewCategorySet();
            catSet.Insert(doc.Settings.Categories[category]);
            return CreateSharedParameter(doc, groupName, paramName, paramType, catSet, builtInGroup, visible);
        }

        /// <summary>
        /// Gets or creates the definition in the shared-parameter file, then binds it as an
        /// instance parameter to all categories in catSet; any exception is shown and reported as
        /// Result.Failed.
        /// </summary>
        public static Result CreateSharedParameter(Document doc, string groupName, string paramName, ParameterType paramType, CategorySet catSet, bool visible)
        {
            try
            {
                Definition def = GetDefinition(doc, groupName, paramName, paramType, catSet, visible);
                Binding newBinding = doc.Application.Create.NewInstanceBinding(catSet);
                doc.ParameterBindings.Insert(def, newBinding);
            }
            catch (Exception ex)
            {
                ErrorMsg("Error binding shared parameter: " + ex.Message);
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Same as the overload above, but files the parameter under builtInGroup in the element's
        /// parameter list.
        /// </summary>
        public static Result CreateSharedParameter(Document doc, string groupName, string paramName, ParameterType paramType, CategorySet catSet, BuiltInParameterGroup builtInGroup, bool visible)
        {
            try
            {
                Definition def = GetDefinition(doc, groupName, paramName, paramType, catSet, visible);
                Binding newBinding = doc.Application.Create.NewInstanceBinding(catSet);
                doc.ParameterBindings.Insert(def, newBinding, builtInGroup);
            }
            catch (Exception ex)
            {
                ErrorMsg("Error binding shared parameter: " + ex.Message);
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Matches binding definitions by name, ignoring case; if several match, only the last one
        /// visited is removed.
        /// </summary>
        public static void DeleteSharedParameter(Document doc, string groupName, string paramName)
        {
            Definition def = null;

            DefinitionBindingMapIterator it = doc.ParameterBindings.ForwardIterator();
            while (it.MoveNext())
            {
                if (it.Key.Name.ToLower() == paramName.ToLower())
                {
                    def = it.Key;
                }
            }

            if (def != null)
            {
                doc.ParameterBindings.Remove(def);
            }
        }

        public static DefinitionFile GetSharedParamsFile(Document doc)
        {
            // GetTempFileName creates a new empty file with a unique name on each call. Pointing
            // SharedParametersFilename at it replaces the application's previous setting, and
            // OpenSharedParameterFile then opens this empty file, so groups and definitions are
            // always created fresh.
            string tempPath = System.IO.Path.GetTempFileName();
            StreamWriter writer = new StreamWriter( tempPath );
            writer.Close();
            doc.Application.SharedParametersFilename = tempPath;
            String s1 = doc.Application.SharedParametersFilename;
            try
            {
                DefinitionFile defFile = doc.Application.OpenSharedParameterFile();
                return defFile;
            }
            catch (Exception ex)
            {
                ErrorMsg("Cannnot open shared params file:" + ex.Message);
                return null;
            }
        }

        public static DefinitionGroup GetOrCreateSharedParamsGroup(DefinitionFile sharedParametersFile, string groupName)
        {
            // The Groups indexer yields null for an unknown name, which triggers creation; a
            // failing Create is reported with the file's name and gives null.
            DefinitionGroup defGroup = sharedParametersFile.Groups[groupName];
            if (defGroup == null)
            {
                try
                {
                    defGroup = sharedParametersFile.Groups.Create(groupName);
                }
                catch
                {
                    defGroup = null;
                    ErrorMsg("Failed to write info File " + sharedParametersFile.Filename);
                }
            }
            return defGroup;
        }

        public static Definition GetOrCreateSharedParamsDefinition(DefinitionGroup defGroup, ParameterType defType, string defName, bool visible)
        {
            // Exceptions from Create are swallowed and returned as null; GetDefinition shows the
            // message.
            Definition def = defGroup.Definitions[defName];

            if (def == null)
            {
                try
                {
                    def = defGroup.Definitions.Create(defName, defType, visible);
                }
                catch (Exception)
                {
                    def = null;
                }
            }

            return def;
        }

        public static void DeleteSharedParamsDefinition(DefinitionGroup defGroup, string defName)
        {
            Definition def = defGroup.Definitions[defName];

            if (def != null)
            {
                int n = defGroup.Definitions.Erase(def);
                Debug.rvt_assert(n == 1);
            }
        }

        public static Element GetProjectInfoElem(Document doc)
        {
            return doc.ProjectInformation;
        }

        /// <summary>
        /// Each get-or-create step returns null on failure, and each shows its own message, so the
        /// user sees which step broke.
        /// </summary>
        private static Definition GetDefinition(Document doc, string groupName, string paramName, ParameterType paramType, CategorySet catSet, bool visible)
        {
            try
            {
                DefinitionFile sharedParamsFile = GetSharedParamsFile(doc);
                if (sharedParamsFile == null)
                {
                    ErrorMsg("Error getting the shared params file.");
                    return null;
                }

                DefinitionGroup defGroup = GetOrCreateSharedParamsGroup(sharedParamsFile, groupName);
                if (defGroup == null)
                {
                    ErrorMsg("Error getting the shared params group.");
                    return null;
                }

                Definition def = GetOrCreateSharedParamsDefinition(defGroup, paramType, paramName, visible);
                if (def == null)
                {
                    ErrorMsg("Error creating invisible per-doc parameter.");
                    return null;
                }

                return def;
            }
            catch (Exception ex)
            {
                ErrorMsg("Error binding shared parameter: " + ex.Message);
                return null;
            }
        }
    }
}
