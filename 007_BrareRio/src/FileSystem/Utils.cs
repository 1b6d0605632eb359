using System;

namespace BrareRio.FileSystem
{
    public class Utils
    {
        /// <summary>
        /// Ensure provided text contains a trailing backslash
        /// </summary>
        public static string ensureTrailingBackslash(string path)
        {
            // Null or empty gives "", not "\". Only a backslash counts as a separator, so "C:/x/"
            // becomes "C:/x/\".
            if (path == null || path.Length == 0)
                return "";
            if (!path.EndsWith("\\"))
                return path + "\\";
            return path;
        }

        /// <summary>
        /// Extract the path information of the given full path. Example: path='c:\something.xml' then the
        /// result is 'c:\'
        /// </summary>
        /// <param name="fullPath">the full path string including file information</param>
        /// <returns>the path portion of the full path string</returns>
        public static string extractPath(string fullPath)
        {
            if (fullPath == null || fullPath.Length == 0)
                return "";
            // Cuts at the last backslash and keeps it, so "c:\dir\a.xml" gives "c:\dir\". Without
            // any backslash the whole text is treated as a path and gets one appended.
            int lastbslash = fullPath.LastIndexOf("\\", fullPath.Length - 1);
            if (lastbslash >= 0)
                return ensureTrailingBackslash(fullPath.Substring(0, lastbslash));
            return ensureTrailingBackslash(fullPath);
        }

        /// <summary>
        /// Extract the filename portion of a full path (minus file extension)
        /// Example: path='c:\something.xml' then the result is 'something'
        /// </summary>
        /// <param name="fullPath">the full path string</param>
        /// <returns>the results</returns>
        public static string extractFname(string fullPath)
        {
            if (fullPath == null || fullPath.Length == 0)
                return "";
            // '/' does not occur on x86 OS file structures
            int lastbslash = fullPath.LastIndexOf("\\", fullPath.Length - 1);
            string fnamewithext = fullPath;
            if (lastbslash >= 0)
                fnamewithext = fullPath.Substring(lastbslash + 1);
            // Remove .txt, .rvt, .pdf, .xml file extension or anything else
            lastbslash = fnamewithext.LastIndexOf(".", fnamewithext.Length - 1);
            if (lastbslash >= 0)
                fnamewithext = fnamewithext.Substring(0, lastbslash);
            return fnamewithext;
        }
    }
}
