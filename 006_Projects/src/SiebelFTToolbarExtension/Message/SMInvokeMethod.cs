/*
 * Defines the incoming messages that are built from a parsed XML element. Each constructor passes
 * its id straight to SiebelMessage and then reads named child elements of root into read-only
 * fields.
 */
using System.Xml;
using XmlUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.XmlUtil;

namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
    public class SMInvokeMethod : SiebelMessage
    {
        private string m_ods;
        private string m_action;
        private object m_args;
        public SMInvokeMethod(int id, System.Xml.XmlElement root): base(id) 
        {
            // Missing ODS or Action children fall back to an empty string here, while
            // SMGetProperty and SMGetData fall back to null.
            m_ods = XmlUtil.getChildText(root, TAG_ODS, "");
            m_action = XmlUtil.getChildText(root, TAG_ACTION, "");
            // parse the function parameters from the xml Method/Params
            XmlElement paramNode = XmlUtil.getChild(root, TAG_PARAMS);
            // When Params is absent, valueNode stays null and valueFromXml receives null instead
            // of an element.
            XmlElement valueNode = paramNode == null ? null : XmlUtil.getChild(paramNode, TAG_VALUE);
            m_args = valueFromXml(valueNode);
        }
        
        public string ODS{
            get {return m_ods;}
        }
        public string Action
        {
            get{ return m_action;}
        }
        public object Args
        {
            get {return m_args;}
        }
    }
    public class SMGetProperty : SiebelMessage
    {
        private string m_name;
        private string m_ods;
        public SMGetProperty(int id, XmlElement root) : base(id)
        {
            // Both Name and ODS are null when their child elements are missing, so callers must
            // check for null.
            m_name = XmlUtil.getChildText(root, TAG_NAME, null);
            m_ods = XmlUtil.getChildText(root, TAG_ODS, null);
        }
        public string ODS
        {
            get { return m_ods; }
        }
        public string Name
        {
            get { return m_name; }
        }
    }
    public class SMGetData : SiebelMessage
    {
        private string m_ods;
        public SMGetData(int id, XmlElement root) : base(id)
        {
            m_ods = XmlUtil.getChildText(root, TAG_ODS, null);
        }
        public string ODS
        {
            get { return m_ods; }
        }
    }
    public class SMGetAtPoint : SiebelMessage
    {
        public int x;
        public int y;
        public SMGetAtPoint(int id, System.Xml.XmlElement root) : base(id)
        {
            // A missing X or Y child yields 0, so (0, 0) cannot be told apart from absent
            // coordinates.
            this.x = XmlUtil.getChildInt(root, "X", 0);
            this.y = XmlUtil.getChildInt(root, "Y", 0);
        }
    }
    public class SMGetProperties : SiebelMessage
    {
        private string m_ods;
        public SMGetProperties(int id, XmlElement root) : base(id)
        {
            m_ods = XmlUtil.getChildText(root, TAG_ODS, "");
        }
        public string ODS
        {
            get { return m_ods; }
        }
    }
}
