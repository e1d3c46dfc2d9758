// Stands in for Siebel's automation server (cascom.dll, the ActiveX control S_CAS of a Siebel page): ISSCASAutomation and its events.
namespace SiebelStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    using System.Xml;
    using cascomLib;
    using mshtml;

    // how Internet Explorer hands a control its site (here: the control's <object> element)
    [ComImport]
    [Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IObjectWithSite
    {
        void SetSite([MarshalAs(UnmanagedType.IUnknown)] object pUnkSite);
    }

    /// <summary>
    /// The automation server of a Siebel page, registered as the class CSSCoCAS (regasm's part: iexplore.exe --register).
    /// Its objects come from the file that its element's data attribute names (beside the page). While it records, a user's
    /// click on an object's element (or inside it) is the object's Click and a change of its field its SetText: each goes
    /// to the _ISSCASEvents sinks as Record. Submit performs the methods below; Click and SetText act on the page, on the
    /// page's thread, within the submit timeout.
    /// </summary>
    [ComVisible(true)]
    [Guid("1ADA75A9-D8A5-4377-B089-3C417E37098B")]
    [ClassInterface(ClassInterfaceType.None)]
    public class AutomationServer : ISSCASAutomation, IConnectionPointContainer, IConnectionPoint, IObjectWithSite
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);
        private const int CONNECT_E_CANNOTCONNECT = unchecked((int)0x80040202);
        private static readonly string[] Methods = { "Click", "SetText", "GetProperty", "GetData" };

        private readonly Dictionary<int, _ISSCASEvents> _sinks = new Dictionary<int, _ISSCASEvents>();
        private int _lastCookie;
        private SiebelObjects _objects;
        private IHTMLDocument3 _page;
        private SynchronizationContext _ui;
        private volatile bool _recording;
        private int _timeout = 30000;
        private string _log;

        void IObjectWithSite.SetSite(object site)
        {
            IHTMLElement element = site as IHTMLElement;
            if (element == null)
                return;
            IHTMLDocument2 page = (IHTMLDocument2)element.document;
            _objects = new SiebelObjects(new Uri(new Uri(page.url), (string)element.getAttribute("data", 0)).LocalPath);
            _ui = SynchronizationContext.Current;
            _page = (IHTMLDocument3)page;
            _page.attachEvent("onclick", new Handler(this));
            _page.attachEvent("onchange", new Handler(this));
        }

        // an event handler as IE calls it (IDispatch::Invoke of DISPID_VALUE, with the event)
        private class Handler
        {
            private readonly AutomationServer _server;

            public Handler(AutomationServer server)
            {
                _server = server;
            }

            [DispId(0)]
            public void Invoke(IHTMLEventObj e)
            {
                _server.OnEvent(e);
            }
        }

        private void OnEvent(IHTMLEventObj e)
        {
            if (!_recording)
                return;
            for (IHTMLElement element = e.srcElement; element != null; element = element.parentElement)
            {
                XmlElement o = _objects.ById(element.id);
                if (o == null)
                    continue;
                string action = "Click";
                object args = null;
                IHTMLInputElement field = element as IHTMLInputElement;
                if (e.type == "change" && field != null)
                {
                    _objects.Set(o, "Value", field.value);
                    action = "SetText";
                    args = new object[] { field.value };
                }
                string ods = SiebelObjects.Ods(o);
                Log("Record " + ods + " " + action);
                List<_ISSCASEvents> sinks;
                lock (_sinks)
                    sinks = _sinks.Values.ToList();
                foreach (_ISSCASEvents sink in sinks)
                    sink.Record(ods, action, ref args);
                return;
            }
        }

        private void Log(string line)
        {
            string log = _log;
            if (log != null)
            {
                lock (_sinks)
                    File.AppendAllText(log, DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
            }
        }

        #region ISSCASAutomation

        public int SetSubmitTimeout(int timeOut, out string errMsg)
        {
            _timeout = timeOut;
            errMsg = "";
            return 0;
        }

        // the log is kept only where its file is there ("create cas.log to enable CAS logging")
        public int StartLogging(string filename, bool bAppend, out string errMsg)
        {
            if (!File.Exists(filename))
            {
                errMsg = "No log file " + filename;
                return 1;
            }
            if (!bAppend)
                File.WriteAllText(filename, "");
            _log = filename;
            errMsg = "";
            return 0;
        }

        public int StopLogging(out string errMsg)
        {
            throw new NotImplementedException();
        }

        public int GetLastError(out string errMsg)
        {
            throw new NotImplementedException();
        }

        public int StartRecording(out string errMsg)
        {
            _recording = true;
            errMsg = "";
            return 0;
        }

        public int StopRecording(out string errMsg)
        {
            _recording = false;
            errMsg = "";
            return 0;
        }

        public int GetObjectFromId(string htmlId, out string casODS, out string errMsg)
        {
            XmlElement o = _objects.ById(htmlId);
            casODS = o == null ? "" : SiebelObjects.Ods(o);
            errMsg = o == null ? "No object for the element " + htmlId : "";
            return o == null ? 1 : 0;
        }

        public int GetRootObject(out string casODS, out string errMsg)
        {
            throw new NotImplementedException();
        }

        public int GetObjectContents(int nMode, string casODS, out string casContentXML, out string errMsg)
        {
            throw new NotImplementedException();
        }

        public int GetObjectDefinitions(string ver, out string casDefnXML, out string errMsg)
        {
            casDefnXML = _objects.Definitions(Methods);
            errMsg = "";
            return 0;
        }

        /// <summary>
        /// A method of an object: GetProperty (Args: the property's name), GetData (rows of the objects in it), Click and
        /// SetText (Args: the text, or an array that starts with it). 0 when done, else a code and errMsg.
        /// </summary>
        public int Submit(string casODS, string methodName, object Args, out object retVal, out string errMsg)
        {
            Log("Submit " + casODS + " " + methodName);
            retVal = null;
            errMsg = "";
            XmlElement o = _objects.ByOds(casODS);
            if (o == null)
                errMsg = "No object " + casODS;
            else if (methodName == "GetProperty")
                errMsg = (retVal = _objects.Get(o, Args as string)) == null ? "No property " + Args : "";
            else if (methodName == "GetData")
                errMsg = (retVal = _objects.Data(o)) == null ? "No data in " + casODS : "";
            else if (methodName == "Click" || methodName == "SetText")
                errMsg = OnPage(o, methodName, Args is object[] ? ((object[])Args).FirstOrDefault() : Args);
            else
                errMsg = "Unknown method " + methodName;
            return errMsg.Length == 0 ? 0 : 1;
        }

        // the method done by the object's element in the page, on the page's thread; the error, "" when done
        private string OnPage(XmlElement o, string method, object text)
        {
            string error = "Timeout after " + _timeout + " ms";
            ManualResetEvent done = new ManualResetEvent(false);
            _ui.Post(delegate
            {
                IHTMLElement element = _page.getElementById(o.GetAttribute("id"));
                IHTMLInputElement field = element as IHTMLInputElement;
                if (method == "Click" ? element == null : field == null)
                    error = "No page element for " + SiebelObjects.Ods(o);
                else if (method == "Click")
                {
                    error = "";
                    element.click();
                }
                else
                {
                    error = "";
                    field.value = Convert.ToString(text);
                    _objects.Set(o, "Value", field.value);
                }
                done.Set();
            }, null);
            done.WaitOne(_timeout);
            return error;
        }

        #endregion

        #region IConnectionPointContainer, IConnectionPoint (of _ISSCASEvents)

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_ISSCASEvents).GUID)
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
            ppCP = this;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            _ISSCASEvents sink = pUnkSink as _ISSCASEvents;
            if (sink == null)
                throw new COMException("The sink has no _ISSCASEvents", CONNECT_E_CANNOTCONNECT);
            lock (_sinks)
            {
                pdwCookie = ++_lastCookie;
                _sinks[pdwCookie] = sink;
            }
        }

        public void Unadvise(int dwCookie)
        {
            lock (_sinks)
                _sinks.Remove(dwCookie);
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            throw new NotImplementedException();
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            throw new NotImplementedException();
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
