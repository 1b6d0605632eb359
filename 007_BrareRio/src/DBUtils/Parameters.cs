using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BrareRio.Utils;

namespace BrareRio.DBUtils
{
	/// <summary>
	/// Static helpers for reading typed Revit parameter values and for deriving an element's
	/// material, level and analytical projection type.
	/// </summary>
	public static class Parameters
	{
		/// <summary>
		/// Check whether a given REVIT element has a parameter of the given enum id
		/// </summary>
		/// <param name="elem">an element</param>
		/// <param name="param">a parameter id</param>
		/// <returns>true in case the parameter exists, false otherwise</returns>
		public static bool hasParameter(Element elem, BuiltInParameter param)
		{
			// A null element counts as having no parameter, so callers can pass the result of a
			// lookup straight in.
			if (elem == null)
				return false;
			return (null != elem.get_Parameter(param));
		}

		/// <summary>
		/// Determine whether project parameter with given name is available in project
		/// </summary>
		/// <param name="doc">project document</param>
		/// <param name="name">parameter name</param>
		/// <returns>true in case the parameter exists, false otherwise</returns>
		public static bool hasParameter(Document doc, string name)
		{
			// ATTENTION
			// Somehow the builtin enumeration 'BuiltInParameter' does not contain any project
			// parameters. Which is why we have to do our own lookup
			bool paramExists = false;
			// Walks every definition bound in the project and compares names exactly and
			// case-sensitively. The first match ends the scan, so duplicate names still give true.
			DefinitionBindingMapIterator bindIterator = doc.ParameterBindings.ForwardIterator();
			while (bindIterator.MoveNext())
			{
				Definition def = bindIterator.Key;
				if (def.Name.Equals(name))
				{
					paramExists = true;
					break;
				}
			}
			return paramExists;
		}

		/// <summary>
		/// Check whether a project parameter based on name exists within a project document
		/// </summary>
		/// <param name="doc">project document</param>
		/// <param name="param">parameter identifier</param>
		/// <returns>true in case parameter exists, false otherwise</returns>
		public static bool hasParameter(Document doc, ParameterProvider.Parameter param)
		{
			// Turns the project parameter identifier into its configured name and then does the
			// same name lookup as the string overload.
			string paramName = ParameterProvider.instance().getParameterName(param);
			return hasParameter(doc, paramName);
		}

		/// <summary>
		/// Check whether a given element is of a given category or not
		/// </summary>
		/// <param name="elem">the element</param>
		/// <param name="cat">a category</param>
		/// <param name="doc">the document where
		///	the element and category reside</param>
		public static bool hasCategory(Element elem, BuiltInCategory cat, Document doc)
		{
			// Compares category ids, not objects. The element must have a category and the
			// category must exist in the document's settings.
			return (elem.Category.Id == doc.Settings.Categories[cat].Id);
		}

		/// <summary>
		/// Retrieves parameter of an object based on its name 
		/// </summary>
		/// <param name="elem">the element which will be queried</param>
		/// <param name="name">the parameter name</param>
		public static Parameter getParameterByName(Element elem, string name)
		{
			// Returns whatever the name lookup yields, so callers must handle a null result. The
			// readParameter overloads below already do.
			return elem.get_Parameter(name);
		}

		//==============================================================================================
		//		PARAMETER VALUE EXTRACTION
		//==============================================================================================

