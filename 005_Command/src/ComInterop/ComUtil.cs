/*
 * Gives the toolbar one place to cross between managed code and COM browser objects. Property
 * reads and writes branch on Marshal.IsComObject: COM targets go through late-bound InvokeMember,
 * with IDispatchEx creating missing names, while managed targets go through IReflect or type
 * reflection and IExpando. Object identity uses the IUnknown pointer for COM objects and a counter
 * kept in a weak table for managed ones, the only state changed between calls. The navigation
 * helpers chain into each other: a window handle leads to a document by a registered message, and
 * a document or window leads to its browser by QueryService. Hit testing follows frames through
 * those documents, and failures mostly end as null or false rather than exceptions.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Expando;
using Accessibility;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces;
using Oracle.GALDELIX.OpenScript.IEToolBar.Shared;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using SHDocVw;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop
{
    /// <summary>
    /// COM helpers of the toolbar and its extensions: late-bound properties (IDispatch/IDispatchEx on COM objects,
    /// reflection on managed objects), object identity, and the ways between documents, windows, browsers and MSAA.
    /// </summary>
    public static class ComUtil
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ComUtil));

        /// <summary>
        /// Declared with PreserveSig false, so a failing HRESULT comes back as an exception instead
        /// of a return code; GetDocumentFromHandle relies on its empty catch to turn that into
        /// null.
        /// </summary>
        [DllImport("oleacc.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object ObjectFromLresult(
            UIntPtr lResult,
            [MarshalAs(UnmanagedType.LPStruct)] Guid refiid,
            IntPtr wParam);

        /// <summary>
        /// Used in HtmlWindowToHtmlWebBrowser as the service identifier (SID_SWebBrowserApp) passed
        /// to QueryService, with IID_IWebBrowser2 below as the interface asked for.
        /// </summary>
        public static readonly Guid IID_IWebBrowserApp = new Guid("{0002DF05-0000-0000-C000-000000000046}");
        public static readonly Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
        public static readonly Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");


        /// <summary>
        /// Makes SendMessageTimeout give up early when the receiving window's thread looks hung, so
        /// a hung browser thread does not hold the caller for the whole timeout.
        /// </summary>
        public const int SMTO_ABORTIFHUNG = 0x0002;

        /// <summary>
        /// Window class of the HTML rendering window; GetDocumentFromHandle compares it
        /// case-insensitively while climbing parent windows.
        /// </summary>
        private const string IESERVER = "Internet Explorer_Server";
        /// <summary>
        /// Only public instance members are seen by the managed branches, so a static or non-public
        /// member counts as absent: reads return null and writes fall to IExpando or fail.
        /// </summary>
        private const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.Instance;

        // identities handed out for managed objects, which have no COM pointer of their own
        private static readonly ConditionalWeakTable<object, object> _managedIds = new ConditionalWeakTable<object, object>();
        /// <summary>
        /// Bumped with Interlocked.Increment, so ids are unique across threads and the first one is
        /// 1; a managed object therefore never gets IntPtr.Zero, which stays the answer for null.
        /// </summary>
        private static long _lastManagedId;

        #region release, identity

        /// <summary>Releases the runtime callable wrapper of a COM object; anything else is left alone.</summary>
        public static void SafeReleaseComObject(object obj)
        {
            // The IsComObject check matters because Marshal.ReleaseComObject throws for objects
            // that are not runtime callable wrappers. The call lowers the wrapper's count by one;
            // once it reaches zero, every other reference to that wrapper in this process stops
            // working.
            if (obj != null && Marshal.IsComObject(obj))
            {
                Marshal.ReleaseComObject(obj);
            }
        }

        /// <summary>
        /// The identity of an object: the IUnknown pointer of a COM object, a number of its own for a managed one
        /// (the same for the object's lifetime). IntPtr.Zero for null.
        /// </summary>
        public static IntPtr GetWrappedObjectPtr(object obj)
        {
            if (obj == null)
            {
                return IntPtr.Zero;
            }
            if (Marshal.IsComObject(obj))
            {
                // GetIUnknownForObject adds a reference, and the Release right after gives it
                // back, so the pointer serves only as a comparable value and keeps nothing alive.
                // Because IUnknown is a COM object's identity, different interfaces of the same
                // object yield the same pointer.
                IntPtr unknown = Marshal.GetIUnknownForObject(obj);
                Marshal.Release(unknown);
                return unknown;
            }
            // GetValue runs the delegate only on an object's first call; later calls return the
            // stored boxed long, and the entry goes away with the object since the table holds
            // keys weakly. Keys compare by reference, so two equal but distinct objects get
            // different ids.
            return new IntPtr((long)_managedIds.GetValue(obj, delegate(object o) { return System.Threading.Interlocked.Increment(ref _lastManagedId); }));
        }

        #endregion

        #region late-bound properties

        /// <summary>
        /// The value of a property, an expando included; null when the object has no such property.
        /// </summary>
        public static object GetPropertyFromIDispatch(object target, string name)
        {
            if (target == null)
            {
                return null;
            }
            // Every failure, including a name the COM object does not know, is caught below, so
            // null means missing property, failed call or a real null value alike.
            try
            {
                if (Marshal.IsComObject(target))
                {
                    // Late-bound IDispatch get on the runtime callable wrapper: the name is
                    // resolved by the COM object itself, so expandos it holds are found too.
                    return target.GetType().InvokeMember(name, BindingFlags.GetProperty, null, target, null);
                }
                // An object implementing IReflect, as any IExpando does, answers for its own
                // members, which lets properties added at run time be found; otherwise its type is
                // reflected. A property wins over a field of the same name.
                IReflect members = target as IReflect ?? target.GetType();
                PropertyInfo property = members.GetProperty(name, MemberFlags);
                if (property != null)
                {
                    return property.GetValue(target, null);
                }
                FieldInfo field = members.GetField(name, MemberFlags);
                return field == null ? null : field.GetValue(target);
            }
            catch (Exception e)
            {
                // Logged at Debug only, since asking for a property that is absent is an expected
                // case here.
                _logger.Debug("GetPropertyFromIDispatch " + name + ": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Sets a property, creating it as an expando when the object has none of that name (IDispatchEx on a COM
        /// object, IExpando on a managed one).
        /// </summary>
        public static void PutPropertyToIDispatch(object target, string name, object value)
        {
            // fdexNameEnsure makes IDispatchEx create the name if it does not exist, which is how
            // a COM object gets a new expando.
            PutProperty(target, name, value, BindingFlags.SetProperty, FlagsDispIDEx.fdexNameEnsure);
        }

        /// <summary>
        /// Sets a property as PutPropertyToIDispatch does, for the window of a document in IE9+ standards mode: the name
        /// is case-sensitive and an object is assigned by reference (DISPATCH_PROPERTYPUTREF), so scripts see the object
        /// itself and not its default value.
        /// </summary>
        public static void PutPropertyToIDispatch_IE9StandardMode(object target, string name, object value)
        {
            // Strings and value types go by value, any other non-null object by reference.
            // Example: "abc" or 5 uses SetProperty, a COM element uses PutRefDispProperty, and
            // null uses SetProperty.
            bool byReference = value != null && !(value is string) && !value.GetType().IsValueType;
            PutProperty(target, name, value, byReference ? BindingFlags.PutRefDispProperty : BindingFlags.SetProperty,
                FlagsDispIDEx.fdexNameEnsure | FlagsDispIDEx.fdexNameCaseSensitive);
        }

        /// <summary>
        /// Shared by both put methods: setFlag picks put or putref, and ensureFlags goes to
        /// IDispatchEx.GetDispID on COM targets. Errors are logged and swallowed, so callers get no
        /// sign that the property was not set.
        /// </summary>
        private static void PutProperty(object target, string name, object value, BindingFlags setFlag, FlagsDispIDEx ensureFlags)
        {
            if (target == null)
            {
                return;
            }
            try
            {
                if (Marshal.IsComObject(target))
                {
                    string member = name;
                    // With IDispatchEx the name is first resolved, and created, as a dispatch id,
                    // and the "[DISPID=n]" form makes InvokeMember call that id directly instead
                    // of looking the name up again. Without IDispatchEx the plain name is used,
                    // and an unknown name throws into the catch below.
                    IDispatchEx dispatchEx = target as IDispatchEx;
                    if (dispatchEx != null)
                    {
                        int dispId;
                        dispatchEx.GetDispID(name, (uint)ensureFlags, out dispId);
                        member = "[DISPID=" + dispId + "]";
                    }
                    target.GetType().InvokeMember(member, setFlag, null, target, new object[] { value });
                    return;
                }
                IReflect members = target as IReflect ?? target.GetType();
                PropertyInfo property = members.GetProperty(name, MemberFlags);
                // A field is looked up only when no property of that name exists.
                FieldInfo field = property == null ? members.GetField(name, MemberFlags) : null;
                if (property == null && field == null)
                {
                    // An object with neither member gets a new property through
                    // IExpando.AddProperty; one that cannot grow members throws, which ends in the
                    // log below.
                    IExpando expando = target as IExpando;
                    if (expando == null)
                    {
                        throw new MissingMemberException(target.GetType().FullName, name);
                    }
                    property = expando.AddProperty(name);
                }
                if (property != null)
                {
                    property.SetValue(target, value, null);
                }
                else
                {
                    field.SetValue(target, value);
                }
            }
            catch (Exception e)
            {
                _logger.Error("PutPropertyToIDispatch " + name + " failed", e);
            }
        }

        #endregion

        #region documents, windows, browsers

        public static IHTMLDocument2 getFrameDocument(IHTMLWindow2 frameWindow)
        {
            IHTMLDocument2 doc = null;
            try
            {
                //会抛异常
                doc = frameWindow.document;
            }
            catch
            {
                // Reached when reading the document failed: the browser hosting the window hands
                // out the same document through its Document property. A null window lands here
                // too and ends with null, since no browser is found for it.
                SHDocVw.IWebBrowser2 webBrowser2 = ComUtil.HtmlWindowToHtmlWebBrowser(frameWindow);
                if (webBrowser2 != null)
                {
                    doc = webBrowser2.Document as IHTMLDocument2;
                }
            }
            return doc;
        }

        public static SHDocVw.IWebBrowser2 HtmlWindowToHtmlWebBrowser(IHTMLWindow2 spWindow)
        {
            if (spWindow == null)
            {
                return null;
            }

            ComInterfaces.IServiceProvider spSvc = spWindow as ComInterfaces.IServiceProvider;
            if (spSvc == null)
            {
                // a managed window (no COM interface to query) offers its services through System.IServiceProvider
                System.IServiceProvider services = spWindow as System.IServiceProvider;
                return services == null ? null : services.GetService(typeof(SHDocVw.IWebBrowser2)) as SHDocVw.IWebBrowser2;
            }

            object ppvObject;
            Guid SID_SWebBrowserApp = IID_IWebBrowserApp;
            Guid riid = IID_IWebBrowser2;
            // Service id SID_SWebBrowserApp and interface IWebBrowser2 ask for the browser that
            // hosts this window; any HRESULT other than zero, S_FALSE included, gives null.
            int hr = spSvc.QueryService(
                ref SID_SWebBrowserApp,
                ref riid,
                out ppvObject);
            if (hr != 0)
            {
                return null;
            }
            return ppvObject as SHDocVw.IWebBrowser2;

        }

        public static SHDocVw.IWebBrowser2 HtmlDocumentToHtmlWebBrowser(IHTMLDocument2 document)
        {
            // A null document gives null; otherwise the document's parent window is resolved as in
            // HtmlWindowToHtmlWebBrowser.
            return document == null ? null : HtmlWindowToHtmlWebBrowser(document.parentWindow);
        }

        /// <summary>
        /// The browser object as a WebBrowserClass: a managed browser as it is, a COM one (e.g. WebBrowser.ActiveXInstance)
        /// wrapped in the class.
        /// </summary>
        public static WebBrowserClass GetWebBrowserClass(object browser)
        {
            if (browser == null || browser is WebBrowserClass)
            {
                return (WebBrowserClass)browser;
            }
            // CreateWrapperOfType wraps a COM object in the given class and throws for an object
            // that is not a COM object, so a managed object other than WebBrowserClass does not
            // get through.
            return (WebBrowserClass)Marshal.CreateWrapperOfType(browser, typeof(WebBrowserClass));
        }

        /// <summary>The window ("Internet Explorer_Server") that shows the document; IntPtr.Zero if it has none.</summary>
        public static IntPtr GetDocContainerHandle(IHTMLDocument document)
        {
            IntPtr hwnd = IntPtr.Zero;
            // A document that does not implement IOleWindow leaves the handle at IntPtr.Zero.
            IOleWindow window = document as IOleWindow;
            if (window != null)
            {
                window.GetWindow(out hwnd);
            }
            return hwnd;
        }

        /// <summary>
        /// Climbs from the given window through its parents until it meets the HTML rendering
        /// window, so a handle of that window or of any window inside it works. That window is sent
        /// the registered WM_HTML_GETOBJECT message, and the LRESULT it answers with is turned into
        /// the document by ObjectFromLresult. A zero handle, no matching window, a timeout or any
        /// exception all give null.
        /// </summary>
        public static IHTMLDocument GetDocumentFromHandle(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                try
                {
                    IntPtr h = handle;
                    while (h != IntPtr.Zero)
                    {
                        string wClass = Win32API.GetWindowClass(h);
                        if (String.Compare(wClass, IESERVER, true) == 0)
                        {
                            break;
                        }
                        h = Win32API.GetParent(h);
                    }

                    if (h != IntPtr.Zero)
                    {
                        // RegisterWindowMessage returns the same message number for the same
                        // string in every process, so the rendering window recognizes the message.
                        int lMsg = Win32API.RegisterWindowMessage("WM_HTML_GETOBJECT");
                        UIntPtr lResult;
                        // A nonzero return means the message was handled within 1000 ms; on
                        // timeout or failure lResult is not used and the method falls through to
                        // null.
                        if (Win32API.SendMessageTimeout(h, lMsg, 0, 0, SMTO_ABORTIFHUNG, 1000, out lResult) != 0)
                        {

                            object obj = ComUtil.ObjectFromLresult(lResult, typeof(IHTMLDocument).GUID, IntPtr.Zero);
                            return (IHTMLDocument)obj;
                        }
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// The element at a screen position, looked for in the document and, through frames, in the documents they hold.
        /// </summary>
        public static bool TryGetElementFromPoint(IHTMLDocument2 document, Point screenPoint, out IHTMLElement element)
        {
            element = null;
            if (document == null)
            {
                return false;
            }
            POINT point = new POINT(screenPoint.X, screenPoint.Y);
            // elementFromPoint takes client coordinates of the document's window, so the screen
            // point is converted first; without a container handle the screen point is used
            // unchanged.
            IntPtr container = GetDocContainerHandle(document);
            if (container != IntPtr.Zero)
            {
                Win32API.ScreenToClient(container, ref point);
            }
            element = document.elementFromPoint(point.x, point.y);
            IHTMLFrameBase2 frame = element as IHTMLFrameBase2;
            // While the hit element is a frame or iframe, the search moves into the document it
            // holds. Example: client point (300, 200) over an iframe whose bounding rect starts at
            // left 100, top 50 becomes (200, 150) in the frame's document. If that document can't
            // be reached or has nothing at the point, the frame element itself is returned.
            while (frame != null)
            {
                // into the frame's own coordinates
                IHTMLRect rect = ((IHTMLElement2)element).getBoundingClientRect();
                point.x -= rect.left;
                point.y -= rect.top;
                IHTMLDocument2 frameDocument = getFrameDocument(frame.contentWindow);
                IHTMLElement inner = frameDocument == null ? null : frameDocument.elementFromPoint(point.x, point.y);
                if (inner == null)
                {
                    break;
                }
                element = inner;
                frame = element as IHTMLFrameBase2;
            }
            // True exactly when some element was found; element keeps the deepest hit.
            return element != null;
        }

        #endregion

        #region MSAA

        // Convert IHTMLElement interface to IAccessible interface.
        public static IAccessible IHTMLElementToMSAA(IHTMLElement element)
        {

            // Elements that do not expose COM IServiceProvider, or refuse the service, give null
            // instead of an exception.
            if ((Object)element == null)
            {
                return null;
            }

            ComInterfaces.IServiceProvider provider = (Object)element as ComInterfaces.IServiceProvider;

            if (provider == null)
            {
                return null;
            }
            Object accObj;
            Guid accGuid = typeof(IAccessible).GUID;
            // The IAccessible interface id serves as both service id and interface id of the
            // request; any nonzero HRESULT gives null.
            int hr = provider.QueryService(ref accGuid, ref accGuid, out accObj);

            if (hr != 0)
            {
                return null;
            }
            return accObj as IAccessible;
        }

        // Convert IHTMLDocument interface to IAccessible interface.
        public static IAccessible IHTMLDocumentToMSAA(IHTMLDocument document)
        {
            if ((Object)document == null)
            {
                return null;
            }

            Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces.IServiceProvider provider = 
                (Object)document as Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces.IServiceProvider;

            if ((Object)provider == null)
            {
                return null;
            }

            Object accObj = new Object();
            Guid accGuid = typeof(IAccessible).GUID;
            // Same request as for elements, with the document as service provider and the same
            // null results on failure.
            int hr = provider.QueryService(ref accGuid, ref accGuid, out accObj);

            if (hr != 0)
            {
                return null;
            }

            return accObj as IAccessible;



        }


        // Convert IAccessible interface to IHTMLElement interface.
        public static IHTMLElement MSAAToIHTMLElement(IAccessible pacc)
        {

            if (pacc == null)
            {
                return null;
            }

            Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces.IServiceProvider provider = (Object)pacc as Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces.IServiceProvider;
            if (provider == null)
            {
                return null;
            }

            Object elementObj = new Object();
            Guid mshtmlGuid = typeof(IHTMLElement).GUID;
            // Reverse of IHTMLElementToMSAA: the accessible object is asked for the service with
            // the IHTMLElement interface id as both ids; no IServiceProvider or a nonzero HRESULT
            // gives null.
            int hr = provider.QueryService(ref mshtmlGuid, ref mshtmlGuid, out elementObj);

            if (hr != 0)
            {
                return null;
            }

            return elementObj as IHTMLElement;
        }

        #endregion
    }
}
