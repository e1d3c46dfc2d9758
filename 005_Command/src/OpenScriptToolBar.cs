/*
 * Hosts an Internet Explorer toolbar band that shows a status button and a live cursor-position
 * label, and forwards recorded input messages to the window monitor. The constructor refuses
 * non-IE hosts, installs process-wide exception handlers and builds the controls hidden. The Load
 * handler subscribes to IEManager and controller events, registers the toolbar with IEManager,
 * connects to OpenScript only for the first toolbar, and starts a polling timer.
 * ButtonsStatusUpdate turns IEManager's idle, recording, playback or capture state into button
 * text and visibility, marshalled to the UI thread. Disposal undoes the subscriptions, leaves the
 * container list and asks a remaining toolbar to reinstall the event hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using Oracle.GALDELIX.OpenScript.IEToolBar.BandObjectLib;
using Oracle.GALDELIX.OpenScript.IEToolBar;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.Resources;
using Oracle.GALDELIX.OpenScript.IEToolBar.BHOException;
using mshtml;
using System.Reflection;

namespace Oracle.GALDELIX.OpenScript.IEToolBar
{
    [Guid("B56F75D1-0D4A-478a-B39F-E8D42F59DF7B")]
    public class OpenScriptToolBar : BandObject
    {
        public const string ToolBarName = "";
        public const string ToolBarGUID = "{B56F75D1-0D4A-478a-B39F-E8D42F59DF7B}";
        private const int MousePosTimerDelay = 100;
        private const int _minToolbarSize = 100;
        private const int _toolbarHeight = 22;
        private const string _toolBarTitle = "";

        /// <summary>
        /// Built from the same string as the class's Guid attribute, so both values identify this
        /// band.
        /// </summary>
        public static Guid WebDOM_GUID = new Guid(ToolBarGUID);
        private static ILog _logger = LogManager.GetLogger(typeof(OpenScriptToolBar));

        private System.Windows.Forms.ToolStrip _toolStrip1;
        private System.Windows.Forms.ToolStripButton _btnShow;
        private System.Windows.Forms.ToolStripButton _btnStatus;
        private System.Windows.Forms.ToolStripLabel _labelMousePosition;
        private int _lastMouseX;
        private int _lastMouseY;
        private IntPtr _openScriptToolBarHwnd;
        /// <summary>
        /// This is a WinForms timer, so Tick runs on the UI thread and can update the label
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer _mousePosTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Kept false, so the IE host check alone decides whether construction goes on.
        /// </summary>
        private bool _enableLoadByExplorer = false;

        public IntPtr OpenScriptToolBarHwnd
        {
            get { return _openScriptToolBarHwnd; }
        }

        #region Constructor

        public OpenScriptToolBar()
        {
            try
            {
                //Check if it's loaded by Internet Explorer process.
                if (!_enableLoadByExplorer && !OpenScriptToolBar.IsIE())
                {
                    _logger.Debug("Can not be loaded by Windows Explorer, stop.");
                    // The throw lands in the catch below, so for a non-IE host the exception
                    // handlers, the controls and the handle are all skipped and the failure is
                    // only logged.
                    throw new Exception("Not IE, stop.");
                }

                SetExceptionHandler();

                // Makes control access from a wrong thread throw, which is why event-driven
                // updates go through ButtonsStatusUpdateInUIThread.
                Control.CheckForIllegalCrossThreadCalls = true;
                
                InitializeComponent();
                // The status button and the position label start hidden until a status update or
                // the show button reveals them.
                ShowToolbar(false);

                // Reading Handle creates the window handle now, on the thread that constructs the
                // toolbar.
                _openScriptToolBarHwnd = this.Handle;
            }
            catch (Exception ex)
            {
                _logger.Debug("OpenScriptToolBar", ex);
            }
        }

        #endregion

        #region Win Forms Designer Code Region

        /// <summary>
        /// Builds the strip with the show button, the status button and the position label, sized
        /// to the same 100 by 22 pixels that GetBandInfo reports to the host.
        /// </summary>
        private void InitializeComponent()
        {
            _logger.Debug("Enter InitializeComponent");
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(OpenScriptToolBar));
            this._toolStrip1 = new System.Windows.Forms.ToolStrip();
            this._btnShow = new System.Windows.Forms.ToolStripButton();
            this._btnStatus = new System.Windows.Forms.ToolStripButton();
            this._labelMousePosition = new System.Windows.Forms.ToolStripLabel();
            this._toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _toolStrip1
            // 
            this._toolStrip1.AutoSize = false;
            this._toolStrip1.BackColor = System.Drawing.SystemColors.Control;
            this._toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._btnShow,
            this._btnStatus,
            this._labelMousePosition});
            this._toolStrip1.Location = new System.Drawing.Point(0, 0);
            this._toolStrip1.Name = "toolStrip1";
            this._toolStrip1.Size = new System.Drawing.Size(_minToolbarSize, 22);
            this._toolStrip1.TabIndex = 5;
            this._toolStrip1.Text = "OpenScript Toolbar";
            // 
            // btnShow
            // 
            this._btnShow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._btnShow.Name = "btnShow";
            this._btnShow.Size = new System.Drawing.Size(23, 19);
            this._btnShow.Click += new EventHandler(BtnShow_click);
            this.Visible = false;
            // 
            // btnStatus
            //           
            this._btnStatus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
            this._btnStatus.Image = ((System.Drawing.Image)(resources.GetObject("btnConnection.Image")));
            this._btnStatus.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._btnStatus.Name = "btnStatus";
            this._btnStatus.Text = OSToolBarResources.OSToolBar_Idle;
            this._btnStatus.Size = new System.Drawing.Size(23, 19);
            //
            // labelMousePosition
            //
            this._labelMousePosition.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._labelMousePosition.Name = "labelMousePos";
            this._labelMousePosition.Text = OSToolBarResources.OSToolBar_MousePos;
            this._labelMousePosition.Size = new System.Drawing.Size(23, 19);
            // 
            // OpenScriptToolBar
            // 
            this.Controls.Add(this._toolStrip1);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.Name = "OpenScriptToolBar";
            this.Size = new System.Drawing.Size(_minToolbarSize, 22);

            this.Load += new EventHandler(OpenScriptSideBar_Load);
            this.Disposed += new EventHandler(OpenScriptSideBar_Disposed);

            this._toolStrip1.ResumeLayout(false);
            this._toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        private void BtnShow_click(object sender, EventArgs e)
        {
            // Toggles instead of setting a value, so each click flips the visibility of both
            // items.
            ChangeToolbarStatus();
        }

        #endregion

        
        #region Methods

        /// <summary>
        /// Connect to OpenScript related initilization.
        /// </summary>
        private void ConnectToOpenScript()
        {
            _logger.Debug("Enter ConnectToOpenScript");
            // The controller is initialized only while IEManager reports no connection, so an
            // existing connection is left alone.
            if (!IEManager.IsConnected)
                IEManager.Instance.InitializeController(Explorer.HWND);

        }

        private static bool IsIE()
        {
            // Lower-cases the whole process command line and searches it for the IE executable
            // name.
            return System.Environment.CommandLine.ToLower().IndexOf("iexplore.exe") > 0;
        }

        private void SetExceptionHandler()
        {
            try
            {
                // Both handlers are registered for the whole process each time a toolbar is
                // constructed; a failure is logged and construction goes on.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(BHOExceptionHandler.AppDomainUnhandledException);
                Win32API.UnhandledExceptionHandler UnhandledExceptionFilterCallBack = new Win32API.UnhandledExceptionHandler(BHOExceptionHandler.Win32UnhandledException);
                Win32API.SetUnhandledExceptionFilter(UnhandledExceptionFilterCallBack);
            }
            catch (Exception ex)
            {
                _logger.Error("SetExceptionHandler error: " + ex);
            }
        }

        /// <summary>
        /// Subscribe event, show/hide OpenScript toolbar, connect to OpenScript.
        /// </summary>
        private void OpenScriptSideBar_Load(System.Object sender, EventArgs e)
        {
            try
            {
                _logger.Debug("Enter OpenScriptSideBar_load");
                // Both subscriptions are undone in OpenScriptSideBar_Disposed, where new delegates
                // built from the same target and method compare equal to these and so remove them.
                IEManager.Instance.OnStatusChanged += new IEManager.StatusChangedHandler(this.ButtonsStatusUpdateInUIThread);
                IEManager.Instance.OnStatusChanged +=new IEManager.StatusChangedHandler(FocusUtil.TerminateForceForeGroundWindow);
                OpenScriptController.Instance.onOSConnected += new OpenScriptController.OnOpenScriptConnected(this.onOpenScriptConnected);
                // Registers this toolbar with IEManager; IsFirstToolBar below then decides whether
                // this toolbar also sets up logging and the connection.
                IEManager.Instance.AttachToolBar(this);

                if (IEManager.IsFirstToolBar)
                {
                    LogInfoSettings.Init();
                    ConnectToOpenScript();
                }
                // Sets the initial button state from IEManager's current status before any change
                // event arrives.
                ButtonsStatusUpdate();
                _mousePosTimer.Enabled = true;
                _mousePosTimer.Interval = 100;
                // Each 100 ms tick polls the cursor, and the label changes only when the position
                // has moved.
                _mousePosTimer.Tick += new System.EventHandler(this.ShowMousePosition);
                _mousePosTimer.Start();
            }
            catch (Exception ex)
            {
                _logger.Error("OpenScriptSideBar_Load", ex);
            }
        }

        private void OpenScriptSideBar_Disposed(System.Object sender, EventArgs e)
        {
            _logger.Debug("Enter OpenScriptSideBar_Disposed");
            OpenScriptController.Instance.onOSConnected -= new OpenScriptController.OnOpenScriptConnected(this.onOpenScriptConnected);
            IEManager.Instance.OnStatusChanged -= new IEManager.StatusChangedHandler(this.ButtonsStatusUpdateInUIThread);
            IEManager.Instance.OnStatusChanged -= new IEManager.StatusChangedHandler(FocusUtil.TerminateForceForeGroundWindow);
            FocusUtil.TerminateForceForeGroundWindow(true);
            // Removed before the check below, so UIContainers[0] is a toolbar that remains; with
            // none left, the index throws and the catch only logs it.
            IEManager.UIContainers.Remove(this);
            try
            {
                // The hook is reinstalled on the remaining toolbar's thread, through BeginInvoke
                // when this call runs on a different thread.
                if (IEManager.UIContainers[0].InvokeRequired)
                    IEManager.UIContainers[0].BeginInvoke((MethodInvoker)ReinstallEventHook);
                else
                    ReinstallEventHook();
            }
            catch(Exception ex)
            {
                _logger.Debug("Re install eventhook", ex);
            }
            // Stops polling so ShowMousePosition no longer fires against a disposed label.
            _mousePosTimer.Stop();
            _mousePosTimer.Enabled = false;
        }

        private void ReinstallEventHook()
        {
            try
            {
                WindowsMonitor monitor = WindowsMonitor.GetInstance();
                monitor.InstallEventHook();
            }
            catch (Exception ex)
            {
                _logger.Debug("Re install eventhook", ex);
            }
        }

        private void onOpenScriptConnected()
        {
            ButtonsStatusUpdateInUIThread();
        }

        /// <summary>
        /// Entry point for IEManager and controller events, which may fire off the UI thread;
        /// Invoke blocks until the update has run.
        /// </summary>
        public void ButtonsStatusUpdateInUIThread()
        {
            if (this.InvokeRequired)
                this.Invoke((MethodInvoker)this.ButtonsStatusUpdate);
            else
                ButtonsStatusUpdate();
        }

        private void ButtonsStatusUpdate()
        {
            _logger.Debug("Enter ButtonStatusUpdate.");
            try
            {
                // Every toolbar except the first one registered has its controls disabled here,
                // but the state branches below can enable them again for recording, playback or
                // capture.
                if (IEManager.UIContainers.IndexOf(this) > 0)  // more than 1 toolbar.
                {
                    _btnStatus.Enabled = false;
                    _labelMousePosition.Enabled = false;
                }

                // States are tested in this order and only the first match applies; if none
                // matches, the text and flags set earlier stay as they are.
                if (IEManager.IsIdle)
                {
                    _btnStatus.Text = OSToolBarResources.OSToolBar_Idle;
                    _btnStatus.Enabled = false;
                    _labelMousePosition.Enabled = false;
                    // While idle, the items are shown only once the controller is connected, and
                    // they stay disabled.
                    if (OpenScriptController.Instance.IsConnected)
                    {
                        _btnStatus.Visible = true;
                        _labelMousePosition.Visible = true;
                    }
                }
                else if (IEManager.IsRecording)
                {
                    _btnStatus.Text = OSToolBarResources.OSToolBar_Record;
                    _btnStatus.Visible = true;
                    _btnStatus.Enabled = true;
                    _labelMousePosition.Visible = true;
                    _labelMousePosition.Enabled = true;
                }
                else if (IEManager.IsPlaybacking)
                {
                    _btnStatus.Text = OSToolBarResources.OSToolBar_Playback;
                    _btnStatus.Visible = true;
                    _btnStatus.Enabled = true;
                    // Playback hides and disables the position label, which also stops
                    // ShowMousePosition from updating it.
                    _labelMousePosition.Visible = false;
                    _labelMousePosition.Enabled = false;
                }
                else if (IEManager.IsCapturing
                    || IEManager.IsCapturingObjectTest
                    || IEManager.IsCapturingTableTest
                    || IEManager.IsCapturingXmlTest
                    || IEManager.IsCapturingObjectDetailsView)
                {
                    _btnStatus.Text = OSToolBarResources.OSToolBar_Capture;
                    _btnStatus.Visible = true;
                    _btnStatus.Enabled = true;
                    _labelMousePosition.Visible = true;
                    _labelMousePosition.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("ButtonsStatusUpdate", ex);
            }
        }

    
        private void ChangeToolbarStatus()
        {
            if (_btnStatus != null)
            {
                _btnStatus.Visible = !_btnStatus.Visible;
                _labelMousePosition.Visible = !_labelMousePosition.Visible;
            }
        }

        private void ShowToolbar(bool show)
        {
            // Guards against controls that were never created because construction stopped early.
            if (_btnStatus != null)
            {
                _btnStatus.Visible = show;
                _labelMousePosition.Visible = show;
            }
        }

        private void ShowMousePosition(object sender, EventArgs e)
        {
            // Polling is skipped while the label is disabled or hidden, so its text stays frozen
            // in those states.
            if (_labelMousePosition != null && _labelMousePosition.Enabled && _labelMousePosition.Visible)
            {
                int x = Cursor.Position.X;
                int y = Cursor.Position.Y;
                // Example: the cursor was at 120,45 on the previous tick and is now at 121,45, so
                // the text becomes the position prefix followed by " 121,45".
                if (_lastMouseX != x || _lastMouseY != y)
                {
                    _lastMouseX = x;
                    _lastMouseY = y;
                    _labelMousePosition.Text = OSToolBarResources.OSToolBar_MousePos + " " + x + "," + y;
                }
            }

        }

        #endregion

        public void WebBrowserQuit()
        {
            // Quit is called only when a browser object is attached.
            if (Explorer != null)
                Explorer.Quit();
        }

        #region BandObject Implementation

        /// <summary>
        /// Fills only the DESKBANDINFO fields whose DBIM bits the host set in dwMask; the minimum
        /// and actual sizes both use the 100 by 22 toolbar size.
        /// </summary>
        public override void GetBandInfo(UInt32 dwBandID, UInt32 dwViewMode, ref DESKBANDINFO dbi)
        {
            if ((dbi.dwMask & DBIM.MINSIZE) != 0)
            {
                dbi.ptMinSize.X = _minToolbarSize;
                dbi.ptMinSize.Y = _toolbarHeight;
            }

            if ((dbi.dwMask & DBIM.MAXSIZE) != 0)
            {
                dbi.ptMaxSize.X = 0;
                dbi.ptMaxSize.Y = -1;
            }

            if ((dbi.dwMask & DBIM.INTEGRAL) != 0)
            {
                dbi.ptIntegral.X = 0;
                dbi.ptIntegral.Y = 0;
            }

            if ((dbi.dwMask & DBIM.ACTUAL) != 0)
            {
                dbi.ptActual.X = _minToolbarSize;
                dbi.ptActual.Y = _toolbarHeight;
            }

            if ((dbi.dwMask & DBIM.TITLE) != 0)
            {
                dbi.wszTitle = _toolBarTitle;
            }

            if ((dbi.dwMask & DBIM.BKCOLOR) != 0)
            {
                //Use the default background color by removing this flag.
                DBIM valDel = DBIM.BKCOLOR;
                dbi.dwMask &= ~valDel;
            }

            if ((dbi.dwMask & DBIM.MODEFLAGS) != 0)
            {
                dbi.dwModeFlags = DBIM.ACTUAL;
            }
        }
        #endregion

        protected override void WndProc(ref Message m)
        {
            // Base handling runs first for every message; the routing below applies only while
            // IEManager is recording.
            base.WndProc(ref m);

            if (IEManager.IsRecording)
            {
                // WParam and LParam are passed unchanged as the first two arguments of the monitor
                // handlers.
                int param = m.WParam.ToInt32();
                int mousePosition = m.LParam.ToInt32();

                WindowsMonitor monitor = WindowsMonitor.GetInstance();

                //put it into right/leftClicked step if capture recording is on
                switch (m.Msg)
                {
                    // Each listed message number maps to one monitor handler, and the third
                    // argument, 0 or 1, tells apart the two numbers that share a handler.
                    case 1106:
                        monitor.OnMouseDownHandler(param, mousePosition, 0);
                        break;
                    case 1104:
                        monitor.OnMouseDownHandler(param, mousePosition, 1);
                        break;
                    case 1110:
                        monitor.OnMouseUpHandler(param, mousePosition, 0);
                        break;
                    case 1111:
                        monitor.OnMouseUpHandler(param, mousePosition, 1);
                        break;
                    case 1107:
                        monitor.OnMouseClickHandler(param, mousePosition, 0);
                        break;
                    case 1105:
                        monitor.OnMouseClickHandler(param, mousePosition, 1);
                        break;
                    case 1108:
                        monitor.OnMouseDblClickHandler(param, mousePosition, 0);
                        break;
                    case 1109:
                        monitor.OnMouseDblClickHandler(param, mousePosition, 1);
                        break;
                    // The key messages pass only WParam; the LParam value read above goes unused
                    // for them.
                    case 1120:
                        monitor.OnKeyDownHandler(param);
                        break;
                    case 1121:
                        monitor.OnKeyUpHandler(param);
                        break;
                }
            }
        }
    }
}