		/// <summary>
		/// Read integer value from given parameter. This method
		/// ensures that the extracted value has correct storage type
		/// </summary>
		/// <param name="parameter">the parameter instance</param>
		/// <param name="value">the value for the parameter if read was successful</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Parameter parameter, out int value)
		{
			// Every reader sets the out value to a neutral default first, so a false return always
			// leaves a defined value behind.
			value = 0;
			if (parameter == null)
				return false;
			// Only integer storage is accepted. A double or string parameter gives false rather
			// than being converted.
			if (parameter.StorageType != StorageType.Integer)
				return false;
			value = parameter.AsInteger();
			return true;
		}
		/// <summary>
		/// Read double value from given parameter. This method
		/// ensures that the extracted value has correct storage type
		/// </summary>
		/// <param name="parameter">the parameter instance</param>
		/// <param name="value">the value for the parameter if read was successful</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Parameter parameter, out double value)
		{
			value = 0.0;
			if (parameter == null)
				return false;
			if (parameter.StorageType != StorageType.Double)
				return false;
			value = parameter.AsDouble();
			return true;
		}
		/// <summary>
		/// Read string value from given parameter. This method
		/// ensures that the extracted value has correct storage type
		/// </summary>
		/// <param name="parameter">the parameter instance</param>
		/// <param name="value">the value for the parameter if read was successful</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Parameter parameter, out string value)
		{
			value = "";
			if (parameter == null)
				return false;
			if (parameter.StorageType != StorageType.String)
				return false;
			// A string parameter can exist and still hold no value. That case counts as failure
			// and leaves value as the empty string.
			if (parameter.AsString() == null)
				return false;
			value = parameter.AsString();
			return true;
		}
		/// <summary>
		/// Read boolean value from given parameter. This method
		/// ensures that the extracted value has correct storage type
		/// </summary>
		/// <param name="parameter">the parameter instance</param>
		/// <param name="value">the value for the parameter if read was successful</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Parameter parameter, out bool value)
		{
			value = false;
			if (parameter == null)
				return false;
			// Revit stores yes/no parameters as integers. Any non-zero value reads as true, e.g. 1
			// or -1 gives true and 0 gives false.
			if (parameter.StorageType != StorageType.Integer)
				return false;
			int intValue = parameter.AsInteger();
			value = (intValue == 0 ? false : true);
			return true;
		}
		/// <summary>
		/// Read ElementId value from given parameter. This method
		/// ensures that the extracted value has correct storage type
		/// </summary>
		/// <param name="parameter">the parameter instance</param>
		/// <param name="value">the value for the parameter if read was successful</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Parameter parameter, out ElementId value)
		{
			value = ElementId.InvalidElementId;
			if (parameter == null)
				return false;
			if (parameter.StorageType != StorageType.ElementId)
				return false;
			// On failure the out value stays InvalidElementId, never null.
			if (parameter.AsElementId() == null)
				return false;
			value = parameter.AsElementId();
			return true;
		}
		/// <summary>
		/// Read bool value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="param">the parameter name</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, BuiltInParameter param, out bool value)
		{
			value = false;
			if (elem == null)
				return false;
			// A missing built-in parameter gives null here. The parameter-level reader then turns
			// that into false.
			Parameter par = elem.get_Parameter(param);
			return readParameter(par, out value);
		}
		/// <summary>
		/// Read double value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="param">the parameter name</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, BuiltInParameter param, out double value)
		{
			
			value = 0.0;
			if(elem == null)
				return false;
			Parameter par = elem.get_Parameter(param);
			return readParameter(par, out value);
		}
		/// <summary>
		/// Read string value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="param">the parameter name</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, BuiltInParameter param, out string value)
		{
			
			value = "";
			if(elem == null)
				return false;
			Parameter par = elem.get_Parameter(param);
			return readParameter(par, out value);
		}
		/// <summary>
		/// Read ElementId value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="param">the parameter name</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, BuiltInParameter param, out ElementId value)
		{
			value = ElementId.InvalidElementId;
			if(elem == null)
				return false;
			Parameter par = elem.get_Parameter(param);
			return readParameter(par, out value);
		}
		/// <summary>
		/// Read integer value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="param">the parameter name</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, BuiltInParameter param, out int value)
		{
			value = 0;
			if(elem == null)
				return false;
			Parameter par = elem.get_Parameter(param);
			return readParameter(par, out value);
		}

