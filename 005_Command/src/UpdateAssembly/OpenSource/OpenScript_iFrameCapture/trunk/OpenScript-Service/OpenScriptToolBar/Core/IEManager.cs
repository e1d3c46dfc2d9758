/*
 * Keeps one process-wide coordinator for the toolbar that tracks the browser mode (idle, record,
 * playback or one of the capture kinds) and switches the recorder, player and capturer to match
 * it. InitializeController must run first. It starts the outbound message queue on its own thread,
 * routes controller messages through StringMessageHandler into OnMessageParsed, and connects the
 * helper service. Assigning Status applies side effects for the new mode, then NotifyStatusChange
 * detaches browsers on idle and re-attaches recorder or player parts for every registered UI
 * container on that container's UI thread. Recorded actions and command or playback results all go
 * back out through the same queue.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.BrowserActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs;
using Oracle.GALDELIX.OpenScript.IEToolBar.DialogManager;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.NotificationBarManager;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using SHDocVw;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Core
{
    public class IEManager
    {

        /// <summary>
        /// Browser mode. IDLE is 0, so an unassigned _status reads as IDLE, and every CAPTURE_IS_
        /// variant is handled like CAPTURE when recorder collectors are attached or detached.
        /// </summary>
        public enum BHOStatus
        {
            IDLE = 0, RECORD, PLAYBACK, CAPTURE, 
            CAPTURE_IS_OBJECTTEST, CAPTURE_IS_TABLE_TEST, CAPTURE_IS_XML_TEST, CAPTURE_IS_OBJECT_DETAILS_VIEW
        }

        #region Constants

        private static ILog _logger = LogManager.GetLogger(typeof(IEManager));
        public const string Openscript_WebDom_ElementId = "Openscript_WebDom_ElementId";
        /// <summary>
        /// UI containers (toolbars and external dialog forms) in registration order. A position in
        /// this list is the windowIndex used by the lookup methods, DetachBrowser and
        /// GlobalJS.ClearPropertiesOnDocument.
        /// </summary>
        private static UIContainerList _UIContainers = new UIContainerList();
        /// <summary>
        /// Shared counter behind getAnOpenscriptWebdomElementId. The ids handed out begin at 11
        /// because the method increments before returning.
        /// </summary>
        private static long _openscriptWebdomElementId = 10;
        public const string MODULE_WEB = "web";
        public const string MODULE_JET = "jet";
        public const string MODULE_ADF = "adf";
        #endregion

        #region Attributes

        private static IEManager _instance;

        private MessageQueue _messageSender;
        private StringMessageHandler _stringMessageHandler;

        private ActionRecorder _recorder;
        private ActionPlayer _player;
        private static bool _connected;
        private DOMPathCap _capturer;

        private static HelperServiceConnector _service;

        /// <summary>
        /// _status and _lastStatus are static, while the recorder, player, capturer and message
        /// queue live on the single instance, so the Status setter reaches them through _instance.
        /// </summary>
        private static BHOStatus _status;
        private static BHOStatus _lastStatus = BHOStatus.IDLE;

        #endregion

        #region Properties

        public static UIContainerList UIContainers
        {
            get { return _UIContainers; }
        }

        public static bool IsConnected
        {
            // Derived from the controller's initialization state rather than from _connected, so
            // it turns true once InitializeController has called controller.Initialize.
            get { return OpenScriptController.Instance.IsInitialized; }
        }

        public static IEManager Instance
        {
            // Created lazily on first access. The private constructor resets _status to IDLE and
            // configures logging and the custom component settings.
            get
            {
                if (_instance == null)
                {
                    _instance = new IEManager();
                }

                return IEManager._instance;
            }
        }

        public ActionRecorder ActionRecorder
        {
            get { return _recorder; }
        }

        public ActionPlayer ActionPlayer
        {
            get { return _player; }
        }

        public DOMPathCap ActionCapturer
        {
            get { return _capturer; }
        }

        public static bool IsRecording
        {
            get { return _status == BHOStatus.RECORD; }
        }

        public static bool IsCapturing
        {
            get { return _status == BHOStatus.CAPTURE; }
        }

        public static bool IsCapturingTableTest
        {
            get { return _status == BHOStatus.CAPTURE_IS_TABLE_TEST; }
        }

        public static bool IsCapturingXmlTest
        {
            get { return _status == BHOStatus.CAPTURE_IS_XML_TEST; }
        }

        public static bool IsCapturingObjectTest
        {
            get { return _status == BHOStatus.CAPTURE_IS_OBJECTTEST; }
        }

        public static bool IsCapturingObjectDetailsView
        {
            get { return _status == BHOStatus.CAPTURE_IS_OBJECT_DETAILS_VIEW; }
        }

        public static bool IsPlaybacking
        {
            get { return _status == BHOStatus.PLAYBACK; }
        }

        public static bool IsIdle
        {
            get { return _status == BHOStatus.IDLE; }
        }

        public static BHOStatus Status
        {
            // Callers must have created Instance before the RECORD and IDLE branches run, because
            // those branches dereference _instance directly. For RECORD, InitializeController must
            // also have run so that _messageSender exists. _lastStatus is overwritten on every
            // assignment, even when value equals the current status. Only a real change runs the
            // branch, stores the value and calls NotifyStatusChange. Example: RECORD to CAPTURE
            // leaves _lastStatus as RECORD, reports Running to the helper service and creates a
            // DOMPathCap if there is none.
            set
            {
                _lastStatus = _status;

                if (_status != value)
                {
                    if (value == BHOStatus.RECORD)
                    {
                        if (_service != null)
                        {
                            _service.SetBrowserStatus(BrowserStatus.Running);
                        }
                        // Entering record stops any active capture and discards messages still
                        // waiting in the outbound queue.
                        if (_instance._capturer != null)
                        {
                            _instance._capturer.Stop();
                        }
                        _instance._messageSender.ClearQueue();
                    }
                    else if (value == BHOStatus.CAPTURE ||
                        value == BHOStatus.CAPTURE_IS_OBJECTTEST ||
                        value == BHOStatus.CAPTURE_IS_TABLE_TEST ||
                        value == BHOStatus.CAPTURE_IS_XML_TEST ||
                        value == BHOStatus.CAPTURE_IS_OBJECT_DETAILS_VIEW)
                    {
                        if (_service != null)
                        {
                            _service.SetBrowserStatus(BrowserStatus.Running);
                        }
                        if (_instance._capturer == null)
                            InitCapturer();
                    }
                    else if (value == BHOStatus.IDLE)
                    {
                        if (_service != null)
                        {
                            _service.SetBrowserStatus(BrowserStatus.Idle);
                        }
                        // Going idle resets the recorder's after-navigate flag and stops the
                        // capturer. Browsers are detached afterwards by NotifyStatusChange.
                        ActionRecorder.IsAfterNavigate = false;
                        UnattachDialog();
                        if (_instance._capturer != null)
                        {
                            _instance._capturer.Stop();
                        }
                    }
                    else if (value == BHOStatus.PLAYBACK)
                    {
                        if (_service != null)
                        {
                            _service.SetBrowserStatus(BrowserStatus.Running);
                        }
                    }

                    _status = value;
                    _instance.NotifyStatusChange();
                }
            }
            get { return _status; }
        }

        private static void UnattachDialog()
        {
        }

        /// <summary>
        /// True only while exactly one container is registered.
        /// </summary>
        public static bool IsFirstToolBar
        {
            get { return _UIContainers.Count == 1; }
        }

        private string _userID = "0";
        public string VUID
        {
            get { return Instance._userID; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Increments and then returns the shared counter. With the initial 10, the first call
        /// returns 11 and the next returns 12.
        /// </summary>
        public static long getAnOpenscriptWebdomElementId()
        {
            return _openscriptWebdomElementId = _openscriptWebdomElementId +1;
        }

        /// <summary>
        /// After configuration, each name in the ignore list of custom components is written to the
        /// debug log.
        /// </summary>
        private IEManager()
        {
            _status = BHOStatus.IDLE;
            Logger.Configure();
            CustomComponentsConfiguratoin.Configure();
            List<string> comps = CustomComponentsConfiguratoin.ComponentsToBeIgnore;
            foreach (string comp in comps)
            {
                _logger.Debug("comp:" + comp);
            }
        }

        ~IEManager()
        {
        }

        /// <summary>
        /// Maps a container index to its native browser pointer. An index outside 0..Count-1, or a
        /// container that is neither ExternalDialogForm nor OpenScriptToolBar, yields IntPtr.Zero.
        /// </summary>
        public static IntPtr GetBrowserPtrByIndex(int windowIndex)
        {
            if (windowIndex >= 0 && windowIndex < UIContainers.Count)
            {
                ContainerControl container = _UIContainers[windowIndex];
                if (container is ExternalDialogForm)
                {
                    return ((ExternalDialogForm) container).UnmanagedBrowserPtr;
                }
                else if (container is OpenScriptToolBar)
                {
                    return ((OpenScriptToolBar) container).ExplorerPtr;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Same lookup as GetBrowserPtrByIndex, but it returns the managed browser object, or null
        /// in the same out-of-range or unknown-type cases.
        /// </summary>
        public static WebBrowserClass GetBrowserByIndex(int windowIndex)
        {
            if (windowIndex >= 0 && windowIndex < UIContainers.Count)
            {
                ContainerControl container = _UIContainers[windowIndex];
                if (container is ExternalDialogForm)
                {
                    return ((ExternalDialogForm) container).UnmanagedBrowser;
                }
                else if (container is OpenScriptToolBar)
                {
                    return ((OpenScriptToolBar) container).Explorer;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks a snapshot array from the newest container to the oldest and asks each browser to
        /// quit only while the status is PLAYBACK; in any other mode it does nothing. The first
        /// exception is logged and ends the loop.
        /// </summary>
        public void Quit()
        {
            try
            {
                ContainerControl[] containers = _UIContainers.ToArray();

                for (int i = containers.Length - 1; i >= 0; i--)
                {
                    if (IsPlaybacking)
                    {
                        if (containers[i] is ExternalDialogForm)
                            ((ExternalDialogForm) containers[i]).WebBrowserQuit();
                        else if (containers[i] is OpenScriptToolBar)
                            ((OpenScriptToolBar) containers[i]).WebBrowserQuit();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Does its setup only while the controller is not yet initialized. The queue thread starts
        /// and the string handler is hooked to the controller's OnMessage before extensions are
        /// initialized and the controller is initialized with the window handle. The helper service
        /// connector is created once and then kept.
        /// </summary>
        public void InitializeController(int hWnd)
        {
            OpenScriptController controller = OpenScriptController.Instance;
            if (!controller.IsInitialized)
            {
                StartMessageSender();
                AttachMessageHandler();

                ExtensionManager.Initialize();

                _logger.Debug("Initializing OpenScriptController ...");

                controller.Initialize(hWnd);

                _logger.Debug("OpenScriptController initialized.");

                if (_service == null)
                {
                    _service = new HelperServiceConnector();
                    _service.Init();
                }
            }
        }

        /// <summary>
        /// Runs on the first container's UI thread, called from NotifyStatusChange. In record or
        /// any capture mode it reuses or creates the recorder, detaches all its browsers and
        /// attaches one collector per container. The loop reads BrowserActionCollectors[i] right
        /// after the i-th attach, so each attach must make that entry available. In playback a new
        /// player replaces any earlier one and gets one browser player per container. In IDLE
        /// nothing happens.
        /// </summary>
        private void AttachBrowsers()
        {
            if (IsRecording || IsCapturing || IsCapturingObjectTest
                || IsCapturingTableTest || IsCapturingXmlTest || IsCapturingObjectDetailsView)
            {
                bool isFirstRecorder = false;
                if (_recorder == null)
                {
                    isFirstRecorder = true;
                    InitRecorder();
                }

                // ForceRegisterDocs is raised only for the attach loop and cleared right after it.
                ActionRecorder.ForceRegisterDocs = true;
                _recorder.DetachAllBrowsers();
                for (int i = 0; i < _UIContainers.Count; i++)
                {
                    _recorder.AttachBrowserCollcetor();

                    //If it's the first Recorder time,capture the current page
                    if (i == 0)
                        _recorder.BrowserActionCollectors[i].RecordCurrentPage(isFirstRecorder);

                    _recorder.BrowserActionCollectors[i].RegisterDOMActions();
                }
                ActionRecorder.ForceRegisterDocs = false;
            }
            else if (IsPlaybacking)
            {
                InitPlayer();
                for (int i = 0; i < _UIContainers.Count; i++)
                {
                    _player.AttachBrowserPlayer();
                }
            }
        }

        /// <summary>
        /// The new recorder hands every collected action to OnActionRecorded.
        /// </summary>
        private void InitRecorder()
        {
            _recorder = new ActionRecorder();
            _recorder.AttachActionHandler(OnActionRecorded);
        }

        private static void InitCapturer()
        {
            Instance._capturer = new DOMPathCap();
        }

        /// <summary>
        /// The new player hands every result to OnResultFired, which queues it for sending.
        /// </summary>
        private void InitPlayer()
        {
            _player = new ActionPlayer();
            _player.AttachResultHandler(OnResultFired);
        }

        /// <summary>
        /// Registers a new container. If the controller is connected and a session is active, the
        /// container gets a collector or a browser player at once instead of waiting for the next
        /// status change. This relies on AttachBrowsers having already created _recorder or _player
        /// for the current mode.
        /// </summary>
        public void AttachToolBar(OpenScriptToolBar toolBar)
        {
            _UIContainers.Add(toolBar);

            if (IsConnected)
            {
                if (IsRecording || IsCapturing || IsCapturingObjectTest
                    || IsCapturingTableTest || IsCapturingXmlTest || IsCapturingObjectDetailsView)
                {
                    _recorder.AttachBrowserCollcetor();
                }
                else if (IsPlaybacking)
                {
                    _player.AttachBrowserPlayer();
                }
            }
        }


        /// <summary>
        /// Detaches from the last index down to 0, then drops both the recorder and the player so
        /// that later attaching starts from fresh objects.
        /// </summary>
        private void DetachBrowsers()
        {
            for(int i = _UIContainers.Count-1; i >=0; i-- )
            {
                DetachBrowser(i);
            }
            if (_recorder != null)
            {
                _recorder = null;
            }
            if (_player != null)
            {
                _player= null;
            }
        }

        /// <summary>
        /// The current status decides which side is detached. IDLE detaches from both the recorder
        /// and the player, recording or capture only from the recorder, and playback only from the
        /// player. Empty collections are skipped, and exceptions are logged at debug level.
        /// </summary>
        private void DetachBrowser(int windowIndex)
        {
            try
            {
                if (IsIdle)
                {
                    if (_recorder != null && _recorder.BrowserActionCollectors.Count > 0)
                        _recorder.DetachBrowser(windowIndex);
                    if (_player != null && _player.BrowserActionPlayerCollection.Count > 0)
                        _player.DetachBrowser(windowIndex);
                }
                else if (IsRecording || IsCapturing || IsCapturingObjectTest
                         || IsCapturingTableTest || IsCapturingXmlTest || IsCapturingObjectDetailsView)
                {
                    if (_recorder != null && _recorder.BrowserActionCollectors.Count > 0)
                        _recorder.DetachBrowser(windowIndex);
                }
                else if (IsPlaybacking)
                    if (_player != null && _player.BrowserActionPlayerCollection.Count > 0)
                        _player.DetachBrowser(windowIndex);
            }
            catch (Exception e)
            {
                _logger.Debug("Exception found when detach browsers: " + e);
            }
        }

        /// <summary>
        /// Sends only DOM and browser actions, and only when connected with the status exactly
        /// RECORD or CAPTURE. Actions arriving in the other capture variants are dropped.
        /// </summary>
        public void OnActionRecorded(ActionBase action)
        {
            if (action is DOMAction || action is BrowserAction)
            {
                if (IsConnected && (_status == BHOStatus.RECORD || _status == BHOStatus.CAPTURE))
                {
                    _messageSender.Enqueue(action);
                }
            }
        }

        public void OnResultFired(ResultBase result)
        {
        	_messageSender.Enqueue(result);
        }

        /// <summary>
        /// During playback, actions and commands go to the player, dialog and notification bar
        /// messages go to their singleton handlers, and other types are ignored. Outside playback
        /// only commands are handled, and each one's result is sent back through the queue.
        /// </summary>
        private void OnMessageParsed(MessageBase message)
        {
            if (message == null)
                return;

            if (Status == BHOStatus.PLAYBACK)
            {
                if (message is ActionBase || message is CommandBase)
                {
                    _player.HandleMessage(message);
                }
                else if(message is HandleDialogMessage)
                {
                    DOMDialogHandler.Instance.HandleMessage(message as HandleDialogMessage);
                }
                else if (message is HandleNotificationBarMessage)  //Notification Bar
                {
                    DOMNotificationBarHandler.Instance.HandleMessage(message as HandleNotificationBarMessage);
                }
            }
            else 
            {
                if (message is CommandBase)
                {
                    ResultBase result = new ResultBase();
                    result.Source = message;

                    CommandBase commandBase = message as CommandBase;

                    try
                    {
                        // An extension gets the command first and may fill result through ref.
                        // Only when it returns false does the command's own Execute supply the
                        // result, replacing the prepared one.
                        if (!ExtensionManager.OnCommand(commandBase, ref result))
                        {
                            result = commandBase.Execute();
                        }
                    }
                    catch (Exception e)
                    {
                        // On failure the prepared result is marked unsuccessful and carries the
                        // exception message, so a reply is still sent.
                        _logger.Error("execute command error: " + e.ToString());
                        result.IsSuccess = false;
                        result.ErrorMessage = e.Message;
                    }

                    // A null result, from Execute or from an extension, is not sent.
                    if (result != null)
                    {
                        OnResultFired(result);
                    }
                }
            }
        }

        public event StatusChangedHandler OnStatusChanged;
        /// <summary>
        /// Called only after the Status setter stores a new value, so DetachBrowser already sees
        /// the new status. Example: PLAYBACK to IDLE detaches every container, newest first, each
        /// through a synchronous Invoke on its own UI thread; AttachBrowsers then runs and finds
        /// nothing to do. RECORD to CAPTURE_IS_TABLE_TEST skips re-attaching, so the existing
        /// collectors keep running. Subscribers are called through a local copy of the event, and
        /// exceptions are logged instead of reaching the setter.
        /// </summary>
        private void NotifyStatusChange()
        {
            try
            {
                if (_status == BHOStatus.IDLE)
                {
                    if (_UIContainers != null && _UIContainers.Count > 0)
                    {
                        for (int i = _UIContainers.Count - 1; i >= 0; i--)
                        {
                            _UIContainers[i].Invoke(new ParametersUIJob7(DetachBrowser), new object[] {i});
                        }
                    }
                }

                bool needRefreshDOMRecord = true;
                if(_lastStatus == BHOStatus.RECORD)
                {
                    if(_status == BHOStatus.CAPTURE || _status == BHOStatus.CAPTURE_IS_OBJECTTEST
                       || _status == BHOStatus.CAPTURE_IS_TABLE_TEST
                       || _status == BHOStatus.CAPTURE_IS_XML_TEST
                       || _status == BHOStatus.CAPTURE_IS_OBJECT_DETAILS_VIEW
                        )
                    {
                    needRefreshDOMRecord = false;
                    }
                }
                if (needRefreshDOMRecord)
                {
                    if (_UIContainers != null && _UIContainers.Count > 0)
                        _UIContainers[0].Invoke(new UIJob(AttachBrowsers));
                }
                StatusChangedHandler handler = OnStatusChanged;
                if (handler != null)
                    handler();
            }
            catch (Exception e)
            {
                _logger.Error("NotifyStatusChange", e);
            }
        }

        /// <summary>
        /// The queue runs on a dedicated thread at the highest priority, and the recorder, player
        /// and command handling feed it through Enqueue.
        /// </summary>
        private void StartMessageSender()
        {
            _messageSender = new MessageQueue();
            new System.Threading.Thread(_messageSender.Run)
            {
                Priority = System.Threading.ThreadPriority.Highest
            }.Start();
        }
        
        /// <summary>
        /// Raw controller messages are parsed by StringMessageHandler, which raises OnMessageParsed
        /// with the typed message.
        /// </summary>
        private void AttachMessageHandler()
        {
            _stringMessageHandler = new StringMessageHandler();
            OpenScriptController.Instance.OnMessage += _stringMessageHandler.OnMessage;
            _stringMessageHandler.OnMessageParsed += OnMessageParsed;
        }

        #endregion
        public static string Module = "";
        public delegate void StatusChangedHandler();

        public delegate void UIJob();

        #region Delegates

        /// <summary>
        /// Delegate shapes for running work on a container's UI thread with Control.Invoke. For
        /// example, ParametersUIJob7 carries DetachBrowser, UIJob carries AttachBrowsers, and
        /// ParametersUIJob carries GlobalJS.ClearPropertiesOnDocument.
        /// </summary>
        public delegate object ParametersUIJob(object[] paras);

        public delegate int ParametersUIJob3(int windowIndex);

        public delegate List<DataObject.TreeNode> ParametersUIJob4(ResultBase result, bool getCustomerAttributes);

        public delegate string ParametersUIJob5(int windowIndex);

        public delegate List<ElementAttributePair> ParametersUIJob6(string identificationName, int windowIndex);

        public delegate void ParametersUIJob7(int windowIndex);

        public delegate List<Dictionary<string, string>> ParametersUIJob8();

        public delegate IHTMLElement ParametersUIJob9(IHTMLDocument2 document2, string tag, string type, int index);

        public delegate DataObject.TreeNode ParametersUIJob10(IHTMLElement element);

        public delegate string ParametersUIJob11(string element);

        public delegate List<Dictionary<string, string>> ParametersUIJob2(int windowIndex);

        #endregion
    }
}
