using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Drawing;
using BrareRio.Utils;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Provides convenient functions for handling revit parameters.
    /// </summary>
	public static class Parameters
	{
        /// <summary>
        /// Checks whether the given element has a parameter with the given ID.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The built-in parameter's ID.</param>
        /// <returns>True if the element has the parameter.</returns>
        public static bool hasParameter(Element elem, BuiltInParameter param)
        {
            if (elem == null)
            {
                return false;
            }

            return elem.get_Parameter(param) != null;
        }

        /// <summary>
        /// Checks whether the given document has a parameter of the given name.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="name">The parameter's name.</param>
        /// <returns>True if the document has the parameter.</returns>
        public static bool hasParameter(Document doc, string name)
        {
            bool result = false;
            DefinitionBindingMapIterator it = doc.ParameterBindings.ForwardIterator();
            while (it.MoveNext())
            {
                Definition definition = it.Key;
                // The name comparison is ordinal and case-sensitive, and the first binding that
                // matches wins.
                if (definition.Name.Equals(name))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks whether the given document has the given shared parameter.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="param">The parameter.</param>
        /// <returns>True if the document has the parameter.</returns>
        public static bool hasParameter(Document doc, SharedParameter.Parameter param)
        {
            SharedParameter sharedParam = new SharedParameter(doc, param);
            return sharedParam.exists();
        }

        /// <summary>
        /// Checks whether the given element belongs to the given category.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="cat">The built-in category's ID.</param>
        /// <param name="doc">The document containing the element.</param>
        /// <returns>True if the element belongs to the category.</returns>
        public static bool hasCategory(Element elem, BuiltInCategory cat, Document doc)
        {
            // A null element or an element without a category throws here; there is no guard.
            return elem.Category.Id == doc.Settings.Categories[cat].Id;
        }

        /// <summary>
        /// Gets the parameter of the given element having the given name.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="name">The parameter's name.</param>
        /// <returns>The parameter or null if the element does not have a parameter of the given name.</returns>
        public static Parameter getParameterByName(Element elem, String name)
        {
            return elem.get_Parameter(name);
        }

        /// <summary>
        /// Reads the given parameter's value.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the parameter exists and is of storage type Integer.</returns>
        public static bool readParameter(Parameter parameter, out int value)
        {
            value = 0;

            if (parameter == null)
            {
                return false;
            }

            if (parameter.StorageType != StorageType.Integer)
            {
                return false;
            }

            value = parameter.AsInteger();
            return true;
        }

        /// <summary>
        /// Reads the given parameter's value.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the parameter exists and is of storage type Double.</returns>
        public static bool readParameter(Parameter parameter, out double value)
        {
            value = 0.0;

            if (parameter == null)
            {
                return false;
            }

            if (parameter.StorageType != StorageType.Double)
            {
                return false;
            }

            value = parameter.AsDouble();
            return true;
        }

        /// <summary>
        /// Reads the given parameter's value.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the parameter exists and is of storage type String.</returns>
        public static bool readParameter(Parameter parameter, out string value)
        {
            value = "";

            if (parameter == null)
            {
                return false;
            }

            if (parameter.StorageType != StorageType.String)
            {
                return false;
            }

            // A null string counts as a failed read, so value stays empty rather than null.
            if (parameter.AsString() == null)
            {
                return false;
            }

            value = parameter.AsString();
            return true;
        }

        /// <summary>
        /// Reads the given parameter's value.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the parameter exists and is of storage type Integer.</returns>
        public static bool readParameter(Parameter parameter, out bool value)
        {
            value = false;

            if (parameter == null)
            {
                return false;
            }

            if (parameter.StorageType != StorageType.Integer)
            {
                return false;
            }

            int intVal = parameter.AsInteger();
            // Any nonzero integer reads as true.
            value = (intVal == 0) ? false : true;
            return true;
        
        }

        /// <summary>
        /// Reads the given parameter's value.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the parameter exists and is of storage type ElementId.</returns>
        public static bool readParameter(Parameter parameter, out ElementId value)
        {
            value = ElementId.InvalidElementId;

            if (parameter == null)
            {
                return false;
            }

            if (parameter.StorageType != StorageType.ElementId)
            {
                return false;
            }

            // A null id returns false with value left invalid; a stored invalid id still returns
            // true.
            if (parameter.AsElementId() == null)
            {
                return false;
            }

            value = parameter.AsElementId();
            return true;
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The ID of the built-in parameter to read.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given ID and is of storage type Integer.</returns>
        public static bool readParameter(Element elem, BuiltInParameter param, out bool value)
        {
            value = false;

            if (elem == null)
            {
                return false;
            }

            Parameter parameter = elem.get_Parameter(param);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The ID of the built-in parameter to read.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given ID and is of storage type Double.</returns>
        public static bool readParameter(Element elem, BuiltInParameter param, out double value)
        {
            value = 0.0;

            if (elem == null)
            {
                return false;
            }

            Parameter parameter = elem.get_Parameter(param);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The ID of the built-in parameter to read.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given ID and is of storage type String.</returns>
        public static bool readParameter(Element elem, BuiltInParameter param, out string value)
        {
            value = "";

            if (elem == null)
            {
                return false;
            }

            Parameter parameter = elem.get_Parameter(param);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The ID of the built-in parameter to read.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given ID and is of storage type ElementId.</returns>
        public static bool readParameter(Element elem, BuiltInParameter param, out ElementId value)
        {
            value = ElementId.InvalidElementId;

            if (elem == null)
            {
                return false;
            }

            Parameter parameter = elem.get_Parameter(param);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The ID of the built-in parameter to read.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given ID and is of storage type Integer.</returns>
        public static bool readParameter(Element elem, BuiltInParameter param, out int value)
        {
            value = 0;

            if(elem == null)
            {
                return false;
            }

            Parameter parameter = elem.get_Parameter(param);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="parameterName">The parameter's name.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given name and is of storage type Integer.</returns>
        public static bool readParameter(Element elem, String parameterName, out bool value)
        {
            value = false;

            if (elem == null)
            {
                return false;
            }

            Parameter parameter = getParameterByName(elem, parameterName);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="parameterName">The parameter's name.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given name and is of storage type String.</returns>
        public static bool readParameter(Element elem, String parameterName, out string value)
        {
            value = "";

            if (elem == null)
            {
                return false;
            }

            Parameter parameter = getParameterByName(elem, parameterName);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="parameterName">The parameter's name.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given name and is of storage type Integer.</returns>
        public static bool readParameter(Element elem, String parameterName, out int value)
        {
            value = 0;

            if (elem == null)
            {
                return false;
            }

            Parameter parameter = getParameterByName(elem, parameterName);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="parameterName">The parameter's name.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given name and is of storage type Double.</returns>
        public static bool readParameter(Element elem, String parameterName, out double value)
        {
            value = 0.0;

            if (elem == null)
            {
                return false;
            }

            Parameter parameter = getParameterByName(elem, parameterName);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="parameterName">The parameter's name.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given name and is of storage type ElementId.</returns>
        public static bool readParameter(Element elem, String parameterName, out ElementId value)
        {
            value = ElementId.InvalidElementId;

            if (elem == null)
            {
                return false;
            }

            Parameter parameter = getParameterByName(elem, parameterName);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The shared parameter.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given shared parameter and is of storage type ElementId.</returns>
        public static bool readParameter(Element elem, SharedParameter.Parameter param, out ElementId value)
        {
            // Unlike the overloads above, these shared-parameter overloads do not guard against a
            // null element.
            Guid paramId = SharedParameter.getParameterGUID(param);
            Parameter parameter = elem.get_Parameter(paramId);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The shared parameter.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given shared parameter and is of storage type String.</returns>
        public static bool readParameter(Element elem, SharedParameter.Parameter param, out string value)
        {
            Guid paramId = SharedParameter.getParameterGUID(param);
            Parameter parameter = elem.get_Parameter(paramId);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The shared parameter.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given shared parameter and is of storage type Integer.</returns>
        public static bool readParameter(Element elem, SharedParameter.Parameter param, out int value)
        {
            Guid paramId = SharedParameter.getParameterGUID(param);
            Parameter parameter = elem.get_Parameter(paramId);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The shared parameter.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given shared parameter and is of storage type Double.</returns>
        public static bool readParameter(Element elem, SharedParameter.Parameter param, out double value)
        {
            Guid paramId = SharedParameter.getParameterGUID(param);
            Parameter parameter = elem.get_Parameter(paramId);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Reads the value of the given element's parameter.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="param">The shared parameter.</param>
        /// <param name="value">Receives the parameter's value.</param>
        /// <returns>True if the element has a parameter of the given shared parameter and is of storage type Integer.</returns>
        public static bool readParameter(Element elem, SharedParameter.Parameter param, out bool value)
        {
            Guid paramId = SharedParameter.getParameterGUID(param);
            Parameter parameter = elem.get_Parameter(paramId);
            return readParameter(parameter, out value);
        }

        /// <summary>
        /// Determines the level of the given element.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <returns>The level's ID.</returns>
        /// <exception cref="System.ArgumentNullException">The element is null.</exception>
        public static ElementId determineElementLevel(Element elem)
        {
            if (elem == null)
                throw new ArgumentNullException();

            // try in order: a) level property b) schedule level parameter
            if (elem.Level != null)
            {
                return elem.Level.Id;
            }

            ElementId levelId = ElementId.InvalidElementId;
            readParameter(elem, BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM, out levelId);
            return levelId;
        }

        /// <summary>
        /// Gets the element's analytical projection type.
        /// </summary>
        /// <param name="elem">The element</param>
        /// <returns>The projection type.</returns>
        public static AnalyticalProjectionType getAnalyticalProjectionType(Element elem)
        {
            AnalyticalModel model = elem.GetAnalyticalModel();
            Debug.rvt_assert(model != null);
            if (model == null)
                return AnalyticalProjectionType.Undefined;

            // this only works for floors and walls
            AnalyticalProjectionType projectionType = AnalyticalProjectionType.Undefined;
            // Floors are read in the vertical direction and walls in the normal direction; other
            // element types stay Undefined.
            if (elem is Floor)
            {
                AnalyticalElementSelector selector = AnalyticalElementSelector.WholeElement;
                AnalyticalDirection direction = AnalyticalDirection.Vertical;
                try
                {
                    projectionType = model.GetAnalyticalProjectionType(selector, direction);
                }
                catch
                {
                    // exception means that projection type might be different
                    Debug.rvt_assert(false);
                }
            }
            else if (elem is Wall)
            {
                AnalyticalElementSelector selector = AnalyticalElementSelector.WholeElement;
                AnalyticalDirection direction = AnalyticalDirection.Normal;
                try
                {
                    projectionType = model.GetAnalyticalProjectionType(selector, direction);
                }
                catch
                {
                    // exception means that projection type might be different
                    Debug.rvt_assert(false);
                }
            }

            return projectionType;
        }

        /// <summary>
        /// Computes the element's analytical projection type from the element's geometry.
        /// </summary>
        /// <param name="elem">The element.</param>
        /// <param name="upVector">The up vector. This is used to decide whether the analytical is located above or below the physical element.</param>
        /// <returns>The projection type.</returns>
        /// <exception cref="System.ArgumentException">The up vector has zero length or the element does not have an analytical model.</exception>
        public static AnalyticalProjectionType getAnalyticalProjectionTypeFromGeometry(Element elem, XYZ upVector)
        {
            if (elem == null || upVector == null)
                throw new ArgumentNullException();
            if (upVector.IsZeroLength())
                throw new ArgumentException("Element's up vector has zero length.");

            AnalyticalModel model = elem.GetAnalyticalModel();
            Debug.rvt_assert(model != null);
            if (model == null)
                throw new ArgumentException("Element does not have an analytical model.");

            Options opt = new Options();
            opt.ComputeReferences = false;
            // Fine detail is needed so that the analytical model's geometry is returned.
            opt.DetailLevel = ViewDetailLevel.Fine; // required to get the analytical's geometry
            
            // find bottom
            // among all faces of the analytical model there must be one which
            // is completly inside the bounding box spanned by all of the
            // element's other faces
            FaceCollector collector = new FaceCollector();
            // Exactly one analytical face is expected; any other count returns Off instead of
            // guessing.
            IList<GeometryObject> aFaces = collector.collectGeometryObjects(model.get_Geometry(opt));
            Debug.rvt_assert(aFaces.Count == 1);
            if(aFaces.Count != 1)
                return AnalyticalProjectionType.Off;

            Face anFace = aFaces[0] as Face;
            Debug.rvt_assert(anFace != null);
            if (anFace == null)
                return AnalyticalProjectionType.Off;

            BoundingBoxUV bbUV = anFace.GetBoundingBox();

            // we are looking for a point in the middle of the face
            // since the exact middle might not belong to the face in some special
            // cases we start with a small part of the bounds and increase the 
            // level step-wise if we didn't find a suitable point
            double halfWidth = System.Math.Abs((bbUV.Max.U-bbUV.Min.U));
            double halfHeight = System.Math.Abs((bbUV.Max.V-bbUV.Min.V));
            UV insPoint = null;
            int iters = 0;
            do
            {
	            iters++;
                halfWidth *= 0.5;
                halfHeight *= 0.5;
                // A probe misses the face when it has holes or is not rectangular, so later probes
                // move toward the min corner.
                insPoint = new UV((bbUV.Min.U + halfWidth), (bbUV.Min.V + halfHeight));
		        if(anFace.IsInside(insPoint))
			        break;
                // Multiplying by 1.5 after the halving gives a net factor of 0.75 per pass. For a
                // width of 8 the probe offsets are 4, 3, 2.25 and so on, for at most 10 tries.
                halfWidth *= 1.5;
                halfHeight *= 1.5;
	        }
            while(iters < 10 && BrareRio.Utils.Math.isGreater(halfWidth,0.0));
            Debug.rvt_assert(anFace.IsInside(insPoint));
            if (anFace.IsInside(insPoint) == false)
            {
                return AnalyticalProjectionType.Off;
            }

            XYZ normPoint = anFace.Evaluate(insPoint);

            // find physical face in that direction
            IList<GeometryObject> pFaces = collector.collectGeometryObjects(elem.get_Geometry(opt));

            XYZ normVec = anFace.ComputeNormal(insPoint);
            // An unbound line along the face normal meets the physical faces on both sides of the
            // analytical surface.
            Line probeLine = Application.instance().RevitUIApplication.Application.Create.NewLineUnbound(normPoint, normVec);

            List<XYZ> pfPoints = new List<XYZ>();
            IntersectionResultArray results = null;
            bool isOnBoundary = false;
            foreach (GeometryObject geomObj in pFaces)
            {
                Face pFace = geomObj as Face;
                Debug.rvt_assert(pFace != null);
                if (pFace != null)
                {
                    SetComparisonResult comRes = pFace.Intersect(probeLine, out results);
                    if (comRes == SetComparisonResult.Overlap)
                    {
                        Debug.rvt_assert(results.Size == 1);
                        if(results.Size==1)
                        {
                            IntersectionResult intRes0 = results[0];

                            // if the found intersection is identical with the starting
                            // point then the anlytical's face is on the boundary of the
                            // physical face.
                            if (normPoint.IsAlmostEqualTo(intRes0.XYZPoint))
                            {
                                // there must not be more than one physical face touching
                                // the boundary of another face
                                Debug.rvt_assert(isOnBoundary == false);
                                isOnBoundary = true;
                            }
                            else
                            {
                                // Every other hit is an opposite face, and exactly one is
                                // expected.
                                pfPoints.Add(intRes0.XYZPoint);
                            }
                        }
                    }
                }
            }

            // if the analytical is not on the boundary of the element
            // we do not set a hint for the projection type
            if (isOnBoundary == false)
                return AnalyticalProjectionType.Off;

            Debug.rvt_assert(pfPoints.Count == 1);
            if (pfPoints.Count != 1)
                return AnalyticalProjectionType.Off;

            // This direction runs from the analytical surface into the physical body.
            XYZ pfDirection = (pfPoints[0] - normPoint).Normalize();
            Debug.rvt_assert((pfDirection.IsZeroLength() == false));
            if (pfDirection.IsZeroLength())
                return AnalyticalProjectionType.Off;

            // When the body lies more than 90 degrees from up, it sits below the surface, so the
            // analytical surface is on top.
            if (BrareRio.Utils.Math.isGreater(pfDirection.AngleTo(upVector), 0.5 * System.Math.PI))
                return AnalyticalProjectionType.Top;
            else
                return AnalyticalProjectionType.Bottom;
        }

        public static bool getColorName(int r, int g, int b, out string colorName)
        {
            colorName = "";
            // The colour is compared as an opaque ARGB value, since FromArgb with three arguments
            // sets alpha to 255.
            int color = System.Drawing.Color.FromArgb(r, g, b).ToArgb();
            foreach (KnownColor knownColorVal in Enum.GetValues(typeof(KnownColor)))
            {
                System.Drawing.Color knownColor = System.Drawing.Color.FromKnownColor(knownColorVal);
                // System colours are skipped, so only named web colours can match, and the first
                // match in enum order is returned.
                if (color == knownColor.ToArgb() && knownColor.IsSystemColor == false)
                {
                    colorName = knownColor.Name;
                    return true;
                }
            }

            return false;
        }
	}
}
