/*
 * Returns the document's content, serialised by HTMLUtil.SaveXmlDocument, as one string. The
 * constructor sets both WindowIndex and DocumentIndex to -1, and both must be 0 or more before
 * Execute does any work. A null or empty serialisation leaves IsSuccess false.
 */
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    class GetXmlCommand : CommandBase
    {
        public const string ActionName = "GetXML";
        public override string Name
        {
            get
            {
                return ActionName;
            }
        }
        public GetXmlCommand()
        {
            this.WindowIndex = -1;
            this.DocumentIndex = -1;
        }

        public override Oracle.GALDELIX.OpenScript.IEToolBar.Result.ResultBase Execute()
        {
            var result = new Result.ResultBase();
            result.Source = this;
            result.IsSuccess = false;
             

            if (WindowIndex >= 0)
            {
                if (DocumentIndex >= 0)
                {
                    
                    // The string is stored under the action name only when it is non-empty, which
                    // is checked on the next step.
                    string innerHtml = HTMLUtil.SaveXmlDocument(Document);

                    if (!string.IsNullOrEmpty(innerHtml))
                    {
                        result.Result.Add(ActionName, innerHtml);
                        result.IsSuccess = true;
                    }

                }

            }


            return result;
        }
    }
}
