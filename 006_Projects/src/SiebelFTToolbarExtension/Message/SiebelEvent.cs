using System;
using System.Collections.Generic;
using System.Text;
using XmlUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.XmlUtil;

namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
    //
    // a recorded SiebelEvenet is hoped in xml to the agent the Id, ods and action and sent
    // to the agent over the pipe.
    // it comes sent back to the tooolbar extension, it is converted into
    //  properties
    //
    //
    // set as the script declaration
    // siebelFT.invokeAction(<id>, <ods>, <action> [, <ArgList> ])
    //
    // where   <ArgList> := argument [, <ArgList>]
    // and argument := <constant> | (<script value> ) | ;long(<script value>)
    //
    // examples:
    // 1. siebelFT.invokeAction(0801, "BOC", "IssuePickOrder")
    // 2. siebelFT.invokeAction(0801, "BOC", "IssuePicOrder", "Oracle", "ABCDEFG123")
    // 3. siebelFT.invokeAction(0801, "BOC", "IssuePickOrder", Siebel_Tokenize("Oracle", "ABCDEFG123", 2, " ", true, true))
    // 4. siebelFT.invokeAction(0801, "BOC", "IssuePicOrder", TstIterationIndex, ;Long(TstIterationIndex))
    internal class SiebelEvent : SiebelMessage
    {
        private string m_ods;
        private string m_action;
        private Object m_args;
        private Dictionary<string, string> _properties;

        // add any properties here as we need them
        
        public SiebelEvent(string ods, string action, ref Object args)
            : base(MSGID_RECORDEDEVENT)
        {
            this.m_ods = ods;
            this.m_action = action;
            
            if (args != null)
            {
                if (args.GetType().IsArray)
                {
                    // convert to object[]
                    Array ar = (Array)args;
                    Object[] ar_1 = new Object[ar.Length];

                    for (int i = 0; i < ar.Length; i++)
                        ar_1[i] = ar.GetValue(i);

                    this.m_args = ar_1;
                }
                else
                    this.m_args = args;
            }
            else
                this.m_args = null;

            _properties = new Dictionary<string, string>();
        }
        
        public string ods { get { return m_ods; } }
        public string action { get { return m_action; } }
        public Object args { get { return m_args; } }
        public Dictionary<string, string> Properties { get { return _properties; } set { _properties = value; } }

        protected override string getContents()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(XmlUtil.XMLTag(TAG_ODS, XmlUtil.CData(m_ods)));
            sb.Append(XmlUtil.XMLTag(TAG_ACTION, m_action));
            
            sb.Append(XmlUtil.XMLTag(TAG_PARAMS, valueToXml(m_args)));
            sb.Append(GetProperties());
            return sb.ToString();
        }

        protected string GetProperties()
        {
            if (_properties == null || _properties.Count == 0)
                return "";

            StringBuilder sb = new StringBuilder();
            sb.Append("<").Append(TAG_PROPERTIES);
            foreach (string key in _properties.Keys)
            {
                string val = _properties[key];
                sb.Append(" " + key + "=\"" + System.Security.SecurityElement.Escape(val) + "\"");
            }
            sb.Append("/>");
            return sb.ToString();
        }
    }
}
