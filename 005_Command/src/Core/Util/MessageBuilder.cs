/*
 * Maps message names to the classes that handle them and turns serialized messages into handler
 * objects. The static constructor fills a shared name-to-type table with the built-in browser
 * actions, DOM actions, commands, dialog handlers and notification bar handlers. RegisterMessage
 * can add further entries at run time. LoadMessageFromString parses a string through
 * MessageXMLSerializer into MessageData and looks its Name up in the table. It then creates an
 * instance of the matching type and lets that instance load its own fields from the parsed data.
 */
using System;
using System.Collections.Generic;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class MessageBuilder
    {
        #region "constructor, destructor"

        /// <summary>
        /// Static field initializers run before this body, so _types already exists here even
        /// though it is declared further down. Dictionary.Add throws on a repeated key, so every
        /// name in this list must be distinct. Otherwise the type initializer fails and every later
        /// use of MessageBuilder throws.
        /// </summary>
        static MessageBuilder()
        {
            // Keys are the names carried in MessageData.Name and are matched case-sensitively;
            // they need not equal the class names.
            _types.Add("BrowserBack", typeof(Actions.BrowserActions.BrowserBack));
            _types.Add("BrowserForward", typeof(Actions.BrowserActions.BrowserForward));
            _types.Add("BrowserRefresh", typeof(Actions.BrowserActions.BrowserRefresh));
            _types.Add("Navigate", typeof(Actions.BrowserActions.Navigate));
            _types.Add("PageComplete", typeof(Actions.BrowserActions.PageComplete));
            _types.Add("CapturePage", typeof(Actions.BrowserActions.CapturePage));
            // The wire name and the class name differ here: "CloseWindow" creates WindowClose.
            _types.Add("CloseWindow", typeof(Actions.BrowserActions.WindowClose));

            // Closing the whole browser is handled by a command type, unlike the window-level
            // browser actions above.
            _types.Add("CloseBrowser", typeof(Command.CloseBrowser));

            // DOM actions: user interactions such as clicks, typing, key presses, context menus,
            // dragging and scrolling replayed on page elements.
            _types.Add("Check", typeof(Actions.DOMActions.Check));
            _types.Add("Click", typeof(Actions.DOMActions.Click));
            _types.Add("MouseClick", typeof(Actions.DOMActions.MouseClick));
            _types.Add("DoubleClick", typeof(Actions.DOMActions.DoubleClick));
            _types.Add("MouseOver", typeof(Actions.DOMActions.MouseOver));
            _types.Add("Select", typeof(Actions.DOMActions.Select));
            _types.Add("SetText", typeof(Actions.DOMActions.SetText));
            _types.Add("Focus", typeof(Actions.DOMActions.Focus));
            _types.Add("EnterPressed", typeof(Actions.DOMActions.EnterPressed));
            _types.Add("TabPressed", typeof(Actions.DOMActions.TabPressed));
            _types.Add("ShowContextMenu", typeof(Actions.DOMActions.ShowContextMenu));
            _types.Add("ClickContextMenu", typeof(Actions.DOMActions.ClickContextMenu));
            _types.Add("DragTo", typeof(Actions.DOMActions.DragTo));
            _types.Add("Scroll", typeof(Actions.DOMActions.Scroll));
            // From here the table mixes types from Command and Command.DOMCommands, so the
            // namespace of each entry has to be read individually.
            _types.Add("DOMHighlight", typeof(Command.DOMCommands.DOMHighlightCommand));
            _types.Add("DOMSelectElement", typeof(Command.DOMCommands.DOMSelectElementCommand));
            _types.Add("GetDomChildren", typeof(Command.DOMCommands.GetDomChildrenCommand));
            _types.Add("GetDomPath", typeof(Command.DOMCommands.GetDomPathCommand));
            _types.Add("GetCustomElement", typeof(Command.DOMCommands.GetCustomElementCommand));
            // This entry resolves to the Command namespace, not Command.DOMCommands, although it
            // sits among DOM commands.
            _types.Add("GetCustomTable", typeof(Command.GetCustomTableCommand));
            _types.Add("GetAllAttribute", typeof(Command.DOMCommands.GetAllAttributeCommand));
            // "ExecJavaScript" creates ExecuteJavaScriptCommand, while "ExecJavaScriptWithResult"
            // below maps to a separate type.
            _types.Add("ExecJavaScript", typeof(Command.ExecuteJavaScriptCommand));
            _types.Add("ExecJavaScriptWithResult", typeof(Command.ExecuteJavaScriptWithResultCommand));
            _types.Add("GetHtml", typeof(Command.GetHtmlCommand));
            _types.Add("GetXML", typeof(Command.GetXmlCommand));
            _types.Add("GetObjectTree", typeof(Command.GetObjectTreeCommand));
            _types.Add("GetRecordedURL", typeof(Command.GetRecordedURLCommand));
            _types.Add("GetResponseTime", typeof(Command.GetResponseTimeCommand));
            _types.Add("GetTable", typeof(Command.DOMCommands.GetTableCommand));
            _types.Add("GetDisplayText", typeof(Command.DOMCommands.GetDisplayTextCommand));
            _types.Add("GetChildren", typeof(Command.GetChildrenCommand));

            // Dialog handlers are nested types of DialogManager: one per dialog kind, plus
            // "HandleUnknown" for dialogs of any other kind.
            _types.Add("HandleConfirm", typeof(DialogManager.HandleConfirmMessage));
            _types.Add("HandlePrompt", typeof(DialogManager.HandlePromptMessage));
            _types.Add("HandleAlert", typeof(DialogManager.HandleAlertMessage));
            _types.Add("HandleLogin", typeof(DialogManager.HandleLoginMessage));
            _types.Add("HandleUnknown", typeof(DialogManager.HandleUnknownMessage));

            // Reading the notification bar is a command; clicking, selecting and reading text go
            // through NotificationBarManager's nested message types below.
            _types.Add("GetNotificationBar", typeof(Command.GetNotificationBarCommand));
            _types.Add("NotificationBarClickButton", typeof(NotificationBarManager.HandleNotificationBarButtonMessage));
            _types.Add("NotificationBarSelectOption", typeof(NotificationBarManager.HandleNotificationBarSelectOptionMessage));
            _types.Add("NotificationBarGetText", typeof(NotificationBarManager.HandleNotificationBarGetTextMessage));

            // Element lookup commands: by focus, id, name, tag, class, position and tree relation
            // (parent, children, siblings), plus highlighting, JavaScript calls and capture.
            _types.Add("GetFocusedWindow", typeof(Command.GetFocusedWindowCommand));
            _types.Add("GetCustomElements", typeof(Command.GetCustomElementsCommand));
            _types.Add("GetAllChildrenCustomElements", typeof(Command.GetAllChildrenCustomElementsCommand));
            _types.Add("ClearSelection", typeof(Command.DOMCommands.ClearSelectionCommand));
            _types.Add("GetElementPosition", typeof(Command.DOMCommands.GetElementPositionCommand));
            _types.Add("CaptureObject", typeof(Command.CaptureObjectCommand));
            _types.Add("Highlight", typeof(Command.HighlightCommand));
            _types.Add("UnHighlight", typeof(Command.UnHighlightCommand));
            _types.Add("ExecJSFunction", typeof(Command.ExecuteJSFunctionCommnad));
            _types.Add("GetJsObject", typeof(Command.GetJsObjectCommand));
            _types.Add("FindComponentsInJQuery", typeof(Command.FindComponentsInJQueryCommand));
            _types.Add("GetElementById", typeof(Command.GetElementByIdCommand));
            _types.Add("GetElementsByName", typeof(Command.GetElementsByNameCommand));
            _types.Add("GetElementsByTagName", typeof(Command.GetElementsByTagNameCommand));
            _types.Add("GetElementsByClassName", typeof(Command.GetElementsByClassNameCommand));
            _types.Add("GetParent", typeof(Command.DOMCommands.GetParentCommand));
            _types.Add("GetElementChildren", typeof(Command.DOMCommands.GetElementChildrenCommand));
            _types.Add("GetElementNextSibling", typeof(Command.DOMCommands.GetElementNextSiblingCommand));
            _types.Add("GetElementPreviousSibling", typeof(Command.DOMCommands.GetElementPreviousSiblingCommand));
            _types.Add("ScreenCapture", typeof(Command.ScreenCaptureCommnand));

            // "GetAllChildren" is a separate entry from "GetChildren" and "GetElementChildren" and
            // creates its own type.
            _types.Add("GetAllChildren", typeof(Command.GetAllChildrenCommand));
            _types.Add("SetBrowserLocation", typeof(Command.SetBrowserLocationCommand));

            // Browser-state commands: clearing cookies and caches, and reading the title, status
            // bar, attributes, dismissed alerts, script errors, windows and ready state.
            _types.Add("ClearCookies", typeof(Command.ClearCookiesCommnad));
            _types.Add("ClearHTTPCaches", typeof(Command.ClearHTTPCachesCommand));
            _types.Add("ClearPersistenceCookies", typeof(Command.ClearPersistenceCookieCommnad));
            _types.Add("GetPageTitle", typeof(Command.GetPageTitleCommand));
            _types.Add("GetStatusBarText", typeof(Command.GetStatusBarTextCommand));
            _types.Add("GetAttribute", typeof(Command.DOMCommands.GetAttributeCommand));
            _types.Add("GetDismissedAlertDialog", typeof(Command.GetDismissedAlertDialogCommand));
            _types.Add("GetJavaScriptError", typeof(Command.GetJavaScriptErrorCommand));
            _types.Add("GetWindowCount", typeof(Command.GetWindowCountCommand));
            _types.Add("GetWindowTitle", typeof(Command.GetWindowTitleCommand));
            _types.Add("GetReadyState", typeof(Command.GetReadyStateCommand));

            // Commands that act on an element selected through JavaScript or fire JavaScript
            // events.
            _types.Add("SetSelectedJSElement", typeof(Command.DOMCommands.SetSelectedJSElementCommand));
            _types.Add("FireJSEvent", typeof(Command.DOMCommands.FireJSEventCommand));

            // Commands that count and index elements and locate table cells and rows;
            // "GetContentDocument" is the last built-in name.
            _types.Add("GetDocumentCounts", typeof(Command.GetDocumentCountsCommand));
            _types.Add("GetElementsFromJsFunction", typeof(Command.GetElementsFromJsFunctionCommand));
            _types.Add("GetAllElements", typeof(Command.GetAllElementsCommand));
            _types.Add("GetAllElementsCount", typeof(Command.GetAllElementsCountCommand));
            _types.Add("GetAllCustomElements", typeof(Command.GetAllCustomElementsCommand));
            _types.Add("GetElementIndexByUniqueId", typeof(Command.GetElementIndexByUniqueIdCommand));
            _types.Add("GetCustomElementIndexByUniqueId", typeof(Command.GetCustomElementIndexByUniqueIdCommand));
            _types.Add("GetCellElement", typeof(Command.GetCellElementCommand));
            _types.Add("GetElementInCell", typeof(Command.GetElementInCellCommand));
            _types.Add("GetRowIndexByColumnValue", typeof(Command.GetRowIndexByColumnValueCommand));
            _types.Add("GetContentDocument", typeof(Command.GetContentDocumentCommand));
        }

        #endregion


        private static ILog _logger = LogManager.GetLogger(typeof(MessageBuilder));
        /// <summary>
        /// Shared registry. The static constructor fills it once, and afterwards only
        /// RegisterMessage adds to it; nothing shown removes entries.
        /// </summary>
        private static Dictionary<string, Type> _types = new Dictionary<string, Type>();

        /// <summary>
        /// Adds a custom name-to-handler mapping. Null or empty names, a null handler and names
        /// already present are ignored silently, so built-in entries cannot be replaced and the
        /// first registration of a name wins. The handler type must meet the requirements
        /// CreateMessageInstance places on it.
        /// </summary>
        public static void RegisterMessage(string message, Type handler)
        {
            if (!string.IsNullOrEmpty(message) && handler != null)
            {
                if (!_types.ContainsKey(message))
                {
                    _types.Add(message, handler);
                }
            }
        }

        /// <summary>
        /// Scans the keys one by one and compares with string.Equals, so the match is ordinal and
        /// case-sensitive. "click" finds nothing, while "Click" creates a Click. Returns null when
        /// no key matches, including when message.Name is null.
        /// </summary>
        private static MessageBase CreateMessageInstance(MessageData message)
        {
            foreach (string name in _types.Keys)
            {
                if (name.Equals(message.Name))
                {
                    Type t = _types[name];
                    // The registered type needs a public parameterless constructor for
                    // Activator.CreateInstance. It must also derive from MessageBase, because
                    // result is used without a null check.
                    MessageBase result = Activator.CreateInstance(t) as MessageBase;
                    // Load fills the new handler from the parsed data, so each message type reads
                    // its own fields.
                    result.Load(message);
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null both for a null or empty string and for a message whose name is not
        /// registered, so callers must treat null as "no handler".
        /// </summary>
        public static MessageBase LoadMessageFromString(string str)
        {
            if (str == null || str.Length == 0)
            {
                return null;
            }
            // Parsing happens before the lookup, so the name comes from the serialized content,
            // not from the caller.
            MessageData temp = MessageXMLSerializer.Load(str);
            return CreateMessageInstance(temp);
        }



    }
}
