/*
 * Defines the XML messages used by FlexExtension: a base FlexMessage that parses incoming text
 * into a subclass chosen by its msgid attribute and serializes outgoing ones, two incoming kinds
 * and one outgoing kind. fromXml accepts only a FlexFTMessage root with msgid 100 or 101 and
 * returns null for anything else, malformed XML included; this null is how FlexExtension separates
 * its own messages from others. toMessageXml builds the root element and lets a subclass fill it
 * through addMessageContents, which only FMRecordedEvent overrides.
 */
using System;
using System.Xml;
using System.Text;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Extensions
{
	class FlexMessage
	{
		public const string TAG_MESSAGE = "FlexFTMessage";
		public const string TAG_POINT = "Point";
		public const string TAG_AUTOMATIONID = "AutomationId";
		public const string TAG_ACTION = "Action";
		public const string TAG_PARAMS = "Params";
		public const string TAG_VALUE = "Value";
		public const string TAG_ISPASSWORD = "PasswordField";
		public const string TAG_DOCUMENTPATH = "DocumentPath";

		public const string ATTR_MSGID = "msgid";
		public const string ATTR_POINTX = "x";
		public const string ATTR_POINTY = "y";
		public const string ATTR_TABLE = "table";
		public const string ATTR_TYPE = "type";
		public const string ATTR_VALUE = "value";

		public const string TAG_ENVIRONMENT = "environment";

		public const string TAG_STATUS = "Status";

		public const int MSGID_RECORDEDEVENT = 1;
		public const int MSGID_SETENVIRONMENT = 100;
		public const int MSGID_SETSTATUS = 101;

		/// <summary>
		/// Logs under FlexExtension's logger name; the field is shared by every message class.
		/// </summary>
		protected static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(FlexExtension));

		private int m_id;

		public int id
		{
			get { return m_id; }
		}

		protected FlexMessage(int id)
		{
			m_id = id;
		}
		
		// static parser to create subclasses
		public static FlexMessage fromXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(xml);
				XmlElement root = doc.DocumentElement;

				if (root == null)
					return null;

				if (FlexMessage.TAG_MESSAGE != root.Name)
					return null;

				// 0, the default passed here, matches no case, so a message without a usable msgid
				// is rejected.
				int id = XmlUtil.getAttrInt(root, FlexMessage.ATTR_MSGID, 0);
				switch (id)
				{
					case MSGID_SETENVIRONMENT:
						return new FMSetEnvironment(root);

					case MSGID_SETSTATUS:
						return new FMSetStatus(root);

					default:
						return null;
				}
			}
			catch(Exception)
			{
				// Any parse or constructor failure is reported as "not a flex message" rather than
				// propagated.
				return null;
			}
		}

		/// <summary>
		/// Hook for subclasses to append child elements to the root before it is attached to the
		/// document; the base adds nothing.
		/// </summary>
		protected virtual void addMessageContents(XmlDocument doc, XmlElement messsage)
		{
		}

		public String toMessageXml()
		{
			XmlDocument doc = new XmlDocument();
			doc.CreateXmlDeclaration("1.0", "utf-8", null);
			doc.PreserveWhitespace = true;
			XmlElement msg = doc.CreateElement(TAG_MESSAGE);
            // The msgid written is fixed at 1, whatever id holds.
            msg.SetAttribute(ATTR_MSGID, MSGID_RECORDEDEVENT.ToString());
           
			addMessageContents(doc, msg);

			doc.AppendChild(msg);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Xml.XmlWriterSettings writerSettings = new System.Xml.XmlWriterSettings();
            writerSettings.Encoding = System.Text.Encoding.UTF8;
            // Output to a StringBuilder is UTF-16 text whatever Encoding says, and with no
            // declaration the string starts directly with the FlexFTMessage element.
            writerSettings.OmitXmlDeclaration = true;
            System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb, writerSettings);
			doc.Save(writer);
			return sb.ToString();
		}
	}

	class FMSetEnvironment : FlexMessage
	{
		private string m_environment;

		public FMSetEnvironment(XmlElement root):base(MSGID_SETENVIRONMENT)
		{
			// Text of the environment child, or null when it is absent, which FlexExtension then
			// reads as flex support disabled.
			m_environment = XmlUtil.getChildText(root, TAG_ENVIRONMENT, null);

		}

		public string EnvironmentXml
		{
			get { return m_environment; }
		}
	}

	// message received from the Extension
	class FMSetStatus : FlexMessage
	{
		private string m_statusString;

		private FlexExtension.RecorderStatus m_status;

		public FMSetStatus(XmlElement root) : base(MSGID_SETSTATUS)
		{
			// A missing Status child counts as UNDEFINED. Matching is exact and case-sensitive,
			// and it is the text PAUSE that maps to Paused.
			String s = XmlUtil.getChildText(root, TAG_STATUS, "UNDEFINED");
			
			// could compare toUpperCase() but this is the message the Extension sends, so no need
			if (s == "UNDEFINED")
				m_status = FlexExtension.RecorderStatus.Undefined;
			else if (s == "RECORDING")
				m_status = FlexExtension.RecorderStatus.Recording;
			else if (s == "PAUSE")
				m_status = FlexExtension.RecorderStatus.Paused;
			else if (s == "STOPPED")
				m_status = FlexExtension.RecorderStatus.Stopped;
			else if (s == "CAPTURING")
				m_status = FlexExtension.RecorderStatus.Capturing;
			else
			{
				// Unrecognized text is logged and treated as Undefined, which also turns flex
				// support off.
				_logger.Error("Undefined status:" + s);
				m_status = FlexExtension.RecorderStatus.Undefined;
			}

			m_statusString = s; //only for debugging
		}

		public FlexExtension.RecorderStatus GetStatus()
		{
			return m_status;
		}
	}


	class FMRecordedEvent : FlexMessage
	{
		private string m_docPath;
		private string m_id;
		private string m_action;
		private object[] m_parameters;
		private bool m_bPassword;

		/// <summary>
		/// The document path is computed once, here, from the live document; a null document gives
		/// a null path.
		/// </summary>
		public FMRecordedEvent(mshtml.IHTMLDocument2 htmlDoc, string id, string action, object[] parameters,bool isPassword)
			: base(MSGID_RECORDEDEVENT)
		{
			m_docPath = getDocumentPathXml(htmlDoc);
			m_id = id;
			m_action = action;
			m_parameters = parameters;
			m_bPassword = isPassword;
		}

		/// <summary>
		/// Child order is AutomationId, Action, PasswordField, DocumentPath, then Params only when
		/// there is at least one parameter. Example with parameters {"abc", 5}: Params holds one
		/// Value type="array" with two Value type="string" children whose value attributes are
		/// "abc" and "5", the second after a coercion warning.
		/// </summary>
		protected override void addMessageContents(XmlDocument doc, XmlElement message)
		{
			XmlElement ele = doc.CreateElement(TAG_AUTOMATIONID);
			ele.AppendChild(doc.CreateTextNode(m_id));
			message.AppendChild(ele);

			ele = doc.CreateElement(TAG_ACTION);
			ele.AppendChild(doc.CreateTextNode(m_action));
			message.AppendChild(ele);

			ele = doc.CreateElement(TAG_ISPASSWORD);
			ele.AppendChild(doc.CreateTextNode(m_bPassword?"true":"false"));
			message.AppendChild(ele);

			ele = doc.CreateElement(TAG_DOCUMENTPATH);
			// CDATA keeps the path, itself XML text, as literal content instead of nested
			// elements.
			XmlCDataSection docPathCDATA = doc.CreateCDataSection(m_docPath);
			ele.AppendChild(docPathCDATA);
			message.AppendChild(ele);

			if (m_parameters != null && m_parameters.Length > 0)
			{
				XmlElement paramsEle = doc.CreateElement(TAG_PARAMS);
				XmlElement valueGroupEle = doc.CreateElement(TAG_VALUE);
				valueGroupEle.SetAttribute(ATTR_TYPE, "array");
				foreach (object o in m_parameters)
				{
					string sParam;
					if (o is string)
						sParam = (string)o;
					else
					{
						_logger.Warn("coercing recorded event parameter to string:" + o);
						sParam = o.ToString();
					}

					ele = doc.CreateElement(TAG_VALUE);
					ele.SetAttribute(ATTR_TYPE, "string");
					ele.SetAttribute(ATTR_VALUE, sParam);
					valueGroupEle.AppendChild(ele);
				}

				paramsEle.AppendChild(valueGroupEle);
				message.AppendChild(paramsEle);
			}
		}
		
		public static string getDocumentPathXml(mshtml.IHTMLDocument2 doc)
		{
			if (doc == null)
				return null;

			// Builds a DOM path node for the document's window and serializes it with MessageUtil;
			// the string returned is XML, hence the CDATA wrapper in addMessageContents.
			DOMPathNode node = DOMPathCreator.GetWindowNode(doc);
			string path = MessageUtil.DOMPath2XML(node);
			return path;
		}
	}
}
