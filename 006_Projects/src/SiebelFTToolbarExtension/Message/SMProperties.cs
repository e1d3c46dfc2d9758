/*
 * Collects string key/value pairs that callers add or remove, and later serialises them as an
 * outgoing message with the fixed base value 31. The collected pairs are written in getContents,
 * inside a properties tag.
 */
using System.Collections.Generic;
using XmlUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.XmlUtil;
namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
    public class SMProperties : SiebelMessage
    {
        private Dictionary<string, string> m_table;
        public SMProperties(): base(31)
        {
            m_table = new Dictionary<string, string>();
        }
        public void Add(string key, string value)
        {
            // Dictionary.Add throws ArgumentException if the key is already present, so a key
            // cannot be added twice without first removing it.
            m_table.Add(key, value);
        }
        public string Get(string key)
        {
            // Returns null for an unknown key instead of throwing.
            if (m_table.ContainsKey(key)) return m_table[key];
            return null;
        }
        public int Count
        {
            get { return m_table.Count; }
        }
        public void Remove(string key)
        {
            // Removing an absent key does nothing.
            m_table.Remove(key);
        }
        protected override string getContents()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Each key becomes an element name. Dictionary enumeration order is not guaranteed to
            // match insertion order.
            foreach( string key in m_table.Keys )
            {
                string val = m_table[key];
                // Only values that contain a greater-than or less-than sign are passed through
                // CData. All other values are written unchanged.
                if (val.Contains(XmlUtil.Greater) || val.Contains(XmlUtil.Less))
                {
                    val = XmlUtil.CData(val);
                }
                sb.Append(XmlUtil.XMLTag(key, val));
            }
            return XmlUtil.XMLTag(TAG_PROPERTIES, sb.ToString());
        }
    }
}