		/// <summary>
		/// Read bool value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="parameterName">the parameter name</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, string parameterName, out bool value)
		{
			
			value = false;
			if(elem == null)
				return false;
			// Name-based lookup. The storage-type check in the parameter-level reader still
			// applies.
			Parameter par = getParameterByName(elem, parameterName);
			return readParameter(par, out value);
		}
		/// <summary>
		/// Read string value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="parameterName">the parameter name</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, string parameterName, out string value)
		{
			
			value = "";
			if(elem == null)
				return false;
			Parameter par = getParameterByName(elem, parameterName);
			return readParameter(par, out value);
		}
		/// <summary>
		/// Read int value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="parameterName">the parameter name</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, string parameterName, out int value)
		{
			value = 0;
			if(elem == null)
				return false;
			Parameter par = getParameterByName(elem, parameterName);
			return readParameter(par, out value);
		}
		/// <summary>
		/// Read double value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="parameterName">the parameter name</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, string parameterName, out double value)
		{
			value = 0.0;
			if(elem == null)
				return false;
			Parameter par = getParameterByName(elem, parameterName);
			return readParameter(par, out value);
		}
		/// <summary>
		/// Read ElementId value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="parameterName">the parameter name</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, string parameterName, out ElementId value)
		{
			value = ElementId.InvalidElementId;
			if(elem == null)
				return false;
			Parameter par = getParameterByName(elem, parameterName);
			return readParameter(par, out value);
		}

		/// <summary>
		/// Read ElementId value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="param">a project parameter identifier</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, ParameterProvider.Parameter param, out ElementId value)
		{
			// The project identifier is resolved to a name each call, so the outcome depends on
			// the provider's current name mapping.
			string parameterName = ParameterProvider.instance().getParameterName(param);
			return readParameter(elem, parameterName, out value);
		}

		/// <summary>
		/// Read string value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="param">a project parameter identifier</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, ParameterProvider.Parameter param, out string value)
		{
			string parameterName = ParameterProvider.instance().getParameterName(param);
			return readParameter(elem, parameterName, out value);
		}

		/// <summary>
		/// Read int value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="param">a project parameter identifier</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, ParameterProvider.Parameter param, out int value)
		{
			string parameterName = ParameterProvider.instance().getParameterName(param);
			return readParameter(elem, parameterName, out value);
		}

		/// <summary>
		/// Read double value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="param">a project parameter identifier</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, ParameterProvider.Parameter param, out double value)
		{
			string parameterName = ParameterProvider.instance().getParameterName(param);
			return readParameter(elem, parameterName, out value);
		}

		/// <summary>
		/// Read bool value from parameter of given element
		/// </summary>
		/// <param name="elem">the element which should be queried</param>
		/// <param name="param">a project parameter identifier</param>
		/// <param name="value">the parameter value</param>
		/// <returns>true if the value was read successfully</returns>
		public static bool readParameter(Element elem, ParameterProvider.Parameter param, out bool value)
		{
			string parameterName = ParameterProvider.instance().getParameterName(param);
			return readParameter(elem, parameterName, out value);
		}

