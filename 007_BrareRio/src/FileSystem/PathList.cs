using System;
using System.Collections.Generic;

namespace BrareRio.FileSystem
{
    /// <summary>
    /// Manage list of paths. This utility class assumes that each path is finished with a backslash
    /// character. If this is not the case the path will be completed. If you add paths you can
    /// separate them by a ';' character.
    /// </summary>
    public class PathList : System.Collections.IEnumerable
    {
        /// <summary>
        /// Holds each path normalised to backslashes with a trailing backslash, with no duplicates
        /// when compared case-insensitively.
        /// </summary>
        private List<string> m_paths = null;

        #region Construction

        public PathList()
        {
            m_paths = new List<string>();
        }

        public PathList(List<string> dirs)
        {
            m_paths = new List<string>();
            foreach (string item in dirs)
            {
                add(item);
            }
        }

        public PathList(string dirs)
        {
            m_paths = new List<string>();
            add(dirs);
        }


        /// <summary>
        /// Create concatenated list of paths using ';' as delimiter
        /// </summary>
        public string asString()
        {
            string result = "";
            foreach (string path in m_paths)
            {
                string temp = path;
                // One trailing backslash is removed per entry before joining, so the entries
                // "C:\a\" and "D:\b\" give "C:\a;D:\b".
                if (temp.EndsWith("\\"))
                    temp = temp.Substring(0, temp.Length - 1);
                if (result == System.String.Empty)
                    result = temp;
                else
                    result = result + ";" + temp;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Clear all path entries
        /// </summary>
        public void clear()
        {
            m_paths.Clear();
        }

        /// <summary>
        /// Adds directory path to list
        /// </summary>
        /// <param name="dirs">the paths to add</param>
        public void add(PathList dirs)
        {
            if (m_paths == null)
            {
                m_paths = new List<string>();
            }
            foreach (string item in dirs)
            {
                add(item);
            }
        }

        /// <summary>
        /// Adds directory path to list
        /// </summary>
        /// <param name="dir">one or more paths separated by ';'</param>
        public void add(string dir)
        {
            if (m_paths == null)
            {
                m_paths = new List<string>();
            }
            // Each ';' segment is normalised: '/' becomes '\' and a trailing '\' is added. So
            // "C:/x;c:\X" adds only one entry, "C:/x" becomes "C:\x\", and the second segment
            // matches it ignoring case. The first spelling added is kept.
            string[] sep = dir.Split(';');
            foreach (string it in sep)
            {
                string temp = it;
                temp = temp.Replace('/', '\\');
                if (!temp.EndsWith("\\"))
                    temp += "\\";
                // Add only if string does not occur in list
                bool found = false;
                foreach (string elem in m_paths)
                {
                    if (System.String.Compare(temp, elem, true) == 0)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    m_paths.Add(temp);
            }
        }

        /// <summary>
        /// Get enumerator for iteration over contained paths
        /// </summary>
        /// <returns>the enumerator</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Yields the stored, normalised strings, each ending in a backslash.
            return m_paths.GetEnumerator();
        }
    }
}
