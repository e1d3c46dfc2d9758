/*
 * Builds a DOMPath description for the element identified by TreePath and UniqueId. IsSuccess is
 * true only when the element is found. The path comes from DOMPathCreator.GenerateDomPath with
 * false as its second argument.
 */
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    public class GetDomPathCommand : TreePathCommand
    {
        static ILog _logger = LogManager.GetLogger(typeof(GetDomPathCommand));
        public const string ActionName = "GetDomPath";

        public override string Name
        {
            get { return ActionName; }
        }

        ResultBase _result;

        public override ResultBase Execute()
        {
            _result = new ResultBase();
            _result.Source = this;
            _result.IsSuccess = false;
            
            // The tree-path search is used whatever UniqueId holds. There is no tag, type and
            // index fallback here.
            IHTMLElement element = DOMPathSearcher.SearchElementByDomTreePath(Document, TreePath,UniqueId);
            if (element != null)
            {
                DOMPathNode domPath = DOMPathCreator.GenerateDomPath(element,false);
                _result.DOMPath = domPath;
                _result.IsSuccess = true;
            }
            return _result;
        }

    }
}
