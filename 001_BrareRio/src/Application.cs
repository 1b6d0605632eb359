/*
 * Acts as the single shared hub of a Revit add-in. It attaches its own handlers to Revit's
 * document, view and progress events, re-raises them as public events for registered plugins, and
 * writes a version record into project documents when they are saved. Each handler that works on a
 * document pushes the event's document onto a context stack before forwarding and pops it in a
 * finally block, so RevitDocument, RevitUIDocument and RevitUIApplication return the document of
 * the event being handled. Every handler that pushes a context skips family documents.
 * subscribeForRevitEvents must be called with the UIControlledApplication before any event flows,
 * and the log methods write leveled entries to a temp-folder file opened when the singleton is
 * first created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Events;

using Autodesk.Revit.DB.Structure;

using System.IO;

namespace BrareRio
{
    /// <summary>
    /// Singleton class for accesing the API.
    /// Per default the API provides a list of all addins, these can be extended by plugins
    /// </summary>
    public class Application
    {
        /// <summary>
        /// The ID for this application.
        /// </summary>
        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Singleton pattern instance method.
        /// </summary>
        /// <returns>The singleton instance of the Application class</returns>
        public static Application instance()
        {
            // The instance is created lazily on the first call, so that call also runs the
            // constructor and opens a new log file; later calls return the same object.
            if (s_instance == null)
            {
                s_instance = new Application();
            }
            return s_instance;
        }

        /// <summary>
        /// singleton pattern constructor.
        /// </summary>
        private Application()
        {
            // The name and the empty plugin map are set before initLogFile, and initLogFile
            // catches its own errors, so a failed log setup still leaves a usable object that
            // simply writes no log.
            m_name = "BrareRio for Revit";
            m_plugins = new System.Collections.Generic.Dictionary<string, BrareRio.ApplicationPlugin>();
            initLogFile();
        }

        /// <summary>
        /// Adds a new plugin to the application instance
        /// </summary>
        /// <param name="plugin">
        /// Valid subclass of the ApplicationPlugin base class that you want to add to the API.
        /// </param>
        public void addPlugin(BrareRio.ApplicationPlugin plugin)
        {
            // A null plugin is ignored without any log entry.
            if (plugin == null)
            {
                return;
            }

            // Dictionary.Add throws ArgumentException when a plugin with the same Name is already
            // registered, and ArgumentNullException for a null Name. The event wiring below is
            // then skipped for that plugin, and the exception reaches the caller.
            m_plugins.Add(plugin.Name, plugin);

            // Plugin handlers are attached to this class's events, not to Revit's, so plugins only
            // see what the private handlers forward. The saving handlers run before the version
            // record is written, so a plugin that cancels the save also prevents that write.
            DocumentSaving += plugin.OnDocumentSaving;
            DocumentSaved += plugin.OnDocumentSaved;
            DocumentSavingAs += plugin.OnDocumentSavingAs;
            DocumentSavedAs += plugin.OnDocumentSavedAs;
            DocumentClosing += plugin.OnDocumentClosing;
            DocumentClosed += plugin.OnDocumentClosed;
            DocumentOpened += plugin.OnDocumentOpened;

            // DocumentSwitched has no Revit counterpart; it is raised from OnViewActivated.
            DocumentSwitched += plugin.OnDocumentSwitched;

            logMessage(String.Format("Added new BrareRio Addin {0} to application", plugin.Name));
        }

        /// <summary>
        /// returns an application plugin by its id/name
        /// </summary>
        /// <param name="id">unique plugin string identification</param>
        public BrareRio.ApplicationPlugin getPlugin(String id)
        {
            // A null id, an empty id and an unknown id all yield null rather than throwing, so
            // callers must check the result.
            if (String.IsNullOrEmpty(id))
            {
                return null;
            }

            ApplicationPlugin plugin = null;

            if (!m_plugins.TryGetValue(id, out plugin))
            {
                return null;
            }

            return plugin;
        }

        /// <summary>
        /// Sets the document that RevitDocument and the UI wrappers return until the matching pop.
        /// The handlers pair each push with a pop in finally, so nested events restore the outer
        /// document when they finish.
        /// </summary>
        public void pushRevitDocumentContext(Autodesk.Revit.DB.Document doc)
        {
            Debug.rvt_assert(doc != null);
            if(doc != null)
            {
                m_revitDocumentStack.Push(doc);
            }
        }
        
        public void popRevitDocumentContext()
        {
            // Popping an empty stack is skipped instead of throwing.
            Debug.rvt_assert(m_revitDocumentStack.Count > 0);

            if(m_revitDocumentStack.Count > 0)
            {
                m_revitDocumentStack.Pop();
            }
        }

        private Autodesk.Revit.DB.Document getCurrentDocumentContext()
        {
            // This throws when no event or command has pushed a document, and every context-based
            // property goes through it.
            if(m_revitDocumentStack.Count == 0)
            {
                throw new Exception("Revit Document not set for current command context.");
            }

            return m_revitDocumentStack.Peek();
        }

        public Autodesk.Revit.DB.Document RevitDocument
        {
            get
            {
                // Throws when no context is active, unlike the two UI properties below, which
                // return null instead.
                return getCurrentDocumentContext();
            }
        }

        public Autodesk.Revit.UI.UIApplication RevitUIApplication
        {
            get
            {
                // Any exception is caught here, including the empty-context one from
                // getCurrentDocumentContext, so the property logs it and returns null. A new
                // UIApplication wrapper is built on each read.
                try
                {
                    return new Autodesk.Revit.UI.UIApplication(getCurrentDocumentContext().Application);
                }
                catch (Exception ex)
                {
                    Debug.rvt_assert(false);
                    logError("Failed to create UIApplication.", ex);
                    return null;
                }
            }
        }

        public Autodesk.Revit.UI.UIDocument RevitUIDocument
        {
            get
            {
                try
                {
                    // Follows the same pattern: a fresh UIDocument around the current context
                    // document, or null after logging when none is active.
                    return new Autodesk.Revit.UI.UIDocument(getCurrentDocumentContext());
                }
                catch (Exception ex)
                {
                    Debug.rvt_assert(false);
                    logError("Failed to create UIDocument.", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Public list that starts empty; this class only holds it.
        /// </summary>
        public List<Autodesk.Revit.UI.RibbonPanel> RibbonPanels = new List<RibbonPanel>();
        
        /// <summary>
        /// Each log method builds "&lt;level&gt;:\t&lt;message&gt;" and passes it to
        /// writeToLogFile, which adds the time. Any exception while formatting is caught, so
        /// logging does not throw to the caller.
        /// </summary>
        public void logMessage(String msg)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Message:\t");
                sb.Append(msg);
                writeToLogFile(sb.ToString());
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
            }
        }
        
        /// <summary>
        /// The element overloads put the element description on a second line. A null element
        /// leaves that second line empty.
        /// </summary>
        public void logMessage(String msg, Autodesk.Revit.DB.Element e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Message:\t");
                sb.Append(msg);
                sb.AppendLine();
                sb.Append(getElementLogString(e));

                writeToLogFile(sb.ToString());
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
            }
        }

        public void logWarning(String msg)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Warning:\t");
                sb.Append(msg);
                writeToLogFile(sb.ToString());
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
            }
        }

        public void logWarning(String msg, Autodesk.Revit.DB.Element e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Warning:\t");
                sb.Append(msg);
                sb.AppendLine();
                sb.Append(getElementLogString(e));

                writeToLogFile(sb.ToString());
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
            }
        }

        public void logError(String msg)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Error:\t");
                sb.Append(msg);
                writeToLogFile(sb.ToString());
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
            }
        }

        public void logError(String msg, Autodesk.Revit.DB.Element e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Error:\t");
                sb.Append(msg);
                sb.AppendLine();
                sb.Append(getElementLogString(e));

                writeToLogFile(sb.ToString());
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
            }
        }

        /// <summary>
        /// Appends the exception's message and stack trace on the following lines. The UI
        /// properties and the version-info helpers report their failures through this overload.
        /// </summary>
        public void logError(String msg, Exception ex)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Error:\t");
                sb.Append(msg);
                sb.AppendLine();
                sb.Append(getExceptionLogString(ex));

                writeToLogFile(sb.ToString());
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false);
            }
        }

        /// <summary>
        /// The event handlers below report their caught exceptions at this level, through the
        /// overload that takes an Exception.
        /// </summary>
        public void logCritical(String msg)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("CRITICAL:\t");
                sb.Append(msg);

                writeToLogFile(sb.ToString());
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
            }
        }

        public void logCritical(String msg, Autodesk.Revit.DB.Element e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("CRITICAL:\t");
                sb.Append(msg);
                sb.AppendLine();
                sb.Append(getElementLogString(e));

                writeToLogFile(sb.ToString());
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
            }
        }

        public void logCritical(String msg, Exception ex)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("CRITICAL:\t");
                sb.Append(msg);
                sb.AppendLine();
                sb.Append(getExceptionLogString(ex));

                writeToLogFile(sb.ToString());
            }
            catch (Exception e)
            {
                Debug.rvt_assert(false);
            }
        }

        /// <summary>
        /// For example, an element named Wall 1 with id 1234 gives "Element: Name Wall 1 Id 1234
        /// GUID " followed by its UniqueId. A null element gives an empty string, so the caller's
        /// message is still written.
        /// </summary>
        private String getElementLogString(Autodesk.Revit.DB.Element e)
        {
            if (e == null)
            {
                return "";
            }

            return String.Format("Element: Name {0} Id {1} GUID {2}", e.Name, e.Id.IntegerValue, e.UniqueId);
        }

        /// <summary>
        /// Writes two lines, message and then stack trace, each ending in a line break;
        /// InnerException is not included. A null exception gives an empty string.
        /// </summary>
        private String getExceptionLogString(Exception ex)
        {
            if (ex == null)
            {
                return "";
            }

            var sb = new StringBuilder();
            sb.AppendLine(String.Format("Exception message: {0}", ex.Message));
            sb.AppendLine(String.Format("Exception Stack: {0}", ex.StackTrace));
            return sb.ToString();
        }

        public void subscribeForRevitEvents(Autodesk.Revit.UI.UIControlledApplication application)
        {
            // The flag makes repeated calls harmless: without it, a second call would attach every
            // handler again and each event would be forwarded twice.
            if (m_subscribedForRevitEvents)
                return;
            m_subscribedForRevitEvents = true;

            //document events
            application.ControlledApplication.DocumentSaving += OnDocumentSaving;
            application.ControlledApplication.DocumentSaved += OnDocumentSaved;
            application.ControlledApplication.DocumentSavingAs += OnDocumentSavingAs;
            application.ControlledApplication.DocumentSavedAs += OnDocumentSavedAs;
            application.ControlledApplication.DocumentClosing += OnDocumentClosing;
            application.ControlledApplication.DocumentClosed += OnDocumentClosed;
            application.ControlledApplication.DocumentOpened += OnDocumentOpened;

            //UIApplication events
            application.ViewActivated += OnViewActivated;

            // Unlike the document handlers, OnProgressChanged pushes no document context, so the
            // context properties are not set for its subscribers.
            application.ControlledApplication.ProgressChanged += OnProgressChanged;
        }

        /// <summary>
        /// These are the forwarding targets. They fire only after subscribeForRevitEvents, and only
        /// for non-family documents, except DocumentClosed and ProgressChanged, which are forwarded
        /// without that check.
        /// </summary>
        public event EventHandler<DocumentSavingEventArgs> DocumentSaving;
        public event EventHandler<DocumentSavedEventArgs> DocumentSaved;
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs> ViewActivated;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// Receives the UIApplication and the document of the newly active view when activation
        /// moves into a different document.
        /// </summary>
        public delegate void DocumentSwitchedHandler(Autodesk.Revit.UI.UIApplication uiApp, Autodesk.Revit.DB.Document doc);
        public event DocumentSwitchedHandler DocumentSwitched;

        /// <summary>
        /// Each save runs these steps in order: push the context, skip family documents, forward to
        /// subscribers, write the version record in its own transaction if no subscriber cancelled,
        /// and pop in finally.
        /// </summary>
        private void OnDocumentSaving(object sender, DocumentSavingEventArgs e)
        {
            pushRevitDocumentContext(e.Document);
            try
            {
                // Returning here still runs the finally pop, so the context stack stays balanced.
                if (e.Document.IsFamilyDocument == true)
                {
                    return;
                }

                if (DocumentSaving != null)
                {
                    DocumentSaving(sender, e);
                }

                // A subscriber can cancel the save through the event args, in which case the
                // version record is not written.
                if (e.IsCancelled() == false)
                {
                    // Writing the record changes the document, so it runs in its own transaction.
                    // saveVersionInfoToDocument logs its own failures, so Commit is still reached
                    // when the write fails. The using block disposes the transaction either way.
                    using (Transaction saveTrans = new Transaction(e.Document))
                    {
                        saveTrans.Start("Saving BrareRio informations.");

                        saveVersionInfoToDocument(e.Document);
                        saveTrans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);

                logCritical("Exception in OnDocumentSaving.", ex);
            }
            finally
            {
                popRevitDocumentContext();
            }
        }

        /// <summary>
        /// The Saved handlers only forward the event; nothing is written after the save has
        /// happened.
        /// </summary>
        private void OnDocumentSaved(object sender, DocumentSavedEventArgs e)
        {
            pushRevitDocumentContext(e.Document);
            try
            {
                if (e.Document.IsFamilyDocument == true)
                {
                    return;
                }

                if (DocumentSaved != null)
                {
                    DocumentSaved(sender, e);
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);

                logCritical("Exception in OnDocumentSaved.", ex);
            }
            finally
            {
                popRevitDocumentContext();
            }
        }

        /// <summary>
        /// Mirrors OnDocumentSaving for Save As, with the same family skip, forwarding, cancel
        /// check and version write.
        /// </summary>
        private void OnDocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
        {
            pushRevitDocumentContext(e.Document);
            try
            {
                if (e.Document.IsFamilyDocument == true)
                {
                    return;
                }

                if (DocumentSavingAs != null)
                {
                    DocumentSavingAs(sender, e);
                }

                if (e.IsCancelled() == false)
                {
                    using (Transaction saveTrans = new Transaction(e.Document))
                    {
                        saveTrans.Start("Saving BrareRio informations.");

                        saveVersionInfoToDocument(e.Document);
                        saveTrans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);

                logCritical("Exception in OnDocumentSavingAs.", ex);
            }
            finally
            {
                popRevitDocumentContext();
            }
        }

        private void OnDocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
        {
            pushRevitDocumentContext(e.Document);
            try
            {
                if (e.Document.IsFamilyDocument == true)
                {
                    return;
                }

                if (DocumentSavedAs != null)
                {
                    DocumentSavedAs(sender, e);
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);

                logCritical("Exception in OnDocumentSavedAs.", ex);
            }
            finally
            {
                popRevitDocumentContext();
            }
        }

        /// <summary>
        /// Closing is forwarded while the document is still open, so subscribers can still read it
        /// through RevitDocument.
        /// </summary>
        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            pushRevitDocumentContext(e.Document);
            try
            {
                if (e.Document.IsFamilyDocument == true)
                {
                    return;
                }

                if (DocumentClosing != null)
                {
                    DocumentClosing(sender, e);
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);

                logCritical("Exception in OnDocumentClosing.", ex);
            }
            finally
            {
                popRevitDocumentContext();
            }
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            try
            {
                // it might not be valid to push a document context now
                if (DocumentClosed != null)
                {
                    // No context is pushed here, so inside DocumentClosed subscribers
                    // RevitDocument sees only what an enclosing handler pushed, and throws if
                    // nothing was pushed.
                    DocumentClosed(sender, e);
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);

                logCritical("Exception in OnDocumentClosed.", ex);
            }
        }

        /// <summary>
        /// Reads the version record before forwarding. If reading fails,
        /// loadVersionInfoFromDocument logs the error and supplies a default VersionInfo, and
        /// DocumentOpened is still raised.
        /// </summary>
        private void OnDocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
        {
            pushRevitDocumentContext(e.Document);
            try
            {
                if (e.Document.IsFamilyDocument == true)
                {
                    return;
                }

                VersionInfo loadedVersionInfo;
                loadVersionInfoFromDocument(e.Document, out loadedVersionInfo);

                if (DocumentOpened != null)
                {
                    DocumentOpened(sender, e);
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);

                logCritical("Exception in OnDocumentOpened.", ex);
            }
            finally
            {
                popRevitDocumentContext();
            }
        }

        private void OnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
        {
            // The context uses the event's Document, while the switch check below compares the
            // documents of the previous and current views.
            pushRevitDocumentContext(e.Document);
            try
            {
                if (e.Document.IsFamilyDocument == true)
                {
                    return;
                }

                // ViewActivated is forwarded for every status, including failed activations; only
                // DocumentSwitched depends on the status below.
                if (ViewActivated != null)
                {
                    ViewActivated(sender, e);
                }

                // DocumentSwitched is raised only after a successful activation, and only when
                // there was no previous view or the previous view's document is another document.
                // Switching between views of the same project therefore does not raise it.
                if (e.Status == EventStatus.Succeeded)
                {
                    if (e.PreviousActiveView == null || !e.PreviousActiveView.Document.Equals(e.CurrentActiveView.Document))
                    {
                        if (DocumentSwitched != null)
                        {
                            // The sender is cast to UIApplication. Any other sender type would
                            // make the cast throw and end up in the catch below as a critical log
                            // entry.
                            DocumentSwitched((Autodesk.Revit.UI.UIApplication)sender, e.CurrentActiveView.Document);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);

                logCritical("Exception in OnViewActivated.", ex);
            }
            finally
            {
                popRevitDocumentContext();
            }
        }

        /// <summary>
        /// Forwarded for every document, family documents included, and without pushing a context.
        /// </summary>
        private void OnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (ProgressChanged != null)
                {
                    ProgressChanged(sender, e);
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);

                logCritical("Exception in OnProgressChanged.", ex);
            }
        }

        /// <summary>
        /// Stores the assembly version and FORMAT_VERSION under a key built from the assembly name
        /// plus "_VersionInfo"; for example, an assembly named Foo gives Foo_VersionInfo. The load
        /// method builds the same key, so the two must stay in step. Both callers run this inside
        /// an open transaction, and any error is logged rather than thrown.
        /// </summary>
        private void saveVersionInfoToDocument(Document doc)
        {
            try
            {
                VersionInfo versionInfo = new VersionInfo();
                versionInfo.AssemblyVersionString = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                versionInfo.FormatVersion = FORMAT_VERSION;

                String schemeBaseName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "_VersionInfo";
                var projectWrapper = new BrareRio.DBUtils.ProjectDictionaryAccess(doc);
                projectWrapper.serializeToDictionary(schemeBaseName, versionInfo);
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                logError("Failed to save VersionInfo.", ex);
            }
        }

        /// <summary>
        /// On success it returns true with the stored record. On any exception it logs the error,
        /// returns false and hands back a new default VersionInfo, so the out value is always set.
        /// </summary>
        private bool loadVersionInfoFromDocument(Document doc, out VersionInfo vi)
        {
            try
            {
                String schemeBaseName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "_VersionInfo";
                var projectWrapper = new BrareRio.DBUtils.ProjectDictionaryAccess(doc);
                projectWrapper.deserializeFromDictionary(schemeBaseName, out vi);
                return true;
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
                logError("Failed to load VersionInfo.", ex);
                vi = new VersionInfo();
                return false;
            }
        }

        /// <summary>
        /// Picks the first free file name in the temp folder by counting up from 0. For example,
        /// with _0 and _1 already present, the loop tries _0, then _1, then _2, which does not
        /// exist, and opens that file. Each new instance therefore gets its own log instead of
        /// overwriting an earlier one.
        /// </summary>
        private void initLogFile()
        {
            try
            {
                // get temporary path
                String tempPath = System.IO.Path.GetTempPath();
                // If the temp folder is missing, m_logFileStream stays null and every later
                // writeToLogFile call does nothing.
                if (!Directory.Exists(tempPath))
                {
                    Debug.rvt_assert(false);
                    return;
                }

                string LogFileName = "";
                String LogFileBaseName = "BrareRio_Extensions_For_Revit_Log_";
                int logFileCounter = 0;
                do
                {
                    String pathEnd = LogFileBaseName + logFileCounter.ToString() + ".txt";
                    LogFileName = System.IO.Path.Combine(tempPath, pathEnd);
                    ++logFileCounter;
                } while (System.IO.File.Exists(LogFileName) && logFileCounter < Int32.MaxValue);

                // create new log file
                m_logFileStream = new System.IO.StreamWriter(LogFileName);
                // AutoFlush flushes each write at once, so the file holds every entry up to the
                // last one even if the host process ends abruptly.
                m_logFileStream.AutoFlush = true;

                if (m_logFileStream != null)
                {
                    // The header is the product name, a tab and the current long date, followed by
                    // blank lines before the first entry.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("BrareRio Extensions For Revit");
                    sb.Append("\t");
                    sb.Append(System.DateTime.Now.ToLongDateString());
                    sb.AppendLine();
                    sb.AppendLine();

                    m_logFileStream.WriteLine(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
            }
        }

        /// <summary>
        /// Each entry is prefixed with the long time of day; the date appears only in the header.
        /// An empty line follows each entry, and in multi-line entries only the first line carries
        /// the time.
        /// </summary>
        private void writeToLogFile(String msg)
        {
            try
            {
                if (m_logFileStream != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(System.DateTime.Now.ToLongTimeString());
                    sb.Append("\t");
                    sb.Append(msg);

                    m_logFileStream.WriteLine(sb.ToString());
                    m_logFileStream.WriteLine();
                }
            }
            catch (Exception ex)
            {
                Debug.rvt_assert(false);
            }
        }

        /// <summary>
        /// Set once by instance() and never cleared here, so the log writer stays open for the
        /// lifetime of the object.
        /// </summary>
        private static Application s_instance = null;

        private String m_name;
        /// <summary>
        /// Keyed by plugin Name with the default case-sensitive comparison, so "A" and "a" are
        /// different plugins.
        /// </summary>
        private System.Collections.Generic.Dictionary<String, ApplicationPlugin> m_plugins;

        private System.IO.StreamWriter m_logFileStream;
        /// <summary>
        /// The top of the stack is the document of the innermost event currently being handled.
        /// </summary>
        private Stack<Document> m_revitDocumentStack = new Stack<Document>();
        /// <summary>
        /// Stored in each saved version record alongside the assembly version.
        /// </summary>
        private const int FORMAT_VERSION = 1;
        private bool m_subscribedForRevitEvents = false;
    }
}
