using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Result
{
    /// <summary>
    /// The answer to a command or a played action. On the wire it is &lt;Message name="Result"&gt; with the parameters
    /// Source (the name of the command or action), IsSuccess, ErrorMessage and the entries of Result;
    /// MessageData.Create adds the element trees, attributes, JsObject and custom objects.
    /// </summary>
    public class ResultBase : MessageBase
    {
        #region Message Attributes Constant Names
        public const string ResultName = "Result";
        public const string AttrSource = "Source";
        public const string AttrIsSuccess = "IsSuccess";
        public const string AttrErrorMessage = "ErrorMessage";
        #endregion

        private MessageBase _source;
        private bool _isSuccess = true;
        private string _errorMessage;
        private Dictionary<string, string> _result = new Dictionary<string, string>();
        private int _windowIndex = -1;
        private DOMPathNode _domPath;
        private Identification _identification;
        private IHTMLElement _rootElement;
        private JsObject _jsObject;
        private List<IHTMLElement> _treeNodes = new List<IHTMLElement>();
        private List<List<ElementAttributePair>> _treeNodesGroupByWindowIndex = new List<List<ElementAttributePair>>();
        private List<Dictionary<string, string>> _elementAttributes = new List<Dictionary<string, string>>();
        private List<List<NameValuePair>> _customObjectAttributes = new List<List<NameValuePair>>();
        private List<List<NameValuePair>> _customActionAttributes = new List<List<NameValuePair>>();
        private List<CustomObject> _customObjects = new List<CustomObject>();

        public override string Name
        {
            get { return ResultName; }
        }

        /// <summary>
        /// The command or action this result answers.
        /// </summary>
        public MessageBase Source
        {
            get { return _source; }
            set { _source = value; }
        }

        public bool IsSuccess
        {
            get { return _isSuccess; }
            set { _isSuccess = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public Dictionary<string, string> Result
        {
            get { return _result; }
            set { _result = value; }
        }

        /// <summary>
        /// The window whose UI thread builds the element trees; -1 builds them on the sender thread.
        /// </summary>
        public int WindowIndex
        {
            get { return _windowIndex; }
            set { _windowIndex = value; }
        }

        public DOMPathNode DOMPath
        {
            get { return _domPath; }
            set { _domPath = value; }
        }

        public Identification Identification
        {
            get { return _identification; }
            set { _identification = value; }
        }

        public IHTMLElement RootElement
        {
            get { return _rootElement; }
            set { _rootElement = value; }
        }

        public JsObject JsObject
        {
            get { return _jsObject; }
            set { _jsObject = value; }
        }

        public List<IHTMLElement> TreeNodes
        {
            get { return _treeNodes; }
            set { _treeNodes = value; }
        }

        public List<List<ElementAttributePair>> TreeNodesGroupByWindowIndex
        {
            get { return _treeNodesGroupByWindowIndex; }
            set { _treeNodesGroupByWindowIndex = value; }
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

        public List<CustomObject> CustomObjects
        {
            get { return _customObjects; }
            set { _customObjects = value; }
        }

        public override void StoreFieldsToDictionary(Dictionary<string, string> attributes)
        {
            base.StoreFieldsToDictionary(attributes);
            if (attributes == null)
            {
                return;
            }

            if (_source != null && _source.Name != null)
            {
                attributes[AttrSource] = _source.Name;
            }
            attributes[AttrIsSuccess] = _isSuccess.ToString();
            if (_errorMessage != null)
            {
                attributes[AttrErrorMessage] = _errorMessage;
            }
            if (_result != null)
            {
                foreach (KeyValuePair<string, string> pair in _result)
                {
                    attributes[pair.Key] = pair.Value;
                }
            }
        }
    }
}
