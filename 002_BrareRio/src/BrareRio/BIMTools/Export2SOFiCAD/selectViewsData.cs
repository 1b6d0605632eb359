using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.BIMTools.Export2SOFiCAD
{
    /// <summary>
    /// Data used for selecting the views to export
    /// </summary>
    public class SelectViewsData
    {
        /// <summary>
        /// Set printable views as filtered view
        /// </summary>
        private ViewSet m_printableViews;
        /// <summary>
        /// Selected views that would be exported
        /// </summary>
        private ViewSet m_selectedViews;

        /// <summary>
        /// the command data from the external tool
        /// </summary>
        private ExternalCommandData m_commandData;


        public ViewSet PrintableViews
        {
            get { return m_printableViews; }
            set { m_printableViews = value; }
        }

        public ViewSet SelectedViews
        {
            get { return m_selectedViews; }
            set { m_selectedViews = value; }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public SelectViewsData(ExternalCommandData commandData)
        {
            m_commandData = commandData;
            // Both sets start empty, so readers never see null unless a setter assigns it.
            // SelectedViews is meant as a subset of PrintableViews.
            m_printableViews = new ViewSet();
            m_selectedViews = new ViewSet();
        }
    }
}
