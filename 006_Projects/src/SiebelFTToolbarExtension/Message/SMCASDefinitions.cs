/*
 * Builds an outgoing message with the fixed base value 32 whose contents are a caller-supplied XML
 * string, passed through XmlUtil.CData and placed inside the CAS definitions tag.
 */
using XmlUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.XmlUtil;
namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
    public class SMCASDefinitions : SiebelMessage
    {
        private string m_xml;
        public SMCASDefinitions(string xml)
            : base(32)
        {
            m_xml = xml;
        }
        protected override string getContents()
        {
            return XmlUtil.XMLTag(TAG_CASDEFINITIONS, XmlUtil.CData(m_xml));
        }
    }
}
