/*
 * Replays a choice from a native context menu: it right-clicks the recorded element and, when the
 * window monitor reports a popup menu, invokes one of its items through MSAA. Run subscribes
 * ClickOnMenuItem to the monitor's popup event before queuing the right-click, so the handler is
 * in place before the menu can appear. The item is matched by its text when one is set, and
 * otherwise by a zero-based index. The handler unsubscribes itself on the first popup it acts on,
 * and the right-click path unsubscribes it if the click throws.
 */
using System;
using System.Collections.Generic;
using mshtml;
using System.Threading;

using SHDocVw;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions
{
    class ClickContextMenu : DOMAction
    {
        public const string ActionName = "ClickContextMenu";
        public const string MenuItemAttr = "contextMenuItem";
        public const string MenuItemIndexAttr = "contextMenuItemIndex";

        /// <summary>
        /// Menu item text; when null or empty, the index below is used instead.
        /// </summary>
        private string _menuItem = null;
        public string MenuItem
        {
            get { return _menuItem; }
            set { _menuItem = value; }
        }

        /// <summary>
        /// Zero-based position of the item; MSAA child ids start at 1, so the value is shifted by
        /// one when the item is invoked.
        /// </summary>
        private int _menuItemIndex = 0;
        public int MenuItemIndex
        {
            get { return _menuItemIndex; }
            set { _menuItemIndex = value; }
        }

        /// <summary>
        /// Written on the thread-pool thread after a successful right-click and read in the monitor
        /// callback, so popups that arrive before the click are ignored.
        /// </summary>
        private bool _rightClicked = false;

        public ClickContextMenu() : base(null) { }

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<String, String> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if ((attributes == null) || (attributes.Count == 0))
                return;

            if (attributes.ContainsKey(MenuItemAttr))
                _menuItem = attributes[MenuItemAttr];

            if (attributes.ContainsKey(MenuItemAttr))
                _menuItem = attributes[MenuItemAttr];

            // Int32.Parse throws a FormatException on non-numeric text.
            if (attributes.ContainsKey(MenuItemIndexAttr))
                _menuItemIndex = Int32.Parse(attributes[MenuItemIndexAttr]);
        }

        public override void StoreFieldsToDictionary(Dictionary<String, String> attributes)
        {
            base.StoreFieldsToDictionary(attributes);

            // Add throws on a duplicate key; a null item text is stored as a null value.
            attributes.Add(MenuItemAttr, _menuItem);
            attributes.Add(MenuItemIndexAttr, _menuItemIndex.ToString());
        }

        public override void Run()
        {
            if (Src != null)
            {
                WindowsMonitor wm = WindowsMonitor.GetInstance();
                wm.OnPopupMenuStart += new WindowsMonitor.PopupMenuHandler(ClickOnMenuItem);
                HighLight();

                // The right-click runs off the calling thread; Run returns without waiting for it
                // or for the menu.
                ThreadPool.QueueUserWorkItem(new WaitCallback(DisplayContextMenu));
            }
        }

        private void DisplayContextMenu(Object state)
        {
            // Reset first, so a popup event that arrives before this right-click has finished is
            // not taken as this menu.
            _rightClicked = false;
            if (Src == null)
                return;

            ScrollIntoView(Src);

            try
            {
                // Clicks one pixel right of and below the point MouseUtil returns; for example,
                // (100, 40) becomes (101, 41).
                System.Drawing.Point p = MouseUtil.GetPosition(Src);
                MouseOp.RightClickAndRestore(p.X + 1, p.Y + 1);
                _rightClicked = true;
            }
            catch (Exception)
            {
                WindowsMonitor wm = WindowsMonitor.GetInstance();
                // Removing a new delegate with the same method and target removes the earlier
                // subscription, because delegates compare by method and target.
                wm.OnPopupMenuStart -= new WindowsMonitor.PopupMenuHandler(ClickOnMenuItem);
            }
        }

        private void ClickOnMenuItem(IntPtr handle, MSAAObject obj)
        {
            // Acts only after this action's own right-click and only with a nonzero handle; other
            // events leave the subscription in place.
            if (_rightClicked && handle != IntPtr.Zero)
            {
                WindowsMonitor wm = WindowsMonitor.GetInstance();
                wm.OnPopupMenuStart -= new WindowsMonitor.PopupMenuHandler(ClickOnMenuItem);
                MSAAObject tempRootObj = new MSAAObject(handle);
                if (!String.IsNullOrEmpty(_menuItem))
                {
                    // MSAA child ids run from 1 to ChildCount. Names are compared ignoring case,
                    // and the first match is invoked; if none matches, nothing is clicked.
                    for (int i = 1; i <= tempRootObj.ChildCount; i++)
                    {
                        Object id = i;
                        string name = tempRootObj.GetName(id);
                        if (String.Compare(name, MenuItem, true) == 0)
                        {
                            tempRootObj.DoDefaultAction(id);
                            break;
                        }
                    }
                }
                else if (_menuItemIndex >= 0 && _menuItemIndex <= tempRootObj.GetChildCount())
                {
                    // Converts the zero-based index to an MSAA child id; for example, index 2
                    // invokes child 3.
                    tempRootObj.DoDefaultAction(_menuItemIndex + 1);
                }
            }
        }


        private static ILog _logger = LogManager.GetLogger(typeof(ClickContextMenu));
    }
}
