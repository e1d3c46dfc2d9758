namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
    using Oracle.GALDELIX.OpenScript.IEToolBar.Shared;
    using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Accessibility;
    using System.Drawing;

    /// <summary>
    /// This type provides all encapsulation operations upon windows controls.
    /// </summary>
    public class WindowsControl
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(WindowsControl));

        #region Identification -------------------
        /// <summary>
        /// The dialog containing the control.
        /// </summary>
        private WindowsDialog _parentDialog;
        /// <summary>
        /// The index of the control in its parent children.
        /// </summary>
        private int _index;
        /// <summary>
        /// The window handle of the control.
        /// </summary>
        private IntPtr _handle;
        /// <summary>
        /// The caption of the control.
        /// </summary>
        private string _caption;
        /// <summary>
        /// The class ime of the control.
        /// </summary>
        private string _className;
        /// <summary>
        /// The location of the control.
        /// </summary>
        private Rectangle _location;
        /// <summary>
        /// The type of the control.
        /// </summary>
        private ControlType _type;
        /// <summary>
        /// The object which is the encapsulation for IAccessible interface.
        /// </summary>
        private MSAAObject _msaaObj;


        /// <summary>
        /// Get the index of the control in its parent children.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// Get the handle of the control.
        /// </summary>
        public IntPtr Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Get the caption of the control.
        /// </summary>
        public string Caption
        {
            get { return _caption; }
        }

        /// <summary>
        /// Get the caption of combobox which is not the caption.
        /// </summary>
        public string ComboBoxText
        {
            get
            {
                // The first child window classified as a textbox supplies the text. With no
                // children, or none classified as a textbox, the control's own caption is
                // returned.
                List<IntPtr> children = WindowsDialog.GetChildren(_handle);

                if (children != null && children.Count > 0)
                {
                    foreach (IntPtr p in children)
                    {
                        MSAAObject msaaObj1 = new MSAAObject(p);
                        ControlType ct = GetControlType(p, msaaObj1);
                        if (ct.Equals(ControlType.Textbox))
                        {
                            return Win32API.GetWindowText(p);
                        }
                    }
                }
                return _caption;
            }
        }

        /// <summary>
        /// Get the class name of the control.
        /// </summary>
        public string ClassName
        {
            get { return _className; }
        }

        /// <summary>
        /// Get the type of the control.
        /// </summary>
        public ControlType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Get the MSAAObject instance of the control.
        /// </summary>
        public MSAAObject MSAAObject
        {
            get { return _msaaObj; }
        }
        /// <summary>
        /// Parent dialog container
        /// </summary>
        public WindowsDialog ParentDialog
        {
            get
            {
                return _parentDialog;
            }
        }
        #endregion  ------------------------------------------
        #region Basic Methods --------------------------------
        /// <summary>
        /// Create instance from the window position which
        /// is specified with x and y.
        /// </summary>
        /// <param name="x">the x-coordinate of the window</param>
        /// <param name="y">the y-coordinate of the window</param>
        public WindowsControl(int x, int y)
            : this(Win32API.WindowFromPoint(x, y))
        {

        }

       /// <summary>
       /// Create a new instance from window handle.
       /// </summary>
       /// <param name="handle"></param>
        public WindowsControl(IntPtr handle):
           this(null, handle)
        {
        }

        /// <summary>
        /// Create a new instance according the dialog that containing the handle.
        /// </summary>
        /// <param name="parent">The dialog</param>
        /// <param name="handle"></param>
        public WindowsControl(WindowsDialog parent,IntPtr handle)
        :this(parent,handle,0)
        {
        }
        /// <summary>
        /// Create a new instance according the index in the dialog,
        /// which is the child level at which is the dialog located.
        /// </summary>
        /// <param name="parent">The dialog</param>
        /// <param name="handle"></param>
        /// <param name="index">The index at the child level</param>
        public WindowsControl(WindowsDialog parent,IntPtr handle, int index)
        {

            // Any failure is logged and swallowed, so the instance may be left half-built. Fields
            // assigned after the failing call keep their default values, such as a null caption
            // and an index of 0.
            try
            {
                _parentDialog = parent;
                _handle = handle;
                _msaaObj = new MSAAObject(handle);            
                // GetWindowText does not read the text of a control owned by another process. It
                // is used only when WindowProcess matches the current process id. Otherwise the
                // text is requested by message into a 1024-character buffer, so longer text comes
                // back cut short.
                long threadID = Win32API.WindowProcess((int)_handle);
                long pid = Win32API.GetCurrentProcessId();
                if (threadID == pid)
                {
                    _caption = Win32API.GetWindowText(handle);
                }
                else
                {
                    StringBuilder buffer = new StringBuilder(1024);
                    Win32API.SendMessage(_handle, WindowsMessage.GetText, 1024, buffer);
                    _caption = buffer.ToString();

                }
                _className = Win32API.GetWindowClass(handle);
                // The MSAA object must already be assigned here, because the type check reads its
                // role and state.
                _type = GetControlType(_handle, _msaaObj);
                _index = index;
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// The rectangle of the control
        /// </summary>
        /// <returns></returns>
        public Rectangle GetLocation()
        {
            // Any failure yields an empty rectangle, which GetCenterPoint treats as having no
            // location.
            try
            {
                System.Drawing.Rectangle rect = new Rectangle();
                Win32API.GetWindowRect((int)_handle, ref rect);

                return rect;
            }
            catch (Exception)
            {
                return new System.Drawing.Rectangle(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// The center point of the control
        /// </summary>
        /// <returns></returns>
        public Point GetCenterPoint()
        {
            Rectangle rect = GetLocation();
            // A width of 0 marks a failed or empty location and yields the point (-99, -99), which
            // callers must test for. Otherwise the middle uses integer halves: Left 100, Width 51,
            // Top 20, Height 30 gives (125, 35).
            if (rect.Width != 0)
            {
                int x = rect.Left + rect.Width / 2;
                int y = rect.Top + rect.Height / 2;
                return new Point(x, y);
            }
            return new Point(-99, -99);
        }

        /// <summary>
        /// Determine whether the control is checked.
        /// </summary>
        /// <returns></returns>
        public bool IsChecked()
        {
            // The state text is searched for the substring with a case-sensitive match. Without an
            // MSAA object the control is reported as unchecked.
            if (_msaaObj != null)
            {
                return _msaaObj.GetState().IndexOf("Checked") >= 0;
            }
            return false;
        }
        /// <summary>
        /// Perform click action.
        /// </summary>
        public void Click()
        {
            // The parent dialog is focused before the click only when one is known. Controls built
            // from a handle alone are clicked without it.
            if (_parentDialog != null)
            {
                _parentDialog.Focus();
            }

                MouseOp.Click(_handle);
        }

        /// <summary>
        /// Perform Button_Click of the control.
        /// </summary>
        public void ButtonClick()
        {
            if (_parentDialog != null)
            {
                _parentDialog.Focus();
            }
            MouseOp.ButtonClick(_handle);

        }

        /// <summary>
        /// Perform setting string operation.
        /// </summary>
        /// <param name="value">The string</param>
        public void SetText(string value)
        {
            // Only controls classified as Textbox are written. Password, label and other types are
            // left unchanged without notice.
            if (_type == ControlType.Textbox)
            {
                long threadID = Win32API.WindowProcess((int)_handle);
                long pid = Win32API.GetCurrentProcessId();
                if (pid == threadID)
                {
                    Win32API.SetWindowText((int)_handle, new StringBuilder(value));
                    Win32API.SendMessage(_handle, WindowsMessage.WM_CHAR, 0x0001, 0);
                }
                else
                {
                    // value must not be null on this path, because its Length is passed with the
                    // message.
                    StringBuilder builder = new StringBuilder(value);
                    Win32API.SendMessage(_handle, WindowsMessage.SetText, value.Length, builder);
                    Win32API.SendMessage(_handle, WindowsMessage.WM_CHAR, 0x0001, 0);
                }
            }
        }
        /// <summary>
        /// Perform check operation for radio and checkbox
        /// </summary>
        /// <param name="isCheck"></param>
        public void Check(bool isCheck)
        {
            // The default action is invoked only when the current state differs from isCheck, so
            // repeating a call with the same value does nothing. Only controls typed CheckBox are
            // acted on.
            if (_msaaObj != null)
            {
                if (_type == ControlType.CheckBox)
                {
                     if (IsChecked())
                     {
                        if (!isCheck)
                        {
                            _msaaObj.DoDefaultAction();
                        }
                    }
                    else
                    {
                        if (isCheck)
                        {
                            _msaaObj.DoDefaultAction();
                        }
                    }
                }
            }
        }

       /// <summary>
       /// Perform select changing for specific control.
       /// You need call MSAAObject to select radio.
       /// This method can be used with combobox
       /// </summary>
       /// <param name="value"></param>
        public bool SelectText(string value)
        {
            // The first item whose text starts with value is selected, comparing both after
            // lowering them in the current culture. An empty value therefore matches the first
            // item, and a null value throws. Returns false for non-combobox controls and when no
            // item matches.
            if (_type == ControlType.ComboBox)
            {
                //Perform JustShow
                //http://www.codeproject.com/KB/combobox/ComboBoxSelector.aspx?print=true
                //http://stackoverflow.com/questions/4373793/combobox-selecttext
                //http://msdn.microsoft.com/en-us/library/windows/desktop/bb761804(v=vs.85).aspx
                Win32API.SendMessage(_handle, WindowsMessage.CB_SHOWDROPDOWN, 1, 0);
                //get count of items
                int itemCount = Win32API.SendMessage(_handle, WindowsMessage.CB_GETCOUNT, 0, 0);

                _logger.Debug("SelectText.itemCount:" + itemCount);
                //for each item:
                for (int i = 0; i < itemCount; i++)
                {
                //get text len
                    int textLen = Win32API.SendMessage(_handle, WindowsMessage.CB_GETLBTEXTLEN, i, 0);
                   _logger.DebugFormat("StringBuilder [{0}] sb.length : {1}",i,textLen);
                    //get text 
                    StringBuilder sb = new StringBuilder();
                    // One extra character leaves room for the terminating null written after the
                    // item text.
                    sb.Capacity = textLen + 1;
                    Win32API.SendMessage(_handle, WindowsMessage.CB_GETLBTEXT, i, sb);

                   _logger.DebugFormat("StringBuilder [{0}] sb : {1}",i,sb.ToString());
                    //if text starts with searched text
                    if (sb.ToString().ToLower().StartsWith(value.ToLower()))
                    { // startWith
                        //set selected item
                        Win32API.PostMessage(_handle, WindowsMessage.CB_SETCURSEL, i, 0);
                        //Force Trigger Selecetd Event action so that SelectedValue and SelectedIndex are 
                        //updated.
                        Win32API.PostMessage(_handle, WindowsMessage.LBUTTONDOWN, 0, unchecked((Int32)0xffffffff));
                        Win32API.PostMessage(_handle, WindowsMessage.LBUTTONUP, 0, unchecked((Int32)0xffffffff));
                        Win32API.PostMessage(_handle, WindowsMessage.CB_SHOWDROPDOWN, 0, 0);

                        // The selection and clicks are posted, not sent, so they may not have been
                        // processed yet when true is returned.
                        return true;
                    }
                }
                // The dropdown opened at the start is closed on the no-match path as well.
                Win32API.PostMessage(_handle, WindowsMessage.CB_SHOWDROPDOWN, 0, 0);
            }
            return false;
        }
        
        /// <summary>
        /// Determine whether the instance is equal the object 
        /// which is windowscontrol
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>
        /// true: Equal,false:not.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is WindowsControl))
            {
                return false;
            }
            // Equality rests on the window handle alone, so two instances for the same window are
            // equal whatever their parent dialog or index.
            return this._handle == ((WindowsControl)obj)._handle;
        }
        #endregion  ---------------------------------------

        #region Business Methods -------------------
        /// <summary>
        /// Get the specific information of the control according
        /// to the handle.
        /// This section of method is meant to get basic control type.
        /// Using OS technology, this method typically does not give you basic 
        /// ui control like button,textbox and so on. 
        /// 
        /// If you encounter control exception, pleae contract developer with the
        /// details info.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="msaaObj"></param>
        /// <returns></returns>
        private ControlType GetControlType(IntPtr handle, MSAAObject msaaObj)
        {
            // Class names are compared ignoring case, and any class not listed here stays Unknow.
            ControlType type = ControlType.Unknow;
            string className = Win32API.GetWindowClass(handle);
            if(string.Compare(className,"Button",true)==0)
            {
                // Any Button whose MSAA role is not CheckButton, radio buttons included, is typed
                // Button.
                if (msaaObj.Role == AccRole.RoleType.CheckButton)
                {
                    type = ControlType.CheckBox;
                }
                else
                {
                    type = ControlType.Button;
                }
            }
            else if (string.Compare(className,"Static",true)==0)
            {
                // A Static control with no text is taken to be an image.
                if (string.IsNullOrEmpty(Win32API.GetWindowText(handle)))
                {
                    type = ControlType.Image;
                }
                else
                {
                    type = ControlType.Label;
                }
            }
            else if (string.Compare(className,"SysLink",true)==0)
            {
                type = ControlType.Link;
            }
            else if (string.Compare(className, "SysListView32", true) == 0)
            {
                type = ControlType.FolderFileView;
            }
            else if (string.Compare(className, "Edit", true) == 0)
            {
                // Read-only is tested before protected, so a read-only edit is typed Label even
                // when it is protected.
                if (msaaObj.State.IndexOf("ReadOnly") >= 0)
                {
                    type = ControlType.Label;
                }
                else 
                {
                    if (_msaaObj.State.IndexOf("Protected") >= 0)
                    {
                        type = ControlType.Password;
                    }
                    else
                    {
                        type = ControlType.Textbox;
                    }
                }
            }
            else if (string.Compare(className, "ComboBox", true) == 0 
                || string.Compare(className, "ComboBoxEx32",true)==0
                ||string.Compare(className,"ComboLBox",true)==0)
            {
                        // The listbox part of a combobox (ComboLBox) is typed ComboBox as well.
                        type = ControlType.ComboBox;
            }
            return type;
        }
        #endregion ------------------------------------------------------
    }
}
