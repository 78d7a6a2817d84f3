/*
 * Late-bound COM dispatch interface for the engine: it exposes the workspaces collection, the last
 * error object and a registration flag as read-write properties, and a Register call taking serial
 * number, key, product, company and an integer type.
 */
namespace SdoEng
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    
    /// <Title>SDOEngine</Title>
    [ComImport]
    [Guid("DE4DA901-EEF8-11D0-9E5F-008048AADD4E")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISDOEngine
    {
        
        /// <summary>
        /// DispId 1 marks both the property and its accessors; the collection crosses COM as an
        /// interface pointer.
        /// </summary>
        [DispId(1)]
        Workspaces Workspaces
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(1)]
            [param: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }
        
        /// <summary>
        /// LastError is marshalled as an interface pointer, like Workspaces.
        /// </summary>
        [DispId(2)]
        SDOError LastError
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(2)]
            [param: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }
        
        /// <summary>
        /// IsRegistered is a plain bool property with no marshalling attribute.
        /// </summary>
        [DispId(3)]
        bool IsRegistered
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }
        
        /// <summary>
        /// All four strings are marshalled as BSTRs; PreserveSig keeps the bool return as declared.
        /// </summary>
        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool Register([MarshalAs(UnmanagedType.BStr)] string SerialNumber, [MarshalAs(UnmanagedType.BStr)] string Key, [MarshalAs(UnmanagedType.BStr)] string Product, [MarshalAs(UnmanagedType.BStr)] string Company, int Type);
    }
}
