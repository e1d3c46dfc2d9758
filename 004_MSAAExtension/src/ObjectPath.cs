/*
 * Builds the recorded path and attribute set for an MSAA accessible object so that it can be found
 * again later. GenerateMSAAPath starts from one of two path roots: the DOM path of the hosting
 * ActiveX element, or a Win32 dialog path. It then appends one CustomizedMSAA node, whose
 * attributes come from GetPathAttributes. The index attribute is the object's zero-based position
 * among visible nodes of the same role in a depth-first walk from the root, computed by
 * GetIndexAttr and GetChildIndexByRole. Static fields cache the last ActiveX path and the last
 * computed index, so state is shared across calls and threads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Accessibility;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using System.Drawing;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using System.Security;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util
{
    public class ObjectPath
    {
        /// <summary>
        /// Cache for GetIndexAttr: the last index returned with useLastObject set, reused while the
        /// object's rectangle and role stay the same; -1 means nothing is cached.
        /// </summary>
        private static int _lastIndex = -1;
        private static int _lastIndexBuffer = -1;
        private static mshtml.IHTMLElement _lastActiveX = null;
        private static AccRole.RoleType _lastObjectRole;
        private static Rectangle _lastObjectRect = new Rectangle();

        /// <summary>
        /// Snapshot of the cache, taken by GetIndexAttr when useLastObject is false;
        /// FlushLastIndexBuffer copies it back.
        /// </summary>
        private static Rectangle _lastObjectRectBuffer = new Rectangle();
        private static AccRole.RoleType _lastObjectRoleBuffer;

        /// <summary>
        /// Path of the last ActiveX element, written by GetActiveXPath (possibly on a background
        /// thread) and read by GenerateMSAAPath.
        /// </summary>
        private static DOMPathNode _activeXPath = null;
        private static System.Threading.Thread _pathThread;
        /// <summary>
        /// Returns the descriptive attributes without an index, or null for a null object; the
        /// state has Focused and Focusable removed by GetStateAttr.
        /// </summary>
        public static Dictionary<string, string> GetAttributes(MSAAObject obj)
        {
            if (obj != null)
            {
                Dictionary<string, string> attrs = new Dictionary<string, string>();
                attrs.Add("name", obj.GetName());
                attrs.Add("value", obj.GetValue());
                attrs.Add("state", GetStateAttr(obj));
                attrs.Add("role", obj.GetRoleString());
                attrs.Add("defaultAction", obj.GetDefAction());
                attrs.Add("description", obj.GetDescription());
                return attrs;
            }
            return null;
        }
        public static DOMPathNode GenerateWindowPath(int windowIndex)
        {
            DOMPathNode root = null;
            root = DOMPathCreator.GenerateWindowPathWithTitle(windowIndex);
            return root;
        }
        /// <summary>
        /// Returns null when no path root can be built, including when the dialog handle belongs to
        /// an IEFrame window.
        /// </summary>
        public static DOMPathNode GenerateMSAAPath(MSAAObject obj, int index)
        {
            DOMPathNode root = null;
            if (obj.IsActiveX())
            {
                // The DOM path is rebuilt only when no path is cached or the element differs from
                // the last one. Elements are compared by IUnknown pointer, which is how COM
                // defines object identity.
                if (_activeXPath == null || System.Runtime.InteropServices.Marshal.GetIUnknownForObject(_lastActiveX) != System.Runtime.InteropServices.Marshal.GetIUnknownForObject(obj.HTMLElement))
                {
                    _lastActiveX = obj.HTMLElement;
                    // create in foreground mode
                    if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
                    {
                        GetActiveXPath(_lastActiveX);
                    }
                    // create in background mode
                    else if (_pathThread == null || _pathThread.ThreadState != System.Threading.ThreadState.Running)
                    {
                        _pathThread = new System.Threading.Thread(GetActiveXPath);
                        _pathThread.TrySetApartmentState(System.Threading.ApartmentState.STA);
                        _pathThread.Start(obj.HTMLElement);
                        _pathThread.Join(3000);
                    }
                }
                root = _activeXPath;
            }
            else
            {
                // Win32 dialog window
                WindowsDialog dialog = new WindowsDialog(obj.Handle);
                if (dialog.Handle != IntPtr.Zero)
                {
                    if (string.Compare(dialog.WinClass, "IEFrame", true) == 0)
                    {
                        return null;
                    }
                    root = DOMPathCreator.GenerateDialogPath(dialog);
                }
            }
            // The MSAA node goes after the last non-CustomizedMSAA node. The cached ActiveX path
            // is shared, so a node that an earlier call left on A -> B -> old MSAA node is
            // replaced, giving A -> B -> new node rather than a longer chain.
            if (root != null)
            {
                DOMPathNode node = new DOMPathNode();
                node.Type =  DOMPathNode.NodeType.CustomizedMSAA;
                // Produces "acc" followed by the role string.
                node.CustomType = "Acc".ToLower() + obj.GetRoleString();
                node.Attributes = GetPathAttributes(obj,index);
                DOMPathNode end = root;
                while( end.Next != null && end.Next.Type != DOMPathNode.NodeType.CustomizedMSAA)
                {
                    end = end.Next;
                }
                end.Next = node;
            }
            return root;
        }
        /// <summary>
        /// Thread entry point; it takes object so it fits ParameterizedThreadStart, and it stores
        /// its result in the shared field rather than returning it.
        /// </summary>
        private static void GetActiveXPath(object element)
        {
            _activeXPath = DOMPathCreator.GenerateDomPath(element as mshtml.IHTMLElement, false);            
        }
        /// <summary>
        /// A negative index is computed here with the cache enabled. That call can swap obj for the
        /// nearest containing candidate before the other attributes are read.
        /// </summary>
        public static Dictionary<string, string> GetPathAttributes(MSAAObject obj, int index)
        {
            if (obj != null)
            {
                Dictionary<string, string> attrs = new Dictionary<string, string>();
                if (index < 0)
                {
                    index = GetIndexAttr(null, ref obj,true);
                }
                attrs.Add("index", index.ToString());
                attrs.Add("name", obj.GetName());                
                // No value attribute is written for the Text and ComboBox roles; every other role
                // gets one.
                switch (obj.GetRole())
                {
                    case AccRole.RoleType.Text:
                    case AccRole.RoleType.ComboBox:
                        break;
                    default:
                        attrs.Add("value", obj.GetValue());
                        break;
                }
                attrs.Add("role", obj.GetRoleString());
                attrs.Add("state", GetStateAttr(obj));
                attrs.Add("defaultAction", obj.GetDefAction());
                attrs.Add("description", obj.GetDescription());
                return attrs;
            }
            return null;
        }
        /// <summary>
        /// Drops Focused and Focusable (compared case-insensitively) from the comma-separated state
        /// and rejoins the rest; for example, "Focused,Focusable,Selected" gives "Selected". If
        /// nothing remains, the text for state 0 is returned instead of an empty string.
        /// </summary>
        private static string GetStateAttr(MSAAObject obj)
        {
            if (obj != null)
            {
                StringBuilder state = new StringBuilder();
                string[] states = obj.GetState().Split(',');
                for (int i = 0; i < states.Length; i++)
                {
                    string s = states[i];
                    if (string.Compare(s, "Focused", true) != 0 && string.Compare(s, "Focusable", true) != 0)
                    {
                        if (state.Length > 0)
                        {
                            state.Append(",");
                        }
                        state.Append(s);
                    }
                }
                return state.Length > 0 ? state.ToString() : AccState.GetStateText(0);
            }
            return null;
        }
        
        /// <summary>
        /// Tracks the fallback during the walk: the smallest-area visited node whose rectangle
        /// contains the target's, that node's per-role ordinal, and a per-role counter table.
        /// currentRect starts at 9999x9999, so any smaller containing node can replace it.
        /// </summary>
        private struct MSAAIndexInfo
        {
            public MSAAObject msaaObj;
            public Rectangle targetObjectRect;
            public Rectangle currentRect;
            public int index;            
            public Dictionary<AccRole.RoleType, int> indexTable;
        }
        /// <summary>
        /// Same as GetIndexAttr from the root; the returned object can be the fallback candidate
        /// rather than the input.
        /// </summary>
        public static MSAAObject GetValidObject(MSAAObject obj,out int index, bool useLastObject)
        {
            index = GetIndexAttr(null, ref obj, useLastObject);
            return obj;
        }
        /// <summary>
        /// Returns the cached index when allowed and when the rectangle and role still match. With
        /// a null parent, the walk starts at the ActiveX element's accessible object or at the
        /// window's root ancestor. If the exact object isn't reached, child is replaced by the
        /// smallest containing candidate and that candidate's ordinal is returned; the result is -1
        /// if there is neither.
        /// </summary>
        public static int GetIndexAttr(MSAAObject parent, ref MSAAObject child,bool useLastObject)
        {
            if (useLastObject && _lastIndex >= 0 && _lastObjectRect.Equals(child.GetRect()) && _lastObjectRole == child.Role)
            {
                return _lastIndex;
            }
            if (parent == null)
            {
                if (child.IsActiveX())
                {
                    parent = new MSAAObject(child.HTMLElement);
                }
                else
                {
                    IntPtr root = Win32API.GetRoot(child.Handle);
                    parent = new MSAAObject(root);
                }
            }
            // Starts at -1 so that the first same-role node counted becomes 0.
            int index = -1;
            MSAAIndexInfo indexInfo = new MSAAIndexInfo();
            indexInfo.targetObjectRect = child.GetRect();
            indexInfo.currentRect = new Rectangle(0, 0, 9999, 9999);
            indexInfo.indexTable = new Dictionary<AccRole.RoleType, int>();
            int last = GetChildIndexByRole(parent, child, ref index, ref indexInfo, true);
            if (last < 0 && indexInfo.msaaObj != null)
            {
                child = indexInfo.msaaObj;
                last = indexInfo.index;
            }
            // With the cache enabled, the result is stored. Otherwise the current cache is copied
            // into the buffer, so that FlushLastIndexBuffer can restore it after later cached
            // calls.
            if (useLastObject)
            {
                _lastObjectRole = child.Role;
                _lastObjectRect = child.GetRect();
                _lastIndex = last;
            }
            else
            {                
                _lastIndexBuffer = _lastIndex;                
                _lastObjectRectBuffer = _lastObjectRect;
                _lastObjectRoleBuffer = _lastObjectRole;
            }
            return last;
        }
        /// <summary>
        /// Restores the cache saved by the last GetIndexAttr call made with useLastObject false.
        /// </summary>
        public static void FlushLastIndexBuffer()
        {
            _lastIndex = _lastIndexBuffer;
            _lastObjectRect = _lastObjectRectBuffer;
            _lastObjectRole = _lastObjectRoleBuffer;
        }
        /// <summary>
        /// Pre-order depth-first walk. curIndex is shared by ref, so it counts every visible node
        /// with the target's role in visit order, and the first node equal to child returns that
        /// count. A node not visible by scroll returns -1, skipping its subtree. Example: Window,
        /// Button, Pane, Button (the target) counts 0 then 1, so 1 is returned.
        /// </summary>
        private static int GetChildIndexByRole(MSAAObject parent, MSAAObject child, ref int curIndex,ref MSAAIndexInfo candinateIndex,bool getCandinateIndex)
        {
            try
            {
                if (!parent.IsVisibleByScroll())
                {
                    return -1;
                }
                AccRole.RoleType pRole = parent.GetRole();
                AccRole.RoleType cRole = child.GetRole();
                if (pRole == cRole)
                {
                    curIndex++;
                    if (parent.Equals(child))
                    {
                        return curIndex;
                    }
                }
                // Per-role counters start at 0 on first sight, so a role's third node gets 2. A
                // node becomes the candidate when its rectangle contains the target's and its area
                // is below the current candidate's area.
                if (getCandinateIndex)
                {
                    int index = 0;
                    if (candinateIndex.indexTable.TryGetValue(pRole, out index))
                    {
                        index++;
                        candinateIndex.indexTable[pRole] = index;
                    }
                    else
                    {
                        candinateIndex.indexTable.Add(pRole, 0);
                    }
                    Rectangle pr = parent.GetRect();
                    Rectangle cr = candinateIndex.targetObjectRect;
                    if (pr.Contains(cr))
                    {
                        Rectangle c = candinateIndex.currentRect;
                        double cArea = c.Width * c.Height;
                        double pArea = pr.Width * pr.Height;
                        if (pArea < cArea)
                        {
                            candinateIndex.msaaObj = parent;
                            candinateIndex.currentRect = pr;
                            candinateIndex.index = index;
                        }
                    }
                }
                
            }
            catch
            { }
            // Errors while reading role, state or rectangles are ignored, and the children are
            // still walked.
            MSAAObject[] children = parent.GetChildren();
            if (children != null && children.Length > 0)
            {
                for (int i = 0; i < children.Length; i++)
                {
                    int index = GetChildIndexByRole(children[i], child, ref curIndex, ref candinateIndex, getCandinateIndex);
                    if (index > -1)
                    {
                        return index;
                    }
                }
            }
            return -1;
        }
    }
}