		/// <summary>
		/// Read the element material id from the given analytical element. The analytical
		/// element can be a floor, wall or structural column.
		/// </summary>
		/// <param name="elem">the analytical element</param>
		/// <returns>if the read operation was successful the ElementId is returned, otherwise InvalidElementId</returns>
		public static ElementId readElementMaterial(Element elem)
		{
			// Reading order of material information:
			// 1. "Structure" contains a layer with function type "Structure" and non-invalid material ElementId
			// 2. Element has a single material
			// 3. GetTypeId -> find material parameter within the material group


			// 1. Structure
			Element type = elem.Document.get_Element(elem.GetTypeId());
			// Step 1 only applies to types with a compound structure, such as wall and floor
			// types. Other types skip to step 2.
			HostObjAttributes hostType = type as HostObjAttributes;
			if (hostType != null)
			{
				CompoundStructure cs = hostType.GetCompoundStructure();
				if (cs != null)
				{
					foreach (CompoundStructureLayer layer in cs.GetLayers())
					{
						// Only the first layer with the Structure function decides. If it has no
						// material, the category material is used. If neither is set, the
						// remaining layers are still checked.
						if (layer.Function == MaterialFunctionAssignment.Structure)
						{
							if (layer.MaterialId != ElementId.InvalidElementId)
								return layer.MaterialId;
							else if (getCategoryMaterial(elem) != ElementId.InvalidElementId)
								return getCategoryMaterial(elem);
						}
					}
				}
			}

			// 2. Single material
			if (elem.Materials != null)
			{
				// An element without its own materials falls back to its category material before
				// any type parameters are tried.
				if (elem.Materials.IsEmpty && getCategoryMaterial(elem) != ElementId.InvalidElementId)
				{
					return getCategoryMaterial(elem);
				}
				// A single material is taken as is. Several materials are left until the last
				// fallback, so parameters and the category get priority.
				if (elem.Materials.Size == 1)
				{
					foreach (Material elemMat in elem.Materials)
					{
						if (elemMat != null)
							return elemMat.Id;
					}
				}
			}

			// 3. TypeId

			// Which type id should we use? Seems in the current implementation the id of an element's
			// type as provided by the Revit API contains the material info. But the Revit API's documentation
			// does not specify which type id (document wide unique, element type etc.) it actually does retrieve
			// So, I assume GetTypeId should return the material type Id
			Element matType = elem.Document.get_Element(elem.GetTypeId());
			// Step 3: any ElementId parameter in the materials group of the type. The first one
			// that holds a valid id wins, in the type's parameter order.
			if (matType != null)
			{   // Element material type
				IList<Parameter> matTypeParams = findMaterialParameters(matType);
				foreach (Parameter param in matTypeParams)
				{
					if (param.AsElementId() != ElementId.InvalidElementId)
						return param.AsElementId();
				}
			}

			// Analytical model c/o parameter
			IList<Parameter> matParams = findMaterialParameters(elem);
			// Same search on the instance's own parameters, used only when the type gives nothing.
			foreach (Parameter param in matParams)
			{
				if (param.AsElementId() != ElementId.InvalidElementId)
					return param.AsElementId();
			}

			if (getCategoryMaterial(elem) != ElementId.InvalidElementId)
			{
				return getCategoryMaterial(elem);
			}

			// We have not been successfull thus far. If the element has more than a single
			// material, just pull the first one
			if (elem.Materials != null && !elem.Materials.IsEmpty)
			{
				// Last resort: take the first non-null material and warn, since the choice among
				// several is arbitrary.
				Application.instance().logWarning(String.Format("Multiple materials found for element {0}", elem.Id));
				foreach (Material elemMat in elem.Materials)
				{
					if (elemMat != null)
						return elemMat.Id;
				}
			}

			// We have not been able to find a material at all, log a warning and return
			// ElementId.InvalidElementId
			Application.instance().logWarning(String.Format("No material found for element {0}", elem.Id));
			// Callers must handle InvalidElementId. A warning has already been logged for this
			// element.
			return ElementId.InvalidElementId;
		}

		/// <summary>
		/// Returns InvalidElementId for a null element, a missing category or a category with no
		/// material.
		/// </summary>
		private static ElementId getCategoryMaterial(Element elem)
		{
			if (elem != null && elem.Category != null)
			{
				Material material = elem.Category.Material;
				if (material != null)
					return material.Id;
			}
			return ElementId.InvalidElementId;
		}
		/// <summary>
		/// Find and collect all parameters of given element which are connected to the built in parameter
		/// type in group BuiltInParameterGroup::PG_MATERIALS.
		/// </summary>
		/// <param name="elem">the element which should be processed</param>
		/// <returns>the list of parameters</returns>
		private static IList<Parameter> findMaterialParameters(Element elem)
		{
			// Keeps only parameters that store an ElementId, belong to the materials group and
			// have material type. Returns an empty list for a null element.
			List<Parameter> ret = new List<Parameter>();
			if (elem == null)
				return ret;
			foreach (Parameter elemParam in elem.Parameters)
			{
				if (elemParam.StorageType != StorageType.ElementId)
					continue;
				Definition def = elemParam.Definition;
				if ((def == null) || (def.ParameterGroup != BuiltInParameterGroup.PG_MATERIALS))
					continue;
				if (def.ParameterType != ParameterType.Material)
					continue;
				ret.Add(elemParam);
			}
			return ret;
		}

		/// <summary>
		/// Prefers the element's own Level. Otherwise it reads the family base level parameter and
		/// returns InvalidElementId when that is missing.
		/// </summary>
		public static ElementId determineElementLevel(Element elem)
		{
			if((object)elem == null) 
				throw new ArgumentNullException();
			if(elem.Level != null)
				return elem.Level.Id;
			ElementId id = ElementId.InvalidElementId;
			readParameter(elem, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, out id);
			return id;
		}

