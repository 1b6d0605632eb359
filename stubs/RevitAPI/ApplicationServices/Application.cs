// Stand-in for Revit's API (Autodesk.Revit.ApplicationServices): the session, its open documents
// and its shared parameter file. Written from the project's calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
  public partial class Application
  {
    public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
    public DocumentSet Documents { get; } = new DocumentSet();
    public LanguageType Language { get; set; } = LanguageType.English_USA;
    public string SharedParametersFilename { get; set; } = "";

    /// <summary>Null when no file is set or the file does not exist.</summary>
    public DefinitionFile OpenSharedParameterFile()
    {
      if (string.IsNullOrEmpty(SharedParametersFilename) || !System.IO.File.Exists(SharedParametersFilename)) return null;
      return new DefinitionFile(SharedParametersFilename);
    }
  }
}

namespace Autodesk.Revit.DB
{
  public partial class DocumentSet : IEnumerable
  {
    internal readonly List<Document> m_items = new List<Document>();
    public IEnumerator GetEnumerator() { return m_items.ToList().GetEnumerator(); }
  }
}
