/*
 * Exercises the plugin environment's file search and its settings. An Environment made for a
 * throwaway plugin reads support folders from a registry key. It lists them after the folders of
 * PATH, searches them for files and writes them back. An FEAEnvironment takes its install folders
 * from App Paths keys. Each test writes its own registry keys or temp files and deletes or
 * restores them in a finally block. Dialogs raised by the code under test are answered through
 * Modal.Answer, and the tests compare the list it returns with the captions they expect.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Microsoft.Win32;
using Xunit;

namespace BrareRio.Tests
{
  public class EnvironmentTests
  {
    /// <summary>
    /// A minimal plugin with a fresh add-in id for each instance; "EnvPlugin" is the name the FEA
    /// warning caption is expected to start with.
    /// </summary>
    class Plugin : ApplicationPlugin
    {
      public Plugin() : base(new AddInId(Guid.NewGuid()), "/tmp/", "EnvPlugin") { }
    }

    /// <summary>
    /// The HKLM registry path under which the FEA tests register executables; each key name below
    /// it is an executable file name.
    /// </summary>
    const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

    /// <summary>
    /// Creates a uniquely named folder under the temp path and writes each named file into it, with
    /// the file's own name as content; newFolder("a.txt") gives a folder named brarerio-&lt;32 hex
    /// digits&gt; that holds a.txt.
    /// </summary>
    static string newFolder(params string[] files)
    {
      string dir = Path.Combine(Path.GetTempPath(), "brarerio-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      foreach (string f in files) File.WriteAllText(Path.Combine(dir, f), f);
      return dir;
    }

    /// <summary>
    /// The form in which the search code is expected to return folders: forward slashes become
    /// backslashes and one backslash is appended, so "C:/t/x" becomes "C:\t\x\".
    /// </summary>
    static string backslashed(string dir) { return dir.Replace('/', '\\') + "\\"; }

    [Fact]
    public void SearchPathsJoinPathAndSupportPathsFromTheRegistry()
    {
      // a holds a file, b stays empty, and c holds a file that only becomes findable once c is
      // added.
      string a = newFolder("a.txt"), b = newFolder(), c = newFolder("c.txt");
      // A fresh key under HKCU for every run, so runs never share stored paths; the finally block
      // deletes it.
      string key = @"Software\BrareRioTests\" + Guid.NewGuid();
      using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
        k.SetValue("SupportPaths", a + ";" + b + "/");
      try
      {
        var env = new Environment(new Plugin());
        // Until RegistryConfigPath is set, the support paths have not been read.
        Assert.Null(env.SupportPaths);
        env.RegistryConfigPath = key;

        // The PATH entries come first and the two registry support paths come last, in their
        // stored order.
        var search = env.SearchPaths.Cast<string>().ToList();
        // Only the first PATH entry is checked, because the rest differs from machine to machine.
        string firstOfPath = System.Environment.GetEnvironmentVariable("PATH").Split(';')[0];
        Assert.Equal(backslashed(firstOfPath), search[0]);
        Assert.Equal(new[] { backslashed(a), backslashed(b) }, search.Skip(search.Count - 2));
        // found.path is the folder that holds the file, with its trailing backslash; fullpath,
        // used below, is that folder plus the file name.
        FileSystem.FindResult found = env.findFile("a.txt");
        Assert.True(found.found);
        Assert.Equal(backslashed(a), found.path);

        // addSearchPath makes c searchable at once.
        env.addSearchPath(c);
        Assert.Equal(backslashed(c) + "c.txt", env.findFile("c.txt").fullpath);
        Assert.False(env.findFile("missing.txt").found);
        // A null name is reported as not found; it does not throw.
        Assert.False(env.findFile(null).found);

        // The saved value joins the folders with semicolons and has no trailing backslashes, as
        // the expected string shows.
        env.SupportPaths.add(c);
        env.saveSupportPaths();
        using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key))
          Assert.Equal(string.Join(";", new[] { a, b, c }.Select(d => d.Replace('/', '\\'))), k.GetValue("SupportPaths"));

        // A config key that does not exist yet is created on the first save.
        env.RegistryConfigPath = key + @"\New";
        env.saveSupportPaths();
        using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key + @"\New"))
          Assert.NotNull(k.GetValue("SupportPaths"));
      }
      finally { Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(key); }
    }

    [Fact]
    public void PathListAndFileNameHelpersNormalise()
    {
      // Entries are normalised to backslashes with a trailing backslash, and case-insensitive
      // duplicates are dropped: "C:/x" and "c:\X\" count as one entry, and the first spelling is
      // kept.
      var list = new FileSystem.PathList(@"C:/x;c:\X\;D:\y");
      Assert.Equal(new[] { @"C:\x\", @"D:\y\" }, list.Cast<string>());
      // asString joins the entries with semicolons and strips their trailing backslashes again.
      Assert.Equal(@"C:\x;D:\y", list.asString());
      Assert.Equal(@"c:\dir\", FileSystem.Utils.extractPath(@"c:\dir\a.xml"));
      // A bare name with no separator is taken as a folder, so extractPath returns it with a
      // backslash appended.
      Assert.Equal(@"name\", FileSystem.Utils.extractPath("name"));
      // The Replace leaves c:\dir\a.xml, and extractFname returns the name without its folder and
      // extension.
      Assert.Equal("a", FileSystem.Utils.extractFname(@"c:\dir\a.b.xml".Replace(".b", "")));
      Assert.Equal("", FileSystem.Utils.ensureTrailingBackslash(null));
      // Only a backslash counts as a trailing separator, so a trailing forward slash still gets
      // one appended.
      Assert.Equal(@"C:/x/\", FileSystem.Utils.ensureTrailingBackslash("C:/x/"));
      // A path list made only of separators yields no folders, so no file is found.
      Assert.False(new FileSystem.FindFile(";;").find("x").found);
    }

    [Fact]
    public void FeaEnvironmentTakesInstallFoldersFromTheRegistryAndChecksThem()
    {
      // The 64-bit folder holds sofimshc.exe; deleting that file later is what triggers a warning.
      string fea = newFolder("qtcore_brarerio27_4.dll"), fea64 = newFolder("sofimshc.exe");
      string key32 = AppPaths + "brarerio27.exe", key64 = AppPaths + "brarerio27_x64.exe";
      // The 32-bit key has both PathDebug and Path, and Path names a folder that does not exist;
      // the expected FEAPath shows that PathDebug is the value used.
      using (RegistryKey k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key32)) { k.SetValue("PathDebug", fea); k.SetValue("Path", "/elsewhere"); }
      using (RegistryKey k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key64)) k.SetValue("Path", fea64);
      try
      {
        // GetKeyValue32 returns the stored string, and an empty string, not null, for a missing
        // value or a missing key.
        Assert.Equal(fea, Registry.GetKeyValue32(key32, "PathDebug"));
        Assert.Equal("", Registry.GetKeyValue32(key32, "Missing"));
        Assert.Equal("", Registry.GetKeyValue32(AppPaths + "unknown.exe", "Path"));

        FEAEnvironment env = null;
        // The empty caption list means construction showed no dialog while both folders were
        // valid.
        Assert.Empty(Modal.Answer(DialogResult.OK, () => env = new FEAEnvironment(new Plugin())));
        Assert.Equal(fea, env.FEAPath);
        Assert.Equal(fea64, env.FEA64Path);
        // Construction also stores the 32-bit path in the Application singleton.
        Assert.Equal(fea, Application.instance().FEAPath);
        Assert.True(env.findFile("sofimshc.exe").found);

        File.Delete(Path.Combine(fea64, "sofimshc.exe"));
        // Without sofimshc.exe in the 64-bit folder, construction shows exactly one warning
        // captioned with the plugin name.
        Assert.Equal(new[] { "EnvPlugin: Warning" }, Modal.Answer(DialogResult.OK, () => new FEAEnvironment(new Plugin())));
      }
      finally
      {
        Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key32);
        Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key64);
      }
    }

    [Fact]
    public void RegistrySettingsAndProcessInformation()
    {
      // These keys hold the user's real settings, so their current values are read first and put
      // back in finally.
      const string language = @"Software\BrareRio\2012\General\Konfiguration";
      RegistryKey root = Microsoft.Win32.Registry.CurrentUser;
      object oldLanguage = root.OpenSubKey(language)?.GetValue("Language");
      object oldExperimental = root.OpenSubKey(@"Software\BrareRio")?.GetValue("Experimental");
      try
      {
        // CreateSubKey opens the key or creates it, and DeleteValue with false does nothing when
        // the value is absent.
        using (RegistryKey k = root.CreateSubKey(language)) k.DeleteValue("Language", false);
        using (RegistryKey k = root.CreateSubKey(@"Software\BrareRio")) k.DeleteValue("Experimental", false);
        // With no value stored, the language reads as an empty string and experimental mode as
        // off.
        Assert.Equal("", Registry.readBrarerioLanguage());
        Assert.False(Registry.isExperimentalModeEnabled());

        using (RegistryKey k = root.CreateSubKey(language)) k.SetValue("Language", "0");
        using (RegistryKey k = root.CreateSubKey(@"Software\BrareRio")) k.SetValue("Experimental", "1");
        Assert.Equal("0", Registry.readBrarerioLanguage());
        Assert.True(Registry.isExperimentalModeEnabled());

        // Only the string "1" turns experimental mode on; the same number stored as a DWORD reads
        // as off.
        using (RegistryKey k = root.CreateSubKey(@"Software\BrareRio")) k.SetValue("Experimental", 1, RegistryValueKind.DWord);
        Assert.False(Registry.isExperimentalModeEnabled());
      }
      finally
      {
        using (RegistryKey k = root.CreateSubKey(language)) { if (oldLanguage == null) k.DeleteValue("Language", false); else k.SetValue("Language", oldLanguage); }
        using (RegistryKey k = root.CreateSubKey(@"Software\BrareRio")) { if (oldExperimental == null) k.DeleteValue("Experimental", false); else k.SetValue("Experimental", oldExperimental); }
      }

      // showProcessInformation shows a single dialog with this caption, and OK answers it.
      Assert.Equal(new[] { "BrareRio: Thread/Process Information" }, Modal.Answer(DialogResult.OK, Threading.Information.showProcessInformation));
      ResourceProvider shared = PureMgdUtilsResourceMgr.instance().getProvider();
      Assert.Equal("Curve must be a straight line.", shared.GetString("CURVE_MUST_BE_STRAIGHT"));
    }

    [Fact]
    public void UserDataCacheCopiesNewerFilesOnlyWhenTheUserAgrees()
    {
      // The install folder is passed with a trailing separator.
      string install = newFolder() + "/";
      string source = Path.Combine(install, "UserDataCache");
      Directory.CreateDirectory(source);
      // Random names keep these files apart from any real files in the user's cache folder, and
      // finally deletes them from there.
      string[] names = { "cache-" + Guid.NewGuid() + ".txt", "cache-" + Guid.NewGuid() + ".txt" };
      foreach (string n in names) File.WriteAllText(Path.Combine(source, n), n);
      // UserDataCachePath is a static target folder that every UserDataCache shares; its slashes
      // are swapped so that file names can be joined to it by plain concatenation.
      string target = UserDataCache.UserDataCachePath.Replace('\\', '/');
      var cache = new UserDataCache(install);
      try
      {
        // -2 is a sentinel that CheckAndCopy has to overwrite.
        int count = -2;
        // Answering No to the one question copies nothing and returns 0.
        Assert.Equal(new[] { "BrareRio" }, Modal.Answer(DialogResult.No, () => count = cache.CheckAndCopy()));
        Assert.Equal(0, count);
        Assert.False(File.Exists(target + names[0]));

        // Answering Yes copies both newer files and returns their count.
        Assert.Equal(new[] { "BrareRio" }, Modal.Answer(DialogResult.Yes, () => count = cache.CheckAndCopy()));
        Assert.Equal(2, count);
        Assert.Equal(names[1], File.ReadAllText(target + names[1]));

        File.Delete(Path.Combine(source, names[1]));
        // Every remaining source file is already copied, so no question is asked and 0 is
        // returned.
        Assert.Empty(Modal.Answer(DialogResult.Yes, () => count = cache.CheckAndCopy()));
        Assert.Equal(0, count);
        // A cache whose source folder does not exist returns -1.
        Assert.Equal(-1, new UserDataCache(install + "missing/").CheckAndCopy());
      }
      finally
      {
        foreach (string n in names) File.Delete(target + n);
      }
    }
  }
}