		/// <summary>
		/// Find out the analytical projection type of prolongation of an analytical instance. The projection
		/// type is determined by inspecting the analytical instance's geometry. The prolongation is determined 
		/// by projection of the central point of the 'top' planar face of the instance along a normal vector
		/// originating at that point and pointing in the direction of the face has normal vector
		/// </summary>
		/// <param name="elem">the analytical instance</param>
		/// <returns>the analytical projection type</returns>
		public static AnalyticalProjectionType getAnalyticalProjectionTypeFromGeometry(Element elem, XYZ upVector)
		{
			// Both arguments are required, and the up vector must be non-zero because it is later
			// compared by angle.
			if((object)elem == null || (object)upVector == null)
				throw new ArgumentNullException();
			if(upVector.IsZeroLength())
				throw new ArgumentException("Element's up vector has zero length.");
			// Fetch the analytical model and internal geometry for the computation
			AnalyticalModel model = elem.GetAnalyticalModel();
			Debug.rvt_assert(model != null);
			if(model == null)
				throw new ArgumentException("Element does not have an analytical model.");
			// Get analytical model internal geometry
			Options geomOptions =  new Options();
			geomOptions.ComputeReferences = false;
			geomOptions.DetailLevel = DetailLevels.Fine;
			FaceCollector facecol = new FaceCollector();
			// The analytical model is expected to be exactly one face. Any other count gives
			// Center instead of a guess.
			IList<GeometryObject> geomList = facecol.collectGeometryObjects(model.get_Geometry(geomOptions));
			Debug.rvt_assert(geomList.Count == 1);
			// Only a single item should be available
			if(geomList.Count != 1)
				return AnalyticalProjectionType.Center;
			Face face = geomList[0] as Face;
			Debug.rvt_assert(face != null);
			if(face == null)
				return AnalyticalProjectionType.Center;
			// For the internal geometry estimation of a central point we use the UV
			// surface boundaries of face and a conversion factor to shrink these
			// boundaries step by step, checking whether the current iteration (center) 
			// point lies within the bounds.
			BoundingBoxUV bbox = face.GetBoundingBox();
			// Searches for a UV point inside the face, starting at the box centre and moving
			// towards Min. Each step halves the offset, tests it and then scales it by 1.5, so
			// each retry keeps 0.75 of the last offset. Example: width 8 tests offsets 4, 3, 2.25
			// and so on, with at most 10 tries.
			double uDist = System.Math.Abs(bbox.Max.U - bbox.Min.U);
			double vDist = System.Math.Abs(bbox.Max.V - bbox.Min.V);
			UV ct = null;
			int count = 0;
			do 
			{	// Reduce distance from boundaries step by step
				count++;
				uDist *= 0.5;
				vDist *= 0.5;
				ct = new UV(bbox.Min.U + uDist, bbox.Min.V + vDist);
				if(face.IsInside(ct))
				{	break;	}
				// For weird faces backtracking might be useful;
				// for example concave shapes. Probably a bounds correction is required at this point.
				uDist *= 1.5;
				vDist *= 1.5;

			} while(count < 10 && Utils.Math.isGreater(uDist,0.0));	// Stop after some iterations
			// If no tested point lies inside the face, for example on a strongly concave face, the
			// result falls back to Center.
			Debug.rvt_assert(face.IsInside(ct));
			if(!face.IsInside(ct))
			{	return AnalyticalProjectionType.Center;	}
			XYZ facePoint = face.Evaluate(ct);
			// Create line along normal
			List<XYZ> intersectList = new List<XYZ>();
			// The real element geometry is intersected with an unbound line through the analytical
			// face point, along that face's normal.
			IList<GeometryObject> refList = facecol.collectGeometryObjects(elem.get_Geometry(geomOptions));
			XYZ normal = face.ComputeNormal(ct);
			Line normLine = Application.instance().RevitUIApplication.Application.Create.NewLineUnbound(facePoint, normal);
			IntersectionResultArray resultArray = null;
			bool foundCenter = false;
			// Collect all intersections of the normal line with other element faces
			foreach(GeometryObject obj in refList)
			{
				Face fc = obj as Face;
				Debug.rvt_assert(fc != null);
				if(fc == null) continue;
				SetComparisonResult res = fc.Intersect(normLine, out resultArray);
				if(res != SetComparisonResult.Overlap)
					continue;
				Debug.rvt_assert(resultArray.Size == 1);
				if(resultArray.Size != 1)
					continue;
				IntersectionResult result = resultArray[0];
				// The analytical point itself must be met exactly once. Every other single-point
				// hit is kept as a candidate far side.
				if(facePoint.IsAlmostEqualTo(result.XYZPoint))
				{	// We should find the original matching point just once
					Debug.rvt_assert(!foundCenter);
					foundCenter = true;
					continue;
				}
				intersectList.Add(result.XYZPoint);
			}
			// Center is returned unless the line passes the analytical point and hits exactly one
			// other face.
			if(!foundCenter)
				return AnalyticalProjectionType.Center;
			Debug.rvt_assert(intersectList.Count == 1);
			if(intersectList.Count != 1)
				return AnalyticalProjectionType.Center;
			// Finally compare the prolongation's normal vector with the normal
			// up vector of the surface.
			{
				XYZ dif = (intersectList[0] - facePoint).Normalize();
				Debug.rvt_assert(!dif.IsZeroLength());
				if(dif.IsZeroLength())
					return AnalyticalProjectionType.Center;
				// If the analytical point sits on the upper side, the direction to the other face
				// points down, which is more than 90 degrees from up, so the result is Top.
				// Otherwise it is Bottom.
				if(Utils.Math.isGreater(dif.AngleTo(upVector),System.Math.PI / 2.0))
				{	return AnalyticalProjectionType.Top;	}
				return AnalyticalProjectionType.Bottom;
			}
		}

