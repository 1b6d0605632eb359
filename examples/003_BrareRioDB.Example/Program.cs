// Plays Revit's part for the CDB store 003: runs a command that writes NodCdb records, flushes
// them to the document in a transaction, and reads the keys back in a new NodCdb instance.
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DB;

namespace BrareRio.Example
{
  /// <summary>
  /// Marked unsafe because NodCdb.write takes a raw pointer to the record bytes.
  /// </summary>
  unsafe class CmdNodCdb : ExternalCommandBase
  {
    protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
    {
      string path = RevitDocument.PathName;
      NodCdb cdb = new NodCdb(path);
      cdb.open(path, CdbLockMode.kExclusiveLocking);
      // Each record carries its own keys: the digit at index 0 is kwh and the digit at index 2 is
      // kwl, so "2:5 third" is stored under kwh 2, kwl 5.
      string[] records = { "1:1 first", "1:2 second", "2:5 third" };
      foreach (string record in records)
      {
        byte[] data = Encoding.UTF8.GetBytes(record);
        // Subtracting '0' turns an ASCII digit into its value, so this works only for single-digit
        // keys.
        int kwh = record[0] - '0', kwl = record[2] - '0';
        // fixed pins the array so the pointer stays valid while write runs; the whole UTF-8 text,
        // keys included, becomes the record.
        fixed (byte* p = data)
          Console.WriteLine("write " + record + ": " + cdb.write(kwh, kwl, p, (uint)data.Length, CdbReadWriteMode.kAppendRecord));
      }
      // Flushing changes the document, so it runs inside a transaction, as every document change
      // in Revit must.
      using (Transaction t = new Transaction(RevitDocument, "Flush NOD"))
      {
        t.Start();
        cdb.flush();
        t.Commit();
      }
      cdb.close();

      // A new instance starts with no cache, so the keys it reports come from what the flush
      // stored in the document.
      NodCdb reread = new NodCdb(path);
      Console.WriteLine("open again: " + reread.open(path, CdbLockMode.kSharedLocking));
      // kwh 3 was never written, which shows the empty case next to the two written keys.
      for (int kwh = 1; kwh <= 3; kwh++)
      {
        HashSet<int> kwls = new HashSet<int>();
        Console.WriteLine("keys for kwh " + kwh + ": " + reread.getKeysForKwh(kwh, kwls) + " [" + string.Join(", ", kwls) + "]");
      }
      return Result.Succeeded;
    }
  }

  class Program
  {
    static int Main(string[] args)
    {
      string folder = args.Length > 0 ? args[0] : System.IO.Path.GetTempPath();
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uiApp = new UIApplication(app);
      uiApp.ActiveUIDocument = new UIDocument(new Document(app, System.IO.Path.Combine(folder, "Nod.rvt")));
      string message = "";
      Result result = new CmdNodCdb().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
      Console.WriteLine("Result: " + result);
      return result == Result.Succeeded ? 0 : 1;
    }
  }
}
