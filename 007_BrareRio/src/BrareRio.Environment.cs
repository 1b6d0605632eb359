using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace BrareRio
{
  public class Environment
  {
    #region private data

    protected ApplicationPlugin m_addin;
    /// <summary>
    /// Starts empty so the constructor builds search paths from PATH only, without reading the
    /// registry.
    /// </summary>
    private string m_registryConfigPath = "";
    private FileSystem.PathList m_supportPaths;
    private FileSystem.PathList m_dirs;
    private FileSystem.FindFile m_finder;

    #endregion private data
    #region public data

    public string RegistryBasePath { get; set; }
    public string RegistryConfigPath
    {
      get { return m_registryConfigPath; }
      // Setting the config path rebuilds the search and support path lists from PATH and the
      // registry.
      set
      {
        m_registryConfigPath = value;
        // The finder is rebuilt from the new list, so findFile searches the new paths at once.
        initEnvironmentPath();
        m_finder = new FileSystem.FindFile(m_dirs);
      }
    }

    #endregion public data
    #region API

    public Environment(ApplicationPlugin addin)
    {
      m_addin = addin;

      // Must run before the finder is created, because the finder is built from m_dirs.
      initEnvironmentPath();

      m_finder = new FileSystem.FindFile(m_dirs);
    }

    /// <summary>
    /// Retrieve the searchPaths list
    /// </summary>
    public FileSystem.PathList SearchPaths
    {
      get { return m_dirs; }
    }

    /// <summary>
    /// Retrieve the supportPaths list
    /// </summary>
    public FileSystem.PathList SupportPaths
    {
      get { return m_supportPaths; }
    }

    public void saveSupportPaths()
    {
      // open the config for writing
      RegistryKey reg = Microsoft.Win32.Registry.CurrentUser;
      // The key is opened writable under HKEY_CURRENT_USER, and created if it is missing.
      RegistryKey sub = reg.CreateSubKey(this.RegistryConfigPath);

      // when no path list is set, simply write an empty string to the registry!
      if (m_supportPaths == null)
      {
        // Writing an empty string clears the stored list instead of deleting the value.
        sub.SetValue("SupportPaths", "", RegistryValueKind.String);
      }
      else
      {
        string sPaths = m_supportPaths.asString();
        sub.SetValue("SupportPaths", sPaths, RegistryValueKind.String);
      }

      sub.Close();
    }


    #endregion API
    #region helpers
    
    private void initEnvironmentPath()
    {
      try
      {
        // create the path list with path from the environment
        m_dirs = new FileSystem.PathList();
        m_supportPaths = null;

        // PATH comes first, so its directories precede the registry support paths in the search
        // order.
        string path = System.Environment.GetEnvironmentVariable("PATH");

        m_dirs.add(path);

        // retrieve the path list from the registry
        if ((this.RegistryConfigPath != null) && (this.RegistryConfigPath.Length > 0))
        {
          RegistryKey reg = Microsoft.Win32.Registry.CurrentUser;
          RegistryKey sub = reg.OpenSubKey(this.RegistryConfigPath, false);

          if (sub != null)
          {
            // A missing value gives null, and a value that is not a string makes the cast throw,
            // which goes to the catch below.
            string sPaths = (string)sub.GetValue("SupportPaths");
            sub.Close();

            // With no stored paths, m_supportPaths stays null.
            if (!string.IsNullOrEmpty(sPaths))
            {
              m_supportPaths = new FileSystem.PathList(sPaths);
              m_dirs.add(m_supportPaths);
            }
          }
        }
      }
      catch
      {
        // Any failure only shows a message; m_dirs may then hold PATH alone.
        MessageBox.Show(string.Format("Failed to initialise the environment of the BrareRio addin {0}!", m_addin.Name));
      }
    }

    #endregion helpers
    #region path finder


    /// <summary>
    /// Add a new search path.
    /// </summary>
    public void addSearchPath(string path)
    {
      m_dirs.add(path);

      // The finder is rebuilt so that the added path takes part in later searches.
      m_finder = new FileSystem.FindFile(m_dirs);
    }

    public FileSystem.FindResult findFile(string filename)
    {
      return m_finder.find(filename);
    }
    #endregion path finder
  }
}
