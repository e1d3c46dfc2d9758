/*
 * Answers a "GetChildren" request by listing browser windows, dialogs, documents or DOM elements,
 * each as a string-to-string attribute dictionary. Load and LoadFieldsFromDictionary must run
 * first to fill the tag, type and parent fields that Execute reads. Execute turns _tag into a node
 * type and hands off to one lister. Document and element lookups run on the window's UI container
 * thread through Control.Invoke. The recorder's collectors or the player's objects supply the
 * documents, depending on whether playback is running.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using log4net;
using System.Runtime.InteropServices;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using System.Diagnostics;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    /// <summary>
    /// To get all DOM element's children of a specified DOM element, such as document or element 
    /// </summary>
    public class GetChildrenCommand : CommandBase
    {
        #region Fields
        public const string ActionName = "GetChildren";
        /// <summary>
        /// Keys read by LoadFieldsFromDictionary; "ElementType" fills _parentType, which
        /// GetElementsInUIThread uses to choose between document and element parents.
        /// </summary>
        protected const string _attrParentType = "ElementType";
        protected const string _attrParentID = "ParentID";
        protected const string _attrParentTag = "ParentTag";
        protected const string _attrTag = "tag";
        protected const string _attrType = "type";
        /// <summary>
        /// Set by Load from the incoming message; passed to GetRelevantAttributes and to every
        /// SearchUtil call that decides the search order and when to stop.
        /// </summary>
        protected List<PathAttribute> _requiredAttrs = null;
        static protected ILog _logger = LogManager.GetLogger(typeof(GetChildrenCommand));
        protected string _parentType;
        protected string _parentTag;
        protected int _parentId;
        protected string _tag;
        protected string _type;
        protected IHTMLDocument2 _doc;
        protected Dictionary<string, string> _self;
        protected int _docIndex;
        /// <summary>
        /// Caches (index, array position) pairs produced by GetElementIndex during one
        /// attribute-set pass, so later lookups can start from a nearby known position. It is
        /// cleared once per attribute set, just before it is first used.
        /// </summary>
        protected List<ElementIndex> _elementsIndexList = new List<ElementIndex>();
        static protected List<IHTMLElement> _resultElements = new List<IHTMLElement>();

        #endregion

        // Methods
        #region Code that needs to run in STA
        /// <summary>
        /// Execute Command
        /// </summary>
        /// <returns></returns>
        public override ResultBase Execute()
        {
            // The result starts as a failure and only becomes a success when a lister returns a
            // non-null list.
            ResultBase result = new ResultBase();
            result.Source = this;

            result.IsSuccess = false;
            List<Dictionary<string, string>> resultList = null;
            DOMPathNode.NodeType nodeType = DOMPathNode.NodeType.element;
            // Enum.Parse throws for a null _tag or any name it does not recognise. The exception
            // is swallowed, so such tags fall through to the element case.
            try
            {
                nodeType = (DOMPathNode.NodeType)Enum.Parse(typeof(DOMPathNode.NodeType), _tag);
            }
            catch (Exception)
            {
            }
            // Frames are listed like elements. Any other node type leaves resultList null, so the
            // command reports failure.
            switch (nodeType)
            {
                case DOMPathNode.NodeType.window:
                    resultList = GetWindows();

                    break;
                case DOMPathNode.NodeType.dialog:
                    resultList = GetDialog();

                    break;
                case DOMPathNode.NodeType.document:
                    resultList = GetDocuments();

                    break;
                case DOMPathNode.NodeType.element:
                case DOMPathNode.NodeType.frame:
                    resultList = GetElements();

                    break;
                default:
                    break;
            }


            // A null list means failure, but an empty list is still a success with no attributes.
            if (resultList == null) return result;
            result.IsSuccess = true;
            result.ElementAttributes = resultList;



            return result;
        }

        /// <summary>
        /// Produces one entry per UI container; the index reported for each window is its position
        /// in IEManager.UIContainers.
        /// </summary>
        protected List<Dictionary<string, string>> GetWindows()
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            int count = 0;

            count = 0;
            while (count < IEManager.UIContainers.Count)
            {
                result.Add(GetWindowAttributes(count));
                count++;
            }
            return result;
        }

        public static Dictionary<string, string> GetWindowAttributes(int windowIndex)
        {
            Dictionary<string, string> windowAttributes = new Dictionary<string, string>();

            // The title is fetched through a helper that reads it on the UI thread.
            string title = BrowserUtil.GetWindowTitleInUIThread(windowIndex);

            windowAttributes.Add("title", title);
            windowAttributes.Add(DOM_ATTRIBUTE_INDEX, windowIndex.ToString());
            return windowAttributes;
        }

        /// <summary>
        /// Here _parentId is used as a window index, not a document index.
        /// </summary>
        protected virtual List<Dictionary<string, string>> GetDocuments()
        {
            return GetDocumentsInUIThread(_parentId);
        }

        protected List<Dictionary<string, string>> GetDocumentsInUIThread(int windowIndex)
        {
            ContainerControl cc = IEManager.UIContainers[windowIndex];
            // Invoke blocks until GetDocuments(int) has run on the container's own thread, then
            // the returned object is cast back to the list type.
            return cc.Invoke(new IEManager.ParametersUIJob2(GetDocuments), new object[] { windowIndex }) as List<Dictionary<string, string>>;
        }

        protected List<Dictionary<string, string>> GetDocuments(int windowIndex)
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            try
            {
                // An out-of-range window index yields an empty list rather than an error. Any
                // exception raised while reading is logged, and whatever was gathered so far is
                // returned.
                if (windowIndex >= 0
                    && windowIndex < BrowserUtil.CountBrowsers())
                {
                    List<IHTMLDocument2> documentList = new List<IHTMLDocument2>();
                    if (IEManager.IsPlaybacking)
                    {
                        // The lock is held only while the document references are copied out.
                        // Other code that locks the same collection cannot change it during the
                        // copy.
                        lock (IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection)
                        {
                            BrowserActionPlayer player = IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection[windowIndex];
                            for (int i = 0; i < player.DOMActionPlayers.Count; i++)
                            {
                                documentList.Add(player.DOMActionPlayers[i].Document);
                            }
                        }//lock
                    }
                    else
                    {
                        lock (IEManager.Instance.ActionRecorder.BrowserActionCollectors)
                        {
                            BrowserActionCollector cp = IEManager.Instance.ActionRecorder.BrowserActionCollectors[windowIndex];
                            for (int i = 0; i < cp.DOMActionCollectors.Count; i++)
                            {
                                documentList.Add(cp.DOMActionCollectors[i].Document);
                            }
                        }//lock
                    }
                    // The document index is the position in the player or collector list.
                    // ParentDocument uses the same position when it resolves _parentId.
                    for (int i = 0; i < documentList.Count; i++)
                    {
                        IHTMLDocument2 curr = documentList[i];
                        result.Add(GetDocumentAttributes(windowIndex, i, curr));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex);
            }
            return result;
        } // GetDocuments

        /// <summary>
        /// Produces index, window index, title and url in every case. The "name" and "src" keys
        /// come from the parent window and location inside a try, so if either read fails, one or
        /// both keys are absent but url is still added.
        /// </summary>
        public static Dictionary<string, string> GetDocumentAttributes(int windowIndex, int documentIndex, IHTMLDocument2 curDoc)
        {
            Dictionary<string, string> docAttributes = new Dictionary<string, string>();
            docAttributes.Add(DOM_ATTRIBUTE_INDEX, documentIndex.ToString());
            docAttributes.Add(AttrWindowIndex, windowIndex.ToString());
            docAttributes.Add("title", curDoc.title);
            try
            {
                IHTMLWindow2 curWin = curDoc.parentWindow;
                IHTMLLocation loc = curDoc.location;
                docAttributes.Add("name", curWin.name);

                docAttributes.Add("src", loc.href);

                ComUtil.SafeReleaseComObject(loc);
                ComUtil.SafeReleaseComObject(curWin);
            }
            catch (Exception ex)
            {
                _logger.Debug("Error when getting parentWindow.name or location.href:" + ex.ToString());
            }
            docAttributes.Add("url", curDoc.url);
            return docAttributes;
        } // GetDocumentAttributes

        /// <summary>
        /// Any failure, such as a bad WindowIndex or an exception inside the UI-thread work, is
        /// logged and turned into an empty list. Execute therefore reports success with no
        /// elements.
        /// </summary>
        protected virtual List<Dictionary<string, string>> GetElements()
        {
            try
            {
                ContainerControl cc = IEManager.UIContainers[WindowIndex];
                return cc.Invoke(new IEManager.ParametersUIJob8(GetElementsInUIThread)) as List<Dictionary<string, string>>;
            }
            catch (Exception ex)
            {
                _logger.Debug("GetElements", ex);
            }
            return new List<Dictionary<string, string>>();
        }

        protected List<Dictionary<string, string>> GetElementsInUIThread()
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();

            // A null _parentType, or a parent type other than document or element, returns an
            // empty list. An unparsable _parentType throws here, and GetElements catches it.
            if (_parentType != null)
            {
                DOMPathNode.NodeType nodeType = (DOMPathNode.NodeType)Enum.Parse(typeof(DOMPathNode.NodeType), _parentType);
                if (nodeType == DOMPathNode.NodeType.document)
                {
                    list = GetDocumentChildren();
                }
                else if (nodeType == DOMPathNode.NodeType.element)
                {
                    list = GetElementChildren();
                }
            }

            return list;
        } // GetElementsInUIThread

        protected List<Dictionary<string, string>> GetDocumentChildren()
        {
            // A null result from ParentDocument (an out-of-range _parentId) makes this method
            // return null, which Execute treats as failure.
            IHTMLDocument3 doc3 = ParentDocument as IHTMLDocument3;
            if (doc3 == null) return null;

            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            // With a tag, only elements of that lowercased tag name are searched. Without one,
            // every element of Document is searched.
            IHTMLElementCollection elements = _tag != null ? doc3.getElementsByTagName(_tag.ToLower()) : Document.all;
            // The comparison ignores case, so a tag of "INPUT" also enables the input type filter.
            // Inputs whose type differs from the lowercased _type are then skipped; for example,
            // _type "Text" keeps type="text".
            bool shouldCompare = string.Compare("input", _tag, true) == 0;

            if (elements != null
                && elements.length > 0)
            {
                int indexInDoc = 0;

                IHTMLElement body = ParentDocument.body;
                // The body markup is read once and given to GetSearchOrder for every attribute
                // set.
                string bodyHtml = body.innerHTML;
                ComUtil.SafeReleaseComObject(body);


                // firstTime is not reset between attribute sets. The single-element shortcut below
                // therefore applies only to the very first iteration of the first set.
                bool firstTime = false;
                //Get quick search elements and attributes
                int singleElementIndex;
                List<PathAttribute> seachList;
                // Returns whether quick search applies, the attribute sets to iterate, and a
                // single candidate index, which is negative when there is none.
                bool quickSearch = SearchUtil.TryGetQuickSearchAttrs(elements.length, _requiredAttrs, out seachList, out singleElementIndex);

                //Iterate through each attribute set
                foreach (PathAttribute attrs in seachList)
                {
                    // Lazily clears the shared index cache the first time a quick-search input
                    // needs it in this attribute set.
                    bool deleteChachedElements = true;

                    //Set search order
                    int[] searchOrder = SearchUtil.GetSearchOrder(_tag, elements.length, bodyHtml, quickSearch, attrs);

                    //Iterate through all elements in order
                    for (int i = 0; i < searchOrder.Length; i++)
                    {
                        int loopIndex = searchOrder[i];

                        //If single element could be found at first, return it right away
                        if (!firstTime)
                        {
                            // When a single candidate exists, it is checked first and i is
                            // decremented, so searchOrder[0] is still visited next. For example,
                            // with order {4,0,1} and candidate 1, the visits go 1, 4, 0, and then
                            // 1 is skipped.
                            if (singleElementIndex >= 0)
                            {
                                loopIndex = singleElementIndex;

                                //Do this in order to go into the loop even if only one element needs checking
                                i--;
                            }
                            //To ensure it's the first time
                            firstTime = true;
                        }
                        //Skip the checked single element
                        else
                        {
                            if (singleElementIndex == loopIndex)
                            {
                                continue;
                            }
                        }

                        IHTMLElement curEle = elements.item(loopIndex, 0) as IHTMLElement;

                        IHTMLInputElement inputEle = null;
                        if (shouldCompare)
                        {
                            inputEle = curEle as IHTMLInputElement;
                            if (inputEle != null
                                && !inputEle.type.Equals(_type.ToLower()))
                            {
                                ComUtil.SafeReleaseComObject(inputEle);
                                continue;
                            }
                        }

                        Dictionary<string, string> info = DOMPathNode.GetRelevantAttributes(curEle, _requiredAttrs);

                        // Any index key already present is removed, so the computed index can be
                        // added below without Add throwing on a duplicate key.
                        if (info.ContainsKey(DOM_ATTRIBUTE_INDEX))
                        {
                            info.Remove(DOM_ATTRIBUTE_INDEX);
                        }

                        //Get the order of the current element in the document
                        if (quickSearch)
                        {
                            // Matching inputs get their real position recomputed against the whole
                            // collection. Other elements use their collection position directly.
                            if (shouldCompare && inputEle != null)
                            {
                                //Reset deleteChachedElements
                                if (deleteChachedElements)
                                {
                                    deleteChachedElements = false;
                                    _elementsIndexList.Clear();
                                }

                                //Get nearby element
                                ElementIndex eleIndex = SearchUtil.GetNearbyElementIndex(loopIndex, _elementsIndexList);

                                int arrayPos;
                                indexInDoc = DOMPathSearcher.GetElementIndex(curEle, elements, eleIndex.ArrayPos, 0, eleIndex.Index, out arrayPos);

                                //Cache the result
                                SearchUtil.AddElementIndex(indexInDoc, arrayPos, _elementsIndexList);
                            }
                            else
                            {
                                indexInDoc = loopIndex;
                            }
                        }
                        ComUtil.SafeReleaseComObject(curEle);

                        // The document index reported here is _parentId, the same value
                        // ParentDocument used to pick the document.
                        info.Add(DOM_ATTRIBUTE_INDEX, indexInDoc.ToString());
                        info.Add(AttrWindowIndex, WindowIndex.ToString());
                        info.Add(AttrDocumentIndex, _parentId.ToString());

                        list.Add(info);

                        // Stopping ends only the scan of the current attribute set; the foreach
                        // then moves on to the next set.
                        if (SearchUtil.ShouldStopSearch(quickSearch, info, _requiredAttrs))
                        {
                            break;
                        }
                        indexInDoc++;
                    }
                }
            }
            // This release runs whether or not the collection had elements.
            ComUtil.SafeReleaseComObject(elements);
            return list;
        } // GetDocumentChildren

        /// <summary>
        /// Unlike GetDocumentChildren, this method uses Document rather than ParentDocument, and it
        /// locates the parent element by _parentId and _parentTag.
        /// </summary>
        protected List<Dictionary<string, string>> GetElementChildren()
        {
            IHTMLDocument2 doc = Document;
            if (doc == null) return null;


            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();

            IHTMLElement2 parentEle = DOMPathSearcher.GetElementByIndex(doc, _parentId, _parentTag) as IHTMLElement2;
            // A parent that cannot be found returns an empty list, which counts as success. A
            // missing document returns null, which counts as failure.
            if (parentEle == null) return list;

            IHTMLElementCollection children = parentEle.getElementsByTagName(_tag);
            ComUtil.SafeReleaseComObject(parentEle);

            if (children != null
                && children.length > 0)
            {
                IHTMLDocument3 doc3 = doc as IHTMLDocument3;

                // The document-wide collection of the same tag is the reference for
                // GetElementIndex. The index reported for each child is therefore computed against
                // this collection, not against the parent's children.
                IHTMLElementCollection elements = doc3.getElementsByTagName(_tag);
                bool shouldCompare = string.Compare("input", _tag, true) == 0;

                IHTMLElement body = doc.body;
                string bodyHtml = body.innerHTML;
                ComUtil.SafeReleaseComObject(body);

                bool firstTime = false;
                //Get quick search elements and attributes
                int singleElementIndex;
                List<PathAttribute> seachList;
                // Quick-search decisions and the search order are sized by the number of children,
                // not by the document-wide count.
                bool quickSearch = SearchUtil.TryGetQuickSearchAttrs(children.length, _requiredAttrs, out seachList, out singleElementIndex);

                //Iterate through each attribute set
                foreach (PathAttribute attrs in seachList)
                {
                    bool deleteChachedElements = true;

                    //Set search order
                    int[] searchOrder = SearchUtil.GetSearchOrder(_tag, children.length, bodyHtml, quickSearch, attrs);

                    //Iterate through all elements in order
                    for (int i = 0; i < searchOrder.Length; i++)
                    {
                        int loopIndex = searchOrder[i];

                        //If single element could be found at first, return it right away
                        if (!firstTime)
                        {
                            if (singleElementIndex >= 0)
                            {
                                loopIndex = singleElementIndex;

                                //Do this in order to go into the loop even if only one element needs checking
                                i--;
                            }
                            //To ensure it's the first time
                            firstTime = true;
                        }
                        //Skip the checked single element
                        else
                        {
                            if (singleElementIndex == loopIndex)
                            {
                                continue;
                            }
                        }

                        IHTMLElement curEle = children.item(loopIndex, 0) as IHTMLElement;

                        if (shouldCompare)
                        {
                            IHTMLInputElement inputEle = curEle as IHTMLInputElement;
                            if (inputEle != null
                                && !inputEle.type.Equals(_type.ToLower()))
                            {
                                ComUtil.SafeReleaseComObject(curEle);
                                continue;
                            }
                        }

                        Dictionary<string, string> info = DOMPathNode.GetRelevantAttributes(curEle, _requiredAttrs);
                        if (info.ContainsKey(DOM_ATTRIBUTE_INDEX))
                        {
                            info.Remove(DOM_ATTRIBUTE_INDEX);
                        }

                        //Reset deleteChachedElements
                        if (deleteChachedElements)
                        {
                            deleteChachedElements = false;
                            _elementsIndexList.Clear();
                        }

                        //Get nearby element
                        ElementIndex eleIndex = SearchUtil.GetNearbyElementIndex(loopIndex, _elementsIndexList);

                        int arrayPos;
                        int indexInDoc = DOMPathSearcher.GetElementIndex(curEle, elements, eleIndex.ArrayPos, 0, eleIndex.Index, out arrayPos);
                        ComUtil.SafeReleaseComObject(curEle);

                        //Cache the result
                        SearchUtil.AddElementIndex(indexInDoc, arrayPos, _elementsIndexList);

                        info.Add(DOM_ATTRIBUTE_INDEX, indexInDoc.ToString());
                        info.Add(AttrWindowIndex, WindowIndex.ToString());
                        // The document index comes from DocumentIndex, whereas the document-parent
                        // path reports _parentId.
                        info.Add(AttrDocumentIndex, DocumentIndex.ToString());

                        list.Add(info);

                        if (SearchUtil.ShouldStopSearch(quickSearch, info, _requiredAttrs))
                        {
                            break;
                        }
                    }
                }
                // Released only inside this branch, because the collection is created only when
                // children exist.
                ComUtil.SafeReleaseComObject(elements);
            }

            ComUtil.SafeReleaseComObject(children);

            return list;
        } // GetElementChildren

        protected virtual List<Dictionary<string, string>> GetDialog()
        {
            List<Dictionary<string, string>> resultList = new List<Dictionary<string, string>>();
            _logger.Debug("GetDialog1");
            // A null dialog list yields an empty result list.
            List<WindowsDialog> dialogs = WindowsDialog.GetVisibleDialogs();
            _logger.Debug("GetDialog2");
            if (dialogs == null) return resultList;
            _logger.Debug("GetDialog3 filter out tooltips_class32");
            // The loop runs backwards, so RemoveAt does not shift dialogs that have not been
            // visited yet. It drops tooltip windows and the "Alternate Modal Top Most" class.
            for (int i = dialogs.Count - 1; i >= 0; i--)
            {
                if ("tooltips_class32".Equals(dialogs[i].WinClass))
                {
                    _logger.Debug("filter out tooltips_class32:" + i + " handle:" + dialogs[i].Handle);
                    dialogs.RemoveAt(i);
                }
                else if ("Alternate Modal Top Most".Equals(dialogs[i].WinClass))
                {
                    _logger.Debug("Alternate Modal Top Most:" + i + " handle:" + dialogs[i].Handle);
                    dialogs.RemoveAt(i);
                }
            }
            for (int i = 0; i < dialogs.Count; i++)
            {
                Dictionary<string, string> attrs = new Dictionary<string, string>();
                WindowsDialog dialog = dialogs[i];

                // The type match ignores case. The reported index is the position after the class
                // filter, and it still counts dialogs skipped for type. For example, with [Alert,
                // Confirm] and _type "confirm", one entry is produced with index 1.
                if (dialog.Type.ToString().ToLower() != _type.ToLower())
                {
                    continue;
                }
                string text = GetDialogText(dialog);
                // The "text" key is left out when GetDialogText has nothing for this dialog type.
                if (text != null)
                {
                    attrs.Add("text", text);
                }
                attrs.Add("type", dialog.Type.ToString());
                attrs.Add("winClass", dialog.WinClass);
                attrs.Add("handle", dialog.Handle.ToString());

                attrs.Add(DOM_ATTRIBUTE_INDEX, i.ToString());

                resultList.Add(attrs);
            }
            _logger.Debug("GetDialog4");
            return resultList;
        }

        /// <summary>
        /// Get the dialog text.
        /// </summary>
        /// <param name="dialog"></param>
        /// <returns></returns>
        protected string GetDialogText(WindowsDialog dialog)
        {
            string ans = null;
            switch (dialog.Type)
            {
                case DialogType.Alert:
                    ans = dialog.GetLabel();
                    break;
                case DialogType.Confirm:
                    ans = dialog.GetLabel();
                    break;
                case DialogType.Login:
                    ans = DialogManager.HandleLoginMessage.LOGIN_DIALOG_TEXT;
                    break;
                case DialogType.Prompt:
                    ans = dialog.GetLabel();
                    break;
                case DialogType.Unknown:
                    ans = dialog.GetLabel();
                    break;
            }
            return ans;
        }
        #endregion

        #region Other Code
        public override void Load(MessageData message)
        {
            // The base load runs first; the required attributes are then taken from the message
            // for later searches.
            base.Load(message);
            _requiredAttrs = message.RequiredAttrs;
        }

        public override string Name { get { return ActionName; } }

        /// <summary>
        /// In both modes, _parentId indexes the current browser's document list, and a missing
        /// browser or an out-of-range id returns null.
        /// </summary>
        public IHTMLDocument2 ParentDocument
        {
            get
            {
                if (IEManager.IsPlaybacking)
                {
                    if (BrowserPlayer == null || _parentId < 0 || _parentId > BrowserPlayer.DOMActionPlayers.Count - 1)
                    {
                        return null;
                    }
                    return BrowserPlayer.DOMActionPlayers[_parentId].Document;
                }
                else
                {
                    if (BrowserCollector == null || _parentId < 0 || _parentId > BrowserCollector.DOMActionCollectors.Count - 1)
                    {
                        return null;
                    }
                    return BrowserCollector.DOMActionCollectors[_parentId].Document;
                }
            }
        }

        /// <summary>
        /// Reading AppType returns the requested tag, while setting it only updates the base value.
        /// </summary>
        public override string AppType
        {
            set
            {
                base.AppType = value;
            }
            get
            {
                return _tag;
            }
        }

        /// <summary>
        /// Only keys that are present overwrite a field; absent keys leave earlier values in place,
        /// and _parentId stays 0 if it was never set. A non-numeric ParentID makes int.Parse throw.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {

            base.LoadFieldsFromDictionary(attributes);
            if (attributes.ContainsKey(_attrParentType))
            {
                _parentType = attributes[_attrParentType].ToString();
            }
            if (attributes.ContainsKey(_attrParentID))
            {
                _parentId = int.Parse(attributes[_attrParentID].ToString());
            }
            if (attributes.ContainsKey(_attrTag))
            {
                _tag = attributes[_attrTag].ToString();
            }
            if (attributes.ContainsKey(_attrType))
            {
                _type = attributes[_attrType].ToString();

            }
            if (attributes.ContainsKey(_attrParentTag))
            {
                _parentTag = attributes[_attrParentTag].ToString();

            }
        } // LoadFieldsFromDictionary
        #endregion
    }// GetChildrenCommand
}
