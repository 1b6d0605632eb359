/*
 * Searches an ordered list of directories for a file name and reports the first hit as a
 * FindResult. FindFile joins each directory and the file name by plain concatenation, so directory
 * entries need a trailing separator to form a valid path. A miss, a null name or no directory list
 * gives a result with only the file name set.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

using System.IO;

namespace BrareRio.FileSystem
{
  /// <summary>
  ///   Result of a file system search. Has a bool conversion operator for convienient use in if statements.
  /// </summary>
  public class FindResult
  {
    private bool   m_found      = false;
    private string m_path       = null;
    private string m_fullpath   = null;
    private string m_filename   = null;

    public string path     { get { return m_path ; } }
    public string fullpath { get { return m_fullpath; } }
    public string filename { get { return m_filename; } }
    public bool found      { get { return m_found; } }

    /// <summary>
    ///   Bool conversion operator.
    /// </summary>
    static public bool operator true(FindResult res)  {  return res.m_found; }
    /// <summary>
    ///   Bool conversion operator.
    /// </summary>
    static public bool operator false(FindResult res) {  return !res.m_found; }

    /// <summary>
    /// Used for misses; path and fullpath stay null.
    /// </summary>
    public FindResult( bool found_, string filename )
    {
      m_found = found_;
      m_filename = filename ;
    }

    public FindResult( bool found, string filename, string fullpath, string path )
    {
      m_found = found;
      m_filename = filename;
      m_fullpath = fullpath;
      m_path = path;
    }
  }


  public class FindFile
  {
    private PathList m_dirs = new PathList();

    /// <summary>
    /// Wraps the given list; the other two constructors also leave an empty PathList rather than
    /// null.
    /// </summary>
    public FindFile( List<string> dirs ) { m_dirs = new PathList(dirs); }

    public FindFile( PathList paths )
    {
      m_dirs = paths;
      if ( m_dirs == null ) m_dirs = new PathList();
    }

    public FindFile( string paths )
    {
      // Semicolon-separated list; empty segments such as from ";;" or a trailing ";" are skipped.
      string[] pathList = paths.Split(';');

      foreach ( string path in pathList )
        if( !string.IsNullOrEmpty(path) )
          m_dirs.add( path );
    }

    public FindResult find(string filename)
    {
      if( filename==null || m_dirs==null )
        return new FindResult( false, filename);

      // Directories are tried in list order and the first existing file wins.
      foreach( string path in m_dirs )
      {
        string fullpath = path + filename;
        if( File.Exists(fullpath) )
        {
          FindResult result = new FindResult( true, filename, fullpath, path );
          return result;
        }
      }
      return new FindResult( false, filename);
    }
  }
}
