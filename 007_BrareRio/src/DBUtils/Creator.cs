using System;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.DBUtils
{
    public class Creator
    {
        private Autodesk.Revit.Creation.Application m_app;
        private Autodesk.Revit.Creation.Document m_doc;
        private UIApplication m_uiApp;
        private Transaction m_trans;

        /// <summary>
        /// A transaction passed in is used as given and started only if it is not running;
        /// otherwise a new one is created on the active document. The caller must commit it.
        /// </summary>
        public Creator(UIApplication uiApp, Transaction trans)
        {
            if (uiApp == null)
            {
                throw new ArgumentNullException();
            }

            m_uiApp = uiApp;
            m_app = uiApp.Application.Create; ;
            m_doc = uiApp.ActiveUIDocument.Document.Create;

            if (trans != null)
            {
                m_trans = trans;
            }
            else
            {
                m_trans = new Transaction(m_uiApp.ActiveUIDocument.Document);
            }

            if (!m_trans.HasStarted())
            {
                m_trans.Start("Generic Creator Transaction");
            }
        }

        public Autodesk.Revit.Creation.Document getDocumentCreator()
        {
            return m_doc;
        }

        /// <summary>
        /// Creates a new model line on the "active" model sketch level plane
        /// </summary>
        public void newModelLine(XYZ start, XYZ end)
        {
            // A zero-length line cannot be created and has no direction for the sketch plane.
            if (start.IsAlmostEqualTo(end))
            {
                throw new ArgumentException("Start and end point must differ.");
            }

            // create line from picked params
            Line line = m_app.NewLine(start, end, true);
            if (line == null)
            {
                throw new Exception("Line creation failed");
            }


            SketchPlane sketch = newSketchPlanePassLine(line);

            //create a detail line that is based on this new level
            ModelCurve modelLine = m_doc.NewModelCurve(line, sketch);
        }

        /// <summary>
        /// Creates a new sketch plane passing through the given line.
        /// </summary>
        private SketchPlane newSketchPlanePassLine(Line line)
        {
            // The line direction is the plane normal, so the line lies in a plane perpendicular to
            // itself only at its origin; the plane's x axis is perpendicular to the line.
            XYZ normal = line.Direction.Normalize();

            //select one vector which is not parallel to the line (and not 0,0,0)
            XYZ temp = XYZ.BasisX;
            // Switching to Y for lines along X keeps the cross product from being zero; for
            // direction (1,0,0), (1,0,0)×(0,1,0) = (0,0,1).
            if (normal.IsAlmostEqualTo(temp) || normal.IsAlmostEqualTo(-temp))
            {
                temp = XYZ.BasisY;
            }

            //size of the plane does not matter (API documentation says "not be zero length")
            //we want a right-handed coordinate system
            XYZ uvx = normal.CrossProduct(temp);

            // normalize uv axes
            uvx = uvx.Normalize();


            // IF CROSSFEED YIELDS IN ERROR 
            // MESSAGES LIKE :
            // "A SketchPlane for Work Plane Input can not be created 
            //  using a line in the XY, YZ or XZ plane"
            // ITS B/C TO OTHER LIMITATIONS!
            // THIS NOW WILL BE HANDLED IN THE CALLER!

            XYZ origin = line.Origin;
            Plane plane = m_app.NewPlane(normal, uvx, origin);
            SketchPlane sketch = m_doc.NewSketchPlane(plane);

            return sketch;
        }

    }
}
