/*
 * Finds the custom table that contains the element with a given id and returns its identification,
 * DOM path and cells. The id comes from the id entry of the attribute dictionary.
 * DOMPathSearcher.FindCustomObject maps the element to a name and a root element, and the command
 * succeeds only when that name is a key of IdentificationMap. DOMPathNode.AppendCustomTableCells
 * gathers the cells on the window's UI thread, and they come back through the _customTableCells
 * field.
 */
using System;
using System.Collections.Generic;
using static Oracle.GALDELIX.OpenScript.IEToolBar.DataObject.Identifications;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using mshtml;
using log4net;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetCustomTableCommand : CommandBase
    {
        static ILog _logger = LogManager.GetLogger(typeof(GetCustomTableCommand));
        public const string ActionName = "GetCustomTable";
        public const string ID = "id";
        private ResultBase _result;
        private string _id;
        private List<Dictionary<string, string>> _customTableCells;

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(ID))
            {
                _id = attributes[ID];
            }
        }

        public override ResultBase Execute()
        {
            _result = new ResultBase();
            _result.Source = this;
            _result.IsSuccess = false;
            try
            {
                // If Document does not implement IHTMLDocument3, this call throws and the catch
                // leaves IsSuccess false.
                IHTMLElement element = (Document as IHTMLDocument3).getElementById(_id);
                if (element != null)
                {
                    DataObject.NameValuePair nameValuePair = DOMPathSearcher.FindCustomObject(element);
                 
                    // The DOM path is set before the name is checked, so it is returned even when
                    // the command reports failure.
                    _result.DOMPath = DOMPathCreator.GenerateDomPath(nameValuePair.Value as IHTMLElement, true);
                    
                    if (IdentificationMap.ContainsKey(nameValuePair.Name))
                    {
                        _result.Identification = IdentificationMap[nameValuePair.Name];
                        _result.RootElement = nameValuePair.Value as IHTMLElement;

                        _result.TreeNodes.Add(nameValuePair.Value as IHTMLElement);

                        // IsSuccess is set before the cells are gathered, so an exception in that
                        // step still returns success, with ElementAttributes not assigned.
                        _result.IsSuccess = true;                       
                        GetCustomTableCells(_result.RootElement);

                        _result.ElementAttributes = _customTableCells;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Debug(e);
            }
            return _result;
        }

        private void GetCustomTableCells(IHTMLElement table)
        {
            ContainerControl webWindow = IEManager.UIContainers[WindowIndex];
            // The table is wrapped in an object[] inside the Invoke argument array, so
            // GetCustomCells receives the inner array as its single parameter.
            webWindow.Invoke(new IEManager.ParametersUIJob(GetCustomCells), new object[] { new object[] { table } });
        }

        private object GetCustomCells(object paras)
        {
            object[] parameters = paras as object[];
            IHTMLElement element = parameters[0] as IHTMLElement;
            _customTableCells = null;
            _customTableCells = DOMPathNode.AppendCustomTableCells(element);
            return null;
        }
    }
}
