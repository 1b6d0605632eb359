// Stand-in for AutoCAD: a drawing database that keeps its objects and their extended data in memory,
// read-only transactions over it, and the support-file search.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Database
    {
        readonly List<DBObject> m_objects = new List<DBObject>();

        /// <summary>
        /// Adds an object to the drawing, as the host does when a drawing is built.
        /// </summary>
        public ObjectId Add(DBObject obj)
        {
            m_objects.Add(obj);
            return new ObjectId(this, m_objects.Count - 1);
        }

        internal DBObject GetObject(int index)
        {
            return m_objects[index];
        }
    }

    public struct ObjectId
    {
        readonly int m_index;

        internal ObjectId(Database database, int index)
        {
            Database = database;
            m_index = index;
        }

        public Database Database { get; }

        internal DBObject Open()
        {
            return Database.GetObject(m_index);
        }
    }

    public enum OpenMode
    {
        ForRead
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    /// <summary>
    /// Objects live in memory and are only read, so committing has nothing to write back.
    /// </summary>
    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.Open();
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public class DBObject
    {
        readonly string m_rxClassName;

        public DBObject(string rxClassName)
        {
            m_rxClassName = rxClassName;
        }

        /// <summary>
        /// All extended data: each application's values follow its ExtendedDataRegAppName entry.
        /// </summary>
        public ResultBuffer XData { get; set; }

        public RXClass GetRXClass()
        {
            return new RXClass(m_rxClassName);
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            if (XData == null) return null;
            var values = new List<TypedValue>();
            bool bOfApplication = false;
            ResultBufferEnumerator e = XData.GetEnumerator();
            while (e.MoveNext())
            {
                if (e.Current.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                    bOfApplication = (string)e.Current.Value == applicationName;
                if (bOfApplication)
                    values.Add(e.Current);
            }
            return values.Count > 0 ? new ResultBuffer(values.ToArray()) : null;
        }
    }

    public class BlockReference : DBObject
    {
        public BlockReference(string name) : base("AcDbBlockReference")
        {
            Name = name;
        }

        public string Name { get; }
    }

    public enum DxfCode
    {
        ExtendedDataRegAppName = 1001,
        ExtendedDataInteger16 = 1070
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IDisposable
    {
        readonly TypedValue[] m_values;

        public ResultBuffer(params TypedValue[] values)
        {
            m_values = values;
        }

        public ResultBufferEnumerator GetEnumerator()
        {
            return new ResultBufferEnumerator(m_values);
        }

        public void Dispose()
        {
        }
    }

    public class ResultBufferEnumerator
    {
        readonly TypedValue[] m_values;
        int m_index = -1;

        internal ResultBufferEnumerator(TypedValue[] values)
        {
            m_values = values;
        }

        public TypedValue Current => m_values[m_index];

        public bool MoveNext()
        {
            return ++m_index < m_values.Length;
        }
    }

    public enum FindFileHint
    {
        Default
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        public static Database WorkingDatabase => Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>
        /// Returns the full path of the first support folder that holds fileName, or "" when none
        /// does. The support folders come from the environment variable ACAD, separated as in PATH.
        /// </summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            string folders = Environment.GetEnvironmentVariable("ACAD") ?? "";
            foreach (string folder in folders.Split(Path.PathSeparator))
            {
                if (folder.Length > 0 && File.Exists(Path.Combine(folder, fileName)))
                    return Path.Combine(folder, fileName);
            }
            return "";
        }
    }
}
