// Stand-in for AutoCAD: the selection that AutoCAD hands to a contextual-tab rule.
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows.Data;

namespace Autodesk.AutoCAD.Windows
{
    public class Selection
    {
        readonly IDataItem[] m_items;

        public Selection(params ObjectId[] ids)
        {
            m_items = ids.Select(id => (IDataItem)new SelectedObject(id)).ToArray();
        }

        public int Count => m_items.Length;

        public IDataItem this[int index] => m_items[index];
    }
}

namespace Autodesk.AutoCAD.Windows.Data
{
    public interface IDataItem
    {
        ObjectId ObjectId { get; }
    }

    class SelectedObject : IDataItem
    {
        internal SelectedObject(ObjectId id)
        {
            ObjectId = id;
        }

        public ObjectId ObjectId { get; }
    }
}
