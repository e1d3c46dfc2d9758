using System;
using System.Text;
using System.Xml;
using System.Web;
using XmlUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.XmlUtil;

namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
    /// <summary>
    /// SiebelMessages represent messages passed between the toolbar extension and the agent DLLs.
    /// They have and XML representation which acts as a convenient way to serialise the message contents.
    /// 
    /// In the toolbar extension, a message is serialsied to XML which is then sent to the agent DLL.
    /// The agent DLL reconstructs the message from the XML for further processing.
    /// 
    /// Likewise, the aggent DLL creates a message (or messages) and serialises this to XML that is sent
    /// to the toolbar extension in the browser. The toolbar extension reconstructs the message from the XML for further processing.
    /// 
    /// New SiebelMessage types need an enum and a corresponding SiebelMessage implementation.
    /// They also need registering in the fromXml() method so that incoming XML messages get converted back to
    /// a message type correctly.
    /// </summary>
    public class SiebelMessage
    {
        // message Ids
        public const int MSGID_RECORDEDEVENT            = 1;   // toolbar <-> agent DLL
        public const int MSGID_AGENTPID                 = 3;   // toolbar ->  agent DLL
        public const int MSGID_STARTRECORDING           = 10;  // toolbar ->  agent DLL
        public const int MSGID_STOPRECORDING            = 11;  // toolbar ->  agent DLL
        public const int MSGID_STARTPLAYBACK            = 12;  // toolbar ->  agent DLL
        public const int MSGID_STOPPLAYBACK             = 13;  // toolbar ->  agent DLL
        public const int MSGID_SETSTATUS                = 14;  // toolbar ->  agent DLL
        public const int MSGID_INVOKEMETHOD             = 20;  // toolbar ->  agent DLL
        public const int MSGID_GETPROPERTY              = 21;  // toolbar ->  agent DLL
        public const int MSGID_GETDATA                  = 22;  // toolbar ->  agent DLL
        public const int MSGID_GETATPOINT               = 23;  // toolbar ->  agent DLL
        public const int MSGID_GETPROPERTIES            = 24;  // toolbar ->  agent DLL
        public const int MSGID_CASRESULT                = 30;  // toolbar <-  agent DLL
        public const int MSGID_PROPERTIES               = 31;  // toolbar <-  agent DLL
        public const int MSGID_CASDEFINITIONS           = 32;  // toolbar <-  agent DLL
        public const int MSGID_CLOSE                    = 99;  // toolbar ->  agent DLL

        // common attributes
        public const string ATTR_MSGID                  = "msgid";
        public const string ATTR_MSGUUID                = "msguuid";
        public const string ATTR_VALUETYPE              = "type";

        // value types
        public const string TYPE_STRING                 = "string";
        public const string TYPE_INT                    = "int";
        public const string TYPE_BOOL                   = "bool";
        public const string TYPE_ARRAY                  = "array"; // a value that contains 0 or more value tags

        // common tag names
        public const string TAG_MESSAGE                 = "SiebelFTMessage";
        public const string TAG_ODS                     = "ODS";
        public const string TAG_ACTION                  = "Action";
        public const string TAG_PARAMS                  = "Params";
        public const string TAG_NAME                    = "Name";
        public const string TAG_VALUE                   = "Value";
        public const string TAG_PID                     = "PID";
        public const string TAG_STATUS                  = "Status";
        public const string TAG_CODE                    = "Code";
        public const string TAG_ERROR                   = "Error";
        public const string TAG_RESULT                  = "Result";
        public const string TAG_RESULTS                 = "Results";
        public const string TAG_X                       = "X";
        public const string TAG_Y                       = "Y";
        public const string TAG_PROPERTIES              = "Properties";
        public const string TAG_TIMEOUT                 = "Timeout";
        public const string TAG_CASDEFINITIONS          = "CAS";

        // the message contents
        protected int m_id;
        protected string m_messsageUuid;

        protected SiebelMessage(int id)
        {
            m_id = id;
            m_messsageUuid = "";
        }

        // getters/setters

        public string getMessageUUID()
        {
            return m_messsageUuid;
        }

        public void setMessageUUID(string messsageUuid)
        {
            m_messsageUuid = messsageUuid;
        }

        // static methods

        public static bool isSiebelMessage(string msg)
        {
            if (msg == null)
                return false;

            if (false == msg.StartsWith("<" + TAG_MESSAGE))
                return false;

            if (false == msg.EndsWith("/" + TAG_MESSAGE + ">"))
                return false;

            return true;
        }

        // create recorder messages from xml
        public static SiebelMessage fromXml(string xml)
        {
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.LoadXml(xml);

                XmlElement msg = doc.DocumentElement;

                if (msg == null || TAG_MESSAGE != msg.Name)
                    throw new SiebelException("Invalid message");

                int id = XmlUtil.getAttrInt(msg, ATTR_MSGID, 0);
                string messageUuid = XmlUtil.getAttr(msg, ATTR_MSGUUID, "");
                                
                SiebelMessage siebelMessage = null;

                switch (id)
                {                    
                    case MSGID_STARTRECORDING:  siebelMessage = new SMStartRecording(id, msg); break;
                    case MSGID_STOPRECORDING:   siebelMessage = new SMStopRecording(id, msg); break;
                    case MSGID_SETSTATUS:       siebelMessage = new SMSetStatus(id, msg); break;
                    case MSGID_STARTPLAYBACK:   siebelMessage = new SMStartPlayback(id, msg); break;
                    case MSGID_STOPPLAYBACK:    siebelMessage = new SMStopPlayback(id, msg); break;
                    case MSGID_INVOKEMETHOD:    siebelMessage = new SMInvokeMethod(id, msg); break;
                    case MSGID_GETPROPERTY:     siebelMessage = new SMGetProperty(id, msg); break;
                    case MSGID_GETDATA:         siebelMessage = new SMGetData(id, msg); break;
                    case MSGID_GETATPOINT:      siebelMessage = new SMGetAtPoint(id, msg); break;
                    case MSGID_GETPROPERTIES:   siebelMessage = new SMGetProperties(id, msg); break;
                    case MSGID_CLOSE:           siebelMessage = new SMClose(id, msg); break;

                    // these are not sent to the agent DLLs.
                    case MSGID_RECORDEDEVENT:
                    case MSGID_CASRESULT:
                        throw new SiebelException("Invalid message type: " + id);

                    default:
                        throw new SiebelException("Unknown message id: " + id);
                }

                siebelMessage.setMessageUUID(messageUuid);

                return siebelMessage;
            }
            catch (Exception e)
            {
                throw new SiebelException("Error processing message", e);
            }
        }

        // toXml allows us to alays create a wellformed xml representation of a recorded event
        // it handles the addition of the headers and fotters
        public string toXml()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append('<').Append(TAG_MESSAGE).Append(' ')
                .Append(ATTR_MSGID).Append("='").Append(m_id).Append("'").Append(' ')
                .Append(ATTR_MSGUUID).Append("='").Append(m_messsageUuid).Append("' >");

            sb.Append(getContents());
            sb.Append("</").Append(TAG_MESSAGE).Append('>');

            return sb.ToString();
        }

        // each SiebelMessage subclass overrides getContents to allow it to generate any additional, message
        // specific xnl needed
        protected virtual string getContents()
        {
            return "";
        }

        //
        // convert strings to numbers, booleans as appropriate
        //
        protected object valueFromXml(XmlElement ele)
        {
            if (ele == null)
                return null;

            string type = XmlUtil.getAttr(ele, ATTR_VALUETYPE, TYPE_STRING);

            if (TYPE_INT == type)
                return XmlUtil.getInt(ele, 0);

            if (TYPE_BOOL == type)
                return XmlUtil.getBool(ele, false);

            if (TYPE_STRING == type)
                return HttpUtility.UrlDecode(XmlUtil.getText(ele, ""), Encoding.UTF8);

            if (TYPE_ARRAY == type)
                return arrayFromXml(ele);

            return XmlUtil.getText(ele, "");
        }

        protected object arrayFromXml(XmlElement parent)
        {
            XmlNodeList values = parent.SelectNodes(TAG_VALUE);

            // check for no arguments
            if(values.Count == 0)
                return new object[0];

            Object []rarr = new Object[values.Count];

            for (int i = 0; i < values.Count; i++)
                rarr[i] = valueFromXml((XmlElement)values.Item(i));
            
            return rarr;
        }

        private bool IsInt(object o)
        {
            return (o is int || o is Int16);
        }

        //
        // convert objects to xml
        //
        protected string valueToXml(Object o)
        {
            if(o == null)
                return "";

            if (o is object[])
                return arrayToXml((object[])o);
            else if (o is object[,])
                return array2dToXml((object[,])o);
            else if (o is string)
                return valueToXml(HttpUtility.UrlEncode((string)o, Encoding.UTF8), TYPE_STRING);
            else if(IsInt(o))
                return valueToXml(o.ToString(), TYPE_INT);
            else if (o is bool)
                return valueToXml(o.ToString(), TYPE_BOOL);

            return valueToXml(HttpUtility.UrlEncode(o.ToString(), Encoding.UTF8), TYPE_STRING);
        }

        protected string arrayToXml(Object[] arr)
        {
            if (arr.Length == 0)
                return "";

            StringBuilder sb = new StringBuilder();

            sb.Append(getValueStartTag(TYPE_ARRAY));

            // write each element
            foreach(Object o in arr)
                sb.Append(valueToXml(o));

            sb.Append(getValueEndTag());

            return sb.ToString();
        }

        protected string array2dToXml(Object[,] arr)
        {
            if (arr.Length == 0)
                return "";

            int rows = arr.GetLength(0);
            int cols = arr.GetLength(1);

            StringBuilder sb = new StringBuilder();

            sb.Append(getValueStartTag(TYPE_ARRAY));

            // write each element
            for (int r = 0; r < rows; r++)
            {
                sb.Append(getValueStartTag(TYPE_ARRAY));

                for (int c = 0; c < cols; c++)
                    sb.Append(valueToXml(arr[r, c]));

                sb.Append(getValueEndTag());
            }

            sb.Append(getValueEndTag());

            return sb.ToString();
        }

        protected string valueToXml(string value, string type)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(getValueStartTag(type));
            sb.Append(value);
            sb.Append(getValueEndTag());

            return sb.ToString();
        }

        protected string getValueStartTag(string type)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append('<').Append(TAG_VALUE);
            sb.Append(' ').Append(ATTR_VALUETYPE).Append("='").Append(type).Append("'>");

            return sb.ToString();
        }

        protected string getValueEndTag()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("</").Append(TAG_VALUE).Append('>');

            return sb.ToString();
        }

        protected bool isHtmlString(string str)
        {
            if (str == null)
                return false;

            if (-1 != str.IndexOf("<"))
                return true;

            return false;
        }
    }
}
