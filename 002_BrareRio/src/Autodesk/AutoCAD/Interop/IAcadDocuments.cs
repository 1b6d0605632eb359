/*
 * Declares the COM interface for AutoCAD's open-document collection, used from .NET through
 * embedded interop types. The collection can be enumerated, indexed through the default member
 * Item, counted, and extended by creating or opening a drawing. Each call is dispatched by the
 * DispId shown on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
namespace Autodesk.AutoCAD.Interop
{
    [ComImport]
    [TypeIdentifier]
    [Guid("CCE7195F-7ED2-47F9-AB39-E1198C4075F9")]
    [DefaultMember("Item")]
    public interface IAcadDocuments : IEnumerable
    {
        /// <summary>
        /// DispId 0 makes Item the default member; the index is marshalled as a VARIANT, so a
        /// number or a name can be passed.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        AcadDocument Item([In][MarshalAs(UnmanagedType.Struct)] object Index);
        int Count
        {
            [DispId(1610743810)]
            get;
        }
        [DispId(1610743812)]
        [return: MarshalAs(UnmanagedType.Interface)]
        AcadDocument Add([In][Optional][MarshalAs(UnmanagedType.Struct)] object TemplateName);
        /// <summary>
        /// ReadOnly and Password are optional VARIANTs; when omitted, the COM layer passes them as
        /// missing.
        /// </summary>
        [DispId(1610743813)]
        [return: MarshalAs(UnmanagedType.Interface)]
        AcadDocument Open([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ReadOnly, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Password);
    }
}
