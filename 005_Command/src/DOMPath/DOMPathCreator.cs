/*
 * Builds DOMPathNode chains that locate an HTML element, frame, browser window or dialog, for
 * recording and playback in Internet Explorer. A chain is a singly linked list joined through
 * Next. It usually starts with a window node, followed by a document node or frame nodes, and ends
 * with one or more element nodes. GenerateDomPath picks one of two ways to build the chain. In
 * HttpRequest recorder mode it walks frames recursively from each browser's top document.
 * Otherwise it takes the window and document from the recorder's collectors, then adds an Open UI
 * container/control pair, a form and its field, or a plain element, and finally fills in missing
 * element indexes by searching the document. COM objects obtained along the way are passed to
 * ComUtil.SafeReleaseComObject once they have been read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using System.Xml;
using SHDocVw;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DomPath
{
    /// <summary>
    /// Holds only static helpers; the shared state they read is the logger, the IEManager mode
    /// flags and the recorder or player collections.
    /// </summary>
    public class DOMPathCreator
    {
        /// <summary>
        /// Receives debug and error messages when COM property reads or dialog enumeration fail, so
        /// path building can carry on with partial data.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(DOMPathCreator));

        /// <summary>
        /// Returns a two-node chain (window, then document) when a recording or capture mode is
        /// active and doc matches a document held by one of the recorder's DOMActionCollectors. The
        /// window index is the browser's BrowserIndex. The document index is the matching
        /// collector's position within that browser's list. Returns null when doc is null, no such
        /// mode is active, or no collector document matches.
        /// </summary>
        public static DOMPathNode GetWindowNode(IHTMLDocument2 doc)
        {
            if (doc == null)
                return null;
            else if (IEManager.IsCapturing || IEManager.IsCapturingObjectTest || IEManager.IsCapturingTableTest || IEManager.IsCapturingXmlTest || IEManager.IsRecording || IEManager.IsCapturingObjectDetailsView)
            {
                foreach (BrowserActionCollector bac in IEManager.Instance.ActionRecorder.BrowserActionCollectors)
                {
                    // Counts the collectors examined within the current browser and resets for
                    // each browser. Example: if the third collector matches, the document gets
                    // index "2".
                    Int32 i = 0;
                    foreach (DOMActionCollector coll in bac.DOMActionCollectors)
                    {
                        // A failed comparison still advances i, so the index stays aligned with
                        // list position even if a collector's document can no longer be read.
                        try
                        {
                            if (FrameUtil.IsDocumentEqual(doc, coll.Document))
                            {
                                DOMPathNode window = new DOMPathNode();
                                window.Type = DOMPathNode.NodeType.window;
                                window.Attributes.Add("index", bac.BrowserIndex.ToString());
                                window.Attributes.Add("title", BrowserUtil.GetWindowTitle(bac.BrowserIndex));
                                DOMPathNode documentNode = new DOMPathNode();
                                documentNode.Type = DOMPathNode.NodeType.document;
                                documentNode.Attributes.Add("index", i.ToString());

                                // Failures while reading url, location or name are only logged;
                                // the window node is still returned with whatever document
                                // attributes were added before the failure.
                                try
                                {
                                    documentNode.Attributes.Add("url", doc.url);
                   
                                    // Only documents after position 0 get a src attribute, taken
                                    // from the document's location href.
                                    if (i > 0)
                                    {
                                        IHTMLLocation docLocation = doc.location;
                                        documentNode.Attributes.Add("src", docLocation.href);
                                        ComUtil.SafeReleaseComObject(docLocation);
                                    }
                                    IHTMLWindow2 win = doc.parentWindow;
                                    string name = win.name;
                                    // frameElement is set when the document is hosted in a frame
                                    // element; an empty window name then falls back to that
                                    // element's name.
                                    IHTMLFrameBase frame = (win as IHTMLWindow4).frameElement;
                                    if (String.IsNullOrEmpty(name) && frame != null)
                                    {
                                        name = frame.name;
                                    }
                                    documentNode.Attributes.Add("name", name);
                                    ComUtil.SafeReleaseComObject(frame);
                                    ComUtil.SafeReleaseComObject(win);
                                }
                                catch (Exception ex)
                                {
                                    _logger.Debug("exception: " + ex);
                                }
                                // The document node is always linked after the window, so callers
                                // can rely on root.Next being non-null.
                                window.Next = documentNode;
                                return window;
                            }
                            else
                            {
                                i++;
                            }
                        }
                        catch (Exception ex)
                        {
                            i++;
                        }
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Mirrors GetWindowNode for playback. It searches the player's BrowserActionPlayers and
        /// their DOMActionPlayers, and only while IEManager.IsPlaybacking is set. Changes to
        /// attribute names or index rules must be made in both methods, or recorded paths will stop
        /// matching during playback.
        /// </summary>
        public static DOMPathNode GetWindowNodePlayback(IHTMLDocument2 doc)
        {
            if (doc == null)
                return null;
            else if (IEManager.IsPlaybacking)
            {
                foreach (BrowserActionPlayer bac in IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection)
                {
                    // Resets per browser and becomes the document index, exactly as in the
                    // recording variant.
                    Int32 i = 0;
                    foreach (DOMActionPlayer coll in bac.DOMActionPlayers)
                    {
                        try
                        {
                            if (FrameUtil.IsDocumentEqual(doc, coll.Document))
                            {
                                DOMPathNode window = new DOMPathNode();
                                window.Type = DOMPathNode.NodeType.window;
                                window.Attributes.Add("index", bac.BrowserIndex.ToString());
                                window.Attributes.Add("title", BrowserUtil.GetWindowTitle(bac.BrowserIndex));
                                DOMPathNode documentNode = new DOMPathNode();
                                documentNode.Type = DOMPathNode.NodeType.document;
                                documentNode.Attributes.Add("index", i.ToString());

                                try
                                {
                                    documentNode.Attributes.Add("url", doc.url);

                                    if (i > 0)
                                    {
                                        IHTMLLocation docLocation = doc.location;
                                        documentNode.Attributes.Add("src", docLocation.href);
                                        ComUtil.SafeReleaseComObject(docLocation);
                                    }
                                    IHTMLWindow2 win = doc.parentWindow;
                                    string name = win.name;
                                    IHTMLFrameBase frame = (win as IHTMLWindow4).frameElement;
                                    if (String.IsNullOrEmpty(name) && frame != null)
                                    {
                                        name = frame.name;
                                    }
                                    documentNode.Attributes.Add("name", name);
                                    ComUtil.SafeReleaseComObject(frame);
                                    ComUtil.SafeReleaseComObject(win);
                                }
                                catch (Exception ex)
                                {
                                    _logger.Debug("exception: " + ex);
                                }
                                window.Next = documentNode;
                                return window;
                            }
                            else
                            {
                                i++;
                            }
                        }
                        catch (Exception ex)
                        {
                            i++;
                        }
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Searches depth-first from targetDoc through nested frames for elementDoc. On success,
        /// pathStack holds the chain from the top document down to elementDoc, with elementDoc on
        /// top. On failure, every document this call pushed has been popped again. Example: top T
        /// contains frame F, which contains E; the stack ends as E, F, T from the top down.
        /// </summary>
        private static bool GetHTTPWebDocPath(IHTMLDocument2 targetDoc, IHTMLDocument2 elementDoc, Stack<IHTMLDocument2> pathStack)
        {
            if (targetDoc == null)
            {
                return false;
            }

            // Pushing before the comparison means a match leaves the matched document on the stack
            // as the innermost entry.
            pathStack.Push(targetDoc);


            if (FrameUtil.IsDocumentEqual(elementDoc, targetDoc))
            {
                return true;
            }
            else 
            {
                FramesCollection frames = targetDoc.frames;
                
                if (frames != null)
                {
                    for (int i = 0; i < frames.length; ++i)
                    {
                        // FramesCollection.item takes its index as a ref object, so the int is
                        // boxed first.
                        object o = i;
                        IHTMLWindow2 frame = frames.item(ref o) as IHTMLWindow2;
                        if (frame != null)
                        {
                            // If the frame document cannot be obtained, the recursive call sees
                            // null and returns false without pushing anything.
                            IHTMLDocument2 frameDoc = ComUtil.getFrameDocument(frame);
                            if (GetHTTPWebDocPath(frameDoc, elementDoc, pathStack))
                            {
                                return true;
                            }
                        }
                    }
                } 
                // Backtracks, so a failed branch leaves no trace on the shared stack.
                pathStack.Pop();
                return false;
            } 
            
        }

        /// <summary>
        /// Builds the window node plus one frame node for each document between the top document
        /// and doc. The window index i is the browser's position in the collector collection, not
        /// its BrowserIndex. If no browser contains doc, i ends equal to the number of browsers and
        /// the stack is empty, so only the bare window node is returned.
        /// </summary>
        private static DOMPathNode GetHTTPWebWindowNode(IHTMLDocument2 doc)
        {
            if (doc == null)
                return null;
            else
            {
                Int32 i = 0;
                Stack<IHTMLDocument2> pathStack = new Stack<IHTMLDocument2>();
                foreach (BrowserActionCollector bac in IEManager.Instance.ActionRecorder.BrowserActionCollectors)
                {
                    // Uses each browser's first collector as its top-level document. It assumes
                    // every browser has at least one collector.
                    DOMActionCollector coll = bac.DOMActionCollectors[0];
                    IHTMLDocument2 htmlDoc = coll.Document;
                    if (!GetHTTPWebDocPath(htmlDoc, doc, pathStack))
                    {
                        i++;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                    
                }
                DOMPathNode window = new DOMPathNode();
                window.Type = DOMPathNode.NodeType.window;
                window.Attributes.Add("index", i.ToString());
                // Stack.ToArray lists items in pop order, so array[0] is doc and the last entry is
                // the top document. Looping from Length-2 down to 0 emits frames from the
                // outermost inward. Example: [E, F, T] yields frame F, then frame E.
                IHTMLDocument2[] array = pathStack.ToArray();
                DOMPathNode linkedNode = window;
                for (int j = array.Length - 2; j >= 0; --j) // ignore the top level document
                {
                    try
                    {
                        IHTMLDocument2 curDoc = array[j];
                        DOMPathNode frameNode = new DOMPathNode();
                        frameNode.Type = DOMPathNode.NodeType.frame;
                        if (j != (array.Length - 1))
                        {
                            // The name attribute is added only when the hosting window has a
                            // non-empty name; src comes from the document's location href.
                            if (!String.IsNullOrEmpty(curDoc.parentWindow.name))
                            {
                                frameNode.Attributes.Add("name", curDoc.parentWindow.name);
                            }
                            frameNode.Attributes.Add("src", curDoc.location.href);
                        }
                        linkedNode.Next = frameNode;
                        linkedNode = frameNode;
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug(ex);
                    }
                }
                
                return window;
            }    
        }

        /// <summary>
        /// Runs node as a search path against the document and returns the zero-based position of
        /// element among the matches, compared by HTMLUtil.GetUniqueNumber. Returns -1 when element
        /// is not among them. Only the entries examined before the match are released.
        /// </summary>
        private static Int32 GetIndexInDocument(DOMPathNode node, IHTMLElement element, IHTMLDocument2 doc2)
        {
            IHTMLDocument3 doc3 = doc2 as IHTMLDocument3;
            var elements = DOMPathSearcher.GetElementsByPath(node, doc3);
            int pos = -1;
            for (int i = 0; i < elements.Count; i++)
            {
                if (HTMLUtil.GetUniqueNumber(elements[i]) == HTMLUtil.GetUniqueNumber(element))
                {
                    pos = i;
                    break;
                }
                ComUtil.SafeReleaseComObject(elements[i]);
            }
            return pos;
        }

        /// <summary>
        /// Runs only when the Open UI scripting module is loaded. If element has an Open UI
        /// container, it appends a container node followed by a node for element. Otherwise, if a
        /// control element is found, it appends a node for that control. Returns true only when
        /// something was appended; exceptions are logged and give false.
        /// </summary>
        private static bool ParseElementInCustomElement(ref DOMPathNode current, IHTMLElement element)
        {
            if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.openui"))
            {
                try
                {
                    if (element != null)
                    {
                        IHTMLElement container = SiebelOpenUIExtension.GetContainerElement(element);
                        if (container != null)
                        {
                            DOMPathNode containerNode = new DOMPathNode();
                            containerNode.Type = DOMPathNode.NodeType.element;
                            containerNode.Attributes = DOMPathNode.GetRelevantAttributes(container);
                            ComUtil.SafeReleaseComObject(container);
                            DOMPathNode controlNode = new DOMPathNode();
                            controlNode.Type = DOMPathNode.NodeType.element;
                            controlNode.Attributes = DOMPathNode.GetRelevantAttributes(element);
                            containerNode.Next = controlNode;
                            // AppendElement hangs the container pair after current, replacing
                            // whatever current.Next held.
                            AppendElement(ref current, containerNode);
                            return true;
                        }
                        else
                        {
                            IHTMLElement control = SiebelOpenUIExtension.GetControlElement(element);
                            if (control != null)
                            {
                                DOMPathNode ctrlNode = new DOMPathNode();
                                ctrlNode.Type = DOMPathNode.NodeType.element;
                                ctrlNode.Attributes = DOMPathNode.GetRelevantAttributes(control);
                                AppendElement(ref current, ctrlNode);
                                return true;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    _logger.Error("ParseElementInCustomElement for OpenUI", exception);
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every form in the element's document and every item in each form, matching by
        /// unique number. On the first match, path becomes the form node: the form's attributes
        /// plus index set to its position in doc.forms. path.Next becomes a node for element with
        /// its own searched index. Returns false when no form contains element, leaving path with
        /// only its Type set.
        /// </summary>
        private static bool ParseElementInForms(IHTMLElement element, DOMPathNode path)
        {
            bool result = false;
            path.Type = DOMPathNode.NodeType.element;
            IHTMLDocument2 doc = element.document as IHTMLDocument2;
            IHTMLElementCollection forms = doc.forms;
            int formIndex = 0;
            IHTMLFormElement currentForm = null;
            for (int i = 0; i < forms.length; i++)
            {
                var form = forms.item(i, 0) as IHTMLFormElement;
                var match = false;
                int count = -1;
                for (int j = 0; j < form.length; j++ )
                {
                    var child = form.item(j, 0) as IHTMLElement;
                    if (HTMLUtil.GetUniqueNumber(child) == HTMLUtil.GetUniqueNumber(element))
                    {
                        match = true;
                        ComUtil.SafeReleaseComObject(child);
                        break;
                    }
                    ComUtil.SafeReleaseComObject(child);
                }
                if (match)
                {
                    DOMPathNode frmNode = new DOMPathNode();
                    frmNode.Type = DOMPathNode.NodeType.element;
                    frmNode.Attributes = DOMPathNode.GetRelevantAttributes(element);
                    // The field's index is its position among elements matching its own attributes
                    // in the whole document. It is computed here because the later pass in
                    // GenerateDomPath skips nodes that already have an index.
                    AppendIndexToNode(element, doc, frmNode);

                    path.Next = frmNode;
                    result = true;
                    formIndex = i;
                    // The matched form is kept unreleased until its attributes are read below;
                    // non-matching forms are released inside the loop.
                    currentForm = form;
                    break;
                }
                else
                {
                    ComUtil.SafeReleaseComObject(form);
                }
            }
            if (result)
            {
                path.Attributes = DOMPathNode.GetRelevantAttributes(currentForm as IHTMLElement);
                // The form's index is its position in doc.forms, not a search result, so the
                // GenerateDomPath pass leaves it as is.
                path.Attributes.Add("index", formIndex.ToString());
                ComUtil.SafeReleaseComObject(currentForm);
            }
            ComUtil.SafeReleaseComObject(forms);
            ComUtil.SafeReleaseComObject(doc);
            return result;
        }

        /// <summary>
        /// Climbs parentElement from src until it reaches a tag accepted by IsRelevant, and returns
        /// that element. It assumes such an ancestor exists.
        /// </summary>
        private static IHTMLElement GetRelevantElement(IHTMLElement src)
        {
            var bRelevant = IsRelevant(src.tagName);
            while (!bRelevant)
            {
                src = src.parentElement;
                bRelevant = IsRelevant(src.tagName);
            }
            return src;
        }

        /// <summary>
        /// Compares the lower-cased tag name against a fixed set of interactive or structural tags;
        /// a null tag name is never relevant.
        /// </summary>
        private static bool IsRelevant(string tagName)
        {
            if (tagName == null)
                return false;
            else if ("a".Equals(tagName.ToLower())
                || "frame".Equals(tagName.ToLower())
                || "iframe".Equals(tagName.ToLower())
                || "input".Equals(tagName.ToLower())
                || "select".Equals(tagName.ToLower())
                || "textarea".Equals(tagName.ToLower())
                || "form".Equals(tagName.ToLower())
                || "button".Equals(tagName.ToLower())
                || "script".Equals(tagName.ToLower()))
            {
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// Turns each child of node, in order, into one chain node. The type is parsed from the
        /// child's "type" attribute, which must name a NodeType member, and the attributes come
        /// from MessageUtil.XML2Attributes. Breaking on the last child stops a trailing empty node
        /// being linked. Example: three children give a chain of three nodes. With no children, a
        /// single default node is returned.
        /// </summary>
        public static DOMPathNode XML2DOMPath(XmlNode node)
        {
            DOMPathNode root = new DOMPathNode();
            DOMPathNode cur = null;
            cur = root;
            DOMPathNode prev = null;
            for(int i = 0; i < node.ChildNodes.Count; i ++)
            {
                XmlNode child = node.ChildNodes[i];
                cur.Type = (DOMPathNode.NodeType)Enum.Parse(typeof(DOMPathNode.NodeType), child.Attributes["type"].Value);
                cur.Attributes = MessageUtil.XML2Attributes(child);
                if (i == node.ChildNodes.Count - 1)
                {
                    break;
                }
                prev = cur;
                cur = new DOMPathNode();
                prev.Next = cur;
            }
            return root;
        }

        /// <summary>
        /// Entry point for building a locator for src. In HttpRequest recorder mode it returns the
        /// frame-based path, which has no search indexes. Otherwise it builds the DOM path and then
        /// indexes it. Returns null when the DOM path cannot be built, for example when no
        /// recording mode is active.
        /// </summary>
        public static DOMPathNode GenerateDomPath(IHTMLElement src, bool isObjectTest)
        {
            if (ActionRecorder.RecorderMode == RecorderModeType.HttpRequest)
            {
                return GenerateHTTPWebPath(src);
            }
            else
            {
                DOMPathNode path = GenerateDomPathWithoutIndex(src, isObjectTest);
                if (path != null)
                {
                    // Every element node still lacking an index gets one computed by searching
                    // that node's attributes for src itself, not for the element the node
                    // describes. When src is not among the matches, no index is added.
                    for (DOMPathNode node = path; node != null; node = node.Next)
                    {
                        if (node.Type == DOMPathNode.NodeType.element && !node.Attributes.ContainsKey("index"))
                        {
                            // The document is fetched for each indexed node and released right
                            // after use.
                            IHTMLDocument2 doc2 = src.document as IHTMLDocument2;
                            AppendIndexToNode(src, doc2, node);
                            ComUtil.SafeReleaseComObject(doc2);
                        }
                    }
                }
                return path;
            }
        }

        /// <summary>
        /// Builds the window and frame chain for the element's document, then appends an element
        /// node at the tail. The tag is stored lower-cased and replaces any tag attribute already
        /// present. Returns null when src is null.
        /// </summary>
        public static DOMPathNode GenerateHTTPWebPath(IHTMLElement src)
        {
            DOMPathNode root = null;
            DOMPathNode curNode = null;
            IHTMLElement element = src;
            if (src == null)
                return null;
            IHTMLDocument2 doc = src.document as IHTMLDocument2;
            root = GetHTTPWebWindowNode(doc);
            DOMPathNode elementNode = new DOMPathNode();
            elementNode.Type = DOMPathNode.NodeType.element;
            elementNode.Attributes = DOMPathNode.GetRelevantAttributes(element);
            // Removing the key first lets the following Add store the lower-cased value without
            // colliding with an existing tag entry.
            elementNode.Attributes.Remove("tag");
            elementNode.Attributes.Add("tag", element.tagName.ToLower());
            DOMPathNode targetNode = root;
            // Walks to the current tail, since the window node may be followed by any number of
            // frame nodes.
            while (targetNode.Next != null)
            {
                targetNode = targetNode.Next;
            }
            targetNode.Next = elementNode;

            return root;
        }

        /// <summary>
        /// Builds a window node with the given index, followed by a frame node tagged "frame". name
        /// and id are added only when non-empty, and id only when a frame element is given. src is
        /// always added as passed.
        /// </summary>
        public static DOMPathNode GenerateHTTPWebFramePath(int windowIndex, string src, string frameName, IHTMLFrameBase frame)
        {
            DOMPathNode windowNode = new DOMPathNode();
            windowNode.Type = DOMPathNode.NodeType.window;
            windowNode.Attributes.Add("index", windowIndex.ToString());
            DOMPathNode frameNode = new DOMPathNode();
            frameNode.Type = DOMPathNode.NodeType.frame;
            frameNode.Attributes.Add("tag", "frame");
            if (!String.IsNullOrEmpty(frameName))
            {
                frameNode.Attributes.Add("name", frameName);
            }
            if (frame != null && !String.IsNullOrEmpty((frame as IHTMLElement).id))
            {
                frameNode.Attributes.Add("id", (frame as IHTMLElement).id);
            }
            frameNode.Attributes.Add("src", src);
            windowNode.Next = frameNode;

            return windowNode;
        }

        /// <summary>
        /// Returns a lone window node carrying only the index.
        /// </summary>
        public static DOMPathNode GenerateHTTPWebWindowPath(int windowIndex)
        {
            return new DOMPathNode() { Type = DOMPathNode.NodeType.window, Attributes = { { "index", windowIndex.ToString() } } };
        }

        /// <summary>
        /// Returns a lone window node with the index and the browser window's current title.
        /// </summary>
        public static DOMPathNode GenerateWindowPathWithTitle(Int32 windowIndex)
        {
            return new DOMPathNode { Type = DOMPathNode.NodeType.window, Attributes = { { "index", windowIndex.ToString() }, { "title", BrowserUtil.GetWindowTitle(windowIndex) } } };
        }

        /// <summary>
        /// Builds a single dialog node whose index is always "0". Login dialogs carry no text
        /// attribute, so they are identified only by type and index.
        /// </summary>
        public static DOMPathNode GenerateDialogPath(String text, DialogType type)
        {
            DOMPathNode node = new DOMPathNode();
            node.Type = DOMPathNode.NodeType.dialog;
            if (type != DialogType.Login)
            {
                node.Attributes.Add("text", text);
            }
            node.Attributes.Add("type", type.ToString());
            node.Attributes.Add("index", "0");
            return node;
        }

        /// <summary>
        /// Builds a dialog node with label, type and window class. Its index is the dialog's
        /// position among open dialogs of the same Type, matched by Handle. Example: open dialogs
        /// [Alert A, Confirm B, Alert C] and dialog C give index "1". If the dialog is not found,
        /// no index is added; on an exception the partly filled node is still returned.
        /// </summary>
        public static DOMPathNode GenerateDialogPath(WindowsDialog dialog)
        {
            var node = new DOMPathNode();
            try
            {
                node.Type = DOMPathNode.NodeType.dialog;
                node.Attributes.Add("text", dialog.GetLabel());
                node.Attributes.Add("type", dialog.Type.ToString());
                node.Attributes.Add("winClass", dialog.WinClass.ToString());
                var dialogs = WindowsDialog.GetDialogs();
                if (dialogs != null)
                {
                    var count = -1;
                    for (int i = 0; i < dialogs.Count; i++)
                    {
                        var dlg = dialogs[i];
                        if (dlg.Type == dialog.Type)
                        {
                            count++;
                            if (dlg.Handle == dialog.Handle)
                            {
                                node.Attributes.Add("index", count.ToString());
                                break;
                            }
                        }
                    }
                }
                else
                {
                    _logger.Debug("Cannot get any dialogs.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Generating Dialog Path: ", ex);
            }
            return node;
        }

        /// <summary>
        /// Sets node's index to element's search position, overwriting any existing index; a result
        /// of -1 leaves the node unchanged.
        /// </summary>
        private static void AppendIndexToNode(IHTMLElement element, IHTMLDocument2 doc2, DOMPathNode node)
        {
            int index = GetIndexInDocument(node, element, doc2);
            if (index != -1)
            {
                if (node.Attributes.ContainsKey("index"))
                {
                    node.Attributes["index"] = index.ToString();
                }
                else
                {
                    node.Attributes.Add("index", index.ToString());
                }

            }
        }
        
        /// <summary>
        /// If head is null, head becomes newElement through the ref. Otherwise newElement replaces
        /// head.Next rather than being added at the tail. Callers use the ref update and ignore the
        /// return value.
        /// </summary>
        private static DOMPathNode AppendElement(ref DOMPathNode head, DOMPathNode newElement)
        {
            if (head == null) head = newElement;
            else head.Next = newElement;
            return head;
        }

        /// <summary>
        /// Builds the path without search indexes. It returns null when src is null or
        /// GetWindowNode gives no window, for example outside recording and capture modes. curNode
        /// starts at the document node, so each branch below links its nodes directly after that
        /// document.
        /// </summary>
        public static DOMPathNode GenerateDomPathWithoutIndex(IHTMLElement src, bool isObjectTest)
        {
            DOMPathNode root = null;
            DOMPathNode curNode = null;
            IHTMLElement element = src;
            if (src == null)
                return null;
            IHTMLDocument2 doc = src.document as IHTMLDocument2;
            root = GetWindowNode(doc);
            // The document is released once GetWindowNode has read everything it needs from it.
            ComUtil.SafeReleaseComObject(doc);
            if (root == null)
                return null;

            curNode = root.Next;
            // The Open UI branch has already appended its nodes when it returns true, so nothing
            // more is done in that case.
            if (ParseElementInCustomElement(ref curNode, element))
            {
            }
            else
            {
                // formNode is filled in place by ParseElementInForms and is appended only when a
                // containing form was found.
                DOMPathNode formNode = new DOMPathNode();
                bool b = ParseElementInForms(element, formNode);
                if (b)
                {
                    AppendElement(ref curNode, formNode);
                }
                else
                {
                    // Fallback for elements outside Open UI containers and forms: a single element
                    // node whose index is added later by GenerateDomPath.
                    AppendElement(ref curNode, 
                        new DOMPathNode() { Type = DOMPathNode.NodeType.element, 
                            Attributes = DOMPathNode.GetRelevantAttributes(element) 
                        });
                }
            }
            return root;
        }
        
    }
}
