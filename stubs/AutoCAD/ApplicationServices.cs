// Stand-in for AutoCAD: the application with one active document, its editor, drawing and transactions.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; } = new Document();
    }

    public class Document
    {
        public Editor Editor { get; } = new Editor();
        public Database Database { get; } = new Database();
        public TransactionManager TransactionManager { get; } = new TransactionManager();
    }
}
