/*
 * Decides whether a contextual tab should appear for the current AutoCAD selection by opening each
 * selected object read-only in one transaction of the active document and testing it. Each public
 * method casts its argument to a Selection and skips items from other databases. It returns false
 * on an empty selection, a null item, an object that fails to open or a wrong runtime class. The
 * dimension checks read a value from the object's "SOFIBEM" extended data through getSOFiBEMType,
 * and the block check tests the reference name's prefix. Exceptions are written to the editor and
 * yield false.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Windows.Data;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

namespace BrareRio
{
    public class ContextualUI
    {
        /// <summary>
        /// Returns true only when no selected object from the active drawing has an RX class name
        /// other than rxClassName, compared exactly and case-sensitively. Items from another
        /// database are skipped, so a selection made up only of such items also returns true.
        /// </summary>
        public static bool ShowMyTab(object selObj, string rxClassName)
        {
            Selection sel = null;
            Document doc = null;
            Editor ed = null;

            DocumentCollection dm = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
            doc = dm.MdiActiveDocument;
            ed = doc.Editor;

            Transaction tr = null;
            IDataItem di = null;
            DBObject obj = null;

            try
            {
                // A non-Selection argument throws here and a null one fails at Count; both land in
                // the catch and end in false.
                sel = (Selection)selObj;
                if( sel.Count < 1 )
                    return false;

                //open transaction
                tr = doc.TransactionManager.StartTransaction();
          
                for (int i = 0; i < sel.Count; i++)
                {
                   //get selected drawing object
                   di = sel[i];
                    if (di == null)
                        return false;

                    //check if drawing database matches active drawing database
                    if (doc.Database != di.ObjectId.Database) continue;

                    //open drawing object for read
                   obj = tr.GetObject(di.ObjectId, OpenMode.ForRead);
                   if (obj == null)
                   {
                       ed.WriteMessage("[alretor] FAILED to open object.\n");
                       return false;
                   }
                   
                   //compare drawing object class to required class
                   if (obj.GetRXClass().Name != rxClassName) return false;
        
                }
                //all objects in selection matched criteria
                return true;

            }
            catch (System.Exception exc)
            {   
                ed.WriteMessage("[alretor] EXC: " + exc.Message);
            }
            finally
            {   
                //close transaction
                if( tr != null ) tr.Commit();
                // These run on every exit, including the early returns inside the loop, so the
                // transaction is ended even when a check fails.
                if( tr != null ) tr.Dispose();
            }
            // Reached only after an exception was caught; the selection is unchecked, so the tab
            // stays hidden.
            return false;
        }

        /// <summary>
        /// Every object inspected before a match must be an AcDb3PointAngularDimension. It returns
        /// true at the first one whose SOFIBEM value t has t &gt;= 0 and t % 32 == 2 while type is
        /// "Arc". For example, t = 34 gives 34 % 32 = 2 and matches, t = 3 does not, and missing
        /// data gives -1 and is passed over. Objects after a match are not checked, and any type
        /// other than "Arc" ends in false.
        /// </summary>
        public static bool ShowMyTab3PointAngularDimension(object selObj, string type)
        {
            Selection sel = null;
            Document doc = null;
            Editor ed = null;

            DocumentCollection dm = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
            doc = dm.MdiActiveDocument;
            ed = doc.Editor;

            Transaction tr = null;
            IDataItem di = null;
            DBObject obj = null;

            try
            {
                sel = (Selection)selObj;
                if (sel.Count < 1)
                    return false;

                //open transaction
                tr = doc.TransactionManager.StartTransaction();

                for (int i = 0; i < sel.Count; i++)
                {
                    //get selected drawing object
                    di = sel[i];
                    if (di == null)
                        return false;

                    //check if drawing database matches active drawing database
                    if (doc.Database != di.ObjectId.Database) continue;

                    //open drawing object for read
                    obj = tr.GetObject(di.ObjectId, OpenMode.ForRead);
                    if (obj == null)
                    {
                        ed.WriteMessage("[alretor] FAILED to open object.\n");
                        return false;
                    }

                    //compare drawing object class to required class
                    if (obj.GetRXClass().Name != "AcDb3PointAngularDimension") return false;

                    //get subtype
                    short t = getSOFiBEMType(obj);

                    //check if required type
                    if (t >= 0 && (t % 32) == 2 && type == "Arc")
                    {
                        return true;
                    }
                    else
                    {
                        // A non-matching object does not end the scan, so a later object can still
                        // make the method return true.
                        continue;
                    }
                }
                // Reached when nothing matched, including when every item came from another
                // database.
                return false;

            }
            catch (System.Exception exc)
            {

                ed.WriteMessage("[alretor] EXC: " + exc.Message);
            }
            finally
            {
                //close transaction
                if (tr != null) tr.Commit();
                if (tr != null) tr.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Every object inspected before a match must be an AcDbAlignedDimension. A negative
        /// SOFIBEM value, including the -1 for missing data, counts as "Aligned", and zero or more
        /// counts as "Slanted". It returns true at the first object whose kind equals type. For
        /// example, type "Slanted" with values -1 then 5 returns true on the second object.
        /// </summary>
        public static bool ShowMyTabAcDbAlignedDimension(object selObj, string type)
        {
            Selection sel = null;
            Document doc = null;
            Editor ed = null;

            DocumentCollection dm = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
            doc = dm.MdiActiveDocument;
            ed = doc.Editor;

            Transaction tr = null;
            IDataItem di = null;
            DBObject obj = null;

            try
            {
                sel = (Selection)selObj;
                if (sel.Count < 1)
                    return false;

                //open transaction
                tr = doc.TransactionManager.StartTransaction();

                for (int i = 0; i < sel.Count; i++)
                {
                    //get selected drawing object
                    di = sel[i];
                    if (di == null)
                        return false;

                    //check if drawing database matches active drawing database
                    if (doc.Database != di.ObjectId.Database) continue;

                    //open drawing object for read
                    obj = tr.GetObject(di.ObjectId, OpenMode.ForRead);
                    if (obj == null)
                    {
                        ed.WriteMessage("[alretor] FAILED to open object.\n");
                        return false;
                    }

                    //compare drawing object class to required class
                    if (obj.GetRXClass().Name != "AcDbAlignedDimension") return false;

                    //get subtype
                    short t = getSOFiBEMType(obj);

                    //check if required type
                    if (t < 0)
                    {
                        if (type == "Aligned")
                        {
                            return true;
                        }
                    } 
                    else
                    {
                        if (type == "Slanted")
                        {
                            return true;
                        }
                    }
                    
                }
                // Reached when nothing matched, so a type other than "Aligned" or "Slanted" always
                // gives false.
                return false;

            }
            catch (System.Exception exc)
            {

                ed.WriteMessage("[alretor] EXC: " + exc.Message);
            }
            finally
            {
                //close transaction
                if (tr != null) tr.Commit();
                if (tr != null) tr.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Requires each inspected object to be an AcDbBlockReference. It returns true at the first
        /// whose name starts with "PLKO-" for type "TitleBlock" or "BSTOFF-" for type
        /// "MaterialBlock". Any other type skips both tests, so only classes are checked and the
        /// result is false.
        /// </summary>
        public static bool ShowMyTabBlock(object selObj, string type)
        {
            Selection sel = null;
            Document doc = null;
            Editor ed = null;

            DocumentCollection dm = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
            doc = dm.MdiActiveDocument;
            ed = doc.Editor;

            Transaction tr = null;
            IDataItem di = null;
            DBObject obj = null;
            BlockReference blk = null;

            try
            {
                sel = (Selection)selObj;
                if (sel.Count < 1)
                    return false;

                //open transaction
                tr = doc.TransactionManager.StartTransaction();

                for (int i = 0; i < sel.Count; i++)
                {
                    //get selected drawing object
                    di = sel[i];
                    if (di == null)
                        return false;

                    //check if drawing database matches active drawing database
                    if (doc.Database != di.ObjectId.Database) continue;

                    //open drawing object for read
                    obj = tr.GetObject(di.ObjectId, OpenMode.ForRead);
                    if (obj == null)
                    {
                        ed.WriteMessage("[alretor] FAILED to open object.\n");
                        return false;
                    }

                    //compare drawing object class to required class
                    if (obj.GetRXClass().Name != "AcDbBlockReference") return false;

                    // The cast cannot fail because the exact class name was checked just above.
                    blk = (BlockReference)obj;

                    //get name of block reference
                    string blkName = blk.Name;
                    blkName.ToUpper(System.Globalization.CultureInfo.CurrentCulture);

                    //check if required type
                    if (type == "TitleBlock")
                    {
                        // The true argument makes the prefix test ignore case under the current
                        // culture, so "plko-a1" matches as well as "PLKO-A1".
                        if (blkName.StartsWith("PLKO-", true, System.Globalization.CultureInfo.CurrentCulture)) return true;
                        continue;
                    }

                    if (type == "MaterialBlock")
                    {
                        if (blkName.StartsWith("BSTOFF-", true, System.Globalization.CultureInfo.CurrentCulture)) return true;
                        continue;
                    }

                }
                return false;

            }
            catch (System.Exception exc)
            {
                ed.WriteMessage("[alretor] EXC: " + exc.Message);
            }
            finally
            {
                //close transaction
                if (tr != null) tr.Commit();
                if (tr != null) tr.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Returns the first 16-bit integer (DXF group 1070) in the extended data registered to
        /// "SOFIBEM". It returns -1 when there is no such data or no such integer. Callers treat
        /// any negative result as absent, so a stored negative value cannot be told apart from
        /// missing data.
        /// </summary>
        private static short getSOFiBEMType(DBObject obj)
        {
            ResultBuffer dataBuf = null;
            ResultBufferEnumerator dataEnum = null;

            dataBuf = obj.GetXDataForApplication("SOFIBEM");
            if (dataBuf == null) return -1;

            dataEnum = dataBuf.GetEnumerator();
            while (dataEnum.MoveNext())
            {
                TypedValue val = dataEnum.Current;
                if (val.TypeCode == (int)DxfCode.ExtendedDataInteger16)
                {
                    // The buffer is disposed on both exits, here and after the loop.
                    dataBuf.Dispose();
                    return (short)(val.Value);
                }
            }

            dataBuf.Dispose();
            return -1;
        }

    }
}
