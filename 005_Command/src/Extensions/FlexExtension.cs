/*
 * Keeps state set by incoming XML messages, an environment string and a recorder status, and turns
 * recorded events into outgoing XML messages. ExtensionManager.OnMessage offers every incoming
 * message here first, and FlexMessage.fromXml decides whether it is one of these.
 * IsFlexSupportEnabled becomes true only once an environment has arrived and the latest status is
 * Recording. RecordEvent builds an FMRecordedEvent and sends its XML through OpenScriptController.
 */
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Remote;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Extensions
{
	class FlexExtension
	{
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(FlexExtension));

		public enum RecorderStatus
		{
			Undefined,
			Recording,
			Capturing,
			Paused,
			Stopped
		}

		private string m_environment;
		private RecorderStatus m_status = RecorderStatus.Undefined;
		private bool m_bRecording = false;

		private static FlexExtension m_instance;

		private static FlexExtension Instance
		{
			get
			{
				if (m_instance == null)
					m_instance = new FlexExtension();
				return m_instance;
			}
		}

		public FlexExtension()
		{
		}

		// return whether this was a flex message
		public static bool OnMessage(string xml)
		{
			return Instance._OnMessage(xml);
		}

		/// <summary>
		/// Any message fromXml accepts counts as handled; an environment message without
		/// environment text sets m_environment to null, which turns flex support off again.
		/// </summary>
		private bool _OnMessage(string xml)
		{
			FlexMessage msg = FlexMessage.fromXml(xml);
			if (msg == null)
				return false;

			switch (msg.id)
			{
				case FlexMessage.MSGID_SETENVIRONMENT:
					m_environment = ((FMSetEnvironment)msg).EnvironmentXml;
					break;
				case FlexMessage.MSGID_SETSTATUS:
					m_status = ((FMSetStatus)msg).GetStatus();
					break;
			}

			return true;
		}

		public static string getEnvironment()
		{
			return Instance.m_environment;
		}

		public bool _IsFlexSupportEnabled()
		{
			return m_environment != null && m_status == RecorderStatus.Recording;
		}

		public static bool IsFlexSupportEnabled()
		{
			return Instance._IsFlexSupportEnabled();
		}

		private void _RecordEvent(object docObject, string id, string action, object parametersObject, string isPassword)
		{
			IHTMLDocument2 htmlDoc = docObject as IHTMLDocument2;
            object[] parameters = ArrayUtil.GetObjectArrayFromCOMObjectArray(parametersObject);
            // isPassword arrives as text; bool.Parse accepts "true" or "false" in any letter case
            // and throws on anything else.
            bool bPassword = bool.Parse(isPassword);
			FMRecordedEvent rec = new FMRecordedEvent((IHTMLDocument2)htmlDoc, id, action, parameters,bPassword);
			string xml = rec.toMessageXml();
			OpenScriptController.Instance.SendMessage(xml);
		}

		public static void RecordEvent(object doc, string id, string action, object parameters, string isPassword)
		{
			Instance._RecordEvent(doc, id, action, parameters, isPassword);
		}
	}
}
