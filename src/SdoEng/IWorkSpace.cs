/*
 * COM dispatch interface for a workspace: it carries Name and Version strings, opens and closes a
 * connection, checks user credentials, and acts as a factory that returns new engine objects as
 * IDispatch references, either by name through CreateObject or through the fixed Create methods
 * for projects and addresses. All strings cross as BSTRs.
 */
using System;

using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using SdoEng;

namespace SdoEng
{
    /// <Title>IWorkspace</Title>
    [ComImport]
    [Guid("7075CC64-F056-11D0-A34B-000000000000")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWorkSpace
    {
        /// <summary>
        /// Name is read-write; each accessor reuses DispId 1 and marshals the value as a BSTR.
        /// </summary>
        [DispId(1)]
        string Name
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(1)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// Version is read-write under DispId 3, marshalled as a BSTR in both directions.
        /// </summary>
        [DispId(3)]
        string Version
        {
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(3)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }
        
        /// <summary>
        /// Path, Usr, Psw and Unique are all optional and default to empty strings, so Connect can
        /// be called with fewer arguments.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool Connect([MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string Path, [MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string Usr, [MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string Psw, [MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string Unique);
        
        /// <summary>
        /// The object comes back as a plain IDispatch reference, so the caller casts it to the
        /// expected interface.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object CreateObject([MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// Disconnect returns nothing, so the outcome of closing is not reported through this call.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Disconnect();
        
        /// <summary>
        /// IsValidUser takes the same four optional BSTR arguments as Connect, each defaulting to
        /// an empty string.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsValidUser([MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string Path, [MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string Usr, [MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string Psw, [MarshalAs(UnmanagedType.BStr)] [Optional] [DefaultParameterValue("")] string Unique);

        /// <summary>
        /// CreateProject and CreateProjects take no arguments and return IDispatch objects under
        /// DispIds 12 and 13.
        /// </summary>
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object CreateProject();
        
        [DispId(13)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object CreateProjects();
        
        /// <summary>
        /// The address factories, DispIds 48, 50 and 51, also return untyped IDispatch objects.
        /// </summary>
        [DispId(48)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object CreateCompanyAddress();
        
        [DispId(50)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object CreateCustomerAddress();
        
        [DispId(51)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        object CreateCustomerAddresses();
    }
}
