using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace BrareRio
{
    /// <summary>
    /// Base class for RevitAPI client code. The class aims to simplify access to the Revit
    /// host functionality. All required static context information (Document etc.) will
    /// be provided. Client code needs to derive from this class and overwrite the protected
    /// abstract method subExecute in order to implement actual code execution.
    /// </summary>
    public abstract class ExternalCommandBase : IExternalCommand
    {
        /// <summary>
        /// Set only inside Execute. The protected properties throw InvalidOperationException before
        /// then.
        /// </summary>
        private ExternalCommandData m_commandContext = null;

        #region Construction

        protected ExternalCommandBase()
        {}

        #endregion

        #region Protected members

        /// <summary>
        /// Called by executed method and containes the actual implementation code
        /// </summary>
        /// <param name="revit">the revit execution context</param>
        /// <param name="message">must contain a string </param>
        /// <param name="elements">REVIT elements being highlighted when terminating the command</param>
        /// <returns>Revit result condition for command execution</returns>
        protected abstract Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements);

        #endregion

        #region Protected properties

        /// <summary>
        /// Access actual Revit document
        /// </summary>
        protected Document RevitDocument
        {
            get
            {
                if (null == m_commandContext)
                    throw new System.InvalidOperationException();
                // Uses the UI document active when the property is read, not the one active when
                // the command started.
                return m_commandContext.Application.ActiveUIDocument.Document;
            }
        }

        /// <summary>
        /// Access actual Revit UI application
        /// </summary>
        protected UIApplication RevitUIApplication
        {
            get
            {
                if (null == m_commandContext)
                    throw new System.InvalidOperationException();
                return m_commandContext.Application;
            }
        }

        /// <summary>
        /// Access actual Revit UI document
        /// </summary>
        protected UIDocument RevitUIDocument
        {
            get
            {
                if (null == m_commandContext)
                    throw new System.InvalidOperationException();
                return m_commandContext.Application.ActiveUIDocument;
            }
        }

        #endregion

        #region IExternalCommand members

        /// <summary>
        /// Called by the RevitAPI host in order to execute the actual command.
        /// </summary>
        /// <param name="revit">Contains Document reference and UI state information</param>
        /// <param name="message">Message for the UI superstructure (Balloons etc.)</param>
        /// <param name="elements">List of highlighted elements</param>
        /// <returns>Status code result of command execution. Should contain no error in case of success</returns>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            // The context must be stored before subExecute, because the derived code reads the
            // properties from it.
            m_commandContext = revit;
            // Revit might hang if the command abnormally aborts. 
            // Therefore notify the application whether a command is running or not.
            Application.instance().setExternalCommandData(revit);
            // The application's command data is set only for the duration of this call and reset
            // to null afterwards, also when subExecute throws.
            Result resultCode;
            try
            {
                resultCode = subExecute(revit, ref message, elements);
            }
            finally
            {
                Application.instance().setExternalCommandData(null);
            }
            return resultCode;
        }

        #endregion
    }
}
