using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Record
{
    /// <summary>
    /// Keeps one BrowserActionCollector per window, the top window first and then attached dialogs.
    /// It forwards every collected action to OnActionRecorded.
    /// </summary>
    public class ActionRecorder
    {

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ActionRecorder));
        /// <summary>
        /// Static settings, shared by all recorder instances.
        /// </summary>
        private static RecorderModeType _recorderMode = RecorderModeType.UserAction;

        public static RecorderModeType RecorderMode
        {
            get { return ActionRecorder._recorderMode; }
            set { ActionRecorder._recorderMode = value; }
        }

        private static bool _forceRegisterDocs = false; //By default, do not register docs
        
        public static bool ForceRegisterDocs
        {
            get { return ActionRecorder._forceRegisterDocs; }
            set { ActionRecorder._forceRegisterDocs = value; }
        }


        /// <summary>
        /// BrowserActionRecorders for top window and its attached dialgos
        /// </summary>
        private List<BrowserActionCollector> _browserActionCollectors = new List<BrowserActionCollector>();

        //Event handler
        public delegate void ActionHandler(ActionBase e);
        public event ActionHandler OnActionRecorded;

        /// <summary>
        /// ActionRecorder
        /// </summary>
        public ActionRecorder()
        {
        }


        public void AttachActionHandler(ActionHandler handler)
        {
            // Only the first handler is kept; later calls are ignored while one is attached.
            if (OnActionRecorded == null)
            {
                OnActionRecorded += handler;
            }
        }

        /// <summary>
        /// Create BrowserActionRecorder of most top window
        /// </summary>
        public void AttachBrowserCollcetor()
        {
            BrowserActionCollector browserCollector = new BrowserActionCollector();
            browserCollector.OnActionCollected += OnActionCollected;
            _browserActionCollectors.Add(browserCollector);
            browserCollector.RegisterBrowserEvents();
        }


        /// <summary>
        /// Create BrowserActionRecorder of External Dialog
        /// </summary>
        public void AttachDialog(ExternalDialogForm dialog)
        {
            IEManager.UIContainers.Add(dialog);
            // The dialog container and its collector are both appended. Window indexes stay
            // aligned only if the two lists were in step before.
            AttachBrowserCollcetor();
        }

        /// <summary>
        /// Dettach the BrowserActionRecorder from ActionRecorder
        /// </summary>
        public void DetachBrowser(int windowIndex)
        {
            // Removing a collector moves every later collector down one index.
            if (windowIndex >= 0 && windowIndex < _browserActionCollectors.Count)
            {
                BrowserActionCollector browserCollector = _browserActionCollectors[windowIndex];
                if (browserCollector != null)
                {
                    browserCollector.UnregisterBrowserEvents();
                    // Unsubscribing stops the detached collector from forwarding actions.
                    browserCollector.OnActionCollected -= OnActionCollected;
                    _browserActionCollectors.Remove(browserCollector);
                }
            }
            else
            {
                _logger.Debug("ActionRecorder windowIndex overflow when detach browser " + windowIndex);
            }
        }

        public void DetachAllBrowsers()
        {
            if (_browserActionCollectors != null && _browserActionCollectors.Count > 0)
            {
                // Null entries are skipped, and the whole list is cleared in one step afterwards.
                for (int i = 0; i < _browserActionCollectors.Count; i++)
                {
                    BrowserActionCollector browserCollector = _browserActionCollectors[i];
                    if (browserCollector != null)
                    {
                        browserCollector.UnregisterBrowserEvents();
                    }
                }
                _browserActionCollectors.Clear();
            }
        }

        /// <summary>
        /// Fire recorded action
        /// </summary>
        /// <param name="action"></param>
        public void OnActionCollected(ActionBase action)
        {
            // Requires AttachActionHandler to have been called first; with no handler, invoking
            // the event throws NullReferenceException.
            OnActionRecorded(action);
        }

        public List<BrowserActionCollector> BrowserActionCollectors
		{
            get { return _browserActionCollectors; }
            set { _browserActionCollectors = value; }
		}

        /// <summary>
        /// use to filter events fired before content documents' body load, if we need to record source element for actions ,  do not need to filter events. If recording focus only, action recorder also do not need to filter events
        /// </summary>
        private static bool _isAfterNavigate = false;

        public static bool IsAfterNavigate
        {
            get { return _isAfterNavigate; }
            set { _isAfterNavigate = value; }
        }
    }
}
