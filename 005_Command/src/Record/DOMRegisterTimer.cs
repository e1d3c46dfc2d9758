/*
 * Debounces re-registration of DOM event handlers for documents that reload or change state. Each
 * DOMActionCollector gets a one-shot 300 ms timer. On first sight the collector is registered at
 * once and the timer is started, so registration runs again after the delay. Later changes restart
 * the timer only when it is idle. When it fires, registration is marshalled onto the browser's UI
 * container thread. Unload and ClearDocuments stop and dispose timers and drop them from the
 * registry.
 */
using System;
using System.Collections.Generic;
using mshtml;
using System.Timers;
using log4net;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Record
{
    class DOMRegisterTimer
    {
        private const int DELAY = 300;

        BrowserActionCollector _browserActionCollector;
        static ILog _logger = LogManager.GetLogger(typeof(DOMRegisterTimer));

        /// <summary>
        /// Maps each collector to its one-shot timer. RegisterDocument uses it in reverse to find
        /// which collector a firing timer belongs to.
        /// </summary>
        private Dictionary<DOMActionCollector, System.Timers.Timer> _registry = new Dictionary<DOMActionCollector, System.Timers.Timer>();

        public DOMRegisterTimer(BrowserActionCollector collector)
        {
            _browserActionCollector = collector;
        }

        /// <summary>
        /// Handles the Document onreadystatechange event.
        /// The purpose is to register a document when relaoded or moved.
        /// </summary>
        /// <param name="DOMCollector"></param>
        public void OnDocumentChange(DOMActionCollector DOMCollector)
        {
            System.Timers.Timer t = null;
            
            if (_registry.TryGetValue(DOMCollector, out t))
            {
                if (t != null)
                {
                    // A pending timer is left running, so changes inside the window merge into one
                    // registration. For example, changes at 0, 100 and 250 ms give one
                    // registration at 300 ms.
                    if (!t.Enabled)
                    {
                        t.Stop();
                        t.Enabled = true;
                        t.Interval = DELAY;
                        t.AutoReset = false;
                        t.Start();
                    }
                }
            }
            else
            {
                // An unknown collector gets a timer and an immediate registration.
                _logger.Debug("Not find target document:" + DOMCollector.Document.url);
                NewTimer(DOMCollector);
            }
        }

        public void OnDocumentUnload(DOMActionCollector DOMCollector)
        {
            System.Timers.Timer t = null;
            if (_registry.TryGetValue(DOMCollector, out t))
            {
                if (t != null)
                {
                    t.Stop();
                    t.Dispose();
                    _registry.Remove(DOMCollector);
                }
            }
        }

        /// <summary>
        /// Enabled is set before Interval, and setting Interval on a running timer restarts its
        /// count. Either way, it fires once, 300 ms after creation, because AutoReset is false.
        /// </summary>
        private void NewTimer(DOMActionCollector DOMCollector)
        {
            System.Timers.Timer t = null;
            t = new System.Timers.Timer();
            t.Elapsed += new ElapsedEventHandler(RegisterDocument);
            t.Enabled = true;
            t.Interval = DELAY;
            t.AutoReset = false;
            _registry.Add(DOMCollector, t);

            // Registers at once, and the timer adds a second registration after the delay.
            _browserActionCollector.RegisterDOMActions((mshtml.IHTMLDocument2)DOMCollector.Document, false);
        }

        /// <summary>
        /// Runs on a timer thread. It finds the collector by comparing timer references. If the
        /// collector was removed by unload, or the browser index is out of range, nothing is
        /// registered.
        /// </summary>
        private void RegisterDocument(object sender, ElapsedEventArgs args)
        {
            System.Timers.Timer t = sender as System.Timers.Timer;
            System.Timers.Timer otherTimer;
            IHTMLDocument2 targetDoc = null;
            foreach (DOMActionCollector DOMKey in _registry.Keys)
            {
                otherTimer = null;
                _registry.TryGetValue(DOMKey,out otherTimer);
                if (otherTimer == t)
                    {
                        targetDoc = DOMKey.Document;
                        break;
                    }
            }
            if (targetDoc != null)
            {
                if (_browserActionCollector.BrowserIndex >= 0 && _browserActionCollector.BrowserIndex < IEManager.UIContainers.Count)
                {
                    ContainerControl control = IEManager.UIContainers[_browserActionCollector.BrowserIndex] as ContainerControl;
                    // Invoke is synchronous, so the timer thread waits until the UI thread has
                    // finished registration.
                    control.Invoke(new MethodInvoker(delegate { _browserActionCollector.RegisterDOMActions(targetDoc, false); }));
                }
            }
        }

        /// <summary>
        /// This is not strictly needed due to the function pointer object being marked for GC after the events are detached from the document
        /// </summary>
        public void ClearDocuments()
        {
            // Stops and disposes every timer before emptying the registry, so no pending timer
            // fires against a collector that is no longer tracked.
            foreach(System.Timers.Timer t in _registry.Values)
            {
                if (t != null)
                {
                    t.Stop();
                    t.Dispose();
                }
            }
            _registry.Clear();
        }
    }
}
