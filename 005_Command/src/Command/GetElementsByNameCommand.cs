/*
 * Collects elements whose name attribute equals a given value, either across the whole document or
 * among the direct children of an element located by Tag, Type and INDEX. Execute runs
 * GetElementsByName on the window's UI container and then copies the _elements list it filled into
 * the result's tree nodes. Unlike the id lookup, the scoped case checks only direct children and
 * never deeper descendants.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using DOMPath = Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using BrowserUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.BrowserUtil;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetElementsByNameCommand : DOMCommand
    {
        private string _name;
        private const string _nameAttr = "name";
        public const string ActionName = "GetElementsByName";
        private List<IHTMLElement> _elements;
        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetElementsByNameCommand));

        /// <summary>
        /// Script gets and sets the name value to match.
        /// </summary>
        public string Script
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }  

      

        public override string Name
        {
            get
            {
                return ActionName;
            }
        }
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(GetElementsByNameCommand._nameAttr))
            {
                _name = attributes[GetElementsByNameCommand._nameAttr];
            }
        }
        public override Result.ResultBase Execute()
        {

            Result.ResultBase rb = new Result.ResultBase();

            rb.Source = this;
            System.Windows.Forms.ContainerControl cc = IEManager.UIContainers[WindowIndex];
            if (cc != null)
            {
                cc.Invoke(new IEManager.UIJob(GetElementsByName));
                // When the document is null, GetElementsByName returns before creating a list, so
                // _elements is null on a first run and no nodes are added; the success message is
                // still reported.
                if (_elements != null)
                {
                    foreach (IHTMLElement element in _elements)
                    {
                        rb.TreeNodes.Add(element);
                    }
                }
                
                rb.Result.Add(ActionName, SuccessfulMessage);
            }
            else
            {
                rb.Result.Add(ActionName, FailedMessage);
            }
            return rb;
        }


        public void GetElementsByName()
        {
            if (Document == null)
                return;
            // A fresh list is created on each run, so matches from an earlier run on the same
            // instance do not carry over.
            _elements = new List<IHTMLElement>();
            if (Tag != null)
            {
                IHTMLElement element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
                // If the scoping element is not found, the list stays empty.
                if (element == null)
                {
                    return;
                }
                IHTMLElementCollection children = element.children as IHTMLElementCollection;
                // Only the immediate children of the found element are examined, not their
                // descendants.
                for (int i = 0; i < children.length; i++)
                {
					string name = null;
                    IHTMLElement child = children.item(i, 0) as IHTMLElement;
					try
					{
						// Property does not always exist.
						name = child.getAttribute(_nameAttr, 0) as string;
						// The comparison is exact and case-sensitive; a child without a name
						// attribute yields null, which never equals the value.
						if (_name.Equals(name))
						{
							_elements.Add(child);
						}
					}
					catch (Exception ex)
					{
						// An error while reading one child's attribute is logged and the loop
						// moves on, so one bad child does not end the scan.
						_logger.Error("error happened when retrieving the 'name' attribute of the element: " + child, ex);
					}
                }
            }
            else
            {
                IHTMLDocument3 doc = Document as IHTMLDocument3;
                // Without a Tag, the document-wide getElementsByName supplies the matches.
                IHTMLElementCollection elements = doc.getElementsByName(_name);
                if (_elements != null)
                {
                    foreach (IHTMLElement element in elements)
                    {
                        _elements.Add(element);
                    }
                }
            }


        }
    }
}
