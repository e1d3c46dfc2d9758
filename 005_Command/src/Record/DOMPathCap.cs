/*
 * Tracks which page element the mouse is over while recording and turns it into a DOM path, a
 * screen rectangle and an optional highlight. OnRawEvent takes mouseover and mouseout events and,
 * depending on the IEManager capture mode, picks the element to record: an XML document's body, a
 * table or custom table object, a custom object, or the raw element. The choice lands in static
 * fields that the static properties expose. UpateDOMPath then builds the path and position from
 * that element. Highlight and UnHighlight save and restore background styling through per-instance
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using log4net;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Record
{
    public class DOMPathCap
    {
        #region private properties

        /// <summary>
        /// Keys of ElementPosition; UpdateElementPosition writes all four of them.
        /// </summary>
        public const string LeftAttr = "Left";
        public const string TopAttr = "Top";
        public const string WidthAttr = "Width";
        public const string HeightAttr = "Height";

        static ILog _logger = LogManager.GetLogger(typeof(DOMPathCap));
        /// <summary>
        /// Static, so one rectangle is shared by every instance and is replaced whole on each
        /// update.
        /// </summary>
        static Dictionary<string, string> _elementPosition = new Dictionary<string, string>();

        private const string _currentObjectColor = "#00FF66";
        private const string _selectedObjectColor = "#FF0066";

        private const string _keyBackupBackgroundColor = "WebDOMBackgoundColor";
        private const string _keyBackupBackgroundImage = "WebDOMBackgoundImage";
        private const string _keyBackupBorderColor = "WebDOMBorderColor";
        private const string _keyBackupBorderWidth = "WebDOMBorderWidth";
        #endregion

        /// <summary>
        /// Raw element (or chosen table) from the last mouseover. It is compared against the next
        /// event to skip repeats, and cleared on mouseout and Stop.
        /// </summary>
        private static mshtml.IHTMLElement _src;
        private static DOMPathNode _DOMPath;
        /// <summary>
        /// Name of the matched custom object, or null when the element was not found as a custom
        /// object.
        /// </summary>
        private static string _identificationName = null;
        /// <summary>
        /// Element chosen for recording. UpateDOMPath and Highlight act on it.
        /// </summary>
        static IHTMLElement _lastMouseOverElement = null;
        static CustomObject _lastMouseOverCustomObject;
        /// <summary>
        /// Element whose inline style Highlight has currently changed. A non-null value marks that
        /// a saved style in _lastMouseOverElementStyle is waiting to be restored.
        /// </summary>
        private IHTMLElement _lastChangedElement = null;
        private ElementStyle _lastMouseOverElementStyle = new ElementStyle();

        private int _flag = 0;

        /// <summary>
        /// First element entered since the last mouseout. It is set only while null and is reset on
        /// every mouseout, so later mouseovers do not move it.
        /// </summary>
        static IHTMLElement _lastMouseOverElementActual;
        

        /// <summary>
        /// Handles the mouseover and mouseout events of the document.
        /// </summary>
        /// <param name="e"></param>
        public void OnRawEvent(IHTMLEventObj e)
        {
            string eventType = e.type;

            if (eventType == "mouseover" || eventType == "mouseout")
            {
                // Serializes event handling with UpateDOMPath and Highlight on the same instance,
                // since all of them read and write the same tracked element.
                lock (this)
                {
                IHTMLElement currentElement = e.srcElement;
                IHTMLStyle us = currentElement.style;

                switch (eventType)
                {
                    case "mouseout":
                        // The highlight is removed only in XML capture, when the pointer leaves
                        // the body for nothing (toElement null), that is, when it leaves the
                        // document. Every mouseout still clears the tracked state below.
                        if (IEManager.IsCapturingXmlTest
                            && e.srcElement is IHTMLBodyElement
                            && e.fromElement is IHTMLBodyElement
                            && e.toElement == null)
                        {
                            UnHighlight();
                        }
                        _identificationName = null;
                        _src = null;
                        _lastMouseOverElement = null;
                        _lastMouseOverElementActual = null;
                            break;

                    case "mouseover":
                         // Records only the first element after a mouseout, because mouseout
                         // resets this field to null.
                         if (_lastMouseOverElementActual == null) _lastMouseOverElementActual = currentElement;
                        
                        if (GlobalJS.IsEnabled)
                        {
                            if (_src == currentElement) return;

                            if (IEManager.IsCapturingXmlTest)
                            {
                                // In XML capture the whole XML document is the target, so its body
                                // is used whatever node is under the mouse. Pages that are not XML
                                // clear the target.
                                if (HTMLUtil.IsXmlDocument(((currentElement as IHTMLElement).document as IHTMLDocument2)))
                                {
                                    IHTMLElement xmlDocumentBody = ((currentElement as IHTMLElement).document as IHTMLDocument2).body;
                                    MoveOverElement(xmlDocumentBody);
                                }
                                else
                                {
                                    _src = null;
                                    _lastMouseOverElement = null;
                                }
                            }
                            else if (IEManager.IsCapturingTableTest)
                            {
                                // A recognized custom table object takes priority. Otherwise the
                                // nearest enclosing table is used, and an element outside any
                                // table records nothing.
                                NameValuePair customTableObject = DOMPathSearcher.FindCustomTableObject(currentElement);
                                if (customTableObject != null)
                                {
                                    MoveOverCustomObject(customTableObject);
                                }
                                else
                                {
                                    IHTMLElement parentTable = DOMPathSearcher.FindParentTable(currentElement);
                                    if (parentTable != null)
                                    {
                                        _src = parentTable;
                                        MoveOverElement(parentTable);
                                    }
                                    else
                                    {
                                        _src = null;
                                    }
                                    _lastMouseOverElement = null;
                                    _identificationName = null;
                                }
                            }
                            else if (IEManager.IsCapturing || IEManager.IsCapturingObjectTest || IEManager.IsCapturingObjectDetailsView)
                            {
                                // Ordinary capture prefers a recognized custom object and falls
                                // back to the element itself.
                                NameValuePair customObject = DOMPathSearcher.FindCustomObject(currentElement);
                                if (customObject != null)
                                {
                                    MoveOverCustomObject(customObject);
                                }
                                else
                                {
                                    MoveOverElement(currentElement);
                                }
                            }
                            _src = currentElement;
                        }
                        else
                        {
                            _logger.Debug("Glosbaljs enable false:");
                            // With GlobalJS off, repeats are detected against the chosen target
                            // rather than against _src.
                            if (currentElement == _lastMouseOverElement)
                            {
                                return;
                            }
                            _src = currentElement;
                            if (IEManager.IsCapturingXmlTest)
                            {
                                if (HTMLUtil.IsXmlDocument(((currentElement as IHTMLElement).document as IHTMLDocument2)))
                                {
                                    IHTMLElement xmlDocumentBody = ((currentElement as IHTMLElement).document as IHTMLDocument2).body;
                                    MoveOverElement(xmlDocumentBody);
                                }
                                else
                                {
                                    _src = null;
                                    _lastMouseOverElement = null;
                                }
                            }
                            else if (IEManager.IsCapturingTableTest)
                            {
                                IHTMLElement parentTable = DOMPathSearcher.FindParentTable(currentElement);
                                if (parentTable != null)
                                {
                                    _src = parentTable;
                                    MoveOverElement(parentTable);
                                }
                                else
                                {
                                    _src = null;
                                    _lastMouseOverElement = null;
                                }
                            }
                            else
                            {
                                MoveOverElement(currentElement);
                            }
                        }
                        break;
                }

                    }  
            }
        }

        /// <summary>
        /// Frames, framesets and iframes are never chosen, so the previous target stays in place
        /// when the mouse is over a frame element.
        /// </summary>
        private void MoveOverElement(IHTMLElement src)
        {
            if (src == null) return;
            if (src is IHTMLFrameElement || src is IHTMLFrameSetElement || src is IHTMLIFrameElement) return;
            _logger.Debug("MoveOverElement "+src.tagName);
            _lastMouseOverElement = src;
        }

        
        /// <summary>
        /// The matched value can be a CustomObject, whose wrapped element becomes the target, or a
        /// plain element. For any other value the target is left unchanged, but the name is still
        /// recorded.
        /// </summary>
        private void MoveOverCustomObject(NameValuePair customObject)
        {
            if (customObject.Value is CustomObject)
            {
                _lastMouseOverCustomObject = customObject.Value as CustomObject;
                _lastMouseOverElement = _lastMouseOverCustomObject.CustomObjectElement;
            }
            else if (customObject.Value is IHTMLElement)
            {
                _lastMouseOverElement = customObject.Value as IHTMLElement;
            }
            _identificationName = customObject.Name;
        }

        /// <summary>
        /// Does nothing while no target is set. If path generation throws, the error is logged, the
        /// previous _DOMPath is kept and the position is not updated.
        /// </summary>
        public void UpateDOMPath()
        {
            lock (this)
            {
                try
                {
                    if (_lastMouseOverElement != null)
                    {
                        if (IEManager.IsCapturingXmlTest)
                        {
                            // In XML capture the path is the document's window node and not a path
                            // to one element.
                            _DOMPath = DOMPathCreator.GetWindowNode(((_lastMouseOverElement as IHTMLElement).document as IHTMLDocument2) as IHTMLDocument2);
                        }
                        else
                        {
                            _DOMPath = DOMPathCreator.GenerateDomPath(_lastMouseOverElement, true);
                        }
                        UpdateElementPosition(_lastMouseOverElement);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Generate Dom Path failed", e);
                }
            }
        }

        /// <summary>
        /// Stores the element rectangle as strings. For example, a rectangle at x 10, y 20, 100
        /// wide and 30 high gives Left "10", Top "20", Width "100", Height "30". Width and Height
        /// are sizes, not right and bottom edges.
        /// </summary>
        public void UpdateElementPosition(IHTMLElement src)
        {
            if (src != null)
            {
                _elementPosition.Clear();
                Rectangle elementRect = MouseUtil.GetElementRect(src);
                _elementPosition.Add(LeftAttr, elementRect.Left.ToString());
                _elementPosition.Add(TopAttr, elementRect.Top.ToString());
                _elementPosition.Add(WidthAttr, elementRect.Width.ToString());
                _elementPosition.Add(HeightAttr, elementRect.Height.ToString());
            }
            
        }

        public void Highlight()
        {
            Highlight(this, ref _lastMouseOverElement, ref _lastChangedElement, ref _lastMouseOverElementStyle, _currentObjectColor);
        }

        /// <summary>
        /// Static so callers can pass their own tracked fields. Changes are made by ref, so the
        /// caller's lastChangedElement and saved style are updated.
        /// </summary>
        public static void Highlight(object objPerformAction, ref IHTMLElement lastMouseOverElement, ref IHTMLElement lastChangedElement, ref ElementStyle lastMouseOverElementStyle, string currentObjectColor)
        {
            lock (objPerformAction)
            {
                // Skips an element that is already highlighted. Otherwise the saved style would be
                // overwritten with the highlight color.
                if (lastMouseOverElement != null && lastMouseOverElement != lastChangedElement)
                {
                    try
                    {
                        // The element is marked as changed before the style reads. If a later step
                        // throws, RestoreStyle still treats it as changed.
                        lastChangedElement = lastMouseOverElement;
                        // Computed (current) style is saved, so the values restored later are the
                        // ones the element actually displayed.
                        IHTMLCurrentStyle currentStyle = (lastMouseOverElement as IHTMLElement2).currentStyle;
                        lastMouseOverElementStyle._bgColor = currentStyle.backgroundColor as string;
                        lastMouseOverElementStyle._bgImage = currentStyle.backgroundImage;
                        lastMouseOverElementStyle._bdWidth = currentStyle.borderWidth;
                        lastMouseOverElementStyle._bdColor = currentStyle.borderColor;
                        lastMouseOverElementStyle._bgImg = lastMouseOverElement.getAttribute("background", 0) as string;
                        // The legacy background attribute can draw an image over the color. It is
                        // saved in _bgImg and removed so the highlight color shows.
                        lastMouseOverElement.removeAttribute("background", 0);
                        lastMouseOverElement.style.backgroundColor = currentObjectColor;
                        lastMouseOverElement.style.backgroundImage = "none";
                    }
                    catch (Exception e)
                    {
                        _logger.Warn("Error happened when changing the style of an element.", e);
                    }
                }
            }
        }

        public void UnHighlight()
        {
            UnHighlight(this, ref _lastMouseOverElement, ref _lastChangedElement, ref _lastMouseOverElementStyle);
        }

        /// <summary>
        /// Clears lastChangedElement after restoring, so a later Highlight on the same element
        /// applies again.
        /// </summary>
        public static void UnHighlight(object objPerformAction, ref IHTMLElement lastMouseOverElement, ref IHTMLElement lastChangedElement, ref ElementStyle lastMouseOverElementStyle)
        {
            lock (objPerformAction)
            {
                RestoreStyle(ref lastMouseOverElement, ref lastChangedElement, ref lastMouseOverElementStyle);
                lastChangedElement = null;
            }
        }

        private void RestoreStyle()
        {
            RestoreStyle(ref _lastMouseOverElement, ref _lastChangedElement, ref _lastMouseOverElementStyle);
        }

        private static void RestoreStyle(ref IHTMLElement lastMouseOverElement, ref IHTMLElement lastChangedElement, ref ElementStyle lastMouseOverElementStyle)
        {
            // Nothing to restore when no element was changed. Frame elements are skipped as well.
            if (lastChangedElement == null || lastChangedElement is IHTMLFrameElement || lastChangedElement is IHTMLFrameSetElement || lastChangedElement is IHTMLIFrameElement) return;
            try
            {
                string bgColor = lastMouseOverElementStyle._bgColor;
                string bgImg = lastMouseOverElementStyle._bgImg;
                string bgImage = lastMouseOverElementStyle._bgImage;

                IHTMLStyle lastChangedStyle = lastChangedElement.style;
                if (lastChangedStyle != null)
                {
                    // Drops the inline highlight values first. Saved values are written back only
                    // when non-empty, so an element with no saved color is left with none inline.
                    lastChangedStyle.removeAttribute("backgroundcolor", 0);
                    lastChangedStyle.removeAttribute("background", 0);
                }
                if (!String.IsNullOrEmpty(bgColor))
                {
                    lastChangedElement.style.backgroundColor = bgColor;
                }
                if (!String.IsNullOrEmpty(bgImg))
                {
                    lastChangedElement.setAttribute("background", bgImg, 0);
                }
                if (!String.IsNullOrEmpty(bgImage))
                {
                    lastChangedElement.style.backgroundImage = bgImage;
                }
           }
            catch (Exception e)
            {
                _logger.Warn("Error happened when restoring the style of an element.", e);
            }
        }

        /// <summary>
        /// Restores any highlight and drops the tracked source and path. The element position and
        /// the custom object fields keep their last values.
        /// </summary>
        public void Stop()
        {
            RestoreStyle();
            _src = null;
            _DOMPath = null;
        }

        
        /// <summary>
        /// Last path built by UpateDOMPath, or null after Stop or before any path is built.
        /// </summary>
        public static DOMPathNode DOMPath
        {
            get { return DOMPathCap._DOMPath; }
        }

        public static IHTMLElement Src
        {
            get { return DOMPathCap._src; }
            set { DOMPathCap._src = value; }
        }

        public static IHTMLElement LastElement
        {
            get { return _lastMouseOverElement; }
        }

        public static CustomObject LastCustomObject
        {
            get { return _lastMouseOverCustomObject; }
        }

        public static IHTMLElement LastElementActual
        {
            get { return _lastMouseOverElementActual; }
        }

        public static string IdentificationName
        {
            get { return _identificationName;}
        }

        public static Dictionary<string, string> ElementPosition
        {
            get { return _elementPosition; }
        }
    }
}