		/// <summary>
		/// Find out the analytical projection type of prolongation of an analytical instance. The projection
		/// type is determined by the element analytical model information
		/// </summary>
		/// <param name="elem">the analytical instance</param>
		/// <returns>the analytical projection type</returns>
		public static AnalyticalProjectionType getAnalyticalProjectionType(Element elem)
		{
			// Only floors and walls are asked, and walls only along Z. Other elements, or a query
			// that throws, give None.
			AnalyticalModel model = elem.GetAnalyticalModel();
			Debug.rvt_assert(model != null);
			if(model == null)
				return AnalyticalProjectionType.None;
			AnalyticalProjectionType result = AnalyticalProjectionType.None;
			if(elem is Floor)
			{
				AnalyticalElementSelector selector = AnalyticalElementSelector.Whole;
				AnalyticalDirection direction = AnalyticalDirection.Any;
				try { result = model.GetAnalyticalProjectionType(selector, direction); }
				catch 
				{	
					Debug.rvt_assert(false);	
				}
			}
			else if(elem is Wall)
			{
				AnalyticalElementSelector selector = AnalyticalElementSelector.Whole;
				AnalyticalDirection direction = AnalyticalDirection.Z;
				try { result = model.GetAnalyticalProjectionType(selector, direction); }
				catch 
				{	
					Debug.rvt_assert(false);	
				}
			}
			return result;
		}

		/// <summary>
		/// Determine the closest color name with respect to a given sRGB color triple
		/// </summary>
		/// <param name="r">red amount (0..255)</param>
		/// <param name="g">green amount (0..255)</param>
		/// <param name="b">blue amount (0..255)</param>
		/// <param name="colorName">the respective literal if any match was found</param>
		/// <returns>true if a literal was found, false otherwise</returns>
		public static bool getColorName(int r, int g, int b, out string colorName)
		{
			colorName = "";
			// FromArgb(r, g, b) is fully opaque and throws when a component is outside 0..255.
			// Colours with transparency, such as Transparent, can therefore never match.
			int sRgb = System.Drawing.Color.FromArgb(r, g, b).ToArgb();
			Array colors = Enum.GetValues(typeof(System.Drawing.KnownColor));
			foreach (System.Drawing.KnownColor knownColor in colors)
			{
				System.Drawing.Color color = System.Drawing.Color.FromKnownColor(knownColor);
				// System colours are skipped because their values follow the desktop theme. When
				// several names share a value, the first in enumeration order wins.
				if ((sRgb == color.ToArgb()) && !color.IsSystemColor)
				{
					colorName = color.Name;
					return true;
				}
			}
			return false;
		}
	}
}
