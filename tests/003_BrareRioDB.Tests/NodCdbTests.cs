/*
 * Tests NodCdb, a keyed record store addressed by a kwh and a kwl number that, as these tests
 * show, writes its records into an extensible-storage entity on ProjectInformation. There they
 * appear as strings of the form "kwh-kwl-n//base64 of the data". Records are kept in memory
 * between open and flush, and flush changes the document, so the tests run it inside a started
 * transaction. A second instance opened on the same path reads the stored records back. Status
 * codes are checked as numbers: 0 for success, 3 for an unknown kwh and 5 for a failed open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace BrareRio.DB.Tests
{
  public unsafe class NodCdbTests
  {
    /// <summary>NodCdb finds its document through the command context, so the body runs in a command.</summary>
    class CmdRun : ExternalCommandBase
    {
      /// <summary>
      /// The test body; it receives the command's document.
      /// </summary>
      private readonly Action<Document> m_body;
      public CmdRun(Action<Document> body) { m_body = body; }
      protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
      {
        m_body(RevitDocument);
        return Result.Succeeded;
      }
    }

    /// <summary>
    /// Builds an application whose active document is at path, then executes CmdRun so that the
    /// body runs while that document is the command's document.
    /// </summary>
    static void run(string path, Action<Document> body)
    {
      var app = new Autodesk.Revit.ApplicationServices.Application();
      var uiApp = new UIApplication(app) { ActiveUIDocument = new UIDocument(new Document(app, path)) };
      string message = "";
      new CmdRun(body).Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
    }

    /// <summary>
    /// fixed pins the ASCII bytes for the call, and the byte count is passed as the length. The
    /// NodCdb status code is returned for the test to assert.
    /// </summary>
    static int write(NodCdb cdb, int kwh, int kwl, string text, CdbReadWriteMode mode)
    {
      byte[] data = Encoding.ASCII.GetBytes(text);
      fixed (byte* p = data) return cdb.write(kwh, kwl, p, (uint)data.Length, mode);
    }

    /// <summary>
    /// Asserts that the lookup succeeded and sorts the kwl keys, so the comparison does not depend
    /// on HashSet order.
    /// </summary>
    static int[] keys(NodCdb cdb, int kwh)
    {
      var kwls = new HashSet<int>();
      Assert.Equal(0, cdb.getKeysForKwh(kwh, kwls));
      return kwls.OrderBy(k => k).ToArray();
    }

    /// <summary>
    /// Builds a stored record string, e.g. record("1-1-0", "first") gives "1-1-0//Zmlyc3Q=".
    /// </summary>
    static string record(string id, string text) { return id + "//" + Convert.ToBase64String(Encoding.ASCII.GetBytes(text)); }

    [Fact]
    public void RecordsAreWrittenFlushedReadBackAndRemoved()
    {
      string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NodCdbTests.rvt");
      run(path, doc =>
      {
        var cdb = new NodCdb(path);
        Assert.Equal(0, cdb.open(path, CdbLockMode.kExclusiveLocking));
        Assert.True(cdb.isOpen());
        Assert.Equal(0, write(cdb, 1, 1, "first", CdbReadWriteMode.kOverwriteRecord));
        Assert.Equal(0, write(cdb, 1, 2, "second", CdbReadWriteMode.kAppendRecord));
        Assert.Equal(0, write(cdb, 2, 5, "third", CdbReadWriteMode.kAppendRecord));
        Assert.Equal(0, write(cdb, 3, 1, "fourth", CdbReadWriteMode.kAppendRecord));
        Assert.Equal(new[] { 1, 2 }, keys(cdb, 1));
        // Deleting (1, 2) removes one kwl, while del(3) removes the whole kwh; afterwards kwh 3 is
        // unknown and its key lookup returns 3.
        Assert.Equal(0, cdb.del(1, 2));
        Assert.Equal(0, cdb.del(3));
        Assert.Equal(new[] { 1 }, keys(cdb, 1));
        Assert.Equal(3, cdb.getKeysForKwh(3, new HashSet<int>()));

        var schema = SchemaProvider.instance().getSchema(SchemaProvider.Schema.NOD);
        // The third id field is 0 for a record written by overwrite and a running number for an
        // appended one, as "2-5-1" shows; records deleted before the flush are not stored.
        var expected = new[] { record("1-1-0", "first"), record("2-5-1", "third") };
        using (var t = new Transaction(doc, "Flush NOD"))
        {
          t.Start();
          cdb.flush();
          t.Commit();
        }
        // Sorted because the stored list order is not part of what is checked.
        Assert.Equal(expected, doc.ProjectInformation.GetEntity(schema).Get<IList<string>>("RecordList").OrderBy(r => r));

        // A new instance on the same path, opened shared, reads back what the first one flushed.
        var reread = new NodCdb(path);
        Assert.Equal(0, reread.open(path, CdbLockMode.kSharedLocking));
        Assert.Equal(new[] { 1 }, keys(reread, 1));
        Assert.Equal(new[] { 5 }, keys(reread, 2));
        using (var t = new Transaction(doc, "Remove NOD"))
        {
          t.Start();
          reread.flush();
          // Flushing the records it read leaves the stored list unchanged.
          Assert.Equal(expected, doc.ProjectInformation.GetEntity(schema).Get<IList<string>>("RecordList").OrderBy(r => r));
          // remove takes the entity off ProjectInformation, so after the commit the entity is no
          // longer valid.
          reread.remove();
          t.Commit();
        }
        Assert.False(doc.ProjectInformation.GetEntity(schema).IsValid());
      });
    }

    [Fact]
    public void StoredRecordsAreAppendedOverwrittenAndAllDeleted()
    {
      string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NodCdbStored.rvt");
      run(path, doc =>
      {
        var schema = SchemaProvider.instance().getSchema(SchemaProvider.Schema.NOD);
        Func<IEnumerable<string>> stored = () => doc.ProjectInformation.GetEntity(schema).Get<IList<string>>("RecordList").OrderBy(r => r);
        var entity = new Autodesk.Revit.DB.ExtensibleStorage.Entity(schema);
        // Records already stored before the cdb is opened: two under 1-1 and two under 2-1.
        entity.Set<IList<string>>("RecordList", new List<string> { record("1-1-1", "a"), record("1-1-2", "b"), record("2-1-1", "c"), record("2-1-2", "d") });
        var cdb = new NodCdb(path);
        using (var t = new Transaction(doc, "NOD"))
        {
          t.Start();
          doc.ProjectInformation.SetEntity(entity);
          Assert.Equal(0, cdb.open(path, CdbLockMode.kExclusiveLocking));
          Assert.Equal(0, write(cdb, 1, 1, "e", CdbReadWriteMode.kAppendRecord));
          Assert.Equal(0, write(cdb, 2, 1, "f", CdbReadWriteMode.kOverwriteRecord));
          cdb.flush();
          // Appending to 1-1 takes the number after the highest stored one (3). Overwriting 2-1
          // replaces both stored records with one record numbered 0.
          Assert.Equal(new[] { record("1-1-1", "a"), record("1-1-2", "b"), record("1-1-3", "e"), record("2-1-0", "f") }, stored());
          Assert.Equal(0, cdb.del(1));
          Assert.Equal(0, cdb.del(2));
          // Once every kwh is deleted, the flush removes the entity instead of leaving an empty
          // list.
          cdb.flush();
          t.Commit();
        }
        Assert.False(doc.ProjectInformation.GetEntity(schema).IsValid());
      });
    }

    [Fact]
    public void BadKeysThrowAndUnknownKwhGivesThree()
    {
      var cdb = new NodCdb(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NoSuchDocument.rvt"));
      // An empty path fails with 5 and leaves the store closed; the calls below are checked on a
      // closed store.
      Assert.Equal(5, cdb.open("", CdbLockMode.kSharedLocking));
      Assert.False(cdb.isOpen());
      // One allocated byte gives a non-null pointer, so the first write fails only on kwh 0, and
      // the second only on the null pointer.
      IntPtr data = Marshal.AllocHGlobal(1);
      try
      {
        Assert.Throws<ArgumentException>(() => cdb.write(0, 0, (void*)data, 1, CdbReadWriteMode.kOverwriteRecord));
        Assert.Throws<ArgumentException>(() => cdb.write(1, 1, null, 1, CdbReadWriteMode.kOverwriteRecord));
      }
      finally
      {
        Marshal.FreeHGlobal(data);
      }
      // kwh 0 is out of range for delete and key lookup alike, while a kwh that is merely unknown
      // (7) returns 3.
      Assert.Throws<ArgumentOutOfRangeException>(() => cdb.del(0));
      Assert.Throws<ArgumentOutOfRangeException>(() => cdb.del(0, 1));
      Assert.Throws<ArgumentOutOfRangeException>(() => cdb.getKeysForKwh(0, new HashSet<int>()));
      Assert.Equal(3, cdb.getKeysForKwh(7, new HashSet<int>()));
      Assert.Equal(3, cdb.del(7));
      Assert.Equal(3, cdb.del(7, 1));
    }
  }
}
