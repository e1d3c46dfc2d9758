/*
 * Wraps one Microsoft Active Accessibility object as an IAccessible plus a child ID. It can be
 * built from an HTML element or document, a screen point, a window handle or a WinEvent. Every
 * getter reads through the stored IAccessible with the stored child ID: ID 0 addresses the object
 * itself, and a positive ID addresses a simple element held by that object. Most reads swallow COM
 * exceptions and return "", an empty rectangle, 0 or null, so a failed lookup shows up as empty
 * values, not errors. Role, role text, parent, window handle and the ActiveX check are cached in
 * fields after their first read. Those fields are never refreshed, so an instance reflects the
 * object as it was first seen.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Player;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;

using Accessibility;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;

using mshtml;
using System;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension
{
    public class MSAAObject
    {
        private static ILog _logger = LogManager.GetLogger(typeof(ObjectPath));

        /// <summary>
        /// Standard Win32 object ID for a window's client area, passed to
        /// AccessibleObjectFromWindow by the handle constructor.
        /// </summary>
        private const int OBJID_CLIENT = -4;

        protected IAccessible _iAcc = null;     // Acc object
        /// <summary>
        /// 0 means the IAccessible itself. A positive value names a simple child that has no
        /// IAccessible of its own, so every call passes this ID to _iAcc.
        /// </summary>
        protected Int32 _childID = 0;        // ChildID of Acc
        /// <summary>
        /// Cache filled by GetParent on first call and returned unchanged afterwards.
        /// </summary>
        protected MSAAObject _parent = null;
        protected int _childCount;
        /// <summary>
        /// "None" and RoleType.None act as "not read yet" markers. An object whose real role maps
        /// to None is therefore queried again on every call.
        /// </summary>
        protected string _roleString = "None";
        protected AccRole.RoleType _role = AccRole.RoleType.None;
        /// <summary>
        /// Zero means unknown, which makes GetHandle look the window up. The event constructor and
        /// the Handle setter fill it directly.
        /// </summary>
        protected IntPtr _handle = IntPtr.Zero;
        protected string _msaaObjType;

        /// <summary>
        /// (-1, -1) means the object was not created from a point. IsActiveX uses the point only
        /// when both coordinates are 0 or more.
        /// </summary>
        protected Point _initPoint = new Point(-1, -1);//用于创建MSAAObject时的X,Y

        /// <summary>
        /// Shared by reference with the children that GetChildren creates. It may be filled lazily
        /// by IsActiveX when no element was given.
        /// </summary>
        protected mshtml.IHTMLElement _htmlElement = null;//memory only

        /// <summary>
        /// Set before IsActiveX does its lookup, so the lookup runs at most once per instance, even
        /// when it fails.
        /// </summary>
        protected bool _activeXChecked;
        protected bool _isActiveX;

        /// <summary>
        /// Init point.
        /// </summary>
        public Point InitPoint
        {
            get { return _initPoint; }
        }

        /// <summary>
        /// Acc object.
        /// </summary>
        public IAccessible IAcc
        {
            get { return _iAcc; }
            set { _iAcc = value; }
        }

        /// <summary>
        /// Child id object.
        /// </summary>
        public Int32 ChildID
        {
            get { return _childID; }
            set { _childID = value; }
        }

        /// <summary>
        /// IHTMLElement object.
        /// </summary>
        public mshtml.IHTMLElement HTMLElement
        {
            get
            {
                //检查被测试对象是否为ActiveX
                IsActiveX();
                // The IsActiveX call above matters for its side effect: when no element is stored
                // and the root window is an IEFrame, it fills _htmlElement before the field is
                // returned.
                return _htmlElement;
            }
            set { _htmlElement = value; }
        }

        /// <summary>
        /// Value of acc object.
        /// </summary>
        public string Value
        {
            get { return this.GetValue(); }
        }

        /// <summary>
        /// State of acc object.
        /// </summary>
        public string State
        {
            get { return this.GetState(); }
        }

        /// <summary>
        /// Role of acc object.
        /// </summary>
        public AccRole.RoleType Role
        {
            get { return this.GetRole(); }
            // Setting a role other than None makes GetRole return it without querying. Setting
            // None makes the next GetRole query the object again.
            set
            {
                _role = value;
            }
        }

        /// <summary>
        /// ChildCount of acc object.
        /// </summary>
        public int ChildCount
        {
            get { return this.GetChildCount(); }
        }

        /// <summary>
        /// Name of acc object.
        /// </summary>
        public string Name
        {
            get { return this.GetName(); }
        }

        /// <summary>
        /// Default action of acc object.
        /// </summary>
        public string DefaultAction
        {
            get { return this.GetDefAction(); }
        }

        /// <summary>
        /// Handle of window which contains this object.
        /// </summary>
        public IntPtr Handle
        {
            get { return this.GetHandle(); }
            set { _handle = value; }
        }

        /// <summary>
        /// Description of this acc object.
        /// </summary>
        public string Description
        {
            get { return this.GetDescription(); }
        }


        public MSAAObject()
        {
        }

        public MSAAObject(IHTMLElement element)
        {
            // The element is kept even when the conversion yields no IAccessible. In that case
            // _iAcc stays null and the getters return their empty defaults.
            if (element != null)
            {
                IAccessible iAcc = ComUtil.IHTMLElementToMSAA(element);
                _htmlElement = element;

                if (iAcc != null)
                {
                    try
                    {
                        _iAcc = iAcc;
                    }
                    catch
                    {
                    }
                }
            }

        }

        public MSAAObject(IHTMLDocument document)
        {
            if (document != null)
            {
                IAccessible iAcc = ComUtil.IHTMLDocumentToMSAA(document);
                // The document's body stands in as the HTML element, because a document has no
                // element of its own.
                _htmlElement = (document as IHTMLDocument2).body;
                if (iAcc != null)
                {
                    try
                    {
                        _iAcc = iAcc;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Construct of MSAAObject.
        /// </summary>
        /// <param name="iAcc"></param>
        public MSAAObject(IAccessible iAcc)
        {
            try
            {
                _iAcc = iAcc;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Construct of MSAAObject.
        /// </summary>
        /// <param name="parentAcc"></param>
        /// <param name="childID"></param>
        public MSAAObject(IAccessible parentAcc, Int32 childID)
        {
            try
            {
                // A positive childID makes this instance address a simple element inside
                // parentAcc. 0 makes it parentAcc itself.
                _childID = childID;
                _iAcc = parentAcc;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get Acc object by Point.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public MSAAObject(Int32 x, Int32 y)
        {
            try
            {
                // The point is recorded before the lookup, so InitPoint survives even if
                // AccessibleObjectFromPoint throws and _iAcc stays null.
                _initPoint = new Point(x, y);
                Shared.POINT pt = new Shared.POINT(x, y);
                object accObj = 0;
                Win32API.AccessibleObjectFromPoint(pt, out _iAcc, out accObj);
                // The returned VARIANT holds the child ID. It is 0 when the hit is a full object
                // rather than a simple element.
                _childID = Convert.ToInt32(accObj);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Construct of MSAAObject.
        /// </summary>
        /// <param name="handle"></param>
        public MSAAObject(IntPtr handle)
        {
            try
            {
                // A zero handle leaves _iAcc null. _handle is not stored here, so GetHandle later
                // looks the window up from the accessible object.
                if (handle != IntPtr.Zero)
                    Win32API.AccessibleObjectFromWindow(
                      handle, OBJID_CLIENT,
                      ref Win32API.IACCUID, ref _iAcc);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get Acc object by event fire.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="dwObjectID"></param>
        /// <param name="dwChildID"></param>
        public MSAAObject(IntPtr hwnd, Int32 dwObjectID, Int32 dwChildID)
            : this(hwnd, dwObjectID, dwChildID, false)
        {
        }

        public MSAAObject(IntPtr hwnd, Int32 dwObjectID, Int32 dwChildID, bool lazyLoad)
        {

            // hwnd is stored even if the event lookup fails. Handle then returns the event's
            // window without any lookup.
            if (hwnd != IntPtr.Zero)
            {
                _handle = hwnd;

                try
                {
                    object accObj = new object();
                    Win32API.AccessibleObjectFromEvent(
                        hwnd, (UInt32)dwObjectID, (UInt32)dwChildID,
                        out _iAcc, out accObj);

                    // The child ID is taken from the returned VARIANT only when an object came
                    // back. Otherwise it stays 0.
                    if (_iAcc != null)
                    {
                        _childID = (int)accObj;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Screen coordinates from accLocation for this child ID. A missing object or a failed call
        /// gives an all-zero rectangle, which Equals treats as having no width.
        /// </summary>
        public Rectangle GetRect()
        {
            try
            {
                if (_iAcc != null)
                {
                    int xLeft, yTop, width, height;
                    _iAcc.accLocation(out xLeft, out yTop, out width, out height, _childID);
                    return new Rectangle(xLeft, yTop, width, height);
                }
            }
            catch
            {
            }
            return new Rectangle(0, 0, 0, 0);
        }

        /// <summary>
        /// The centre is found with integer halves, e.g. left 100, top 40, width 51, height 20
        /// gives (100 + 25, 40 + 10) = (125, 50). Failure gives (0, 0), which GetHandle may still
        /// pass on to WindowFromPoint.
        /// </summary>
        public Point GetCenterPoint()
        {
            try
            {
                if (_iAcc != null)
                {
                    int xLeft, yTop, width, height;
                    _iAcc.accLocation(out xLeft, out yTop, out width, out height, _childID);
                    int x = xLeft + width / 2;
                    int y = yTop + height / 2;
                    return new Point(x, y);
                }
            }
            catch
            {
            }
            return new Point(0, 0);

        }

        /// <summary>
        /// Role of acc object.
        /// </summary>
        /// <returns></returns>
        public AccRole.RoleType GetRole()
        {
            try
            {
                // A null _iAcc or a failed call is swallowed and leaves _role at None, so the next
                // call tries again.
                if (_role == AccRole.RoleType.None)
                {
                    int role = (int)_iAcc.get_accRole(_childID);
                    _role = AccRole.GetRole(role);
                }
            }
            catch
            {
            }
            return _role;
        }

        /// <summary>
        /// Role of acc object in string.
        /// </summary>
        /// <returns></returns>
        public string GetRoleString()
        {
            try
            {
                // Cached separately from _role, so the two can be filled by different calls.
                if (string.IsNullOrEmpty(_roleString) || _roleString == "None")
                {
                    int role = (int)_iAcc.get_accRole(_childID);
                    _roleString = AccRole.GetRoleStr(role);
                }
            }
            catch
            {
            }
            return _roleString;
        }

        /// <summary>
        /// Value of acc object in string.
        /// </summary>
        /// <returns></returns>
        public string GetValue()
        {
            try
            {
                if (_iAcc != null)
                {
                    // Whatever the provider returns is passed through. Only a missing object or an
                    // exception becomes "".
                    return _iAcc.get_accValue(_childID);
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Name of acc object.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            try
            {
                if (_iAcc != null)
                {
                    return _iAcc.get_accName(_childID);
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Default action of acc object.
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
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// State of acc object in string.
        /// </summary>
        /// <returns></returns>
        public string GetState()
        {
            try
            {
                if (_iAcc != null)
                {
                    // The numeric state mask is turned into text by AccState.GetStateText. The Is*
                    // predicates below search that text for keywords.
                    int state = (int)_iAcc.get_accState(_childID);
                    return AccState.GetStateText(state);
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Description of acc object in string.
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
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Parent acc object which contains this object.
        /// </summary>
        /// <returns></returns>
        public MSAAObject GetParent()
        {
            // For a simple child (ID > 0), the parent is the same IAccessible addressed with ID 0.
            // Otherwise accParent is asked. There is no try block here, so a null _iAcc or a
            // failing accParent throws to the caller.
            if (_parent == null)
            {
                IAccessible acc = null;
                if (_childID > 0)
                {
                    acc = _iAcc;
                }
                else
                {
                    acc = _iAcc.accParent as IAccessible;
                }

                if (acc != null)
                {
                    _parent = new MSAAObject(acc, 0);
                    // The parent inherits the creation point, so IsActiveX on the parent probes
                    // the same screen spot.
                    _parent._initPoint = _initPoint;
                }
            }
            return _parent;
        }

        /// <summary>
        /// Get all children of this object.
        /// </summary>
        /// <returns></returns>
        public MSAAObject[] GetChildren()
        {
            // Only full objects (child ID 0) are enumerated. Simple elements, a zero count, or no
            // returned children all give null, never an empty array. Exceptions from accChildCount
            // are not caught.
            if (_iAcc != null && _childID == 0)
            {
                int childCount = _iAcc.accChildCount;
                if (childCount > 0)
                {
                    object[] childrenAcc = new object[childCount];
                    int childCountReturn = 0;
                    // AccessibleChildren may return fewer entries than requested. Only the first
                    // childCountReturn slots are read.
                    Win32API.AccessibleChildren(_iAcc, 0, childCount, childrenAcc, out childCountReturn);

                    if (childCountReturn > 0)
                    {
                        List<MSAAObject> childrenList = new List<MSAAObject>();
                        for (int i = 0; i < childCountReturn; i++)
                        {
                            if (childrenAcc[i] != null)
                            {
                                MSAAObject child;
                                // An IAccessible entry becomes its own object with ID 0. Any other
                                // entry is a child ID, addressed through this object's _iAcc.
                                if (childrenAcc[i] is IAccessible)
                                {
                                    child = new MSAAObject(childrenAcc[i] as IAccessible, 0);
                                }
                                else
                                {
                                    child = new MSAAObject(_iAcc, Convert.ToInt32(childrenAcc[i]));
                                }
                                // Children share this object's HTML element, so IsActiveX on a
                                // child skips the window lookup when this object already has one.
                                child._htmlElement = _htmlElement;
                                childrenList.Add(child);
                            }
                        }

                        return childrenList.ToArray();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get Acc object by index.
        /// </summary>
        /// <param name="index">from 0 to childCount-1</param>
        /// <returns></returns>
        public MSAAObject GetChild(int index)
        {
            if (_iAcc != null && _childID == 0)
            {
                // The index is checked against accChildCount, then again against the array
                // actually built, since AccessibleChildren can return fewer. The whole array is
                // rebuilt for each single lookup.
                int childCount = GetChildCount();
                if (index >= 0 && index < childCount)
                {
                    MSAAObject[] children = GetChildren();
                    if (children != null && index < children.Length)
                    {
                        return children[index];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Child count of this acc object.
        /// </summary>
        /// <returns></returns>
        public int GetChildCount()
        {
            try
            {
                if (_iAcc != null && _childID == 0)
                {
                    return _iAcc.accChildCount;
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Previou acc object which is next to this object.
        /// </summary>
        /// <returns></returns>
        public MSAAObject GetPrevObject()
        {
            try
            {
                if (_iAcc != null)
                {
                    IAccessible acc = null;
                    int newID = 0;

                    // When navigation does not return an IAccessible, the code falls back to
                    // counting IDs on the same object. Child 3 gives ID 2. Child 1 gives 0, which
                    // is not above 0, so null is returned. When navigation does succeed, newID
                    // stays 0 and the result is the returned object itself.
                    acc = _iAcc.accNavigate((int)MSAAAPI.MSAANavigate.Previous, _childID) as IAccessible;
                    if (acc == null)
                    {
                        newID = _childID - 1;
                        if (newID > 0)
                        {
                            acc = _iAcc;
                        }
                    }

                    if (acc != null)
                    {
                        return new MSAAObject(acc, newID);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Next acc object which is next to this object.
        /// </summary>
        /// <returns></returns>
        public MSAAObject GetNextObject()
        {
            try
            {
                if (_iAcc != null)
                {
                    IAccessible acc = null;
                    int newID = 0;

                    // Same fallback in the other direction, bounded by the container's child
                    // count. With 5 children, child 2 gives ID 3, and child 5 gives 6, so the
                    // result is null. For a full object (ID 0) the fallback never applies.
                    acc = _iAcc.accNavigate((int)MSAAAPI.MSAANavigate.Next, _childID) as IAccessible;
                    if (acc == null)
                    {
                        newID = _childID + 1;
                        if (_childID > 0 && newID <= _iAcc.accChildCount)
                        {
                            acc = _iAcc;
                        }
                    }

                    if (acc != null)
                    {
                        return new MSAAObject(acc, newID);
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Handle of window which contains this acc object.
        /// </summary>
        /// <returns></returns>
        public IntPtr GetHandle()
        {
            // The handle is looked up once and then cached. Off an STA thread, GetAccHandle runs
            // on a new STA thread, and the wait lasts at most 3000 ms. If _handle is still zero
            // after that, the window under the centre point is used.
            if (_handle == IntPtr.Zero)
            {
                if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
                {
                    Thread oThread = new Thread(new ThreadStart(GetAccHandle));
                    oThread.TrySetApartmentState(ApartmentState.STA);
                    oThread.Start();
                    oThread.Join(3000);
                }
                else
                {
                    GetAccHandle();
                }

                if (_handle == IntPtr.Zero)
                {
                    Point pt = this.GetCenterPoint();
                    // If the location also failed, this asks for the window at (0, 0).
                    _handle = Win32API.WindowFromPoint(pt.X, pt.Y);
                }
            }
            return _handle;
        }

        /// <summary>
        /// Acc object from cursor position.
        /// </summary>
        /// <returns></returns>
        public static MSAAObject GetObjectFromCursor()
        {
            Shared.POINT pt;
            pt = new Shared.POINT();
            Win32API.GetCursorPos(ref pt);
            // Uses the point constructor, so InitPoint of the result records the cursor position.
            return new MSAAObject(pt.x, pt.y);
        }

        /// <summary>
        /// Whether this object is enabled.
        /// </summary>
        /// <returns></returns>
        public bool IsEnabled()
        {
            string state = GetState();

            // This match is case-sensitive, unlike the other predicates. An empty state (failed
            // read) counts as enabled.
            if (state.IndexOf("Unavailable") >= 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Whether this object is readonly.
        /// </summary>
        /// <returns></returns>
        public bool IsReadOnly()
        {
            string state = GetState();
            return (state.IndexOf("ReadOnly", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Whether this object is checked.
        /// </summary>
        /// <returns></returns>
        public bool IsChecked()
        {
            string state = GetState();
            return (state.IndexOf("Checked", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Whether this object is pressed.
        /// </summary>
        /// <returns></returns>
        public bool IsPressed()
        {
            string state = GetState();
            return (state.IndexOf("Pressed", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Whether this object is visible.
        /// </summary>
        /// <returns></returns>
        public bool IsVisible()
        {
            string state = GetState();
            // An empty state from a failed read counts as visible, because no "Invisible" is
            // found.
            return (state.IndexOf("Invisible", StringComparison.OrdinalIgnoreCase) < 0);
        }

        /// <summary>
        /// Whether this object is focused.
        /// </summary>
        /// <returns></returns>
        public bool IsFocused()
        {
            string state = GetState();
            return (state.IndexOf("Focused", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Whether this object is off screen.
        /// </summary>
        /// <returns></returns>
        public bool IsOffscreen()
        {
            string state = GetState();
            return (state.IndexOf("Offscreen", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Whether this object is visible or visible by scroll.
        /// </summary>
        /// <returns></returns>
        public bool IsVisibleByScroll()
        {
            // Equivalent to IsVisible() || IsOffscreen(): state text containing both "Invisible"
            // and "Offscreen" gives true, and "Invisible" alone gives false. State may be read up
            // to three times.
            return (IsVisible() || (!IsVisible() && IsOffscreen()));
        }

        public bool IsActiveX()
        {
            // The flag is set first, so if a later step throws, every following call returns false
            // without retrying. There is no try block here.
            if (!_activeXChecked)
            {
                _activeXChecked = true;

                if (this._htmlElement == null)
                {
                    IntPtr handle = this.GetHandle();
                    IntPtr parentHandle = Win32API.GetRoot(handle);
                    string parentClassName = Win32API.GetWindowClass(parentHandle);
                    // An element is searched for only when the root window's class is IEFrame,
                    // ignoring case. For other windows _htmlElement stays null and the result is
                    // false.
                    if (String.Compare(parentClassName, Constant.IEFRAME, true) == 0)
                    {
                        Point pt = new Point();
                        if (_initPoint.X >= 0 && _initPoint.Y >= 0)
                        {
                            pt = _initPoint;
                        }
                        else
                        {
                            pt = this.GetCenterPoint();
                        }

                        _htmlElement = ObjectSearcher.GetActiveXElement(handle, pt);
                    }
                }
                // The object counts as ActiveX when its HTML element's tag is object, applet or
                // embed.
                _isActiveX = MSAAToolbarExtension.IsActiveXElement(_htmlElement);
            }

            return _isActiveX;

        }

        /// <summary>
        /// Execute default action of this acc object.
        /// </summary>
        public void DoDefaultAction()
        {
            try
            {
                if (_iAcc != null)
                {
                    // The call acts on the simple element when _childID is positive, or on the
                    // object itself when it is 0. Failures are silently ignored.
                    _iAcc.accDoDefaultAction(_childID);
                }
            }
            catch
            {
            }
        }

        public void SetValue(string value)
        {
            try
            {
                if (_iAcc != null)
                {
                    // Failures, including providers that reject values, are swallowed, so callers
                    // get no signal that nothing changed.
                    _iAcc.set_accValue(_childID, value);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Equality means the same child ID and role, plus either equal rectangles (when either
        /// width is positive) or pairwise equal children (recursively). Two zero-width objects
        /// without children compare unequal, because GetChildren returns null. The IAccessible
        /// references themselves are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || (!(obj is MSAAObject)))
                return false;
            
            MSAAObject msaaObj = obj as MSAAObject;
            if (this.ChildID != msaaObj.ChildID) return false;
            if (this.GetRole() != msaaObj.GetRole()) return false;
            
            Rectangle rect1 = this.GetRect();
            Rectangle rect2 = msaaObj.GetRect();
            if (rect1.Width > 0 || rect2.Width > 0)
            {
                return rect1.Equals(rect2);
            }
            else
            {
                MSAAObject[] chs1 = this.GetChildren();
                MSAAObject[] chs2 = msaaObj.GetChildren();
                if (chs1 != null && chs2 != null && chs1.Length == chs2.Length)
                {
                    for (int i = 0; i < chs1.Length; ++i)
                    {
                        if (!chs1[i].Equals(chs2[i]))
                            return false;
                    }
                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// Fills _handle through WindowFromAccessibleObject. It runs either on the caller's STA
        /// thread or on the worker thread started by GetHandle.
        /// </summary>
        protected void GetAccHandle()
        {
            if (_handle == IntPtr.Zero)
            {
                Win32API.WindowFromAccessibleObject(_iAcc, ref _handle);
            }
        }


    }
}
