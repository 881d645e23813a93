/*
 * Declares the few Excel COM interfaces used to reach the workbook collection, open a file and
 * read or write range values. Each is marked TypeIdentifier and matched by its GUID.
 */
namespace Microsoft.Office.Interop.Excel {
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, DefaultMember("_Default"), Guid("000208D5-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface _Application
    {
        /// <summary>
        /// Workbooks returns the collection that Open is called on.
        /// </summary>
        [DispId(572)]
        Workbooks Workbooks { [MethodImpl(MethodImplOptions.InternalCall), DispId(572)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        
        /// <summary>
        /// Dispatch ID 0 is the COM default member, which DefaultMember("_Default") names for
        /// late-bound access.
        /// </summary>
        [DispId(0)]
        string _Default { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// Range is IDispatch-only, so every call on it goes through late-bound dispatch rather than a
    /// vtable.
    /// </summary>
    [ComImport, Guid("00020846-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier]
    public interface Range : IEnumerable
    {
        /// <summary>
        /// IndexerName exposes this indexer as Value; in C# it is used as range[type], with the
        /// optional argument choosing the value data type.
        /// </summary>
        [IndexerName("Value")]
        [DispId(6)]
        object this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object RangeValueDataType] { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)] [param: In, Optional, MarshalAs(UnmanagedType.Struct)] set; }
    }

    [ComImport, Guid("000208DB-0000-0000-C000-000000000046"), DefaultMember("_Default"), TypeIdentifier]
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// LCIDConversion(15) makes the runtime pass the locale ID as unmanaged argument 15,
        /// counted from 0, which comes after the fifteen declared parameters, Filename through
        /// CorruptLoad.
        /// </summary>
        [DispId(1923)]
        [LCIDConversion(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        Workbook Open([In, MarshalAs(UnmanagedType.BStr)] string Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object UpdateLinks, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ReadOnly, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Format, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Password, [In, Optional, MarshalAs(UnmanagedType.Struct)] object WriteResPassword, [In, Optional, MarshalAs(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Origin, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Delimiter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Editable, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Notify, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Converter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object AddToMru, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Local, [In, Optional, MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
    }
}
