using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace BrareRio
{
    /// <summary>
    /// Base class for updater client code. Abstract updater class which provides simple
    /// access to Revit updater framework
    /// </summary>
    public abstract class DynamicUpdaterBase : IUpdater
    {
        #region Protected members

        /// <summary>
        /// Subclasses must implement contexts which will be cleared during filter invocation
        /// </summary>
        /// <param name="data">event data</param>
        protected abstract void subExecute(UpdaterData data);

        /// <summary>
        /// See IUpdater
        /// </summary>
        protected abstract string subGetAdditionalInformation();

        /// <summary>
        /// See IUpdater
        /// </summary>
        protected abstract ChangePriority subGetChangePriority();

        #endregion

        #region Construction

        protected DynamicUpdaterBase(AddInId addinId, Guid updaterId, string name)
        {
            // The name must be non-null and non-empty. The updater id is built from the add-in id
            // and the given Guid.
            if ((object)addinId == null || name == null)
                throw new ArgumentNullException();
            if (name.Length == 0)
                throw new System.ArgumentException("Name must not be empty.");
            m_updaterId = new UpdaterId(addinId, updaterId);
            m_updaterName = name;
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Access the actual document from which the updater was fired
        /// </summary>
        protected Document RevitDocument
        {
            get
            {
                // Valid only after the first Execute. Later it refers to the most recent call's
                // data.
                if ((object)m_updaterData == null)
                    throw new InvalidOperationException();
                return m_updaterData.GetDocument();
            }
        }

        #endregion

        #region IUpdater members

        /// <summary>
        /// Return associated updater id, see IUpdater
        /// </summary>
        public UpdaterId GetUpdaterId()
        {
            return m_updaterId;
        }

        /// <summary>
        /// Return updater name, see IUpdater
        /// </summary>
        public String GetUpdaterName()
        {
            return m_updaterName;
        }

        /// <summary>
        /// Return additional information
        /// </summary>
        public String GetAdditionalInformation()
        {
            return subGetAdditionalInformation();
        }

        /// <summary>
        /// Returns the change priority used by the associated updater
        /// </summary>
        public ChangePriority GetChangePriority()
        {
            return subGetChangePriority();
        }

        /// <summary>
        /// Executes the work of the updater
        /// </summary>
        public void Execute(UpdaterData data)
        {
            // The data is stored before subExecute so RevitDocument works inside it.
            m_updaterData = data;
            subExecute(data);
        }

        #endregion

        private UpdaterId m_updaterId;
        private string m_updaterName;
        protected UpdaterData m_updaterData;
    }
}
