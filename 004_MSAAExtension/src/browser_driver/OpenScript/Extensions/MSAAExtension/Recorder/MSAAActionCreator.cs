/*
 * Builds MSAA action objects for the collector and sends them to the OpenScript controller. Each
 * builder goes through CreateAction. It accepts only ActiveX-hosted objects and lets extensions
 * veto the action. ObjectPath may resolve a different valid object, in which case a mouse click on
 * that object is recorded instead. It then attaches a generated MSAA path, and an action without a
 * path is dropped. Set-text and check actions are built on a new thread after a 200 ms delay.
 */
using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Recorder
{
    public class MSAAActionCreator
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MSAAActionCreator));
        private MSAAActionCollector _actionCollector;

        public MSAAActionCreator(MSAAActionCollector collector)
        {
            _actionCollector = collector;
        }

        /// <summary>
        /// Sends a click at an absolute screen point together with its offset from the object's
        /// top-left corner. Example: a click at (150, 80) on an object whose rectangle starts at
        /// (100, 60) gives offset (50, 20). Nothing is sent here when CreateAction returns null,
        /// which includes the case where it already sent a substitute click.
        /// </summary>
        public void CreateMouseClickAction(MSAAObject eventObj, int x, int y)
        {
            MSAAMouseClick action = CreateAction(eventObj, typeof(MSAAMouseClick)) as MSAAMouseClick;
            if (action != null)
            {
                System.Drawing.Rectangle rect = eventObj.GetRect();
                action.ScreenX = x;
                action.ScreenY = y;
                action.OffsetX = x - rect.Left;
                action.OffsetY = y - rect.Top;
                SendAction(action);
            }
        }

        /// <summary>
        /// Like CreateMouseClickAction but returns the click unsent, for CheckMouseClick to send
        /// later. The coordinates from x and y are written only when all four fields read 1;
        /// otherwise the values already on the action are kept, such as those CreateAction set from
        /// InitPoint for a substituted object.
        /// </summary>
        public MSAAMouseClick GetMouseClickAction(MSAAObject eventObj, int x, int y)
        {
            MSAAMouseClick action = CreateAction(eventObj, typeof(MSAAMouseClick), false) as MSAAMouseClick;
            if (action != null)
            {
                if (action.ScreenX == 1 && action.ScreenY == 1 && action.OffsetX == 1 && action.OffsetY == 1)
                {
                    System.Drawing.Rectangle rect = eventObj.GetRect();
                    action.ScreenX = x;
                    action.ScreenY = y;
                    action.OffsetX = x - rect.Left;
                    action.OffsetY = y - rect.Top;
                }
                return action;
            }
            return null;
        }

        public void CreateClickAction(MSAAObject eventObj)
        {
            MSAAClick action = CreateAction(eventObj, typeof(MSAAClick)) as MSAAClick;
            if (action != null)
            {
                SendAction(action);
            }
        }

        /// <summary>
        /// Returns at once; the action is built and sent on a new thread.
        /// </summary>
        public void CreateSetTextAction(MSAAObject eventObj)
        {
            System.Threading.Thread t = new System.Threading.Thread(CreateSetTextActionAsync);
            t.Start(eventObj);
        }

        /// <summary>
        /// Sleeps 200 ms first, so the recorded value is the field's content 200 ms after the
        /// key-up, not at the moment of the event.
        /// </summary>
        private void CreateSetTextActionAsync(Object obj)
        {
            System.Threading.Thread.Sleep(200);
            MSAAObject eventObj = obj as MSAAObject;
            MSAASetText action = CreateAction(eventObj, typeof(MSAASetText)) as MSAASetText;
            if (action != null)
            {
                action.Value = eventObj.GetValue();
                SendAction(action);
            }
        }

        public void CreateCheckAction(MSAAObject eventObj)
        {
            System.Threading.Thread t = new System.Threading.Thread(CreateCheckActionAsync);
            t.Start(eventObj);
        }

        /// <summary>
        /// Likewise reads the checked state 200 ms after the click, outside the collector's lock.
        /// </summary>
        private void CreateCheckActionAsync(Object obj)
        {
            System.Threading.Thread.Sleep(200);
            MSAAObject eventObj = obj as MSAAObject;
            MSAACheck action = CreateAction(eventObj, typeof(MSAACheck)) as MSAACheck;
            if (action != null)
            {
                action.IsChecked = eventObj.IsChecked();
                SendAction(action);
            }
        }

        /// <summary>
        /// The action targets the list or combo box, with the item's name as option text. An option
        /// index is set only when more than one child shares that name, compared
        /// case-insensitively. It is the position of the child equal to the item, taken once at
        /// least two same-named children have been counted. Example: for children A, B, A with the
        /// third A clicked, the count reaches 2 at i = 2, giving OptionIndex 2. If no equal child
        /// follows the second match, the index is 0.
        /// </summary>
        public void CreateSelectAction(MSAAObject eventObj, MSAAObject parent)
        {
            MSAASelect action = CreateAction(parent, typeof(MSAASelect)) as MSAASelect;
            if (action != null)
            {
                MSAAObject[] children = parent.GetChildren();
                if (children != null && children.Length > 1)
                {
                    bool found = false;
                    int sameNameCount = 0;
                    for (int i = 0; i < children.Length; i++)
                    {
                        MSAAObject child = children[i];
                        if (String.Compare(child.Name, eventObj.Name, true) == 0)
                        {
                            sameNameCount++;
                        }
                        if (sameNameCount > 1 && child.Equals(eventObj))
                        {
                            action.OptionIndex = i;
                            found = true;
                            break;
                        }
                    }
                    if (sameNameCount > 1 && !found)
                    {
                        action.OptionIndex = 0;
                    }
                }
                action.OptionText = eventObj.Name;
                SendAction(action);
            }
        }

        /// <summary>
        /// Recorded against the root menu that GetRootMenu returns, with the path down to the
        /// clicked item stored in NodePath.
        /// </summary>
        public void CreateSelectNodeAction(MSAAObject eventObj)
        {
            string nodePath;
            MSAAObject rootObj = MSAASelectNode.GetRootMenu(eventObj, out nodePath);
            MSAASelectNode action = CreateAction(rootObj, typeof(MSAASelectNode)) as MSAASelectNode;
            if (action != null)
            {
                action.NodePath = nodePath;
                SendAction(action);
            }
        }

        /// <summary>
        /// Both points are made relative to the object's rectangle as read now, when the release is
        /// handled.
        /// </summary>
        public void CreateDragDropAction(MSAAObject eventObj, int fromX, int fromY, int toX, int toY)
        {
            MSAADragDrop action = CreateAction(eventObj, typeof(MSAADragDrop)) as MSAADragDrop;
            if (action != null)
            {
                System.Drawing.Rectangle rect = eventObj.GetRect();
                int left = rect.Left;
                int top = rect.Top;
                action.FromX = fromX - left;
                action.FromY = fromY - top;
                action.ToX = toX - left;
                action.ToY = toY - top;
                SendAction(action);
            }
        }

        private MSAAAction CreateAction(MSAAObject eventObj, Type actionType)
        {
            return CreateAction(eventObj, actionType, true);
        }

        /// <summary>
        /// Common builder; objects that are not ActiveX yield null, so nothing is recorded for
        /// them. For ActiveX objects, an extension or the object-code rule may veto the action.
        /// When GetValidObject returns a different object, a set-text is dropped and any other
        /// action becomes a mouse click on that object at the event's InitPoint. That click is sent
        /// here with null returned when sendAction is true, and returned unsent otherwise. A null
        /// path at either stage yields null.
        /// </summary>
        private MSAAAction CreateAction(MSAAObject eventObj, Type actionType, bool sendAction)
        {
            int msaaIndex = -1;
            IHTMLElement element = eventObj.HTMLElement;
            if (eventObj.IsActiveX())
            {
                if (IgnoreAction(element, actionType))
                {
                    return null;
                }
                MSAAObject validObj = ObjectPath.GetValidObject(eventObj, out msaaIndex, sendAction);
                if (!validObj.Equals(eventObj))
                {
                    if (typeof(MSAASetText) == actionType)
                    {
                        return null;
                    }
                    System.Drawing.Rectangle rect = validObj.GetRect();
                    System.Drawing.Point pt = eventObj.InitPoint;
                    MSAAMouseClick mouseClickAction = new MSAAMouseClick();
                    mouseClickAction.TargetObject = validObj;
                    mouseClickAction.Src = element;
                    mouseClickAction.Path = ObjectPath.GenerateMSAAPath(validObj, msaaIndex);
                    if (mouseClickAction.Path == null)
                    {
                        return null;
                    }
                    mouseClickAction.ScreenX = pt.X;
                    mouseClickAction.ScreenY = pt.Y;
                    mouseClickAction.OffsetX = pt.X - rect.Left;
                    mouseClickAction.OffsetY = pt.Y - rect.Top;
                    if (sendAction)
                    {
                        SendAction(mouseClickAction);
                        return null;
                    }
                    else
                    {
                        return mouseClickAction;
                    }
                }
            }
            else
            {
                return null;
            }
            // Activator requires a public parameterless constructor on actionType.
            MSAAAction action = Activator.CreateInstance(actionType) as MSAAAction;
            action.TargetObject = eventObj;
            action.Src = element;
            action.Path = ObjectPath.GenerateMSAAPath(eventObj, msaaIndex);
            if (action.Path != null)
            {
                return action;
            }
            else
            {
                return null;
            }
        }

        public void SendAction(MSAAAction action)
        {
            OpenScriptController.Instance.SendMessage(action);
        }

        /// <summary>
        /// True when an extension's OnBeforeCreateAction claims the element. It is also true for an
        /// object element whose code ends with the suffix tested below; the code comes from its
        /// code property or, if that is empty, from the first PARAM named "code"
        /// (case-insensitive). A null element is never ignored.
        /// </summary>
        private bool IgnoreAction(IHTMLElement element, Type actionType)
        {
            if (element != null)
            {
                if (ExtensionManager.OnBeforeCreateAction(MSAAToolbarExtension.MSAA_GUID, "MSAA", element, actionType))
                {
                    return true;
                }
                IHTMLObjectElement objectElement = element as IHTMLObjectElement;
                if (objectElement != null)
                {
                    string code = objectElement.code;
                    if (String.IsNullOrEmpty(code))
                    {
                        IHTMLElement2 element2 = objectElement as IHTMLElement2;
                        IHTMLElementCollection paramElements = element2.getElementsByTagName("PARAM");
                        if (paramElements != null && paramElements.length > 0)
                        {
                            for (int i = 0; i < paramElements.length; i++)
                            {
                                IHTMLParamElement paramElement = paramElements.item(i, i) as IHTMLParamElement;
                                if (String.Compare(paramElement.name, "code", true) == 0)
                                {
                                    code = paramElement.value;
                                    break;
                                }
                            }
                        }
                    }
                    if (!String.IsNullOrEmpty(code) && code.EndsWith("forms.engine.Main", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
