namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
    using Accessibility;
    using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
    using Oracle.GALDELIX.OpenScript.IEToolBar.Shared;
    using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    /// <summary>
    /// Provide a object encapsulation for IAccessible
    /// </summary>
    public class MSAAObject : IDisposable
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MSAAObject));

        /// <summary>
        /// IAccessible type object.
        /// </summary>
        protected IAccessible _iAcc;
        /// <summary>
        /// The IAccessible type of parent
        /// </summary>
        protected IAccessible _parent;
        /// <summary>
        /// The MSAAObject type of parent
        /// </summary>
        protected MSAAObject __parent;
        /// <summary>
        ///  The default child ID: 0
        /// </summary>
        protected int _childID = 0;
        /// <summary>
        /// The count of all children
        /// </summary>
        protected int _childCount = 0;
        /// <summary>
        /// The role type of the object
        /// </summary>
        protected AccRole.RoleType _role;
        /// <summary>
        /// The window handle of the object
        /// </summary>
        protected IntPtr _handle;
        /// <summary>
        /// The type of the object
        /// </summary>
        protected string _msaaObjType;

        /// <summary>
        /// Get the name of the object
        /// </summary>
        public string Name
        {
            get { return GetName(); }
        }

        /// <summary>
        /// Get the value of the object
        /// </summary>
        public string Value
        {
            get { return GetValue(); }
        }

        /// <summary>
        /// Get the state of the object
        /// </summary>
        public string State
        {
            get { return GetState(); }
        }

        /// <summary>
        /// Get the role of the object
        /// </summary>
        public AccRole.RoleType Role
        {
            get
            {
                if (_role == AccRole.RoleType.None)
                {
                    _role = GetRole();
                }
                return _role;
            }
            set
            {
                _role  = value;
            }
        }

        /// <summary>
        /// Get the child count of the current object.
        /// </summary>
        public int ChildCount
        {
            get
            {
                if (_childCount == 0)
                {
                    _childCount = GetChildCount();
                }
                return _childCount;
            }
        }
        /// <summary>
        /// Get parent object
        /// </summary>
        public IAccessible Parent
        {
            get
            {
                //GetParent does not work correctly for tabs 
                if (_parent == null)
                {
                    if(_childID==0)
                        _parent = _iAcc.accParent as IAccessible;
                    else
                        _parent = _iAcc;
                }
                return _parent;
            }
        }
        /// <summary>
        /// Get the window handle of the object
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                if (_handle == IntPtr.Zero)
                {
                    _handle = GetHandle();
                }
                return _handle;
            }
            set
            {
                _handle = value;
            }
        }

        /// <summary>
        /// Default currentor to initialize the object
        /// </summary>
        public MSAAObject()
        {
        }
        /// <summary>
        /// Create an instance from IHTMLElement instance.
        /// </summary>
        /// <param name="element">IHTMLElement</param>
        public MSAAObject(mshtml.IHTMLElement element)
        {
            if (element != null)
            {
                IAccessible ia = ComUtil.IHTMLElementToMSAA(element);
                if (ia != null)
                {
                    try
                    {
                        _iAcc = ia;
                    }
                    catch(Exception e)
                    {
                        _logger.Error(e);
                    }
                }
            }
        }
        /// <summary>
        /// Create an instance from IHTMLDocument instance
        /// </summary>
        /// <param name="document">IHTMLDocument</param>
        public MSAAObject(mshtml.IHTMLDocument document)
        {
            if (document != null)
            {
                IAccessible ia = ComUtil.IHTMLDocumentToMSAA(document);
                if (ia != null)
                {
                    try
                    {
                        _iAcc = ia;
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }
            }
        }
        /// <summary>
        /// Create an instance from IAccessible interface.
        /// </summary>
        /// <param name="iAcc">IAccessible</param>
        public MSAAObject(IAccessible iAcc)
        {
            try
            {
                _iAcc = iAcc;
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        ///   Create an instance from IAccessible interface.
        /// </summary>
        /// <param name="parentAcc">IAccessible</param>
        /// <param name="childID">child ID</param>
        public MSAAObject(IAccessible parentAcc, int childID)
        {
            try
            {
                _childID = childID;
                _iAcc = parentAcc;
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Create an instance from window coordinate
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public MSAAObject(int x, int y)
        {
            try
            {
                _handle = Win32API.WindowFromPoint(x, y);
                POINT pt = new POINT(x, y);
                object id = new object();
                Win32API.AccessibleObjectFromPoint(pt, out _iAcc, out id);
                if (_iAcc != null)
                {
                    _childID = (int)id;
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Create an instance from window handle
        /// </summary>
        /// <param name="handle">the IntPtr of window</param>
        public MSAAObject(IntPtr handle)
        {
            try
            {
                if (handle != IntPtr.Zero)
                {
                    _handle = handle;
                    Win32API.AccessibleObjectFromWindow(handle, -4,
                        ref Win32API.IACCUID, ref _iAcc);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        ///  Create the instance from events.
        /// </summary>
        /// <param name="hwnd">window handle</param>
        /// <param name="dwObjectID">object ID from window event</param>
        /// <param name="dwChildID">child ID from window event</param>
        public MSAAObject(IntPtr hwnd, int dwObjectID, int dwChildID)
        {
            if (hwnd != IntPtr.Zero)
            {
                _handle = hwnd;
                try
                {
                    object pdwChildID = new object();
                    Win32API.AccessibleObjectFromEvent(hwnd, (uint)dwObjectID, (uint)dwChildID, out _iAcc, out pdwChildID);
                    if (_iAcc != null)
                    {
                        _childID =(int)pdwChildID;
                    }
                }
                catch(Exception e)
                {
                    _logger.Error(e);
                }
            }
        }
        /// <summary>
        /// Release IAccessible object
        /// </summary>
        public void Dispose()
        {
            if (_childID == 0)
            {
                ComUtil.SafeReleaseComObject(_iAcc);
            }
            if (_parent != _iAcc)
            {
                ComUtil.SafeReleaseComObject(_parent);
            }
            _iAcc = null;
            _parent = null;
        }

        /// <summary>
        /// Obtain IAccessible interface pointer
        /// </summary>
        /// <returns>IAccessible</returns>
        public IAccessible GetIAccInterface()
        {
            return _iAcc;
        }

        /// <summary>
        /// Obtain the child id of the object.
        /// </summary>
        /// <returns></returns>
        public int GetChildID()
        {
            return Convert.ToInt32(_childID);
        }

        /// <summary>
        /// To detect whether the current object is contained in
        /// specific container
        /// </summary>
        /// <param name="container">specific container</param>
        /// <returns>true,contained;false,no contained</returns>
        public bool ContainedWithin(string container)
        {
            _logger.Debug("to judge contained or not");
            IAccessible acc = _iAcc;
            IAccessible parent = null;
            IntPtr hwnd = IntPtr.Zero;
            Win32API.WindowFromAccessibleObjectInSTA(acc, ref hwnd);
            string className = Win32API.GetWindowClass(hwnd);
            int step = 0;
            while (className == null || className != "IEFrame")
            {
                if (className != null && className == container)
                {
                    if (step > 0) ComUtil.SafeReleaseComObject(acc);
                    return true;
                }
                parent = acc;
                // avoid memory leak caused by Parent
                acc = acc.accParent as IAccessible;
                if (acc == null)
                {
                    if (step > 0)
                    {
                        ComUtil.SafeReleaseComObject(parent);
                    }
                    return false;
                }
                Win32API.WindowFromAccessibleObjectInSTA(acc, ref hwnd);
                className = Win32API.GetWindowClass(hwnd);

                // release parent MSAA object
                if (step > 0) 
                    ComUtil.SafeReleaseComObject(parent);            
                step++;
            }

            // release acc MSAA object
            if (step > 0) ComUtil.SafeReleaseComObject(acc);

            return false;
        }

        /// <summary>
        /// Get the rectangle of the current object
        /// </summary>
        /// <returns></returns>
        public Rectangle GetRect()
        {
            try
            {
                if (_iAcc != null)
                {
                    int x, y, w, h;
                    _iAcc.accLocation(out x, out y, out w, out h, _childID);
                    return new Rectangle(x, y, w, h);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
            return new Rectangle(0,0,0,0);
        }

        /// <summary>
        /// Get the center point of the current object
        /// </summary>
        /// <returns></returns>
        public Point GetCenterPoint()
        {
            try
            {
                if (_iAcc != null)
                {
                    int x, y, w, h;
                    _iAcc.accLocation(out x, out y, out w, out h, _childID);
                    int mx = x + w / 2;
                    int my = y + h / 2;
                    return new Point(mx, my);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
            return new Point(0,0);
        }

        /// <summary>
        /// To judge whether the rectangle of two objects is overlapping
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool IsOverlap(MSAAObject obj)
        {
            try
            {
                if (obj != null)
                {
                    Rectangle r1 = GetRect();
                    Rectangle r2 = obj.GetRect();
                    return r1.Equals(r2);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
            return false;
        }

        /// <summary>
        /// Determine whether the curent object is visible or not.
        /// </summary>
        /// <returns></returns>
        public bool IsVisible()
        {
            string state = GetState();
            return (state.IndexOf("Invisible",StringComparison.OrdinalIgnoreCase)<0);
        }

        /// <summary>
        /// Gets the role of the current object.
        /// </summary>
        /// <returns></returns>
        public AccRole.RoleType GetRole()
        {
            try
            {
                if (_iAcc != null)
                {
                    int role = (int)_iAcc.get_accRole(_childID);
                    return AccRole.GetRole(role);
                }
            }
            catch (Exception e)
            {
                DebugUtil.PrintStackTrace();
                _logger.Error(e);
            }
            return AccRole.RoleType.None;
        }
        /// <summary>
        /// Gain the detailed description of the current object.
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            try
            {
                if (_iAcc != null)
                {
                    return _iAcc.get_accDescription(_childID);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
            return "";
        }

        /// <summary>
        /// Gets the value of current object.
        /// </summary>
        /// <returns></returns>
        public string GetValue()
        {
            try
            {
                if (_iAcc != null)
                {
                    return _iAcc.get_accValue(_childID);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return "";
        }

        /// <summary>
        /// Gets the name of the current object.
        /// </summary>
        /// <returns></returns>
        public string GetName(object childID)
        {
            try
            {
                if (_iAcc != null)
                {
                    return _iAcc.get_accName(childID);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
            return "";
        }
        /// <summary>
        /// Gets the name of the current object.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return GetName(_childID);
        }
         
        /// <summary>
        /// Gets the state of the current object.
        /// </summary>
        /// <returns></returns>
        public string GetState()
        {
            try
            {
                if (_iAcc != null)
                {
                    int state = (int)_iAcc.get_accState(_childID);
                    return  AccState.GetStateText(state);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
            return "";
        }
        /// <summary>
        /// Gain the object of the specific child.
        /// </summary>
        /// <param name="childID">the specific child ID</param>
        /// <returns></returns>
        public MSAAObject GetChild(int childID)
        {
            if (_iAcc != null)
            {
                try
                {
                    int count = GetChildCount();
                    if (childID <= count)
                    {
                        //AccessibleChildren does not work well.
                        MSAAObject ac = null;
                        try
                        {
                            IAccessible childAcc = _iAcc.get_accChild(childID) as IAccessible;
                            if (childAcc != null)
                            {
                                ac = new MSAAObject(childAcc);
                            }
                            else
                            {
                                ac = new MSAAObject(_iAcc, childID);
                            }
                        }
                        catch(Exception)
                        {
                        }
                        if (ac == null)
                        {
                            object[] pvarChildren = new object[1];
                            int childCount = 0;
                            Win32API.AccessibleChildren(_iAcc, childID, 1, pvarChildren, out childCount);
                            ac = new MSAAObject((IAccessible)pvarChildren[0]);
                        }
                        return ac;
                    }
                }
                catch(Exception e)
                {
                    _logger.Error(e);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the child count of the current object.
        /// </summary>
        /// <returns></returns>
        public int GetChildCount()
        {
            try
            {
                if (_iAcc != null)
                {
                    if (_childID == 0)
                        return _iAcc.accChildCount;
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
            return 0;
        }

        /// <summary>
        /// Gets the default action of the current object
        /// </summary>
        /// <returns></returns>
        public string GetDefAction()
        {
            try
            {
                if (_iAcc != null)
                {
                    return _iAcc.get_accDefaultAction(_childID);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
            return "";
        }


        /// <summary>
        /// Obtain the parent MSAAObject instance of current object
        /// </summary>
        /// <returns></returns>
        public MSAAObject GetParent()
        {
            if (__parent == null)
            {
            	IAccessible parent = null;
            	if(_childID > 0)
            	   parent = _iAcc;
            	else
            	 parent = _iAcc.accParent as IAccessible;
            	
                if (parent != null)
                {
                    __parent = new  MSAAObject(parent, 0);
                }
            }
            return __parent;
        }
        
      
        /// <summary>
        /// Get the all children if there are sub children.
        /// </summary>
        /// <returns></returns>
        public MSAAObject[] GetChildren()
        {
            if (_iAcc != null&& _childID ==0)
            {
                int count =_iAcc.accChildCount;
                if (count > 0)
                {
                    object[] pvarChildren = new object[count];
                    int childCount = 0;
                    Win32API.AccessibleChildren(_iAcc, 0, count, pvarChildren, out childCount);
                    if (childCount > 0)
                    {
                        List<MSAAObject> list = new List<MSAAObject>();
                        for (int i = 0; i < childCount; i++)
                        {
                            if (pvarChildren[i] == null)
                                continue;
                            MSAAObject msaa;
                            if (pvarChildren[i] is IAccessible)
                            {
                                msaa = new MSAAObject(pvarChildren[i] as IAccessible, 0);
                            }
                            else
                            {
                                msaa = new MSAAObject(_iAcc, Convert.ToInt32(pvarChildren[i]));
                            }
                            list.Add(msaa);
                        }
                        return list.ToArray();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Get window handle of the current object
        /// </summary>
        /// <returns></returns>
        public IntPtr GetHandle()
        {
            if (_handle == IntPtr.Zero)
            {
                Win32API.WindowFromAccessibleObjectInSTA(_iAcc, ref _handle);
            }
           
            return _handle;
        }

        /// <summary>
        /// Do the default action of the current object.
        /// </summary>
        public void DoDefaultAction()
        {
            DoDefaultAction(_childID);
        }

        /// <summary>
        /// Do the default action of the current object.
        /// </summary>
        /// <param name="childID"></param>
        public void DoDefaultAction(object childID)
        {
            try
            {
                if (_iAcc != null)
                {
                    _iAcc.accDoDefaultAction(childID);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Perform single select.
        /// </summary>
        /// <param name="childID"></param>
        public void SingleSelect(object childID)
        {
            try
            {
                if (_iAcc != null)
                {
                    _iAcc.accSelect(3, childID);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }

        }

        /// <summary>
        /// Perform multiple select.
        /// </summary>
        /// <param name="childID"></param>
        public void MultiSelect(object childID)
        {
            try
            {
                if (_iAcc != null)
                {
                    _iAcc.accSelect(9, childID);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }

        }

        /// <summary>
        /// Perform Click. 
        /// Normally DoDefaultAction and Click are same.
        /// </summary>
        public void Click()
        {
            try
            {
                if (_iAcc != null)
                {
                    _iAcc.accDoDefaultAction(_childID);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

        }

        /// <summary>
        /// Perform setting value to current object.
        /// </summary>
        /// <param name="text">text value.</param>
        public void SetText(string text)
        {
            try
            {
                if (_iAcc != null)
                {
                    _iAcc.set_accValue(_childID, text);
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }

        }
    }
}
