/*
 * Lets the user pick an edge in the Revit view and turns a straight edge into a unit direction
 * vector. The private pickEdge retries until the picked reference resolves to an element and an
 * Edge, and returns null when the user cancels; the public overloads only supply default prompts.
 * pickDirectionByEdge rejects curved edges with a localized dialog and re-prompts. It then
 * converts the direction from symbol to instance coordinates when no geometry objects are
 * collected from the element.
 */
using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using BrareRio.Properties;

namespace BrareRio.Utils
{
    public static class PickHelper
    {
        /// <summary>
        /// PickObject throws OperationCanceledException when the user aborts the pick; it is caught
        /// and mapped to null, with parent left null.
        /// </summary>
        private static Autodesk.Revit.DB.Edge pickEdge(UIDocument uiDoc, string prompt, out Element parent)
        {
            parent = null;

            Selection s = uiDoc.Selection;
            try
            {
                Reference r;
                Element e;
                Autodesk.Revit.DB.Edge edge = null;
                do
                {
                    r = s.PickObject(ObjectType.Edge, prompt);
                    e = uiDoc.Document.GetElement(r);
                    Debug.rvt_assert(e != null);
                    if (e == null)
                    {
                        // continue jumps to the loop condition; edge is still null, so the user is
                        // prompted again.
                        continue;
                    }

                    // as gives null when the referenced geometry is not an Edge, which also
                    // re-prompts.
                    edge = e.GetGeometryObjectFromReference(r) as Autodesk.Revit.DB.Edge;
                    Debug.rvt_assert(edge != null);
                }
                while (edge == null);

                parent = e;
                return edge;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }
        }

        public static Autodesk.Revit.DB.Edge pickEdge(UIDocument uiDoc, string prompt)
        {
            Element parent;
            return pickEdge(uiDoc, prompt, out parent);
        }

        public static Autodesk.Revit.DB.Edge pickEdge(UIDocument uiDoc)
        {
            return pickEdge(uiDoc, "Pick an edge");
        }

        public static XYZ pickDirectionByEdge(UIDocument uiDoc, string prompt)
        {
            XYZ retVal = new XYZ();
            Element e;
            Autodesk.Revit.DB.Edge edge;
            do
            {
                edge = pickEdge(uiDoc, prompt, out e);
                if (e == null || edge == null)
                {
                    return null;
                }

                Line l = edge.AsCurve() as Line;
                // Only a Line with nonzero direction is accepted; arcs and other curves fall
                // through to the dialog and another pick.
                if (l != null && !l.Direction.IsZeroLength())
                {
                    retVal = l.Direction.Normalize();
                    break;
                }

                // take care of consistent localization of Identifiers and Text strings
                ResourceProvider rs = PureMgdUtilsResourceMgr.instance().getProvider();
                string title = rs.GetString("INVALID_LINE");
                string message = rs.GetString("CURVE_MUST_BE_STRAIGHT");
                TaskDialog.Show(title, message);
            }
            while (true);

            DBUtils.EdgeCollector edges = new DBUtils.EdgeCollector();
            edges.setCollectSymbolGeometryIfStandalone(false);
            Options opt = new Options();
            opt.ComputeReferences = false;
            opt.DetailLevel = DetailLevels.Fine;
            GeometryElement gElem = e.get_Geometry(opt);
            System.Collections.Generic.IList<GeometryObject> geomObjects = edges.collectGeometryObjects(gElem);
            //take care of cad imported instance geometry completed under symbol set.
            bool isSymbol = geomObjects.Count == 0;
            // An empty collection is taken to mean the geometry sits under a symbol. OfVector
            // ignores the transform's translation, so a symbol rotated 90° about Z maps (1,0,0) to
            // (0,1,0); normalizing keeps the result a unit vector.
            if (isSymbol)
            {
                Transform t = DBUtils.ElementGeometry.getSymbolToInstanceTransformation(gElem);
                retVal = t.OfVector(retVal).Normalize();
            }
            return retVal;
        }

        public static XYZ pickDirectionByEdge(UIDocument uiDoc)
        {
            return pickDirectionByEdge(uiDoc, "Pick a line edge");
        }
    }
}
