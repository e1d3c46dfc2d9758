/*
 * Turns one toolbar message into a plain data object. Create copies the message's name and fields,
 * then adds extra content based on the message's runtime type: DOM paths for actions, commands and
 * navigation, a document tree string for page-complete messages, and element trees for results.
 * For results, trees are built either on the calling thread or on a window's UI container through
 * Control.Invoke. The jobs run there (BuildTree, BuildTree2, CreateTreeNodes) fill or return the
 * node lists of the MessageData being built. PathAttribute and TreeNode are small holders for path
 * conditions and attribute trees.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    /// <summary>
    /// One condition of a path: an attribute name, its value, a comparison operator, and the logic
    /// operator that joins it to the condition before it.
    /// </summary>
    public class PathAttribute
    {
        /// <summary>
        /// Identifier name of this attribute
        /// </summary>
        public const string Name_Attr = "name";

        /// <summary>
        /// Value of the attribute
        /// </summary>
        public const string Value_Attr = "value";

        /// <summary>
        /// Operator to be used on this attribute and value
        /// </summary>
        public const string Op_Attr = "operator";

        /// <summary>
        /// The logic operator which need to this attribute to be inserted in the path as preface
        /// </summary>
        public const string Logic_Attr = "logic";
        string _name;
        string _value;
        string _op;
        /// <summary>
        /// Defaults to And, so an attribute made with the parameterless constructor joins with And.
        /// </summary>
        PathLogicOperator _logicOp = PathLogicOperator.And;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string Op
        {
            get { return _op; }
            set { _op = value; }
        }

        public PathLogicOperator LogicOperator
        {
            get { return _logicOp; }
            set { _logicOp = value; }
        }

        public PathAttribute()
        {
        }

        public PathAttribute(string name, string value, string op, string logicOp)
        {
            _name = name;
            _value = value;
            _op = op;
            _logicOp = GetOperator(logicOp);
        }

        public PathAttribute(string name, string value, string op, PathLogicOperator logicOp)
        {
            _name = name;
            _value = value;
            _op = op;
            _logicOp = logicOp;
        }

        /// <summary>
        /// The comparison ignores case, so "Or", "OR" and "or" give Or. Anything else, including
        /// null, an empty string or "Xor", falls back to And.
        /// </summary>
        public static PathLogicOperator GetOperator(string logicOp)
        {
            if (string.Compare(logicOp, "Or", true) == 0)
            {
                return PathLogicOperator.Or;
            }

            return PathLogicOperator.And;
        }
    }

    /// <summary>
    /// Node of an attribute tree. Attributes stays null until assigned.
    /// </summary>
    public class TreeNode
    {
        /// <summary>
        /// Stays null until the first AddChild call, so code reading Children must allow for null
        /// on a leaf.
        /// </summary>
        List<TreeNode> _children = null;
        Dictionary<string, string> _attributes;

        public void AddChild(TreeNode child)
        {
            if (_children == null)
                _children = new List<TreeNode>();
            _children.Add(child);
        }

        public List<TreeNode> Children
        {
            get
            {
                return _children;
            }
        }

        public Dictionary<string, string> Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                _attributes = value;
            }
        }
    }

    public class MessageData 
    {
        public const string MessageTag = "Message";
        public const string IdentificationTag = "Identification";
        public const string ParameterTag = "Parameter";
        public const string ElementAttributesTag = "ElementAttributes";
        public const string XML_TAG_CUSTOM_OBJECT_ATTRIBUTES = "CustomObjectAttributes";
        public const string XML_TAG_CUSTOM_ACTION_ATTRIBUTES = "CustomActionAttributes";
        public const string XML_TAG_CUSTOM_OBJECT = "CustomObject";
        public const string XML_TAG_CUSTOM_ACTION = "CustomAction";
        public const string XML_TAG_JS_OBJECT = "JsObject";
        public const string XML_TAG_JS_PROPERTY = "JsProperty";
        public const string XML_TAG_JS_VALUE = "JsValue";
        public const string PathTag = "Path";
        public const string TargetPathTag = "TargetPath";
        public const string DocumentTreeTag = "DocumentTree";
        public const string DragToPathTag = "DragToTargetPath";
        public const string NodeTag = "Node";
        public const string AttributeTag = "Attribute";
        public const string ElementTag = "Element";
        public const string JavaScriptTag = "JavaScriptToExecute";
        public const string CustomAttribute = "CustomAttriubte";
        public const string RequiredAttribute = "RequiredAttribute";
        public const string ChangedValue = "ChangedValue";
        public const string RootElement = "RootElement";
        public const string NameAttribute = "name";
        public const string ValueAttribute = "value";
        public const string TypeAttribute = "type";
        public const string TagAttribute = "tag";

        private string _name;
       
        /// <summary>
        /// These collections start empty so that the result branch of Create can append to them.
        /// The setters and Create's DOM-action branch can replace them with whatever list the
        /// source holds.
        /// </summary>
        private Dictionary<string, string> _parameters = new Dictionary<string, string>();
        private List<Dictionary<string, string>> _elementAttributes = new List<Dictionary<string, string>>();
        private List<List<NameValuePair>> _customObjectAttributes = new List<List<NameValuePair>>();
        private List<List<NameValuePair>> _customActionAttributes = new List<List<NameValuePair>>();
       
        DOMPathNode _path;
        DOMPathNode _targetPath;
        /// <summary>
        /// Set by Create only for DragTo actions, where it holds the drop target's path.
        /// </summary>
        DOMPathNode _dragToTargetPath;//drag to message will use it.

        /// <summary>
        /// Element trees of a result. Create fills this list on UI threads through BuildTree and
        /// BuildTree2, or replaces it with the flat list from CreateTreeNodes.
        /// </summary>
        List<TreeNode> _roots = new List<TreeNode>();
        List<TreeNode> _srcTree = new List<TreeNode>();

        string _identificationName;
        List<string> _attributes = new List<string>();
        List<PathAttribute> _requiredAttrs = new List<PathAttribute>();
        string _docTree;
        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(MessageData));
        IHTMLElement _originalSrc;
        /// <summary>
        /// Attribute node for the root element of an identified result. For JET identifications it
        /// may also carry an "index" entry.
        /// </summary>
        TreeNode _rootSrc;
        string _javaScript;
        JsObject _jsObject;
        List<CustomObject> _customObjects = new List<CustomObject>();
        /// <summary>
        /// -1 means no window. Create copies the result's window index here, and a value of 0 or
        /// more makes tree building run on that window's UI container.
        /// </summary>
        int _windowIndex = -1;

        public string JavaScript
        {
            get { return _javaScript; }
            set { _javaScript = value; }
        }

        public int WindowIndex
        {
            get { return _windowIndex; }
            set { _windowIndex = value; }
        }

        public JsObject JsObject
        {
            get { return _jsObject; }
            set { _jsObject = value; }
        }

        public List<CustomObject> CustomObjects
        {
            get { return _customObjects; }
            set { _customObjects = value; }
        }
        public TreeNode RootSrc
        {
            get { return _rootSrc; }
            set { _rootSrc = value; }
        }

        #region Propeties
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
   
        public Dictionary<string, string> Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        public List<Dictionary<string, string>> ElementAttributes
        {
            get { return _elementAttributes; }
            set { _elementAttributes = value; }
        }

        public List<List<NameValuePair>> CustomObjectAttributes
        {
            get { return _customObjectAttributes; }
            set { _customObjectAttributes = value; }
        }

       
        public List<List<NameValuePair>> CustomActionAttributes
        {
            get { return _customActionAttributes; }
            set { _customActionAttributes = value; }
        }
    
        public DOMPathNode Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public DOMPathNode TargetPath
        {
            get { return _targetPath; }
            set { _targetPath = value; }
        }

        public DOMPathNode DragToTargetPath
        {
            get { return _dragToTargetPath; }
            set { _dragToTargetPath = value; }
        }

        public List<TreeNode> TreeRoots
        {
            get { return _roots; }
        }
   
        public List<TreeNode> SrcTree
        {
            get { return _srcTree; }
        }

        public string IdentificationName
        {
            get { return _identificationName; }
            set { _identificationName = value; }
        }
        
        public List<string> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public List<PathAttribute> RequiredAttrs
        {
            get { return _requiredAttrs; }
            set { _requiredAttrs = value; }
        }

        public string DocumentTree
        {
            get { return _docTree; }
            set { _docTree = value; }
        }
        #endregion
        
        public MessageData()
        {

        }

        /// <summary>
        /// Works in two stages. Every message gives its name and its fields, stored into
        /// _parameters. Then content is added according to the message's type. The BrowserAction
        /// test stands apart from the if/else chain that follows, so a message matching both gets
        /// both sets of data. A non-empty Attributes list is assigned by reference rather than
        /// copied.
        /// </summary>
        public static MessageData Create(MessageBase message)
        {
            MessageData data = new MessageData();
            data.Name = message.Name;
            message.StoreFieldsToDictionary(data._parameters);
            if (message is Actions.BrowserActions.BrowserAction)
            {
                Actions.BrowserActions.BrowserAction branAct = message as Actions.BrowserActions.BrowserAction;
                if (branAct.Attributes != null && branAct.Attributes.Count > 0)
                    data._attributes = branAct.Attributes;
            }
            // DOM actions first let the action append its own tree data through AppendDataTree,
            // then copy the path, the original source element and the custom attribute lists. A
            // non-empty Attributes list here replaces any list taken in the BrowserAction step.
            if (message is Actions.DOMActions.DOMAction)
            {
                Actions.DOMActions.DOMAction action = message as Actions.DOMActions.DOMAction;              
                action.AppendDataTree(data);
                data._path = action.Path;
                data._originalSrc = action.OriginalSrc;
                if (action.Attributes != null && action.Attributes.Count > 0)
                    data._attributes = action.Attributes;
                data.CustomObjectAttributes = action.CustomObjectAttributes;
                data.CustomActionAttributes = action.CustomActionAttributes;
                if (action is Actions.DOMActions.DragTo)
                {
                    data._dragToTargetPath = (action as Actions.DOMActions.DragTo).TargetObjectPath;
            }
            }
            else if (message is Command.DOMCommands.DOMCommand)
            {
                Command.DOMCommands.DOMCommand cmd = message as Command.DOMCommands.DOMCommand;
                data._path = cmd.Path;
            }
                else if (message is Actions.BrowserActions.Navigate)
                {                
                data.Path = (message as Actions.BrowserActions.Navigate).Path;
                data.TargetPath = (message as Actions.BrowserActions.Navigate).TargetPath;
                }
            else if (message is Actions.BrowserActions.PageComplete)
            {                
                data._docTree = (message as Actions.BrowserActions.PageComplete).DocumentTree;
            }           
            else if (message is DialogManager.HandleDialogMessage)
            {
                DialogManager.HandleDialogMessage msg = message as DialogManager.HandleDialogMessage;
                data._path = msg.Path;
            }
            else if (message is Result.ResultBase)
            {
                Result.ResultBase result = message as Result.ResultBase;            

                // Capture and highlight/unhighlight results get a fixed name that overrides the
                // message name copied at the start. Other results keep that name.
                if (result.Source is Command.CaptureObjectCommand)
                {
                    data._name = "CaptureResult";
                }
                else if (result.Source is Command.HighlightCommand || result.Source is Command.UnHighlightCommand)
                {
                    data._name = "HighLightResult";
                }

                // The result's DOM path is used only while no path has been set.
                if (data.Path == null && result.DOMPath != null)
                {
                    data.Path = result.DOMPath;
                }

                // An identified result keeps its name, gets a root attribute node, and has its
                // trees built on UI threads. An unidentified result gets a flat node list that
                // replaces _roots.
                if (result.Identification != null)
                {
                    data.IdentificationName = result.Identification.Name;

                    if (result.RootElement != null)
                    {
                        TreeNode node = new TreeNode();
                        node.Attributes = DOMPathNode.GetCustomElementAttributes(result.RootElement);
                        // Only when the jet module is loaded and the identification name starts
                        // with "JET" does the root node record the element's position among all
                        // tags of its document. The document reference is released as soon as the
                        // index is known.
                        if (GlobalJS.hasModule("oracle.galdelix.scripting.modules.jet"))
                        {
                            if(data.IdentificationName.StartsWith("JET")) {
                                IHTMLDocument2 doc2 =result.RootElement.document as IHTMLDocument2;
                                int index =DOMPathSearcher.GetElementIndexInAllTag(doc2,result.RootElement);           
                                ComInterop.ComUtil.SafeReleaseComObject(doc2);
                                node.Attributes.Add("index",index.ToString());
                            }
                        }
                        data._rootSrc = node;
                    }

                    // The UI-thread build runs only while _roots is still empty.
                    if (data._roots != null && data._roots.Count == 0)
                    {
                        BuildTreeInUIThread(data, result);                                           
                    }
                }
                else
                {
                    // A window index of 0 or more builds nodes on that window's UI container with
                    // custom attributes included. A negative index builds them on the calling
                    // thread without custom attributes.
                    if (result.WindowIndex >= 0)
                    {
                        data._roots = CreateTreeNodesInUIThread(result.WindowIndex, result);
                    }
                    else
                    {
                        data._roots = CreateTreeNodes(result,false);
                    }
                }

                // These append after whatever the tree building added. Entries from BuildTree2
                // therefore come before the result's own element attributes and custom objects.
                data._elementAttributes.AddRange(result.ElementAttributes);
                data.CustomObjectAttributes.AddRange(result.CustomObjectAttributes);
                data.CustomActionAttributes.AddRange(result.CustomActionAttributes);
                data.JsObject = result.JsObject;
                data.CustomObjects.AddRange(result.CustomObjects);
                data.WindowIndex = result.WindowIndex;
            }
            return data;
        }

        /// <summary>
        /// Control.Invoke blocks until each job has run, so _roots and the other lists are complete
        /// when Create goes on. Group i of TreeNodesGroupByWindowIndex goes to
        /// IEManager.UIContainers[i], so the groups must line up with the containers by position.
        /// If the result also has a window index, its TreeNodes are then built on that window's
        /// container. Any exception is logged at debug level and stops further building, but nodes
        /// already added are kept.
        /// </summary>
        private static void BuildTreeInUIThread(MessageData data, Result.ResultBase result)
        {
            List<TreeNode> roots = new List<TreeNode>();
            try
            {
                if (result.TreeNodesGroupByWindowIndex != null && result.TreeNodesGroupByWindowIndex.Count > 0)
                {
                    for (int i = 0; i < result.TreeNodesGroupByWindowIndex.Count; i++)
                    {
                        ContainerControl container = IEManager.UIContainers[i];
                        List<ElementAttributePair> lst = result.TreeNodesGroupByWindowIndex[i];
                        // The outer array is Invoke's argument list. The inner array is the single
                        // parameter the job receives, and BuildTree2 unpacks the data object and
                        // the list from it.
                        container.Invoke(new IEManager.ParametersUIJob(BuildTree2), new object[] { new object[] { data, lst } });
                    }
                }

                if (result.WindowIndex >= 0)
                {
                    ContainerControl container = IEManager.UIContainers[result.WindowIndex];
                    List<IHTMLElement> lst = result.TreeNodes;
                    container.Invoke(new IEManager.ParametersUIJob(BuildTree), new object[] { new object[] { data, lst } });
                }

                return;
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }
        }

        /// <summary>
        /// Runs CreateTreeNodes, with custom attributes requested, on the given window's UI
        /// container and returns its list. On any exception the error is logged and the empty list
        /// made at the start is returned.
        /// </summary>
        private static List<TreeNode> CreateTreeNodesInUIThread(int windowIndex, Result.ResultBase result)
        {
            List<TreeNode> lst = new List<TreeNode>();
            try
            {
                ContainerControl container = IEManager.UIContainers[windowIndex];
                lst = container.Invoke(new IEManager.ParametersUIJob4(CreateTreeNodes), new object[] { result ,true}) as List<TreeNode>;
               
            }
           
            catch (Exception e)
            {
                _logger.Debug(e);
            }
            return lst;
        }
    
        /// <summary>
        /// UI-thread job that mutates msgData and returns null. Each pair is either a custom
        /// object, recorded as it is, or an HTML element turned into an attribute tree.
        /// ElementAttributes gets one entry for every item recorded, in input order across both
        /// kinds. Pairs of neither kind, or whose tree comes back null, are skipped and add no
        /// attributes.
        /// </summary>
        private static object BuildTree2(object paras)
        {
            object[] arrayParams = paras as object[];
            MessageData msgData = arrayParams[0] as MessageData;
            List<ElementAttributePair> lstsr = arrayParams[1] as List<ElementAttributePair>;
            foreach (ElementAttributePair pair in lstsr)
            {
                if (pair.Element is CustomObject)
                {
                    msgData.CustomObjects.Add(pair.Element as CustomObject);
                    msgData.ElementAttributes.Add(pair.Attributes);
                }
                else if (pair.Element is IHTMLElement)
                {
                    IHTMLElement src = pair.Element as IHTMLElement;
                    TreeNode root = TreeUtil.BuildTree(src);
                    if (root != null)
                    {
                        // The index map is built for a one-element list, so dic[src] is this
                        // element's index. The root's Attributes dictionary must already exist,
                        // and Add throws if it already has an "index" key.
                        List<IHTMLElement> tmpList = new List<IHTMLElement>();
                        tmpList.Add(src);
                        Dictionary<IHTMLElement, int> dic = DOMPathSearcher.GetElementsIndex(tmpList);
                        root.Attributes.Add("index", dic[src].ToString());
                        msgData._roots.Add(root);
                        msgData.ElementAttributes.Add(pair.Attributes);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same as BuildTree2 for plain elements only: it adds one root per element whose tree is
        /// not null and leaves ElementAttributes untouched.
        /// </summary>
        private static object BuildTree(object paras)
        {
            object[] arrayParams = paras as object[];
            MessageData msgData = arrayParams[0] as MessageData;
            List<IHTMLElement> lst = arrayParams[1] as List<IHTMLElement>;
            foreach (IHTMLElement src in lst)
            {
                TreeNode root = TreeUtil.BuildTree(src);
                if (root != null)
                {
                    List<IHTMLElement> tmpList = new List<IHTMLElement>();
                    tmpList.Add(src);
                    Dictionary<IHTMLElement, int> dic = DOMPathSearcher.GetElementsIndex(tmpList);
                    root.Attributes.Add("index", dic[src].ToString());
                    msgData._roots.Add(root);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one childless node per non-null element of result.TreeNodes. All indexes are
        /// computed once, up front. An element whose attributes lack "index" gets it from that map,
        /// found by comparing HTMLUtil.GetUniqueNumber values rather than by dictionary lookup. For
        /// example, with the map {A:0, B:3} and B lacking an index, B's number matches B's key and
        /// "3" is added. If nothing matches, -1 is stored. Any exception drops the partial nodes
        /// and yields an empty list.
        /// </summary>
        private static List<TreeNode> CreateTreeNodes(Result.ResultBase result,bool getCustomerAttributes)
        {
            try
            {
                List<TreeNode> ret = new List<TreeNode>();

                Dictionary<IHTMLElement, int> dic = DOMPathSearcher.GetElementsIndex(result.TreeNodes);
                foreach (IHTMLElement element in result.TreeNodes)
                {
                    if (element != null)
                    {
                        TreeNode node = new TreeNode();
                        _logger.Debug("tagName:" + element.tagName);
                        // getCustomerAttributes is true only on the UI-thread route from
                        // CreateTreeNodesInUIThread.
                        node.Attributes = DOMPathNode.GetRelevantAttributes(element, null, getCustomerAttributes); ;
                        _logger.Debug("node.Attributes:" + node.Attributes);
                        if (node.Attributes == null || !node.Attributes.ContainsKey("index"))
                        {
                            int index = -1;
                            foreach (IHTMLElement tmp in dic.Keys)
                            {
                                if (HTMLUtil.GetUniqueNumber(tmp) == HTMLUtil.GetUniqueNumber(element))
                                {
                                    index = dic[tmp];
                                    break;
                                }
                            }
                            // A missing attribute dictionary is created so that the index can
                            // still be recorded.
                            if (node.Attributes == null)
                            {
                                node.Attributes = new Dictionary<string, string>();
                            }
                            node.Attributes.Add("index", index.ToString());
                        }
                        ret.Add(node);
                    }
                }

                return ret;
            }
            catch (Exception e)
            {
                _logger.Debug("error", e);
                return new List<TreeNode>();
            }
        }
    }
}
