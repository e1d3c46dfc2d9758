/*
 * Builds an outgoing result message with the fixed base value 30 from a code, an error string and
 * a result object. The code, error and result can be replaced through setters after construction,
 * and only these three values are read when getContents serialises the message.
 */
using XmlUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.XmlUtil;
namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
    public class SMCASResult : SiebelMessage
    {
        private int m_code;
        private string m_error;
        private object m_result;
        private object m_results;
        public SMCASResult(int code, string error, object result) : base(30)
        {
            m_code = code;
            m_error = error;
            m_result = result;
        }
        /// <summary>
        /// Code and Error are write-only; their values can only leave the object through
        /// getContents.
        /// </summary>
        public int Code
        {
            set { m_code = value; }
        }
        public string Error
        {
            set { m_error = value; }
        }
        public object Result
        {
            get {return m_result;}
            set { m_result = value; }
        }
        public object Results
        {
            set { m_results = value; }
        }
        protected override string getContents()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(XmlUtil.XMLTag(TAG_CODE, m_code.ToString()));
            sb.Append(XmlUtil.XMLTag(TAG_ERROR, m_error));
            // The single result object goes through the inherited valueToXml and is written under
            // the results tag.
            sb.Append(XmlUtil.XMLTag(TAG_RESULTS, valueToXml(m_result)));
            return sb.ToString();
        }
    }
}
