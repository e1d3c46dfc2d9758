using System;
using System.Runtime.InteropServices;
using Oracle.GALDELIX.OpenScript.IEToolBar.BandObjectLib;
using System.Runtime.InteropServices.ComTypes;
using Oracle.GALDELIX.OpenScript.IEToolBar.BHOException;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces
{
    /// <summary>
    /// Bit values; combine them for the grfdex arguments below.
    /// </summary>
    public enum FlagsDispIDEx : uint
    {
        fdexNameCaseSensitive = 0x01,
        fdexNameEnsure = 0x02,
        fdexNameImplicit = 0x04,
        fdexNameCaseInsensitive = 0x08,
        fdexNameInternal = 0x10,
        fdexNameNoDynamicProperties = 0x20,
    };

    /// <summary>
    /// No InterfaceType is given, so the default dual layout supplies the IDispatch slots. The
    /// members here follow them and must keep native order.
    /// </summary>
    [ComImport, TypeLibType((short)(TypeLibTypeFlags.FDispatchable)), Guid("A6EF9860-C720-11D0-9337-00A0C90DCAA9")]
    public interface IDispatchEx
    {
        /// <summary>
        /// Retrieves the DISPID that corresponds to a single property name or method name.</summary>
        /// <param name="bstrName" type="string">
        /// The name to map.</param>
        /// <param name="grfdex" type="uint">
        /// A DWORD containing flags
        /// that control case sensitivity, special searching capabilities, and
        ///  visibility into previously hrDISP_E_UNKNOWNNAME cached names.</param>
        /// <param name="pid" type="int">
        /// An integer that receives the <paramref name="bstrName"/> DISPID. Currently DispatchEx uses this
        /// value only when calling InvokeEx to call a member function or to
        /// access a property or event.</param>
        void GetDispID([In, MarshalAs(UnmanagedType.BStr)] string bstrName,
                    [In] uint grfdex, out int pid);

        /// <summary>
        /// pspCaller is the IServiceProvider declared in this namespace, not
        /// System.IServiceProvider.
        /// </summary>
        void RemoteInvokeEx(
                [In] int id, [In] uint lcid, [In] uint dwFlags, [In] ref System.Runtime.InteropServices.ComTypes.DISPPARAMS pdp,
                [Out, MarshalAs(UnmanagedType.Struct)] out object pvarRes, out System.Runtime.InteropServices.ComTypes.EXCEPINFO pei,
                [In, MarshalAs(UnmanagedType.Interface)] IServiceProvider pspCaller,
                [In] uint cvarRefArg, [In] ref uint rgiRefArg,
                [In, Out, MarshalAs(UnmanagedType.Struct)] ref object rgvarRefArg);

        /// <summary>
        /// grfdex takes FlagsDispIDEx bits, e.g. case sensitivity for the name match.
        /// </summary>
        void DeleteMemberByName(
                [In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In] uint grfdex);

        void DeleteMemberByDispID([In] int id);


        void GetMemberProperties(
                [In] int id, [In] uint grfdexFetch, out uint pgrfdex);


        void GetMemberName([In] int id,
                        [MarshalAs(UnmanagedType.BStr)] out string pbstrName);

        void GetNextDispID([In] uint grfdex, [In] int id, out int pid);


        void GetNameSpaceParent([MarshalAs(UnmanagedType.IUnknown)] out object ppunk);

    }

}
