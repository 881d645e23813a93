/*
 * Declares a small set of Office core COM types: two enums, five interfaces and one event
 * delegate. Each carries TypeIdentifier, so the runtime treats it as the same type as the one with
 * that GUID or type-library name. Only the members listed here can be called through these
 * declarations, each under the dispatch ID the COM object expects. Code gets instances from Office
 * objects and casts them to these interfaces.
 */
namespace Microsoft.Office.Core {
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
    public enum MsoTriState
    {
        /// <summary>
        /// msoTrue is -1, and the unassigned msoFalse and msoCTrue follow it as 0 and 1.
        /// </summary>
        msoTrue = -1,
        msoFalse,
        msoCTrue,
        /// <summary>
        /// The two special values are set explicitly to negatives so they cannot collide with the
        /// implicit 0 and 1 above.
        /// </summary>
        msoTriStateToggle = -3,
        msoTriStateMixed = -2
    }

    /// <summary>
    /// Only these seven properties are exposed, and each getter and setter shares one dispatch ID,
    /// as a COM property's get and put do.
    /// </summary>
    [ComImport]
    [Guid("000C0304-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface CommandBar : _IMsoOleAccDispObj
    {
        [DispId(1610874899)]
        MsoBarPosition Position { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874899)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874899)] [param: In] set; }
        [DispId(1610874883)]
        CommandBarControls Controls { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610874883)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(1610874910)]
        bool Visible { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874910)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874910)] [param: In] set; }
        [DispId(1610874907)]
        int Top { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874907)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874907)] [param: In] set; }
        [DispId(1610874892)]
        int Left { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874892)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874892)] [param: In] set; }
        [DispId(1610874901)]
        int RowIndex { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874901)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874901)] [param: In] set; }
        [DispId(1610874885)]
        bool Enabled { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874885)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1610874885)] [param: In] set; }
    }

    /// <summary>
    /// Implements IEnumerable, so a foreach over the controls goes through the COM object's
    /// enumerator.
    /// </summary>
    [ComImport]
    [Guid("000C0306-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface CommandBarControls : _IMsoDispObj, IEnumerable
    {
        /// <summary>
        /// All five arguments are optional and marshalled as VARIANTs (UnmanagedType.Struct), so
        /// callers may leave out any of them.
        /// </summary>
        [DispId(0x60030000)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        CommandBarControl Add([In, Optional, MarshalAs(UnmanagedType.Struct)] object Type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Id, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Parameter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Before, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Temporary);
    }

    [Guid("000C0395-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface IRibbonControl
    {
        /// <summary>
        /// Context arrives as an IDispatch pointer typed only as object, so callers must cast it to
        /// the type they expect.
        /// </summary>
        [DispId(2)]
        object Context { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    }

    [ComImport]
    [Guid("000C0396-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// The ribbon ID goes in as a BSTR, and the custom UI XML comes back as a BSTR string.
        /// </summary>
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        string GetCustomUI([In, MarshalAs(UnmanagedType.BStr)] string RibbonID);
    }

    [Guid("000C03A7-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface IRibbonUI
    {
        /// <summary>
        /// Makes the host query the ribbon's callbacks again, so changed labels or states show up.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void Invalidate();
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoBarPosition")]
    public enum MsoBarPosition
    {
        /// <summary>
        /// Values are implicit, from 0 (msoBarLeft) to 6 (msoBarMenuBar), so the order must stay as
        /// it is to match the COM values.
        /// </summary>
        msoBarLeft,
        msoBarTop,
        msoBarRight,
        msoBarBottom,
        msoBarFloating,
        msoBarPopup,
        msoBarMenuBar
    }

    /// <summary>
    /// CancelDefault is passed by reference in and out, so a handler that sets it to true sends
    /// that value back to the caller.
    /// </summary>
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core._CommandBarButtonEvents_ClickEventHandler")]
    public delegate void _CommandBarButtonEvents_ClickEventHandler([In, MarshalAs(UnmanagedType.Interface)] CommandBarButton Ctrl, [In, Out] ref bool CancelDefault);
}
