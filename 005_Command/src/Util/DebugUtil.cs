/*
 * Debugging helpers for the toolbar. They provide stopwatch-style timing kept in a static
 * dictionary keyed by caller-chosen names, and log the browsers and documents that IEManager
 * tracks in playback or recording mode. They also start background threads that repeatedly force
 * garbage collection or re-register DOM actions, manipulate COM reference counts through Marshal,
 * and build XML dumps of MSAA accessibility trees. Each timing stop call relies on StartTimeCount
 * or StartTimeCountReturn having stored a start time under the same name. Most output goes to the
 * log4net logger, while the XML builders return strings.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using System.Runtime.InteropServices;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using mshtml;

using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

#region Namespaces

// IO
using System.IO;

// XML
using System.Xml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using System.Windows.Forms;
#endregion

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class DebugUtil
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(DebugUtil));

        public static string GetStack()
        {
            return System.Environment.StackTrace;
        }

        public static void PrintStackTrace()
        {
            _logger.Debug(GetStack());
        }
        /// <summary>
        /// Shared by both Start/Stop pairs, so a name started with StartTimeCount can be stopped
        /// with StopTimeCountReturn and vice versa. Starting a name again overwrites its earlier
        /// start time.
        /// </summary>
        private static Dictionary<String, DateTime> startTimes = new Dictionary<String, DateTime>();

        public static void StartTimeCount(String index)
        {
            DateTime current = DateTime.Now;
            startTimes[index] = current;
            _logger.DebugFormat("Start Count Time {0}: {1}", index, current.ToString("yyyy-MM-dd hh:mm:ss.fff"));
        }

        /// <summary>
        /// Stopping a name that was never started throws KeyNotFoundException from the dictionary
        /// lookup. The entry is kept, so one start can be measured against several stops.
        /// </summary>
        public static void StopTimeCount(String index)
        {
            DateTime current = DateTime.Now;
            _logger.DebugFormat("Stop Count Time {0}: {1} , Cost {2}ms", index, current.ToString("yyyy-MM-dd hh:mm:ss.fff"), current.Subtract(startTimes[index]).TotalMilliseconds);
        }

        public static string StartTimeCountReturn(String index)
        {
            DateTime current = DateTime.Now;
            startTimes[index] = current;
            return String.Format("Time:{0}", current.ToString("yyyy-MM-dd hh:mm:ss.fff"));
        }

        /// <summary>
        /// Same lookup as StopTimeCount, but returns the text instead of logging it, for example
        /// "Time:..., Cost 250ms" when 250 ms have passed since the start.
        /// </summary>
        public static string StopTimeCountReturn(String index)
        {
            DateTime current = DateTime.Now;
            return String.Format("Time:{0}, Cost {1}ms", current.ToString("yyyy-MM-dd hh:mm:ss.fff"), current.Subtract(startTimes[index]).TotalMilliseconds);
        }

        /// <summary>
        /// Null-safe ToString for log arguments: null becomes the literal text "null".
        /// </summary>
        public static String E(object obj)
        {
            if (obj == null)
                return "null";
            else
                return obj.ToString();
        }

        /// <summary>
        /// Counts levels including the element itself. A leaf returns 1, and an element whose
        /// deepest descendant is a grandchild returns 3 (grandchild 1, child 2, element 3).
        /// Recursion uses one stack frame per level of the tree.
        /// </summary>
        public static int FindDomTreeDepth(IHTMLElement parent)
        {
            IHTMLElementCollection childrenCollection = parent.children as IHTMLElementCollection;

            if (childrenCollection.length > 0)
            {
                int depth;
                int maxDepth = 0;
                foreach (IHTMLElement child in childrenCollection)
                {
                    depth = FindDomTreeDepth(child);
                    if (depth > maxDepth)
                        maxDepth = depth;
                }
                return maxDepth + 1;
            }
            else
            {
                return 1;
            }
        }

        public static void ShowAllWindows()
        {
            // Playback is checked before recording, so if both flags were set only the playback
            // browsers are listed. With neither flag set, nothing is logged.
            if (IEManager.IsPlaybacking)
            {
                int i = 0;
                foreach (BrowserActionPlayer baPlayer in IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection)
                {
                    _logger.DebugFormat("Windows[{0}] = {1}", i++, baPlayer.Browser.LocationURL);
                }
            }
            else if (IEManager.IsRecording)
            {
                int i = 0;
                foreach (BrowserActionCollector browserAction in IEManager.Instance.ActionRecorder.BrowserActionCollectors)
                {
                    _logger.DebugFormat("Windows[{0}] = {1}", i++, browserAction.Browser.LocationURL);
                }
            }
            else
            {
                
            }
        }

        public static void ShowAllDocuments()
        {
            if (IEManager.IsPlaybacking)
            {

                int i = 0;
                foreach (BrowserActionPlayer baPlayer in IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection)
                {
                    String locationURL = baPlayer.Browser.LocationURL;
                    // Substitutes separate marker texts for a null URL and an empty URL so the two
                    // cases can be told apart in the log.
                    _logger.DebugFormat("Windows[{0}] = ({1})", i++, locationURL == null ? "GALDELIX_NULL" : locationURL.Length == 0 ? "GALDELIX_EMPTY" : locationURL);
                    int j = 0;
                    foreach (DOMActionPlayer playAgent in baPlayer.DOMActionPlayers)
                    {
                        _logger.DebugFormat("     Document[{0}](IsCreatePopop={3}, DocHandle={2}) = {1}", j++, playAgent.Document.url, playAgent.DocHandle, playAgent.IsCreatedByCreatePopup);
                    }
                }
            }
            else if (IEManager.IsRecording)
            {
                int i = 0;
                foreach (BrowserActionCollector browserAction in IEManager.Instance.ActionRecorder.BrowserActionCollectors)
                {
                    String locationURL = browserAction.Browser.LocationURL;
                    _logger.DebugFormat("Windows[{0}] = ({1})", i++, locationURL == null ? "GALDELIX_NULL" : locationURL.Length == 0 ? "GALDELIX_EMPTY" : locationURL);
                    int j = 0;
                    foreach (DOMActionCollector domActionCollector in browserAction.DOMActionCollectors)
                    {
                        _logger.DebugFormat("     Document[{0}](IsCreatePopop={3}, DocHandle={2}) = {1}", j++, domActionCollector.Document.url, domActionCollector.DocHandle, domActionCollector.IsCreatedByCreatePopup);
                    }
                }
            }
            else
            {
            }
        }


        private static IHTMLElement filterElement = null;
        private static IHTMLElement filterElement2 = null;

        private static int wIndex;
        private static IHTMLDocument2 doc;

        private static System.Windows.Forms.MethodInvoker ak;
        /// <summary>
        /// Stores the arguments in static fields, then invokes a delegate on the UI container at
        /// windowIndex so the JavaScript function forTestingObject runs on that container's thread.
        /// The delegate reads the document back from the static field rather than from the
        /// parameter.
        /// </summary>
        public static void RunSomethingInUIThread(int windowIndex, IHTMLDocument2 document)
        {
            wIndex = windowIndex;
            doc = document;
            IEManager.UIContainers[wIndex].Invoke(new MethodInvoker(delegate()
            {
                JsObject jsObject = JavaScriptExecutionUtil.ExecJavaScriptFunctionReturnJsObject(doc, "forTestingObject", null);
            }));
        }

        /// <summary>
        /// Each reference stays set once its thread starts, which makes the matching Start method a
        /// one-time operation per process.
        /// </summary>
        static Thread _asyncThread_ForceGC = null;
        static Thread _asyncThread = null;

        public static void StartAnsyncThread_ForceGC()
        {
            if (_asyncThread_ForceGC == null)
            {
                _asyncThread_ForceGC = new Thread(AsyncThreadFunc_ForceGC);
                // Background threads do not keep the process alive, which matters because their
                // loops never exit.
                _asyncThread_ForceGC.IsBackground = true;
                _asyncThread_ForceGC.Start();
            }
        }

        public static void StartAnsyncThread()
        {
            if (_asyncThread == null)
            {
                _asyncThread = new Thread(AsyncThreadFunc);
                _asyncThread.IsBackground = true;
                _asyncThread.Start();
            }
        }
        /// <summary>
        /// Loops forever, alternating collections with waits for pending finalizers so objects kept
        /// alive only by finalizable ones can be reclaimed in a later pass. It then forces a
        /// collection of each generation below GC.MaxGeneration and sleeps one second.
        /// </summary>
        private static void AsyncThreadFunc_ForceGC()
        {
            while (true)
            {
                GC.WaitForPendingFinalizers();
                GC.Collect(3);
                GC.WaitForPendingFinalizers();
                GC.Collect(3);
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                for (int i = 0; i < GC.MaxGeneration; i++)
                    GC.Collect(i, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs the same collection cycle as AsyncThreadFunc_ForceGC. The two threads have separate
        /// guard fields, so both can run at once.
        /// </summary>
        private static void AsyncThreadFunc()
        {
            while (true)
            {
                

                GC.WaitForPendingFinalizers();
                GC.Collect(3);
                GC.WaitForPendingFinalizers();
                GC.Collect(3);
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                for (int i = 0; i < GC.MaxGeneration; i++)
                    GC.Collect(i, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();


                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Unlike the GC starters this method has no guard, so each call starts another polling
        /// thread.
        /// </summary>
        public static void StartRepeatRegisterDocumentsThread()
        {
            Thread monitoringThread = new Thread(RepeatRegisterDocumentsThreadFunc);
            monitoringThread.IsBackground = true;
            monitoringThread.Start();
        }

        /// <summary>
        /// Every second, invokes RegisterDOMActions of the first browser collector on the first UI
        /// container's thread. The delegate target is resolved on this background thread before
        /// Invoke runs it. Any exception is swallowed so the loop keeps polling.
        /// </summary>
        private static void RepeatRegisterDocumentsThreadFunc()
        {
            while (true)
            {
                Thread.Sleep(1000);
                try
                {
                    IEManager.UIContainers[0].Invoke(new MethodInvoker(IEManager.Instance.ActionRecorder.BrowserActionCollectors[0].RegisterDOMActions));
                }
                catch (Exception ex)
                {
                    //Ignored
                }
            }
        }

        #region Debug

        /// <summary>
        /// Appends to a fixed path, so the directory must already exist or StreamWriter throws.
        /// </summary>
        public static void WriteStringToFile(string s)
        {
            WriteStringToFile(s,"c:\\temp\\temp.txt");
        }

        /// <summary>
        /// Opens the file in append mode and closes it on every call, prefixing each line with the
        /// current long time string.
        /// </summary>
        public static void WriteStringToFile(string s,string FullFileName)
        {
            using (StreamWriter sw = new StreamWriter(FullFileName, true))
            {
                sw.WriteLine(String.Format("{0} {1}",DateTime.Now.ToLongTimeString(), s));
            }
        }

        #endregion ~Debug

        #region IUnknown related

        /// <summary>
        /// GetIUnknownForObject adds a reference, which is released at once, so the reference count
        /// ends where it started. The returned pointer holds no reference of its own and stays
        /// valid only while other references keep the object alive.
        /// </summary>
        public static IntPtr GetIUnknownWithoutAffacts(object iunk)
        {
            IntPtr ptrUnknown = Marshal.GetIUnknownForObject(iunk);
            Marshal.Release(ptrUnknown);

            return ptrUnknown;
        }

        /// <summary>
        /// The net effect is one extra COM reference: AddRef adds it, and the following Release
        /// cancels the one taken by GetIUnknownForObject. Failures are only logged.
        /// </summary>
        public static void AddComRef(object iunk)
        {
            try
            {
                IntPtr ptrUnknown = Marshal.GetIUnknownForObject(iunk);
                Marshal.AddRef(ptrUnknown);
                Marshal.Release(ptrUnknown);
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message);
            }
        }



        /// <summary>
        /// The first Release undoes GetIUnknownForObject's reference, and each loop pass removes
        /// one existing reference. For example, count 2 lowers the count by 2 and returns what the
        /// last Release reported. An exception yields -100.
        /// </summary>
        public static int SubComRef(object iunk, int count)
        {
            IntPtr ptrUnknown = new IntPtr();
            int nRet = -100;
            try
            {
                ptrUnknown = Marshal.GetIUnknownForObject(iunk);
                nRet = Marshal.Release(ptrUnknown);
                while (count > 0)
                {
                    nRet = Marshal.Release(ptrUnknown);
                    count--;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message);
                return -100;
            }
            return nRet;
        }

        public static void ForceReleaseUnderlyingComObject(object iunk)
        {
            IntPtr ptrUnknown = Marshal.GetIUnknownForObject(iunk);
            while (Marshal.Release(ptrUnknown) > 0)
            {
            }
        }
        
        /// <summary>
        /// Same loop as the single-argument overload, but it stops once Release reports toRemain or
        /// fewer. With toRemain set to 0 it behaves exactly like that overload.
        /// </summary>
        public static void ForceReleaseUnderlyingComObject(object iunk,int toRemain)
        {
            IntPtr ptrUnknown = Marshal.GetIUnknownForObject(iunk);
            while (Marshal.Release(ptrUnknown) > toRemain)
            {
            }
        }

        /// <summary>
        /// The count is the value Release returns after balancing GetIUnknownForObject's extra
        /// reference, so it reflects the references held by everyone else. -100 marks a null
        /// argument or a failure and must not be read as a real count.
        /// </summary>
        public static int GetComRefCount(object iunk)
        {
            try
            {
                if (iunk != null)
                {
                    IntPtr ptrUnknown = Marshal.GetIUnknownForObject(iunk);
                    int count = Marshal.Release(ptrUnknown);
                    return count;
                }
                else
                {
                    _logger.Debug("GetComRefCount: iunk is null. return -100.");
                    return -100;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("GetComRefCount: " + ex.Message + ". return -100");
                return -100;
            }
        }

        /// <summary>
        /// The extra RCW reference taken here is the one ReleaseComObject removes, so the returned
        /// value is the RCW count from before the call. -100 signals failure.
        /// </summary>
        public static int GetRcwRefCount(object iunk)
        {
            try
            {
                IntPtr ptrUnknown = Marshal.GetIUnknownForObject(iunk);
                Object tmp = Marshal.GetObjectForIUnknown(ptrUnknown);//cause RCW++
                Marshal.Release(ptrUnknown);
                int count = Marshal.ReleaseComObject(iunk);//cause -1, and also RCW--
                return count;
            }
            catch (Exception ex)
            {
                _logger.Debug(ex.Message);
                return -100;
            }
        }

        #endregion ~IUnknown related

        /// <summary>
        /// Returns the XML as a string. The root element holds one nested element per MSAA object,
        /// named after its role and carrying its state, bounds, visibility, name, description,
        /// child count and window class.
        /// </summary>
        public static String CreateObjectStructure(MSAAObject root)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement eltRoot = xmlDoc.CreateElement("root");
            eltRoot.SetAttribute("attrib", "value");
            xmlDoc.AppendChild(eltRoot);

            recursiveCreateObjectStructure(root, eltRoot, xmlDoc);

            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            xmlDoc.WriteTo(xw);

            return sw.ToString();
        }

        /// <summary>
        /// Unlike CreateObjectStructure, the result is flat: the object and each ancestor become
        /// sibling elements under root, starting with obj and ending with the topmost ancestor. obj
        /// must be non-null, because the do loop reads it before any check.
        /// </summary>
        public static String CreatePathToRoot(MSAAObject obj)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement eltRoot = xmlDoc.CreateElement("root");
            eltRoot.SetAttribute("attrib", "value");
            xmlDoc.AppendChild(eltRoot);

            do
            {
                XmlElement elt = xmlDoc.CreateElement(obj.Role.ToString());
                elt.SetAttribute("state", obj.GetState());
                elt.SetAttribute("rect", obj.GetRect().ToString());
                elt.SetAttribute("visible", obj.IsVisible().ToString());
                elt.SetAttribute("name", obj.GetName());
                elt.SetAttribute("description", obj.GetDescription());
                elt.SetAttribute("childCount", obj.GetChildCount().ToString());

                elt.SetAttribute("window", Win32API.GetWindowClass(obj.GetHandle()));

                eltRoot.AppendChild(elt);

                obj = obj.GetParent();
            } while (obj != null);

            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            xmlDoc.WriteTo(xw);

            return sw.ToString();
        }

        /// <summary>
        /// Walks up from the object itself through its parents and dumps the tree of each ancestor
        /// whose window class is IEFrame. A later match overwrites an earlier one, so the outermost
        /// IEFrame ancestor wins. An empty string is returned when nothing matches or the argument
        /// is null.
        /// </summary>
        public static String CreateWholeObjectStructureFromIEFrame(MSAAObject objInsideIEFrame)
        {
            String xml = "";
            while (objInsideIEFrame != null)
            {
                if ("IEFrame".Equals(Win32API.GetWindowClass(objInsideIEFrame.GetHandle())))
                {
                    xml = CreateObjectStructure(objInsideIEFrame);
                }
                objInsideIEFrame = objInsideIEFrame.GetParent();
            }
            return xml;
        }

        /// <summary>
        /// Walks up to the object that has no parent and dumps the whole tree below it. A null
        /// argument returns an empty string, and an object that is already at the top is dumped as
        /// it is.
        /// </summary>
        public static String CreateWholeObjectStructureFromRoot(MSAAObject nonRoot)
        {
            MSAAObject parent = null;
            String xml = "";
            while (nonRoot != null)
            {
                parent = nonRoot.GetParent();
                if (parent == null)
                {
                    xml = CreateObjectStructure(nonRoot);
                }
                nonRoot = parent;
            }
            return xml;
        }

        /// <summary>
        /// Depth-first: each element is attached to its parent before its children are added, and a
        /// null or empty child array ends that branch.
        /// </summary>
        private static void recursiveCreateObjectStructure(MSAAObject parent, XmlElement parentElement, XmlDocument xmlDoc)
        {
            XmlElement elt = xmlDoc.CreateElement(parent.Role.ToString());
            elt.SetAttribute("state", parent.GetState());
            elt.SetAttribute("rect", parent.GetRect().ToString());
            elt.SetAttribute("visible", parent.IsVisible().ToString());
            elt.SetAttribute("name", parent.GetName());
            elt.SetAttribute("description", parent.GetDescription());
            elt.SetAttribute("childCount", parent.GetChildCount().ToString());
            elt.SetAttribute("window", Win32API.GetWindowClass(parent.GetHandle()));

            // Add to parent
            parentElement.AppendChild(elt);

            MSAAObject[] children = parent.GetChildren();

            if (children != null)
            {
                if (children.Length > 0)
                {
                    foreach (MSAAObject child in children)
                    {
                        recursiveCreateObjectStructure(child, elt, xmlDoc);
                    }
                }
            }
        }

    }
}
