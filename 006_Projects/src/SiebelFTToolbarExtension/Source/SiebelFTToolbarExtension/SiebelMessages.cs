/*
 * Message types parsed from the UI's XML, each built from a message id and its root element.
 * SMStatus and SMSetStatus read status text, SMStartPlayback reads a timeout in milliseconds, and
 * the recording messages carry nothing beyond the id.
 */
using System;
using log4net;
using System.Xml;
using XmlUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.XmlUtil;

namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
	public class SMStatus : SiebelMessage
	{
		private System.String m_status;

		public SMStatus(int id, System.Xml.XmlElement root) : base(id)
		{
			// A missing status element gives (missing).
			m_status = XmlUtil.getChildText(root, TAG_STATUS, "(missing)");
		}

		public string Status
		{
			get
			{
				return m_status;
			}
		}
	}

	public class SMStartRecording : SiebelMessage
	{
		public SMStartRecording(int id, System.Xml.XmlElement root) : base(id)
		{
		}
	}

	public class SMStopRecording : SiebelMessage
	{
		public SMStopRecording(int id, System.Xml.XmlElement root) : base(id)
		{
		}
	}

	public class SMSetStatus : SiebelMessage
	{

		private System.String m_status;

		public SMSetStatus(int id, System.Xml.XmlElement root) : base(id)
		{
			// Defaults to an empty string, which _SetStatus does not match, so the current status
			// stays.
			m_status = XmlUtil.getChildText(root, TAG_STATUS, "");
		}

		public string Status
		{
			get
			{
				return m_status;
			}
		}
	}

	public class SMStartPlayback : SiebelMessage
	{
		private int m_timeout;

		public SMStartPlayback(int id, System.Xml.XmlElement root) : base(id)
		{
			// Defaults to 30000 ms when the timeout element is absent, the same as SiebelManager's
			// initial m_timeout.
			m_timeout = XmlUtil.getChildInt(root, TAG_TIMEOUT, 30000 );
		}

		public int getTimeout()
		{
			return m_timeout;
		}
	}
}
