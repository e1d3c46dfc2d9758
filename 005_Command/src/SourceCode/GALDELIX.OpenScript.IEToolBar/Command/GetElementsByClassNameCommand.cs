/*
 * Collects the elements with a given class name from a window's current document, either across
 * the whole document or inside one element located by a DOM path. Execute runs the search on the
 * window's UI thread with Invoke. The search leaves its matches in the _elements field, which
 * Execute then copies into the result's tree nodes.
 */
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    /// <summary>
    /// Gets the elements by class name.
    /// </summary>
    class GetElementsByClassNameCommand : DOMCommand
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetElementsByClassNameCommand));
        public const string ActionName = "GetElementsByClassName";
        private const string _nameAttr = "className";

        private string _className;
        private List<IHTMLElement> _elements;

        /// <summary>
        /// Exposes the class name under the name Script.
        /// </summary>
        public string Script
        {
            get { return _className; }
            set { _className = value; }
        }

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(_nameAttr))
            {
                _className = attributes[_nameAttr];
            }

        }

        public override ResultBase Execute()
        {
            var result = new ResultBase();
            result.Source = this;

            var ui = IEManager.UIContainers[WindowIndex];
            if (ui != null)
            {
                ui.Invoke(new IEManager.UIJob(GetElementsByClassName));
                // Tree nodes are added only when the search filled _elements; the success message
                // is added whenever the window exists, even if nothing matched.
                if (_elements != null)
                {
                    foreach (IHTMLElement element in _elements)
                    {
                        result.TreeNodes.Add(element);
                    }
                }

                result.Result.Add(ActionName, SuccessfulMessage);

            }
            else
            {
                // something was wrong.
                result.Result.Add(ActionName, FailedMessage);
            }


            return result;
        }

        public void GetElementsByClassName() 
        {
            // Without a document, this call leaves _elements unchanged.
            if (Document == null) return;
            _elements = new List<IHTMLElement>();
            // When a tag is set, the search covers only the descendants of the element that
            // DOMPathSearcher finds from Tag, Type and INDEX, and if no such element is found the
            // result is an empty list.
            if (Tag != null)
            {
                IHTMLElement element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX); 
                
                if (element == null)
                {
                    return;
                }

                // getElementsByClassName is reached through IHTMLElement6 for an element and
                // through IHTMLDocument7 for a whole document.
                mshtml.IHTMLElement6 element6 = element as mshtml.IHTMLElement6;
                IHTMLElementCollection elements = element6.getElementsByClassName(_className);
                if (_elements != null)
                {
                    foreach (IHTMLElement e in elements)
                    {
                        _elements.Add(e);
                    }
                }
            }
            else
            {
                IHTMLDocument7 doc = Document as mshtml.IHTMLDocument7;
                IHTMLElementCollection elements = doc.getElementsByClassName(_className) as IHTMLElementCollection;
                if (_elements != null)
                {
                    foreach (IHTMLElement e in elements)
                    {
                        _elements.Add(e);
                    }
                }
            }


        }
   
        
    }
}
