/*
 * Finds top-level dialog windows of relevant processes, reads their visible child controls, and
 * classifies each dialog as alert, confirm, prompt, login or unknown by checking its controls
 * against a lazily built static rule list. The static finders enumerate windows through Win32
 * callbacks. Each callback fills a List<IntPtr> that is handed over as an IntPtr wrapped in a
 * GCHandle. The finders then filter by class, text or type and retry up to three times with
 * one-second sleeps. Each match becomes a WindowsDialog whose constructor records the caption,
 * class, label and controls and then computes its type. Instance methods act on that captured
 * control list by control type and index: clicking buttons, setting text, checking boxes and
 * selecting combo box entries.
 */
using System.Runtime.InteropServices;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
	/// <summary>
	/// Snapshot of one dialog window taken at construction time; controls added or removed later
	/// are not reflected in ControlList or Type.
	/// </summary>
	public class WindowsDialog
	{

           /// <summary>
           /// Standard Win32 class name of dialog boxes; the finders compare against it
           /// case-insensitively.
           /// </summary>
           public const String DIALOG_CLASS = "#32770";
           /// <summary>
           /// Top-level windows of this class are removed from the results of GetSubWindows(int)
           /// even when their process is relevant.
           /// </summary>
           public const String IEFrame = "IEFrame";
           /// <summary>
           /// Used as an attempt count, not a duration: the finders make three passes one second
           /// apart, and ClickButton allows four half-second waits and up to four clicks.
           /// </summary>
           private const int MAX_TIMEOUT = 3;
           
	    /// <summary>
	    /// Returns the live list, so changes made by callers also change what GetControlsByType and
	    /// the Handle methods see.
	    /// </summary>
	    public List<WindowsControl> ControlList
	    {
	        get { return _controlList; }
	        
	    }

        /// <summary>
        /// Zero when the scan found no root window; GetDialogsByClass relies on this to discard
        /// such dialogs.
        /// </summary>
        public IntPtr Handle
        {
            get { return _handle; }
        }

        public String Caption
        {
            get { return _caption; }
        }

        public String WinClass
        {
            get { return _winClass; }
        }

        /// <summary>
        /// The setter lets a caller override the type computed by GetDialogType during
        /// construction.
        /// </summary>
        public DialogType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private String _winClass = "";
        private IntPtr _handle = IntPtr.Zero;
        private String _caption = "";
        /// <summary>
        /// Caption of the first Label control found, or the window caption when there is none; read
        /// through GetLabel.
        /// </summary>
        private String _label = "";
        private DialogType _type = DialogType.Unknown;
        private List<WindowsControl> _controlList = new List<WindowsControl>();

        /// <summary>
        /// The handle passed in need not be the dialog itself, because ScanWindow replaces it with
        /// whatever Win32API.GetRoot returns.
        /// </summary>
        public WindowsDialog(IntPtr handle)
        {
            ScanWindow(handle);
        }

        private void ScanWindow(IntPtr handle)
        {
            
            
            // A zero result skips the whole scan and leaves every field at its default, including
            // Type Unknown.
            IntPtr root = Win32API.GetRoot(handle);
            
            if (root != IntPtr.Zero)
            {
                _handle = root;
                _caption = Win32API.GetWindowText(root);
                _winClass = Win32API.GetWindowClass(root);

                bool isLabelFound = false;

                // Scan its child window to get its controls.
                int index = 0;
                // EnumChildWindows visits all descendants, and EnumChildren keeps only visible
                // ones, so nested controls are included and hidden ones are not.
                List<IntPtr> children = GetChildren(_handle);

                foreach (IntPtr h in children)
                {

                    // The index is the control's position among all visible children, not among
                    // controls of its own type; GetControlIndex computes the per-type position.
                    WindowsControl control = new WindowsControl(this, h, index);
                    index++;
                    _controlList.Add(control);

                    // Only the first Label in enumeration order becomes the label; later labels
                    // are ignored.
                    if (!isLabelFound && control.Type == ControlType.Label)
                    {
                        isLabelFound = true;
                        _label = control.Caption;
                    }

                }
                
                // Falls back to the window caption when no label was found or the first label had
                // empty text.
                if (String.IsNullOrEmpty(_label))
                {
                    _label = _caption;
                }

                // Must run after the control list is filled, because rule matching inspects that
                // list.
                _type = GetDialogType();
            }

        }
        
        /// <summary>
        /// Shared by all instances and built once; the order of the entries matters because
        /// GetDialogType returns the first rule that matches.
        /// </summary>
        private static List<DialogTypeRule> _ruleList;
        
        /// <summary>
        /// Guards both the lazy creation of _ruleList and the iteration over it, so two threads
        /// constructing dialogs cannot build it twice.
        /// </summary>
        private static object _ruleListLocker = new object();

        /// <summary>
        /// Creates the rules only when _ruleList is null; callers must hold _ruleListLocker, as
        /// GetDialogType does.
        /// </summary>
        private static void GeneraDialogTypeRule()
        {

            if (_ruleList == null)
            {
            	
                _ruleList = new List<DialogTypeRule>();

                // Alert expects one button and one label, with no text box, combo box or check
                // box.
                DialogTypeRule alert = new DialogTypeRule(DialogType.Alert);
                alert.AddControlInfo(ControlType.Button, 1);
                alert.AddControlInfo(ControlType.Textbox, 0);
                alert.AddControlInfo(ControlType.Label, 1);
                alert.AddControlInfo(ControlType.ComboBox, 0);
                alert.AddControlInfo(ControlType.CheckBox, 0);

                _ruleList.Add(alert);



                // Confirm differs from alert only in expecting two buttons.
                DialogTypeRule confirm = new DialogTypeRule(DialogType.Confirm);
                confirm.AddControlInfo(ControlType.Button, 2);
                confirm.AddControlInfo(ControlType.Textbox, 0);
                confirm.AddControlInfo(ControlType.Label, 1);
                confirm.AddControlInfo(ControlType.ComboBox, 0);
                confirm.AddControlInfo(ControlType.CheckBox, 0);

                _ruleList.Add(confirm);



                // Prompt expects two buttons, one text box and two labels.
                DialogTypeRule prompt = new DialogTypeRule(DialogType.Prompt);
                prompt.AddControlInfo(ControlType.Button, 2);
                prompt.AddControlInfo(ControlType.Textbox, 1);
                prompt.AddControlInfo(ControlType.Label, 2);
                prompt.AddControlInfo(ControlType.ComboBox, 0);
                prompt.AddControlInfo(ControlType.CheckBox, 0);

                _ruleList.Add(prompt);




                // Login constrains only text boxes and password fields; as the last rule, it is
                // tested only after alert, confirm and prompt fail.
                DialogTypeRule login = new DialogTypeRule(DialogType.Login);
                login.AddControlInfo(ControlType.Textbox, 1);
                login.AddControlInfo(ControlType.Password, 1);

                _ruleList.Add(login);
                
            }
            
            
        }

        /// <summary>
        /// Returns the RuleType of the first matching rule in list order; an empty control list, no
        /// match or any exception gives Unknown.
        /// </summary>
        DialogType GetDialogType()
        {
            try
            {
                
                lock(_ruleListLocker){

                    GeneraDialogTypeRule();
                    
                    if (_controlList != null && _controlList.Count > 0 && _ruleList != null && _ruleList.Count > 0)
                    {
                        
                        foreach (DialogTypeRule rule in _ruleList)
                        {
                            
                            if (rule.IsMatch(this))
                            {
                                return rule.RuleType;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from rule building or matching are logged and not rethrown, so
                // construction still completes.
                _logger.Error("Getting Dialog Type", ex);
            }


            return DialogType.Unknown;

        }
        
        /// <summary>
        /// Shared static logger used by the instance and static methods.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(WindowsDialog));
               
 	    /// <summary>
        /// Callback function to enumerate all the windows.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        private static bool EnumWindows(IntPtr hwnd, IntPtr lParam)
        {

            if (hwnd != IntPtr.Zero)
            {
                // Converts the IntPtr back to the GCHandle allocated by GetSubWindows; its Target
                // is the List<IntPtr> being filled.
                GCHandle newHwnd = (System.Runtime.InteropServices.GCHandle)lParam;
                List<IntPtr> _lstHandles = newHwnd.Target as List<IntPtr>;

                if (Win32API.IsWindow(hwnd))
                {
                    if(Win32API.IsWindowVisible(hwnd)){
                        
                        _lstHandles.Add((IntPtr)hwnd);
                    }
                }
            }

            // Returning true keeps EnumWindows going, so every top-level window is visited.
            return true;
        }
        
        /// <summary>
        /// Callback function to enumerate the children of the specified window.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        private static bool EnumChildren(IntPtr hwnd, IntPtr lParam)
        {

            if (hwnd != IntPtr.Zero)
            {
                GCHandle newHwnd = (System.Runtime.InteropServices.GCHandle)lParam;
                List<IntPtr> _lstHandles = newHwnd.Target as List<IntPtr>;
                
                if (Win32API.IsWindowVisible((IntPtr)hwnd))
                {
                	_lstHandles.Add(hwnd);
                }
            }

            return true;
        }
        
        /// <summary>
        /// Callback function to enumerate the windows of the specified thread.
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        private static bool EnumThreadCallback(IntPtr hWnd, IntPtr lParam)
        {

            if (hWnd != IntPtr.Zero)
            {
                GCHandle newHwnd = (System.Runtime.InteropServices.GCHandle)lParam;
                List<IntPtr> _lstHandles = newHwnd.Target as List<IntPtr>;

                if (Win32API.IsWindowVisible(hWnd))
                {
                    _lstHandles.Add(hWnd);
                }
            }

            return true;
        }

        /// <summary>
        /// Get the dialog's location.
        /// </summary>
        /// <returns></returns>
        public Rectangle GetLocation()
        {
            if (_handle != IntPtr.Zero)
            {
                Win32API.Rect rect = new Win32API.Rect();

                Win32API.GetWindowRect(_handle, ref rect);

                return new Rectangle(rect.left, rect.top, rect.Width, rect.Height);
            }

            return new Rectangle();
        }

        /// <summary>
        /// Get the dialog is show or hide.
        /// </summary>
        /// <returns></returns>
        public bool IsExist()
        {
            if (_handle != IntPtr.Zero)
            {
                try
                {
                    return Win32API.IsWindowVisible(_handle);
                }
                catch
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Get the dialog's label.
        /// </summary>
        /// <returns></returns>
        public String GetLabel()
        {
            return (_label == null) ? "" : _label.Trim();
        }

        /// <summary>
        /// Uses the current process ID, which only turns on the filtering in the overload below.
        /// </summary>
        public static List<IntPtr> GetSubWindows()
        {
        	// Gets all of the  windows for the process.
        	int pid =  (Process.GetCurrentProcess().Id);
        	return GetSubWindows(pid);
        }
        
        /// <summary>
        /// Lists visible top-level windows. A nonzero pid turns on filtering; relevance is then
        /// judged by ToolBarUtil.IsRelaventProcess on each window's own process ID, not by
        /// comparing it with pid.
        /// </summary>
        public static List<IntPtr> GetSubWindows(int pid)
        {
                    	
        	 _logger.Debug("GetSubWindows1" );
        	 
            List<IntPtr> retVal = new List<IntPtr>();
            
            // The GCHandle lets the managed list travel through the native callback as an IntPtr;
            // it is freed right after EnumWindows returns, since the callbacks run during that
            // call.
            GCHandle callbackParam = GCHandle.Alloc(retVal, GCHandleType.Normal);

            // The delegate is kept in a local for the duration of the native call that invokes it.
            Win32API.EnumWindowsCallback callback = new Win32API.EnumWindowsCallback(EnumWindows);
            
            _logger.Debug("GetSubWindows2" );
            Win32API.EnumWindows(callback, (IntPtr)callbackParam);
            callbackParam.Free();
            _logger.Debug("GetSubWindows3" ); 
            
            // Removes the windows of unrelated processes and the Internet Explorer main windows.
           if (pid != 0 && retVal.Count > 0)  {
           	   		
      	       _logger.Debug("GetSubWindows3.0: " + retVal.Count );
	           for (int x = 0 ; x < retVal.Count; x++ ) {
	           	
	               _logger.DebugFormat("GetSubWindows3.1: i={0} count={1}", x, retVal.Count);
	            
	               IntPtr handle = retVal[x];
	               
	               String className = Win32API.GetWindowClass(handle);
	               bool isRelaventId = false;
	                
	               int windowPid = Win32API.GetWindowProcessId(handle);
	               isRelaventId = ToolBarUtil.IsRelaventProcess( windowPid );
	               
	               _logger.DebugFormat("GetSubWindows3.2: isRelaventId={0} windowPid={1} className={2} handle={3}", isRelaventId, windowPid, className, handle );
	               
	               // Removing shifts later items left, so x is decremented to re-examine the same
	               // slot. For example, with [A,B,C], removing A at x=0 sets x to -1, and the
	               // loop's x++ then checks B at index 0.
	               if(!isRelaventId || string.Compare(className,IEFrame, true) == 0){
	                  retVal.Remove(handle);
	                  x--;
	                  _logger.DebugFormat("GetSubWindows3.2: Removed remains  i:{0} count:{1}",x, retVal.Count);
	               }
	               
             }
	           
	       } 
	           
	       _logger.Debug("GetSubWindows4" );
	       
           return retVal;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="threadID"></param>
        /// <returns></returns>
        public static List<IntPtr> GetThreadWindows(int threadID)
        {
            List<IntPtr> lstHandles = new List<IntPtr>();

            GCHandle newHwnd = GCHandle.Alloc(lstHandles, GCHandleType.Normal);

            Win32API.EnumThreadDelegate threadCallback = new Win32API.EnumThreadDelegate(EnumThreadCallback);

            Win32API.EnumThreadWindows(threadID, threadCallback, (IntPtr)newHwnd);
            newHwnd.Free();
        
            return lstHandles;
        }
        
        /// <summary>
        /// Returns all visible descendants of handle in enumeration order; ScanWindow builds its
        /// control list from this.
        /// </summary>
        public static List<IntPtr> GetChildren(IntPtr handle)
        {
            List<IntPtr> children = new List<IntPtr>();

            GCHandle newHwnd = GCHandle.Alloc(children, GCHandleType.Normal);

            Win32API.EnumWindowsCallback callback = new Win32API.EnumWindowsCallback(EnumChildren);

            Win32API.EnumChildWindows(handle, callback, (IntPtr)newHwnd);
            newHwnd.Free();

            return children;
        }
        
        /// <summary>
        /// Polls the foreground window up to three times, one second apart, and returns null if it
        /// is never of dialog class, which takes about three seconds.
        /// </summary>
        public static WindowsDialog GetActiveDialog()
        {
            int retryCount = 0;
            
            while (retryCount < MAX_TIMEOUT)
            {
            
                IntPtr activeHandle = Win32API.GetForegroundWindow();
                
                // If the active window is a dialog, return it.
                String className = Win32API.GetWindowClass(activeHandle);
                // Once the foreground window is a dialog, the process's own dialog-class windows
                // are checked so that one of them is returned in its place.
                if (String.Compare(DIALOG_CLASS, className, true ) == 0)
                {

                    // All three passes run. A pass with no windows sleeps one second, and each
                    // pass that has windows overwrites activeHandle with the first dialog-class
                    // window listed. If none is of dialog class, the foreground handle is kept.
                    for (int i = 0; i < MAX_TIMEOUT; i++)
                    {

                        List<IntPtr> subWindows = GetSubWindows();

                        if (subWindows == null || subWindows.Count == 0)
                        {
                            Thread.Sleep(1000);
                        }
                        else
                        {

                            foreach (IntPtr handle in subWindows)
                            {

                                String subClassName = Win32API.GetWindowClass(handle);
                                if (String.Compare(DIALOG_CLASS, subClassName, true) == 0)
                                {
                                    activeHandle = handle;
                                    break;
                                }
                            }
                            
                            
                        }
                    }

                    return new WindowsDialog(activeHandle);
                }
                    
                retryCount++;
                
                Thread.Sleep(1000);
                
            }
            
            return null;
        }
        
        /// <summary>
        /// Get all visible dialogs.
        /// </summary>
        /// <returns></returns>
        public static List<WindowsDialog> GetVisibleDialogs()
        {
            _logger.Debug("GetVisibleDialogs1" );
            List<WindowsDialog> dialogList = GetDialogs();
            _logger.Debug("GetVisibleDialogs2" );
            List<WindowsDialog> visibleDialogList = new List<WindowsDialog>();
            
            if(dialogList != null && dialogList.Count >0){
            _logger.Debug("GetVisibleDialogs3" ); 
            
                foreach (WindowsDialog dialog in dialogList)
                {

                    if (Win32API.IsWindowVisible(dialog.Handle))
                    {

                        Rectangle rect = new Rectangle();
                        // The rectangle is filled by the Win32API.GetWindowRect overload that
                        // takes a Rectangle.
                        Win32API.GetWindowRect((int)dialog.Handle, ref rect);

                        // A dialog is kept if either dimension is positive; both must be zero for
                        // it to be dropped.
                        if (rect.Width > 0 || rect.Height > 0)
                        {
                            visibleDialogList.Add(dialog);
                        }
                    }
                }
                _logger.Debug("GetVisibleDialogs4" );
            }
            
            _logger.Debug("GetVisibleDialogs5" );
            return visibleDialogList;
        }

        /// <summary>
        /// A null class means no class filter, so every visible relevant top-level window is
        /// wrapped, not only dialog boxes.
        /// </summary>
        public static List<WindowsDialog> GetDialogs()
        {
            return GetDialogsByClass(null);
        }

 	    /// <summary>
        /// 
        /// </summary>
        /// <param name="winClass"></param>
        /// <returns></returns>
        public static List<WindowsDialog> GetDialogsByClass(String winClass)
        {
        	     
        	 try{
        	 	
        	 	
	             List<WindowsDialog> retVal = new List<WindowsDialog>();
	            
	             // Try for max times.
	             for (int i = 0; i < MAX_TIMEOUT; i++)
	             {
	             	
	             	_logger.Debug("GetDialogsByClass1" );
	                 List<IntPtr> subWindowHandles = GetSubWindows();
	                 _logger.Debug("GetDialogsByClass2" );
	                 _logger.Debug("GetDialogsByClass3 handles:" + subWindowHandles.Count );
	                 
	                 foreach (IntPtr handle in subWindowHandles)
	                 {
	                	 _logger.Debug("GetDialogsByClass4 handle:" + handle );
	                     String className = Win32API.GetWindowClass(handle);
	                     _logger.Debug("GetDialogsByClass5 windowClass:" + className );
	                     
	                     // Matches on an empty filter or a case-insensitive class name match.
	                     if (string.IsNullOrEmpty(winClass) ||  String.Compare(winClass, className, true) == 0 )
	                     {
	                     	
	                     	
	                         _logger.Debug("GetDialogsByClass6 handle:" + handle );
	                         WindowsDialog wdialog = new WindowsDialog(handle);
	                         _logger.Debug("GetDialogsByClass7 handle:" + handle );
	                         // Drops wrappers whose scan found no root window.
	                         if (wdialog.Handle != IntPtr.Zero)
	                         {
	                             retVal.Add(wdialog);
	                         }
	                         
	                     }
	                    
	                 }
	                 
	                 if (retVal.Count > 0)
	                 {
	                     return retVal;
	                 }
	                 
	                 
	                Thread.Sleep(1000);
	             }
	             
	         }catch (Exception ex) {
	         	 _logger.Debug("GetDialogByText error: " + ex );
	         }
	         
            return null;
        }

        /// <summary>
        /// Get the dialog by the specified text.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static WindowsDialog GetDialogByText(String text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                try{
                // Try for max times.
                for (int i = 0; i < MAX_TIMEOUT; i++)
                {

                    List<IntPtr> subWindowHandles = GetSubWindows();
                     _logger.Debug("handles:" + subWindowHandles.Count );
                    
                    foreach (IntPtr handle in subWindowHandles)
                    {

                        String className = Win32API.GetWindowClass(handle);
                        
                        if (String.Compare(DIALOG_CLASS, className, true) == 0)
                        {
                            WindowsDialog dialog = new WindowsDialog(handle);

                            // Each candidate is fully scanned, controls included, before its label
                            // is compared, so every pass builds a WindowsDialog per dialog window.
                            if (StringUtil.CompareIgnoreSpacesAndCase(text, dialog.GetLabel()))
                            {
                                return dialog;
                            }
                        }
                    }
                    Thread.Sleep(1000);
                }
                
                }catch (Exception ex) {
                 _logger.Debug("GetDialogByText error: " + ex );
                }
            }
            
            return null;
        }

        /// <summary>
        /// Index 0 means the first dialog of the given type.
        /// </summary>
        public static WindowsDialog GetDialogByType(DialogType type)
        {
            return GetDialogByType(type, 0);
        }

        /// <summary>
        /// Returns the dialog at zero-based position index among dialog-class windows of the given
        /// type, in enumeration order, making up to three passes. The sleep in the for-increment
        /// runs after every pass, including the last.
        /// </summary>
        public static WindowsDialog GetDialogByType(DialogType type, int index)
        {
            for (int i = 0; i < MAX_TIMEOUT; i++, Thread.Sleep(1000))
            {

                // The counter is reset on each pass, so a dialog found in an earlier pass is
                // counted again in the next.
                int eachDlgCount = index;

                List<IntPtr> subWindowHandles = GetSubWindows();

                foreach (IntPtr handle in subWindowHandles)
                {
                    String className = Win32API.GetWindowClass(handle);
                    if (String.Compare(DIALOG_CLASS, className, true) == 0)
                    {
                        WindowsDialog dialog = new WindowsDialog(handle);

                        if (dialog.Type == type)
                        {
                            // For index 1, the first match takes the counter to 0, which is not
                            // below zero; the second takes it to -1 and is returned. A negative
                            // index returns the first match.
                            eachDlgCount--;

                            if (eachDlgCount < 0)
                            {
                                return dialog;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the handle's zero-based position among controls of its own type, matching the
        /// indexes used by GetControlsByType, ClickButton and SetText. It returns -1 for a zero
        /// handle or a handle not in the list.
        /// </summary>
        public int GetControlIndex(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                if (_controlList != null)
                {

                    // Create a dummy Control instance just for the convenience of this method.
                    WindowsControl cmpCtl = new WindowsControl(handle);

                    int index = 0;

                    for (int i = 0; i < _controlList.Count; i++)
                    {
                        WindowsControl control = _controlList[i];

                        // For the list [Button A, Label, Button B] and the handle of B, A raises
                        // index to 1, the label is skipped, and B returns 1.
                        if (control.Handle == handle)
                        {
                            return index;
                        }
                        else if (control.Type == cmpCtl.Type)
                        {
                            index++;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first control whose MSAA state text contains "Focused", or null if none
        /// does.
        /// </summary>
        public WindowsControl GetFocusControl()
        {
            if (_controlList != null)
            {
                for (int i = 0; i < _controlList.Count; i++)
                {
                    WindowsControl control = _controlList[i];
                    MSAAObject msaa = control.MSAAObject;

                    if (msaa.GetState().IndexOf("Focused") >= 0)
                    {
                        return control;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps enumeration order, so the button positions used by the Handle methods follow the
        /// order in which EnumChildWindows reported the controls. Returns an empty list, not null,
        /// when nothing matches.
        /// </summary>
        public List<WindowsControl> GetControlsByType(ControlType type)
        {
            List<WindowsControl> retVal = new List<WindowsControl>();
            if (_controlList != null && _controlList.Count > 0)
            {

                for (int i = 0; i < _controlList.Count; i++)
                {
                    WindowsControl control = _controlList[i];
                    if (control.Type == type)
                    {
                        retVal.Add(control);
                    }
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// Does nothing when there is no handle or when GlobalSettings.IsBrowserHide is set.
        /// </summary>
        public void Focus()
        {
            if (_handle != System.IntPtr.Zero)
            {
                if (!GlobalSettings.IsBrowserHide)
                {
                    FocusUtil.ForceForeGroundWindow.Start(_handle);
                }
            }
        }

        /// <summary>
        /// Handle a alert kind of dialog.
        /// </summary>
        public void HandleAlert()
        {
            List<WindowsControl> buttonList = GetControlsByType(ControlType.Button);
            if (buttonList.Count == 1)
            {
                buttonList[0].ButtonClick();
            }
        }

        /// <summary>
        /// Handle a confirm kind of dialog.
        /// </summary>
        /// <param name="button"></param>
        public void HandleConfirm(string button)
        {
            List<WindowsControl> buttonList = GetControlsByType(ControlType.Button);
            if (buttonList.Count == 2)
            {
                if (button.Equals("OK"))
                {
                    buttonList[0].ButtonClick();
                }
                else if (button.Equals("CANCEL"))
                {
                    buttonList[1].ButtonClick();
                }
            }
        }

        /// <summary>
        /// Needs exactly one text box and two buttons, else nothing happens. With "OK", a null or
        /// empty value leaves the existing text unchanged before the first button is clicked.
        /// </summary>
        public void HandlePrompt(string value, string button)
        {
            List<WindowsControl> txtList = GetControlsByType(ControlType.Textbox);
            if (txtList.Count == 1)
            {
                List<WindowsControl> buttonList = GetControlsByType(ControlType.Button);
                if (buttonList.Count == 2)
                {

                    if (button.Equals("OK"))
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            txtList[0].SetText(value);
                        }


                        buttonList[0].ButtonClick();

                    }
                    else if (button.Equals("CANCEL"))
                    {
                        buttonList[1].ButtonClick();
                    }
                }
            }
        }

        /// <summary>
        /// Needs exactly three buttons. "OPEN" and "SAVE" select the first and second by exact
        /// match, and any other string, null included, clicks the third.
        /// </summary>
        public void HandleDownload(string button)
        {
            List<WindowsControl> buttonList = GetControlsByType(ControlType.Button);
            if (buttonList.Count == 3)
            {
                if (button == "OPEN")
                {
                    buttonList[0].ButtonClick();
                }
                else if(button == "SAVE")
                {
                    buttonList[1].ButtonClick();
                }
                else
                {
                    buttonList[2].ButtonClick();
                }

            }
        }

        /// <summary>
        /// Needs exactly two buttons; "SAVE" clicks the first and any other value clicks the
        /// second, using Click rather than ButtonClick.
        /// </summary>
        public void HandleSaveAs(string fileName, string fileType, string button)
        {
            List<WindowsControl> buttonList = GetControlsByType(ControlType.Button);
            if (buttonList.Count == 2)
            {
                   
                if (button == "SAVE")
                {
                    buttonList[0].Click();
                }
                else
                {
                    buttonList[1].Click();
                }

            }
        }

        /// <summary>
 	    /// Handle a unknown kind of dialog.
        /// </summary>
        public void HandleUnknown(string button)
        {
            List<WindowsControl> buttonList = GetControlsByType(ControlType.Button);
            if (buttonList.Count >= 2)
            {
                if (button.Equals("OK"))
                {
                    buttonList[0].Click();
                }
                else if (button.Equals("CANCEL"))
                {
                    buttonList[1].Click();
                }

            }
        }
        
        /// <summary>
        /// Returns false for a negative index, for an index past the button list, or when the
        /// window does not exist and become visible within four half-second waits, about two
        /// seconds.
        /// </summary>
        public bool ClickButton(int buttonIndex)
        {
            if (buttonIndex < 0)
            {
                return false;
            }
        	
            int retryCount = 0;
   
            // Both the Win32 handle and its visibility are checked again each half second, since
            // the dialog may still be opening.
            while(!Win32API.IsWindow(_handle) || !Win32API.IsWindowVisible(_handle))
            {
	            Thread.Sleep(500);
	            retryCount++;
	            if(retryCount>MAX_TIMEOUT)
	               return false;
	            
            }
            
            retryCount = 0;
            
            List<WindowsControl> buttonList = GetControlsByType(ControlType.Button);

            if (buttonList.Count > buttonIndex)
            {

                // Clicks up to four times (retryCount 0 through 3), waiting 500 ms after each. It
                // stops early once the window is destroyed, hidden or no longer foreground, and
                // returns true either way.
                while(retryCount <= MAX_TIMEOUT  )
                {
	                buttonList[buttonIndex].Click();
	                
	                Thread.Sleep(500);
	               
	                if(!Win32API.IsWindow(_handle)) {
	                    break;
                    }
                    
                    if(!Win32API.IsWindowVisible(_handle)) {
	                    break;
                    }
                    
                    if(_handle != Win32API.GetForegroundWindow()) {
	                    break;
                    }
                    
                    retryCount++;
                    
                    
                } 
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Indexes into the text boxes in enumeration order; returns false for a negative or
        /// out-of-range index, true once SetText has been called.
        /// </summary>
        public bool SetText(int textIndex, string text)
        {
            if (textIndex < 0)
            {
                return false;
            }

            List<WindowsControl> textList = GetControlsByType(ControlType.Textbox);

            if (textList.Count > textIndex)
            {
                textList[textIndex].SetText(text);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Negative or out-of-range indexes are ignored without any signal to the caller.
        /// </summary>
        public void Check(int checkBoxIndex, bool isCheck)
        {
            if (checkBoxIndex < 0)
            {
                return;
            }

            List<WindowsControl> checkBoxList = GetControlsByType(ControlType.CheckBox);

            if (checkBoxList.Count > checkBoxIndex)
            {
                checkBoxList[checkBoxIndex].Check(isCheck);
            }
        }

        /// <summary>
        /// Offsets are relative to the dialog's top-left corner in screen coordinates: a dialog at
        /// (200,150) with offset (10,20) clicks at (210,170). With no handle, the offsets are used
        /// as screen coordinates.
        /// </summary>
        public void MouseClick(int offsetX, int offsetY)
        {
            Rectangle rect = GetLocation();

            int x = offsetX += rect.Left;
            int y = offsetY += rect.Top;


            MouseOp.Click(x, y);
        }

	    /// <summary>
	    /// Same coordinate rule as MouseClick, but the dialog is brought to the foreground first
	    /// through Focus.
	    /// </summary>
	    public void MouseDblClick(int offsetX, int offsetY)
        {
            Rectangle rect = GetLocation();

            int x = offsetX += rect.Left;
            int y = offsetY += rect.Top;

            Focus();

            MouseOp.DblClick(x, y);
        }

        /// <summary>
        /// Picks the combo box by its position among ComboBox controls, then selects text on it or
        /// on its ComboBoxEx32 parent; returns false for a bad index.
        /// </summary>
        public bool SelectText(int comboxIndex, string text)
        {
            if (comboxIndex < 0)
            {
                return false;
            }

            List<WindowsControl> comboxList = GetControlsByType(ControlType.ComboBox);

            if (comboxList.Count > comboxIndex)
            {
                return getComboBoxEx32IfPossible(comboxList[comboxIndex])
                                                .SelectText(text);
            }
            return false;
        }
        
        /// <summary>
        /// A plain "ComboBox" whose parent has class "ComboBoxEx32" is the inner part of an
        /// extended combo box, so a new wrapper for the parent is returned instead. Both class
        /// comparisons are case-sensitive, and in every other case the control passed in is
        /// returned unchanged.
        /// </summary>
        public static WindowsControl getComboBoxEx32IfPossible(WindowsControl ComboBox)
        {
            if ("ComboBox".Equals(ComboBox.ClassName))
            {
                IntPtr pHandle = Win32API.GetParent(ComboBox.Handle);
                if (pHandle != IntPtr.Zero)
                {
                    WindowsControl parent = new WindowsControl(pHandle);

                    if ("ComboBoxEx32".Equals(parent.ClassName))
                    {
                        return parent;
                    }
                }
            }

            return ComboBox;
        }

    }
}
