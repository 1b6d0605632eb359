/*
 * Collects the settings for exporting the active Revit sheet to DWG and runs that export, writing
 * an XML description of the sheet next to the DWG files. The constructor derives a default folder
 * and file name from the active document and sheet. Initialize then fills index-aligned pairs of
 * display strings and Revit option values and picks a default for each. Export copies the chosen
 * values into DWGExportOptions, exports each view to its own DWG unless in master-only mode, and
 * records paper and model coordinates and label placement per view in XML, tracing progress into a
 * .log file. modifyLayerMappings swaps the first layer-mapping entry for a custom value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security;
using System.Collections.ObjectModel;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Exceptions;
using System.IO;
using System.Diagnostics;
using System.Xml;
using ns = System.Xml.Schema;
using System.Collections;
using System.Globalization;

#region Namespaces
#region Revit Namespaces
#endregion

#region Extended Namespaces

#endregion
#endregion

namespace BrareRio.BIMTools.Export2SOFiCAD
{
    /// <summary>
    /// Mutable export state: the properties are plain accessors over fields set by the constructor
    /// and Initialize, and Export reads them when it runs, so values changed after Initialize apply
    /// to the next Export.
    /// </summary>
    public class ExportDWGData
    {
        protected ExternalCommandData m_commandData;
        public ExternalCommandData CommandData
        {
            get { return m_commandData; }
        }

        /// <summary>
        /// Taken from the active UI document at construction; collectors, the transaction and the
        /// DWG export all run against this document.
        /// </summary>
        protected Document m_activeDoc;

        public Document ActiveDocument
        {
            get { return m_activeDoc; }
        }
        /// <summary>
        /// Carries the .dwg extension once Initialize has run; Export builds the log name, the XML
        /// name and the per-view DWG names from it.
        /// </summary>
        protected string m_exportFileName;
        public string ExportFileName
        {
            get { return m_exportFileName; }
            set { m_exportFileName = value; }
        }

        /// <summary>
        /// Defaults to the folder of the saved project file; the log, XML and DWG files are all
        /// written here.
        /// </summary>
        protected string m_exportFolder;
        public string ExportFolder
        {
            get { return m_exportFolder; }
            set { m_exportFolder = value; }
        }
        protected string m_activeDocName;
        public string ActiveDocName
        {
            get { return m_activeDocName; }
            set { m_activeDocName = value; }
        }
        /// <summary>
        /// Holds the sheet number read in the constructor, which becomes part of the default file
        /// name.
        /// </summary>
        protected string m_activeViewName;
        public string ActiveViewName
        {
            get { return m_activeViewName; }
            set { m_activeViewName = value; }
        }
        /// <summary>
        /// Dialog filter string; stays empty until Initialize builds it from the version list.
        /// </summary>
        protected string m_filter;
        public string Filter
        {
            get { return m_filter; }
        }
        /// <summary>
        /// Template file and folder are written to the XML only when the export type is not
        /// eXREFOnly.
        /// </summary>
        protected string m_templateFileName;
        public string TemplateFile
        {
            get { return m_templateFileName; }
            set { m_templateFileName = value; }
        }
        protected string m_templateFolder;
        public string TemplateFolder
        {
            get { return m_templateFolder; }
            set { m_templateFolder = value; }
        }


        /// <summary>
        /// The display list and the value list are index-aligned: entry i of m_fileVersion
        /// describes the version at entry i of m_enumFileVersion. The same pairing holds for every
        /// list pair below.
        /// </summary>
        private List<string> m_fileVersion;
        private List<ACADVersion> m_enumFileVersion;
        private ACADVersion m_exportFileVersion;

        /// <summary>
        /// Each get wraps the live list instead of copying it, so an earlier wrapper shows later
        /// changes to the list.
        /// </summary>
        public ReadOnlyCollection<string> FileVersion
        {
            get { return new ReadOnlyCollection<string>(m_fileVersion); }
        }
        public ReadOnlyCollection<ACADVersion> EnumFileVersion
        {
            get { return new ReadOnlyCollection<ACADVersion>(m_enumFileVersion); }
        }
        public ACADVersion ExportFileVersion
        {
            get { return m_exportFileVersion; }
            set { m_exportFileVersion = value; }
        }

        private List<string> m_layersAndProperties;
        private List<PropOverrideMode> m_enumLayersAndProperties;
        private PropOverrideMode m_exportLayersAndProperties;

        public ReadOnlyCollection<string> LayersAndProperties
        {
            get { return new ReadOnlyCollection<string>(m_layersAndProperties); }
        }
        public ReadOnlyCollection<PropOverrideMode> EnumLayersAndProperties
        {
            get { return new ReadOnlyCollection<PropOverrideMode>(m_enumLayersAndProperties); }
        }
        public PropOverrideMode ExportLayersAndProperties
        {
            get { return m_exportLayersAndProperties; }
            set { m_exportLayersAndProperties = value; }

        }

        /// <summary>
        /// Both lists hold strings; the value list stores what is passed to
        /// DWGExportOptions.LayerMapping, which for entry 0 is a layer file path and for the others
        /// a standard's short name.
        /// </summary>
        private List<string> m_layerMapping;
        private List<string> m_enumLayerMapping;
        private string m_exportLayerMapping;

        /// <summary>
        /// modifyLayerMappings changes entry 0 of the lists behind these wrappers, so wrappers
        /// already handed out show the new entry.
        /// </summary>
        public ReadOnlyCollection<string> LayerMapping
        {
            get { return new ReadOnlyCollection<string>(m_layerMapping); }
        }
        public ReadOnlyCollection<string> EnumLayerMapping
        {
            get { return new ReadOnlyCollection<string>(m_enumLayerMapping); }
        }
        public string ExportLayerMapping
        {
            get { return m_exportLayerMapping; }
            set { m_exportLayerMapping = value; }
        }


        private List<string> m_lineScaling;
        private List<LineScaling> m_enumLineScaling;
        private LineScaling m_exportLineScaling;

        public ReadOnlyCollection<string> LineScaling
        {
            get { return new ReadOnlyCollection<string>(m_lineScaling); }
        }
        public ReadOnlyCollection<LineScaling> EnumLineScaling
        {
            get { return new ReadOnlyCollection<LineScaling>(m_enumLineScaling); }
        }
        public LineScaling ExportLineScaling
        {
            get { return m_exportLineScaling; }
            set { m_exportLineScaling = value; }

        }


        /// <summary>
        /// The coordinate choice is a bool: false selects project-internal coordinates, true shared
        /// ones, and it goes straight to SharedCoords.
        /// </summary>
        private List<string> m_coorSystem;
        private List<bool> m_enumCoorSystem;
        private bool m_exportCoorSystem;

        public ReadOnlyCollection<string> CoorSystem
        {
            get { return new ReadOnlyCollection<string>(m_coorSystem); }
        }
        public ReadOnlyCollection<bool> EnumCoorSystem
        {
            get { return new ReadOnlyCollection<bool>(m_enumCoorSystem); }
        }
        public bool ExportCoorSystem
        {
            get { return m_exportCoorSystem; }
            set { m_exportCoorSystem = value; }

        }

        private List<string> m_units;
        private List<ExportUnit> m_enumUnits;
        private ExportUnit m_exportUnit;

        public ReadOnlyCollection<string> Units
        {

            get { return new ReadOnlyCollection<string>(m_units); }
        }
        public ReadOnlyCollection<ExportUnit> EnumUnits
        {
            get { return new ReadOnlyCollection<ExportUnit>(m_enumUnits); }
        }

        public ExportUnit ExportUnit
        {
            get { return m_exportUnit; }
            set { m_exportUnit = value; }

        }

        /// <summary>
        /// Passed straight to ExportingAreas; Initialize does not set it, so it is false unless a
        /// caller sets it.
        /// </summary>
        private Boolean m_exportAreas;
        public Boolean ExportAreas
        {
            get { return m_exportAreas; }
            set { m_exportAreas = value; }
        }

        private Boolean m_bXMLExists;
        public Boolean XMLExists
        {
            get { return m_bXMLExists; }
            set { m_bXMLExists = value; }
        }

        /// <summary>
        /// Drives Export: eXREFOnly skips template, parameters and paper corners and uses the
        /// selected views; eMasterOnly writes the XML but no per-view DWGs; any other value does
        /// both.
        /// </summary>
        private ExportWithViewsForm.ExportType m_eExportType;
        public ExportWithViewsForm.ExportType ExportType
        {
            get { return m_eExportType; }
            set { m_eExportType = value; }
        }
        /// <summary>
        /// Seeded by the constructor with the sheet's views as both the printable and the selected
        /// views.
        /// </summary>
        protected SelectViewsData m_selectViewsData;
        public SelectViewsData SelectViewsData
        {
            get { return m_selectViewsData; }
            set { m_selectViewsData = value; }
        }
        private ViewSet m_exportViews;
        public ViewSet ExportViews
        {
            get { return m_exportViews; }
            set { m_exportViews = value; }
        }
        /// <summary>
        /// Source of the localized labels shown in the option lists.
        /// </summary>
        private ResourceProvider m_resMgr;

        /// <summary>
        /// The active view must be a sheet, because it is cast to ViewSheet and its views and sheet
        /// number are read without a check. Example: a document titled Tower.rvt with sheet number
        /// A.101 gives Tower_A.101 here, which Initialize turns into Tower_A_101.dwg.
        /// </summary>
        public ExportDWGData(ExternalCommandData commandData, ResourceProvider resmgr, LanguageType lt)
        {
            m_commandData = commandData;
            m_resMgr = resmgr;
            m_activeDoc = commandData.Application.ActiveUIDocument.Document;
            m_filter = String.Empty;
            m_selectViewsData = new SelectViewsData(commandData);
            ViewSheet myview = m_activeDoc.ActiveView as ViewSheet;
            m_selectViewsData.PrintableViews = myview.Views;
            m_selectViewsData.SelectedViews = myview.Views;
            // The export folder is the directory that holds the saved project file.
            string fullName = m_activeDoc.PathName.ToString();
            m_exportFolder = Path.GetDirectoryName(fullName);
            m_activeDocName = m_activeDoc.Title;
            ViewSheet activeSheet = m_activeDoc.ActiveView as ViewSheet;
            m_activeViewName = activeSheet.SheetNumber;
            m_exportFileName = Path.GetFileNameWithoutExtension(m_activeDocName) + "_" + m_activeViewName;

            // Must run after the name is built: Initialize rewrites that name and derives the XML,
            // DWG and layer file paths from it.
            Initialize(lt);
        }

        /// <summary>
        /// Rebuilds every option list and resets each selection to its default, so any choice made
        /// before a call is lost.
        /// </summary>
        public void Initialize(LanguageType lt)
        {

            // Dots are replaced before the extension is added, so the dot before dwg is the only
            // one left in the name.
            m_exportFileName = m_exportFileName.Replace(".", "_");
            m_exportFileName = m_exportFileName + ".dwg";

            m_templateFileName = "sofstart.dwt";
            m_templateFolder = MainData.DefaultTemplateFolder();

            // Both paths use the name without its extension, so the files of an earlier export of
            // the same sheet are found.
            string xmlFile = MainData.xmlFileName(m_exportFolder, Path.GetFileNameWithoutExtension(m_exportFileName));
            string dwgFile = m_exportFolder + "\\" + Path.GetFileNameWithoutExtension(m_exportFileName) + ".dwg";
            // XMLExists is true only when both the XML file and the DWG file are present. It
            // selects eXREFOnly as the default mode, otherwise eFull.
            m_bXMLExists = File.Exists(xmlFile) && File.Exists(dwgFile);

            m_eExportType = m_bXMLExists ? ExportWithViewsForm.ExportType.eXREFOnly : ExportWithViewsForm.ExportType.eFull;

            // Four versions are offered, newest first; R2010 becomes the default selection.
            m_fileVersion = new List<string>();
            m_enumFileVersion = new List<ACADVersion>();
            string files = m_resMgr.GetString("Files");
            m_fileVersion.Add(string.Format("AutoCAD 2010 DWG {0} (*.dwg)", files));
            m_enumFileVersion.Add(ACADVersion.R2010);
            m_fileVersion.Add(string.Format("AutoCAD 2007 DWG {0} (*.dwg)", files));
            m_enumFileVersion.Add(ACADVersion.R2007);
            m_fileVersion.Add(string.Format("AutoCAD 2004 DWG {0} (*.dwg)", files));
            m_enumFileVersion.Add(ACADVersion.R2004);
            m_fileVersion.Add(string.Format("AutoCAD 2000 DWG {0} (*.dwg)", files));
            m_enumFileVersion.Add(ACADVersion.R2000);

            m_exportFileVersion = ACADVersion.R2010;

            // Builds description|pattern pairs, such as "AutoCAD 2010 DWG Files
            // (*.dwg)|*.dwg|...", where Files is the localized resource text; trimming the last
            // separator leaves four pairs with no empty trailing entry.
            StringBuilder strBuildData = new StringBuilder();
            foreach (string str in m_fileVersion)
            {
                strBuildData.Append(str + "|*" + ".dwg" + "|");
            }

            m_filter = strBuildData.ToString().TrimEnd('|');


            // Three property-override modes, with ByEntity as the default.
            m_layersAndProperties = new List<string>();
            m_enumLayersAndProperties = new List<PropOverrideMode>();
            m_layersAndProperties.Add(m_resMgr.GetString("LAY_AND_PROP_1"));
            m_enumLayersAndProperties.Add(PropOverrideMode.ByEntity);
            m_layersAndProperties.Add(m_resMgr.GetString("LAY_AND_PROP_2"));
            m_enumLayersAndProperties.Add(PropOverrideMode.ByLayer);
            m_layersAndProperties.Add(m_resMgr.GetString("LAY_AND_PROP_3"));
            m_enumLayersAndProperties.Add(PropOverrideMode.NewLayer);

            ExportLayersAndProperties = PropOverrideMode.ByEntity;

            m_layerMapping = new List<string>();
            m_enumLayerMapping = new List<string>();

            // Entry 0 is a layer file path from MainData, used as both display text and value, and
            // becomes the default mapping.
            string sLayerFile = MainData.LayerFile(m_exportFolder, Path.GetFileNameWithoutExtension(m_exportFileName), lt);


            m_layerMapping.Add(sLayerFile);
            m_enumLayerMapping.Add(sLayerFile);
            // The other four entries pair a readable description with the short standard name
            // passed to LayerMapping.
            m_layerMapping.Add(@"AIA - American Institute of Architects standard");
            m_enumLayerMapping.Add(@"AIA");
            m_layerMapping.Add(@"ISO13567 - ISO standard 13567");
            m_enumLayerMapping.Add(@"ISO13567");
            m_layerMapping.Add(@"CP83 - Singapore standard 83");
            m_enumLayerMapping.Add(@"CP83");
            m_layerMapping.Add(@"BS1192 - British standard 1192");
            m_enumLayerMapping.Add(@"BS1192");
            ExportLayerMapping = sLayerFile;


            // Three line-scaling modes, with PaperSpace as the default.
            m_lineScaling = new List<string>();
            m_enumLineScaling = new List<LineScaling>();
            m_lineScaling.Add(m_resMgr.GetString("LT_SCALE_1"));
            m_enumLineScaling.Add(Autodesk.Revit.DB.LineScaling.ViewScale);
            m_lineScaling.Add(m_resMgr.GetString("LT_SCALE_2"));
            m_enumLineScaling.Add(Autodesk.Revit.DB.LineScaling.ModelSpace);
            m_lineScaling.Add(m_resMgr.GetString("LT_SCALE_3"));
            m_enumLineScaling.Add(Autodesk.Revit.DB.LineScaling.PaperSpace);

            ExportLineScaling = Autodesk.Revit.DB.LineScaling.PaperSpace;

            // Project-internal coordinates are the default.
            m_coorSystem = new List<string>();
            m_enumCoorSystem = new List<bool>();
            m_coorSystem.Add(m_resMgr.GetString("Project_Internal"));
            m_enumCoorSystem.Add(false);
            m_coorSystem.Add(m_resMgr.GetString("Shared"));
            m_enumCoorSystem.Add(true);

            ExportCoorSystem = false;

            // Display text is the enum name itself, so these three labels are not localized;
            // meters are the default.
            m_units = new List<string>();
            m_enumUnits = new List<ExportUnit>();
            m_units.Add(ExportUnit.Meter.ToString());
            m_enumUnits.Add(ExportUnit.Meter);
            m_units.Add(ExportUnit.Centimeter.ToString());
            m_enumUnits.Add(ExportUnit.Centimeter);
            m_units.Add(ExportUnit.Millimeter.ToString());
            m_enumUnits.Add(ExportUnit.Millimeter);

            ExportUnit = ExportUnit.Meter;

            m_exportViews = new ViewSet();
        }


        /// <summary>
        /// Returns true when the last view handled was exported, or right away when no views are
        /// selected; any exception is logged and makes the result false.
        /// </summary>
        public bool Export()
        {            
            if ((m_exportFolder == null) || (m_exportFileName == null))
                throw new System.NullReferenceException();

            // The log name keeps the full export name, extension included, so Tower_A_101.dwg logs
            // to Tower_A_101.dwg.log; an older log is deleted first.
            String log = m_exportFolder + @"\" + m_exportFileName + ".log";
            if (File.Exists(log))
                File.Delete(log);

            Boolean bStatus = false;
            XmlTextWriter xmlTextWriter = null;
            // The listener joins the global Trace listeners, so every Trace.WriteLine in this
            // method lands in the log; finally removes it again so later traces do not reach the
            // closed writer.
            using (StreamWriter sw = new StreamWriter(log, false))
            {
                TraceListener listener = new TextWriterTraceListener(sw);
                Trace.Listeners.Add(listener);
                try
                {

                    // An empty selection ends the export before any XML is written, with true as
                    // the result; the finally block still closes the log.
                    if (m_selectViewsData.SelectedViews.IsEmpty)
                    {
                        Trace.WriteLine("No views in sheet. Bailing out.");
                        return true;
                    }

                    // A newly created de-DE culture is writable, so its number format can be
                    // changed: point as decimal separator, four decimals and no grouping. A view
                    // scale of 100 formatted with "F" thus comes out as 100.0000 whatever the
                    // user's culture.
                    CultureInfo cultureInfo = new CultureInfo("de-DE", false);
                    var nfi = cultureInfo.NumberFormat;
                    nfi.NumberDecimalSeparator = ".";
                    nfi.NumberDecimalDigits = 4;
                    nfi.NumberGroupSeparator = "";

                    // Gathers every viewer element in the document; each placed view is matched
                    // against these below to find its viewport on the sheet.
                    ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_Viewers);
                    FilteredElementCollector collection = new FilteredElementCollector(m_activeDoc);
                    IList<Element> collector = collection.WherePasses(filter).ToElements();

                    // Copies the current property values into Revit's export options; solids are
                    // always exported as polymesh.
                    DWGExportOptions options = new DWGExportOptions();
                    options.ExportingAreas = ExportAreas;
                    options.ExportOfSolids = SolidGeometry.Polymesh;
                    options.FileVersion = m_exportFileVersion;
                    options.LayerMapping = ExportLayerMapping;
                    options.LineScaling = ExportLineScaling;
                    options.MergedViews = true;
                    options.PropOverrides = ExportLayersAndProperties;
                    options.SharedCoords = ExportCoorSystem;
                    options.TargetUnit = ExportUnit;
                    LanguageType lang = CommandData.Application.Application.Language;


                    // The transaction is started only further down, to hide viewport labels while
                    // measuring, and is rolled back afterwards so the document is left as it was.
                    Transaction tran = new Transaction(m_activeDoc);
                    Settings settings = m_activeDoc.Settings;
                    Categories cats = settings.Categories;
                    // The viewport-label category; its visibility on the sheet decides whether
                    // label placement is measured and written.
                    Category enCategory = cats[BuiltInCategory.OST_ViewportLabel];
                    string outputFile = MainData.xmlFileName(m_exportFolder, m_exportFileName);
                    xmlTextWriter = new XmlTextWriter(outputFile, null);
                    xmlTextWriter.Formatting = Formatting.Indented;
                    xmlTextWriter.WriteStartDocument();
                    xmlTextWriter.WriteComment(string.Format(" SheetData from {0} on {1} by VelsaTix GmbH", ActiveDocName, System.DateTime.Now));
                    // Sheet is the root element; Mode and LayerFile come first, then, outside
                    // eXREFOnly, the template path and a Parameters element with
                    // project-information and active-view parameters.
                    xmlTextWriter.WriteStartElement("Sheet");
                    xmlTextWriter.WriteElementString("Mode", ExportType.ToString());
                    xmlTextWriter.WriteElementString("LayerFile", options.LayerMapping);
                    if( !ExportType.Equals(ExportWithViewsForm.ExportType.eXREFOnly) ){
                        xmlTextWriter.WriteElementString("Template", TemplateFolder + "\\" + TemplateFile);
                        xmlTextWriter.WriteStartElement("Parameters");
                        MainData.ScanAndExportParameters(m_activeDoc.ProjectInformation, m_activeDoc, xmlTextWriter);
                        MainData.ScanAndExportParameters(m_activeDoc.ActiveView, m_activeDoc, xmlTextWriter);
                        xmlTextWriter.WriteEndElement();
                    }
                    ViewSheet sheet = m_activeDoc.ActiveView as ViewSheet;
                    ViewSet views = m_selectViewsData.SelectedViews;
                    // Outside eXREFOnly the sheet's paper corners are written in meters and the
                    // view list is replaced by all views on the sheet, so the selection only
                    // matters in eXREFOnly mode.
                    if (!ExportType.Equals(ExportWithViewsForm.ExportType.eXREFOnly))
                    {
                        UV upCorner = new UV(sheet.Outline.Max.U, sheet.Outline.Max.V);
                        UV lowCorner = new UV(sheet.Outline.Min.U, sheet.Outline.Min.V);

                        MainData.Export2DPoint("LLPaperCoord", lowCorner, xmlTextWriter, nfi, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS);
                        MainData.Export2DPoint("URPaperCoord", upCorner, xmlTextWriter, nfi, Autodesk.Revit.DB.DisplayUnitType.DUT_METERS);

                        views = sheet.Views;
                    }
                    // Model coordinates use the same unit as the DWG export: Centimeter and
                    // Millimeter map to their display units, anything else to meters.
                    DisplayUnitType modelType = DisplayUnitType.DUT_METERS;
                    if (m_exportUnit == Autodesk.Revit.DB.ExportUnit.Centimeter)
                    {
                        modelType = Autodesk.Revit.DB.DisplayUnitType.DUT_CENTIMETERS;
                    }
                    if (m_exportUnit == Autodesk.Revit.DB.ExportUnit.Millimeter)
                    {
                        modelType = Autodesk.Revit.DB.DisplayUnitType.DUT_MILLIMETERS;
                    }

                    ViewSetIterator iter = views.ForwardIterator();
                    xmlTextWriter.WriteStartElement("Views");


                    while (iter.MoveNext())
                    {
                        View view = iter.Current as View;
                        string name = view.get_Parameter(BuiltInParameter.VIEW_NAME).AsString();
                        // Slashes and commas become underscores because the name goes into the DWG
                        // file name: "Level 1/North, A" becomes "Level 1_North_ A".
                        string cleanedName = name.Replace('/', '_');
                        cleanedName = cleanedName.Replace(',', '_');


                        // Each view is exported on its own into a file named from the export file
                        // name, an underscore and the cleaned view name.
                        ICollection<ElementId> eleIds = new List<ElementId>();
                        eleIds.Add(view.Id);

                        if (!ExportType.Equals(ExportWithViewsForm.ExportType.eMasterOnly))
                        {
                            // bStatus is overwritten for every view, so the returned value
                            // reflects only the last view handled.
                            bStatus = m_activeDoc.Export(m_exportFolder, m_exportFileName + "_" + cleanedName, eleIds, options);
                            Trace.WriteLine(" Handled one View");
                        }
                        else
                            bStatus = true;

                        // Only views whose category is named Views, in English or German, get a
                        // View element in the XML; other placed views still get a DWG but no XML
                        // entry.
                        if (view.Category.Name == "Views" || view.Category.Name == "Ansichten" )
                        {
                            // For a section, the origin is expressed in the view's own axes: the
                            // transform's basis is right, up and view direction, and its inverse
                            // maps the world origin into that frame, whose X and Y are kept. Other
                            // views keep (0, 0).
                            ViewSection sec = view as ViewSection;

                            UV LLPos = new UV();
                            if (sec != null)
                            {
                                XYZ oldPos = sec.Origin;
                                Transform trans = Autodesk.Revit.DB.Transform.Identity;
                                trans.BasisX = sec.RightDirection;
                                trans.BasisY = sec.UpDirection;
                                trans.BasisZ = sec.ViewDirection;
                                
                                Transform invTrans = trans.Inverse;
                                XYZ localOrigin = invTrans.OfPoint(oldPos);

                                LLPos = new UV(localOrigin.X, localOrigin.Y);
                            }

                            // Picks the first viewer whose name equals the view name and whose
                            // owner view is this sheet.
                            Element viewer = null;
                            for (int i = 0; i < collector.Count; i++)
                            {
                                string viewerName = collector[i].get_Parameter(BuiltInParameter.VIEW_NAME).AsString();
                                if ((viewerName == name) && (collector[i].OwnerViewId == sheet.Id))
                                {
                                    viewer = collector[i];
                                    break;
                                }
                            }

                            // Outline is in paper units, so multiplying by the view scale gives
                            // model extents: an outline corner at U 0.2 in a view with scale 100
                            // becomes 20 in the same length unit.
                            UV ur = new UV(view.Outline.Max.U, view.Outline.Max.V);
                            UV ll = new UV(view.Outline.Min.U, view.Outline.Min.V);

                            double tmpScale = view.Scale;
                            ur = ur * tmpScale;
                            ll = ll * tmpScale;
                            BoundingBoxXYZ sbobox = new BoundingBoxXYZ();
                            BoundingBoxXYZ viewbox = new BoundingBoxXYZ();
                            BoundingBoxUV boutmp = new BoundingBoxUV();

                            // With labels visible the viewport is measured twice: sbobox includes
                            // the label, viewbox is taken after hiding the label category inside
                            // the transaction, so comparing them shows where the label sits.
                            // Without visible labels it is measured once.
                            if (sheet.getVisibility(enCategory))
                            {
                                sbobox = viewer.get_BoundingBox(sheet);

                                tran.Start("trans1");
                                sheet.setVisibility(enCategory, false);

                                viewbox = viewer.get_BoundingBox(sheet);

                                Parameter param = viewer.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE);
                                if (param != null)
                                {

                                    int iactive = param.AsInteger();
                                    param.Set(1);
                                    viewbox = viewer.get_BoundingBox(sheet);
                                    BoundingBoxUV outline = view.Outline;
                                    param.Set(0);
                                    viewbox = viewer.get_BoundingBox(sheet);
                                    outline = view.Outline;
                                }
                                // The rollback undoes the label hiding and the parameter changes,
                                // leaving the sheet as it was.
                                tran.RollBack();
                            }
                            else
                                viewbox = viewer.get_BoundingBox(sheet);
                            xmlTextWriter.WriteStartElement("View");
                            xmlTextWriter.WriteElementString("Name", cleanedName);
                            // Title comes from the viewport sheet-number parameter, falling back
                            // to the cleaned name when empty; Number below comes from the
                            // sheet-name parameter.
                            string title = view.get_Parameter(BuiltInParameter.VIEWPORT_SHEET_NUMBER).AsString();
                            if (title.Equals(""))
                                title = cleanedName;
                            xmlTextWriter.WriteElementString("Title", title);

                            xmlTextWriter.WriteElementString("Number", view.get_Parameter(BuiltInParameter.SHEET_NAME).AsString());

                            xmlTextWriter.WriteElementString("Scale", view.Scale.ToString("F", nfi));
                            xmlTextWriter.WriteElementString("GUID", view.UniqueId);

                            // Viewport corners are written as measured on the sheet; model corners
                            // and origin use the model unit chosen above.
                            MainData.Export2DPoint("LLVpCoord", viewbox.Min, xmlTextWriter, nfi);
                            MainData.Export2DPoint("URVpCoord", viewbox.Max, xmlTextWriter, nfi);
                            MainData.Export2DPoint("LLModelCoord", ll, xmlTextWriter, nfi, modelType);
                            MainData.Export2DPoint("URModelCoord", ur, xmlTextWriter, nfi, modelType);
                            MainData.Export2DPoint("Origin", LLPos, xmlTextWriter, nfi, modelType);

                            // Checked in order: label below the viewport gives direction 0 at the
                            // lower left with UL; above gives direction 0 at the upper left with
                            // OL; right gives direction 90 at the lower right with UL; left gives
                            // direction 90 at the lower left with OL. If no case holds, no label
                            // elements are written. Example: sbobox Min.Y 0.10 against viewbox
                            // Min.Y 0.12 picks the first case.
                            if (sheet.getVisibility(enCategory))
                            {
                                if (sbobox.Min.Y < viewbox.Min.Y)
                                {
                                    MainData.Export2DPoint("LabelOrigin", sbobox.Min, xmlTextWriter, nfi);

                                    xmlTextWriter.WriteElementString("LabelDirection", "0");
                                    xmlTextWriter.WriteElementString("LabelInsPt", "UL");
                                }
                                else if (sbobox.Max.Y > viewbox.Max.Y)
                                {
                                    XYZ labelOrigin = new XYZ(sbobox.Min.X, sbobox.Max.Y, 0);
                                    MainData.Export2DPoint("LabelOrigin", labelOrigin, xmlTextWriter, nfi);

                                    xmlTextWriter.WriteElementString("LabelDirection", "0");
                                    xmlTextWriter.WriteElementString("LabelInsPt", "OL");
                                }
                                else if (sbobox.Max.X > viewbox.Max.X)
                                {
                                    XYZ labelOrigin = new XYZ(sbobox.Max.X, sbobox.Min.Y, 0);
                                    MainData.Export2DPoint("LabelOrigin", labelOrigin, xmlTextWriter, nfi);

                                    xmlTextWriter.WriteElementString("LabelDirection", "90");
                                    xmlTextWriter.WriteElementString("LabelInsPt", "UL");
                                }
                                else if (sbobox.Min.X < viewbox.Min.X)
                                {
                                    MainData.Export2DPoint("LabelOrigin", sbobox.Min, xmlTextWriter, nfi);

                                    xmlTextWriter.WriteElementString("LabelDirection", "90");
                                    xmlTextWriter.WriteElementString("LabelInsPt", "OL");
                                }

                            }


                            if (xmlTextWriter != null)
                            {

                                xmlTextWriter.WriteEndElement();
                            }

                        }
                    }


                    // Closes Views, lets WriteEndDocument close Sheet, and closes the file before
                    // the cleanup below.
                    if (xmlTextWriter != null)
                    {
                        xmlTextWriter.WriteEndElement();
                        xmlTextWriter.WriteEndDocument();
                        xmlTextWriter.Close();
                    }
                    // Removes the .dwg and .pcp files named as the export file name, " - " and the
                    // sheet name from the export folder.
                    if( sheet != null )
                    {
                        String sheetFile = m_exportFolder + "\\" + m_exportFileName + " - " + sheet.ViewName;
                        File.Delete(sheetFile + ".dwg");
                        File.Delete(sheetFile + ".pcp");
                    }

                }

                catch (System.Exception ex)
                {
                    // Any failure, including one inside the DWG export, is written to the log in
                    // full and makes the result false; files already written are left in place.
                    Trace.WriteLine(ex.ToString());
                    bStatus = false;
                }
                finally
                {
                    // Flushing first makes buffered trace output reach the log; the XML writer is
                    // closed here too so it is released when an exception cut writing short.
                    Trace.Flush();
                    if (xmlTextWriter != null)
                        xmlTextWriter.Close();
                    sw.Close();
                    listener.Close();
                    Trace.Listeners.Remove(listener);
                }
            }


            return bStatus;
        }


        /// <summary>
        /// When the value is already offered, returns its index and leaves ExportLayerMapping
        /// unchanged; otherwise entry 0 of both lists is replaced by the new string, which becomes
        /// the selected mapping, and 0 is returned. Example: AIA returns 1, while a new file
        /// custom.txt replaces the layer file entry and returns 0.
        /// </summary>
        public int modifyLayerMappings(String newstring)
        {
            int idx = m_enumLayerMapping.IndexOf(newstring);
            if (!m_enumLayerMapping.Contains(newstring))
            {
                m_layerMapping.RemoveAt(0);
                m_layerMapping.Insert(0, newstring);
                m_enumLayerMapping.RemoveAt(0);
                m_enumLayerMapping.Insert(0, newstring);
                ExportLayerMapping = newstring;
                idx = 0;
            }

            return idx;
        }
    }
}
