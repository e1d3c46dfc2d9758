/*
 * Bridges the Siebel CAS automation object, found in an IE page as the S_CAS element, with the
 * OpenScript extension manager for recording and playback. Host callbacks enter through the static
 * wrappers, which forward to one lazily created instance and log exceptions instead of rethrowing
 * them. When a page completes, the page and its frames are searched for S_CAS. A one-shot timer
 * then attaches the CAS object, subscribes this class to its Record events, sends the object
 * definitions and sets the recorder to match the current status. UI messages are parsed and
 * dispatched to CAS calls that run on a worker thread with a timeout. Replies go back through
 * SendMessage, which forwards only while connected and recording or playing back.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using cascomLib;
using mshtml;
using SHDocVw;
using log4net;
using XmlUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.XmlUtil;

namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
    /// <summary>
    /// Implements the CAS event interface so that, once casAdvise registers this object, CAS calls
    /// Record on it for each captured user action.
    /// </summary>
    class SiebelManager : _ISSCASEvents
	{
		/// <summary>
		/// The single shared instance; every static entry point reaches the object through
		/// Instance.
		/// </summary>
		private static SiebelManager _instance = null;

		// Whether connected to the UI.
		private bool m_bConnected = false;

		// Static playback options.
		private int m_timeout = 30000;
		/// <summary>
		/// Added to m_timeout when SubmitThread waits, so the wait outlasts the submit timeout
		/// passed to CAS; with the defaults it is 30000 + 5000 = 35000 ms.
		/// </summary>
		private int m_extraTime = 5000;

		// Timeout for CAS operation that was get from playback configuration.
        private int GetTimeout()
        {
            // Read by SubmitThread.Submit for its wait; only _StartPlayback changes the value.
            return m_timeout;
        }

		// CAS Object.
		private cascomLib.ISSCASAutomation m_cas = null;

		// CAS Event Cookie.
		private int m_casEventsCookie = 0;

		// Timer used to poll for "S_CAS" element.
		private System.Threading.Timer m_casTimer = null;

		// Current recording or playback status.
		private SiebelStatus m_status = SiebelStatus.STATUS_IDLE;

		// Opensoript extensions manager.
		private ExtensionManager m_extensionManager = null;

		// Current document.
		private mshtml.IHTMLDocument2 m_docCurrent = null;

		// Current web browser.
		private IWebBrowser2 m_webBrowser = null;

		// Folder of the executing assembly.
		private string m_folder = null;

		// Controls excluded from the ignore rule.
		private List<ExcludedHIControl> m_aExcludedHIControls = null;

		/// <summary>
		/// Created on first access and kept from then on; nothing sets it back to null.
		/// </summary>
		private static SiebelManager Instance
		{
			get
			{
				if ( _instance == null )
				{
					_logger.Info( "Creating SiebelManager Instance" );
					_instance = new SiebelManager();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Always true, so every static wrapper forwards to the instance.
		/// </summary>
		private static bool SiebelMode
		{
			get
			{
				return true;
			}
		}
		
		// Called from SampleExtension.cs.
		public static void Initialize( ExtensionManager em )
		{
			_logger.Error("SiebelManager.Initialize()");
			try
			{
				// The extension manager must be set before capture or message calls, because
				// _GetAtPoint and SendMessage use it.
				Instance.m_extensionManager = em;
				// Get folder where execution assembly is.
				string location = Assembly.GetExecutingAssembly().Location;
				// Takes the folder part of the assembly path, trying a backslash first and then a
				// forward slash; for example, C:\Tools\Ext.dll gives C:\Tools. With no separator,
				// or one only at index 0, the whole location is kept.
				int nPos = location.LastIndexOf('\\');
				if (nPos < 0)
				{
					nPos = location.LastIndexOf('/');
				}
				if ( nPos > 0 )
				{
					Instance.m_folder = location.Substring( 0, nPos );
				}
				else
				{
					Instance.m_folder = location;
				}

				// Load configuration.
				Instance.LoadConfiguration( SIEBELFT_CONFIG_FILE );
			}
			catch ( System.Exception x )
			{
				_logger.Error( "Unhandled exception", x );
			}
		}

		// Called from SampleExtension.cs.
		public static void Terminate( ExtensionManager em )
		{
			try
			{
				Instance.m_extensionManager = null;
			}
			catch ( System.Exception x )
			{
				_logger.Error( "Unhandled exception", x );
			}
		}

		// Called from SampleExtension.cs.
		public static bool OnMessage( string msg )
		{
			// Returns true only when _OnMessage handled the message; a caught exception gives
			// false.
			if ( SiebelMode )
			{
				try
				{
					return Instance._OnMessage( msg );
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
			return false;
		}

		// Called from SampleExtension.cs.
		public static void OnConnected()
		{
			if ( SiebelMode )
			{
				try
				{
					Instance.DoConnect();
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
		}

		// Called from SampleExtension.cs.
		public static void OnBeforeDisconnect()
		{
			if ( SiebelMode )
			{
				try
				{
					Instance.DoDisconnect();
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
		}

		// Called from SampleExtension.cs.
		public static bool IsSiebelElement( mshtml.IHTMLElement src, System.Type actionType )
		{
			if ( SiebelMode )
			{
				try
				{
					// The action type is not used; only the element and its ancestors decide the
					// result.
					return Instance.IsSiebelElement( src );
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
			return false;
		}

		// Called from SampleExtension.cs.
		public static void OnPageComplete( IWebBrowser2 browser, IHTMLDocument2 doc )
		{
			if ( SiebelMode )
			{
				try
				{
					Instance._OnPageComplete( browser, doc );
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
		}

		// Called from SampleExtension.cs.
		public static void OnQuit( IWebBrowser2 browser )
		{
			if ( SiebelMode )
			{
				try
				{
					Instance._OnQuit( browser );
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
		}

		// Used by SiebelManager to start recording mode.
		public static void StartRecord()
		{
			if ( SiebelMode )
			{
				try
				{
					Instance._StartRecord();
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
		}

		// Used by SiebelManager to stop recording mode.
		public static void StopRecord()
		{
			if ( SiebelMode )
			{
				try
				{
					Instance._StopRecord();
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
		}

		// Used by SiebelManager to set status string.
		public static void SetStatus( string status )
		{
			if ( SiebelMode )
			{
				try
				{
					Instance._SetStatus(status);
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
		}

		// Used by SiebelManager to start playback mode.
        public static void StartPlayback(int m_timeout)
		{
			if ( SiebelMode )
			{
				try
				{
					Instance._StartPlayback(m_timeout);
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
		}

		// Used by SiebelManager to stop playback mode.
		public static void Stop()
		{
			if ( SiebelMode )
			{
				try
				{
					Instance._Stop();
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
		}

		// Used by SiebelManager to stop playback mode.
		public static void StopPlayback()
		{
			if ( SiebelMode )
			{
				try
				{
					Instance._StopPlayback();
				}
				catch ( System.Exception x )
				{
					_logger.Error( "Unhandled exception", x );
				}
			}
		}

		// Used by SiebelManager to invoke CAS object methods.
        public static void CASInvoke(SiebelMessage sm, string ods, string action, object args)
		{
			if ( SiebelMode )
			{
				try
				{
					Instance._CASInvoke(sm, ods, action, args);
				}
				catch (System.Exception ex )
				{
					_logger.Error( "Unhandled exception", ex );
				}
			}
		}

		/// <summary>
		/// The result is sent back as an SMProperties message, not returned.
		/// </summary>
		public static void GetAtPoint(int x, int y)
		{
			if ( SiebelMode )
			{
				try
				{
					Instance._GetAtPoint( x, y );
				}
				catch ( System.Exception ex)
				{
					_logger.Error( "Unhandled exception", ex );
				}
			}
		}

		public const string SIEBELFT_CONFIG_FILE = "SiebelFTToolbarExtension.cfg";
		/// <summary>
		/// The root, section and entry element names that LoadConfiguration expects in the config
		/// file.
		/// </summary>
		public const string SIEBELFT_CONFIG_TAG = "SiebelFTToolbarExtension";
		public const string SIEBELFT_EXCLUDED_TAG = "ExcludedHIControls";
		public const string SIEBELFT_HICONTROL_TAG = "HIControl";
		/// <summary>
		/// The property names that GetProperties fetches for each recorded event and for
		/// SMGetProperties; the array holds a single name.
		/// </summary>
		static readonly string[] Attributes = {"IsEncrypted"};

		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(SiebelManager));

        /// <summary>
        /// Queries CAS once per name in Attributes through GetProperty and keeps only non-empty
        /// values. The result is an empty dictionary when none are set, and null only if Attributes
        /// were empty.
        /// </summary>
        private Dictionary<string, string> GetProperties(string ods)
        {
            Dictionary<string, string> rslt = null;

            if (Attributes != null && Attributes.Length > 0)
            {
                rslt = new Dictionary<string, string>();
                foreach (string name in Attributes)
                {
                    string value = GetProperty(ods, name);
                    if (!string.IsNullOrEmpty(value))
                    {
                        rslt.Add(name, value);
                    }
                }
            }

            return rslt;
        }

        /// <summary>
        /// Runs the CAS GetProperty action through SubmitThread, so it is bounded by the submit
        /// wait. Empty arguments, a null result or an exception all yield null.
        /// </summary>
        private string GetProperty(string ods, string name)
        {
            string value = null;

            if (!string.IsNullOrEmpty(ods) && !string.IsNullOrEmpty(name))
            {
                try
                {
                    SubmitThread st = new SubmitThread(m_cas, ods, "GetProperty", name);
                    SMCASResult r = st.Submit();

                    if (r != null && r.Result != null)
                    {
                        value = r.Result.ToString();
                    }
                }
                catch ( System.Exception x )
                {
                    _logger.Error("GetProperty exception", x);
                }
            }

            return value;
        }

        private SiebelManager()
		{
		}

		/// <summary>
		/// Expects a SiebelFTToolbarExtension root with an ExcludedHIControls child that holds
		/// HIControl elements with optional id, clsid and progid attributes. The list is recreated
		/// first, so IsExcluded can always iterate it. A missing file leaves the list empty, and
		/// bad XML leaves whatever entries were read before the failure.
		/// </summary>
		private void LoadConfiguration( string configFile )
		{
			m_aExcludedHIControls = new List<ExcludedHIControl>();
			try
			{
				// Load configuration.
				string path = System.IO.Path.Combine(m_folder, configFile);
				if (System.IO.File.Exists(path))
				{
					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					// With no resolver, external entities and DTDs are not fetched while loading.
					doc.XmlResolver = null;
					doc.Load(path);
					// A file with any other root element is skipped without a log entry.
					if (doc.DocumentElement.Name == SIEBELFT_CONFIG_TAG)
					{
						System.Xml.XmlElement root = XmlUtil.getChild(doc.DocumentElement, SIEBELFT_EXCLUDED_TAG);
						if (root != null)
						{
							// GetElementsByTagName finds HIControl elements at any depth under the
							// section, not only its direct children.
							System.Xml.XmlNodeList nl = root.GetElementsByTagName(SIEBELFT_HICONTROL_TAG);
							foreach (System.Xml.XmlNode node in nl)
							{
								System.Xml.XmlElement el = (System.Xml.XmlElement)node;
								String id = XmlUtil.getAttr(el, "id", null);
								String clsid = XmlUtil.getAttr(el, "clsid", null);
								String prog = XmlUtil.getAttr(el, "progid", null);
								_logger.Info("Adding exclusion:" + id + "," + clsid + "," + prog);
								m_aExcludedHIControls.Add(new ExcludedHIControl(id, clsid, prog));
							}
						}
					}
				}
			}
			catch ( System.Exception ex )
			{
				_logger.Warn(ex.ToString());
			}
		}

		// Message was received from the UI web control.
		private bool _OnMessage( string msg )
		{
			// Non-Siebel text is left to other handlers by returning false.
			if ( !SiebelMessage.isSiebelMessage( msg ) )
			{
				return false;
			}

			try
			{	// Process message XML and make appropriate call.
				SiebelMessage sm = null;
				try
				{
					sm = SiebelMessage.fromXml(msg);
				}
				catch ( Exception ex )
				{
					_logger.Error("Bad format of Siebel msg '" + msg + "'.", ex);
					return false;
				}

				if (sm == null)
				{
					_logger.Error("Siebel msg is null");
					return false;
				}
				// Dispatches on the concrete message type; a parsed type matching none of these
				// branches still returns true.
				if (sm is SMClose)
				{
					// Close only clears the connected flag; the CAS object stays attached.
					OnBeforeDisconnect();
				}
				else if (sm is SMGetData)
				{
					SMGetData smGetData = (SMGetData)sm;
					CASInvoke(smGetData, smGetData.ODS, "GetData", null);
				}
				else if (sm is SMGetProperty)
				{
					SMGetProperty smGetProperty = (SMGetProperty) sm;
					CASInvoke(smGetProperty, smGetProperty.ODS, "GetProperty", smGetProperty.Name);
				}
				else if (sm is SMGetAtPoint)
				{
					SMGetAtPoint smGetAtPoint = (SMGetAtPoint)sm ;
					GetAtPoint(smGetAtPoint.x, smGetAtPoint.y);
				}
				else if (sm is SMInvokeMethod)
				{
					SMInvokeMethod smInvokeMethod = (SMInvokeMethod)sm;
					CASInvoke(smInvokeMethod, smInvokeMethod.ODS, smInvokeMethod.Action, smInvokeMethod.Args);
				}
				else if (sm is SMStartPlayback)
				{
					StartPlayback(((SMStartPlayback)sm).getTimeout());
				}
				else if (sm is SMStopPlayback)
				{
					StopPlayback();
				}
				else if (sm is SMStartRecording)
				{
					StartRecord();
				}
				else if (sm is SMStopRecording)
				{
					StopRecord();
				}
				else if (sm is SMSetStatus)
				{
					SetStatus(((SMSetStatus)sm).Status);
				}
				else if (sm is SMGetProperties)
				{
					SMProperties properties = new SMProperties();
					// The fetched property values are returned in one SMProperties message
					// carrying the request's UUID.
					foreach (KeyValuePair<string, string> p in GetProperties(((SMGetProperties)sm).ODS))
					{
						properties.Add(p.Key, p.Value);
					}
					properties.setMessageUUID(sm.getMessageUUID());
					SendMessage(properties);
				}
				return true;
			}
			catch ( SiebelException )
			{	// This is expected if db is not installed.
				if (msg.StartsWith("<Siebel"))
				{
					_logger.Error("Error processing siebel message:" + msg);
				}
				return false;
			}
		}

		// Connect from the UI.
		private void DoConnect()
		{
			// Opens the gate in SendMessage; nothing reaches the UI before this runs.
			m_bConnected = true;
		}

		// Disonnect from the UI.
		private void DoDisconnect()
		{
			_logger.Info("Disconnecting Siebel from Openscript");
			m_bConnected = false;
		}

		// Hander for _ISSEvents.Record().
		private void OnSiebelEvent( string ods, string action, ref object args )
		{
			// Events that arrive while disconnected, paused, idle or playing back are dropped.
			if ( m_bConnected && RecordMode )
			{
				// Got a siebel event (the IE extension will see this).
				_logger.Info("Recording event " + action + " for ods:" + ods );
				SiebelEvent sieMsg = new SiebelEvent(ods, action, ref args );
                // Attaches the values from GetProperties, such as IsEncrypted when CAS reports it,
                // to the event.
                sieMsg.Properties = GetProperties(ods);
				SendMessage(sieMsg );
			}
		}

		/// <summary>
		/// Blocks the caller until CAS answers or the submit wait expires. Every path hands one
		/// SMCASResult, tagged with the request's UUID, to SendMessage. The code is -1 when no CAS
		/// object is attached, -2 on an exception inside Submit and -3 on a timeout.
		/// </summary>
		private void _CASInvoke(SiebelMessage sm, string ods, string action, object args )
		{
			SMCASResult r = null;
			if ( m_cas != null )
			{
				SubmitThread st = new SubmitThread(m_cas, ods, action, args );
				r = st.Submit();
			}
			else
			{
				r = new SMCASResult(-1, "Not connected to Siebel Application", null );
			}
			r.setMessageUUID(sm.getMessageUUID());
			SendMessage(r);
		}
	
		/// <summary>
		/// Walks up from the element captured by the extension manager to the first ancestor whose
		/// id starts with s_ or S_, stopping at body, frame or iframe. Only that ancestor is passed
		/// to GetObjectFromId, and the search ends there whether or not CAS resolves it. The reply
		/// holds an ODS entry when the lookup succeeds and is empty otherwise.
		/// </summary>
		private void _GetAtPoint(int x, int y)
		{
			bool found = false;
			string ret = "";
			SMProperties properties = new SMProperties();
			if ( m_cas != null )
			{
				mshtml.IHTMLElement element = m_extensionManager.GetCapturedElement();
				_logger.Info( "GetAtPoint, Captured element tag: " + (element == null ? "(no element)" : element.tagName ));;
				while ( ! IsTerminal( element) )
				{
					string id = element.id;
					if ( id != null
                        && ( id.StartsWith("s_") || id.StartsWith("S_") ) )
					{
						string tagName = element.tagName;
						_logger.Info("GetAtPoint, tag=" + tagName + ",id=" + id);
						try
						{
							string retval = null;
							int code = m_cas.GetObjectFromId(id, out ret, out retval);
							// Counts as found only for code 0 with a non-empty path; code 0 with
							// an empty path is logged as a miss.
							if ( code == 0 && ret.Length > 0 )
							{
								_logger.Info("GetAtPoint, ods=" + ret);
								found = true;
								properties.Add("ODS", ret);
							}
							else
							{
								_logger.Info("no GetObjectFromId(" + id + "), code=" + code);
							}
						}
						catch ( System.Exception x2)
						{
							_logger.Error("Unexpected error in CAS.GetObjectFromId", x2);
						}

						break;
					}
					element = element.parentElement;
				}
				_logger.Info( "GetAtPoint, returning:" + ( found ? ret : " no element found" ) );
			}
			else
			{
				_logger.Info("GetAtPoint, no CAS connection" );
			}
			SendMessage(properties);
		}

		/// <summary>
		/// Ends ancestor walks at null or at a body, frame or iframe element, so a walk stays
		/// within one document.
		/// </summary>
		private bool IsTerminal(IHTMLElement element)
		{
			if ( element == null )
				return true;
			string tagName = element.tagName;
			tagName = tagName.ToLower(); 
			if ( tagName == "body" || tagName == "frame" || tagName == "iframe" )
				return true;
			return false;
		}

		/// <summary>
		/// Attribute reads through COM can return DBNull as well as null; both count as absent.
		/// </summary>
		private bool isEmpty( object o )
		{
			return o == null || DBNull.Value.Equals(o);
		}

		/// <summary>
		/// Answers only while recording with CAS attached. Finds the nearest ancestor whose id
		/// starts with s_ in any case, skipping ids that start with s_si, which lets the walk
		/// continue upward. If that ancestor has none of the RN, OT or UN attributes, the result is
		/// true (ignore the event) unless a configured exclusion matches. For example, S_A1 with no
		/// attributes gives true, while one with an RN value stops the walk with false.
		/// </summary>
		private bool IsSiebelElement( mshtml.IHTMLElement element)
		{
			if ( m_cas == null || ! RecordMode )
				return false;

			while ( ! IsTerminal( element ) )
			{
				string id = element.id;
				if ( id != null )
				{
					id = id.ToLower();

					if ( id.StartsWith("s_") && ! id.StartsWith("s_si" ) )
					{	// Got a siebel element, check the RN attribute.

						object RN = element.getAttribute("RN", 0 );
						object OT = element.getAttribute("OT", 0 );
						object UN = element.getAttribute("UN", 0 );

						if ( isEmpty(RN) && isEmpty(OT) && isEmpty(UN ) )
						{
							if ( IsExcluded( element ) )
							{
								_logger.Warn("Exclusion applied. Not ignoring event for element id=" + id );
								return false;
							}
							_logger.Info("Ignoring event for element id=" + id );
							return true;
						}
						break;
					}
				}
				element = element.parentElement;
			}
			return false;
		}

		private bool IsExcluded( IHTMLElement element)
		{
			foreach ( ExcludedHIControl e in m_aExcludedHIControls )
			{
				if ( e.Matches( element ) )
					return true;
			}
			return false;
		}

		/// <summary>
		/// True only for an OBJECT tag, matched in any case, whose classid IsCalendar accepts.
		/// </summary>
		private bool IsCalendarElement( mshtml.IHTMLElement element)
		{
			if ( element == null )
				return false;
			string tagName = element.tagName; 
			if ( string.Compare(tagName, "Object", true) == 0 )
			{
				mshtml.IHTMLObjectElement ele = element as mshtml.IHTMLObjectElement;
				string classID = ele.classid;
				if ( IsCalendar(classID))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rewrites the classid into registry form; for example, clsid:abc-1 becomes {ABC-1}. It
		/// then reads the default value of HKCR\CLSID\{...}, and the control counts only if that
		/// name contains both Siebel and Calendar, ignoring case. An unregistered classid gives
		/// false.
		/// </summary>
		private bool IsCalendar( string classID )
		{
			// Make classID == "{classID}"
			if ( ! string.IsNullOrEmpty(classID) )
			{
				classID = classID.ToUpper();
				classID = classID.Replace("CLSID:", "" );
				classID = "{" + classID + "}";
				Microsoft.Win32.RegistryKey clsKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey( "CLSID\\" + classID );
				if ( clsKey != null )
				{
					// Look in HKCR\CLSID\{classID}
					string value = clsKey.GetValue( "" ) == null ? ""
						: clsKey.GetValue( "" ).ToString();
					if ( ! string.IsNullOrEmpty(value) 
                        && value.IndexOf( "Siebel", StringComparison.OrdinalIgnoreCase) >= 0 )
					{	// Siebel control...
						
						if ( value.IndexOf("Calendar", StringComparison.OrdinalIgnoreCase) >= 0 )
						{
							return true;
						}
						// Not the Calendar.
						return false;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Fetches the object definitions from CAS, passing null as the first argument, and sends
		/// them as SMCASDefinitions. A nonzero code or any message text is treated as a failure and
		/// only logged.
		/// </summary>
		private void sendCASDefinitions()
		{
			string xml = null, msg = null;
			try
			{
				int ret = m_cas.GetObjectDefinitions(null, out xml, out msg );
				if ( ret != 0 || msg.Length > 0 )
				{
					throw new Exception("Code=" + ret + ":" + msg );
				}
				_logger.Info("CASDefinitions, length=" + xml.Length );
				SMCASDefinitions d = new SMCASDefinitions(xml);
				SendMessage(d);
			}
			catch ( System.Exception x )
			{
				_logger.Error("Error sending cas definitions", x);
			}
		}

		/// <summary>
		/// Timer callback on a thread-pool thread, run once about a second after SiebelCheck found
		/// S_CAS. Disposing the timer and clearing m_casTimer first lets a later SiebelCheck
		/// schedule again. The element must expose the CAS automation interface; otherwise only an
		/// error is logged and nothing is attached. Events are advised before the recorder starts,
		/// so Record calls reach this object.
		/// </summary>
		private void casInit( object o )
		{
			// Stop and dispose of the timer.  It its no longer needed.
			m_casTimer.Dispose();
			m_casTimer = null;
			try
			{
				// Cast the arguments.
				CASInitArgs args = (CASInitArgs) o;

				// Get the ISSCASAutomation object out of the element.
				cascomLib.ISSCASAutomation cas = args.m_casElement as cascomLib.ISSCASAutomation;

				// Do any setup to the cascomLib.
				if ( cas != null )
				{
					this.m_webBrowser = args.m_webBrowser;
					this.m_cas = cas;
					this.casAdvise();
					this.sendCASDefinitions();
					// Start the cas logging.
					string cas_log = System.IO.Path.Combine(m_folder, "cas.log");
					string cas_msg = null;
					// CAS writes its log to cas.log beside the assembly; a nonzero code is logged
					// at info level and does not stop the setup.
					int ret = cas.StartLogging( cas_log, true, out cas_msg );
					if ( ret != 0 )
					{
						_logger.Info("Error initialization CAS logfile(create cas.log to enable CAS logging): " +
							cas_log + ", ErrorCode:" + ret + ", ErrorMessage:" + cas_msg );
					}

					// Start the recorder.
					if ( RecordMode || RecordPaused )
					{
						// Paused also starts the CAS recorder; OnSiebelEvent still drops the
						// events until the status returns to record.
						StartCASRecorder();
					}
					else if ( PlaybackMode )
					{
						_InitPlayback();
					}
					else
					{	// Idle mode.
						// In the idle state the CAS recorder is stopped.
						StopCASRecorder();
					}
				}
				else
				{
					_logger.Error("Unable to connect to CAS element");
				}
			}
			catch ( System.Exception x )
			{
				_logger.Error( "Unhandled exception", x );
			}
		}

		/// <summary>
		/// Looks up the connection point for the CAS event interface by its GUID; casAdvise and
		/// casUnadvise each look it up afresh.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint casFindConnectionPoint( cascomLib.ISSCASAutomation cas )
		{	
			System.Runtime.InteropServices.ComTypes.IConnectionPoint connPoint;
			System.Runtime.InteropServices.ComTypes.IConnectionPointContainer connPointContainer =
				cas as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;
			Guid rguid = typeof(cascomLib._ISSCASEvents).GUID;
			connPointContainer.FindConnectionPoint( ref rguid, out connPoint );
			connPointContainer = null;
			return connPoint;
		}

		private void casAdvise()
		{
			if ( m_cas != null )
			{
				_logger.Info("casAdvise()");
				try
				{
					System.Runtime.InteropServices.ComTypes.IConnectionPoint connPoint = casFindConnectionPoint( m_cas );
					int cookie = 0;
					// Registers this object as the event sink. The cookie is kept for casUnadvise,
					// which does nothing while the cookie is zero.
					connPoint.Advise( this, out cookie );
					this.m_casEventsCookie = cookie;
					connPoint = null;
				}
				catch ( System.Exception x )
				{
					_logger.Warn("Error in cas advise", x);
				}
			}
		}

		private void casUnadvise()
		{
			if ( m_cas != null && m_casEventsCookie != 0 )
			{
				_logger.Info("casUnadvise()");
				try
				{
					System.Runtime.InteropServices.ComTypes.IConnectionPoint connPoint = casFindConnectionPoint( m_cas );
					int cookie = this.m_casEventsCookie;
					// The cookie is cleared before Unadvise, so a failed call is not repeated with
					// the same cookie; errors are ignored.
					this.m_casEventsCookie = 0;
					connPoint.Unadvise( cookie );
					connPoint = null;
				}
				catch ( System.Exception )
				{
				}
			}
		}

		/// <summary>
		/// Detaches only when the browser is the one that supplied the CAS object, compared by COM
		/// identity. It unadvises, then releases the runtime wrapper until its count reaches zero.
		/// Clearing m_cas makes later calls take the not-connected paths.
		/// </summary>
		private void casDisconnect( IWebBrowser2 browser )
		{
			if ( m_cas != null && ComObjectEquals( browser, this.m_webBrowser ) )
			{	// Disconnect from page...
				this.casUnadvise();
				while ( Marshal.IsComObject(m_cas) && Marshal.ReleaseComObject(m_cas) > 0 )
					;
				m_cas = null;
			}
		}

		/// <summary>
		/// Stores the document, then drops the CAS connection for this browser when SiebelCheck
		/// returns false. That happens when no S_CAS is found in the page or its frames, or while
		/// an init timer is still pending.
		/// </summary>
		private void _OnPageComplete( IWebBrowser2 browser, IHTMLDocument2 doc )
		{
			m_docCurrent = doc;
			if ( ! SiebelCheck( browser, doc ) )
			{
				casDisconnect(browser);
			}
		}

		private void _OnQuit( IWebBrowser2 browser )
		{
			casDisconnect(browser);
		}

		/// <summary>
		/// Compares COM identity: two wrappers refer to the same object when their IUnknown
		/// pointers are equal. Null and non-null differ, and two nulls are equal through the
		/// reference check. The references added by GetIUnknownForObject are released at once, and
		/// only the pointer values are compared.
		/// </summary>
		private bool ComObjectEquals( object o1, object o2)
		{
			if ((o1 == null) != (o2 == null))
			{
				return false;
			}
			if (o1 == o2)
			{
				return true;
			}
			IntPtr p1 = Marshal.GetIUnknownForObject(o1);
			IntPtr p2 = Marshal.GetIUnknownForObject(o2);
			Marshal.Release(p1);
			Marshal.Release(p2);
			if (p1 == p2)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Searches the document, then each frame's document recursively, for an element with id
		/// S_CAS, returning true at the first match. A new timer is started only when that element
		/// is not the CAS object already attached, so a page that still holds the same object keeps
		/// its connection.
		/// </summary>
		private bool SiebelCheck( IWebBrowser2 browser, IHTMLDocument2 doc2 )
		{
			if (m_casTimer != null)
			{
				return false;
			}

			// Check if the document has an element with the 
			// scripting CAS ID.
			IHTMLDocument3 doc3 = doc2 as IHTMLDocument3;
			IHTMLElement rslt = doc3.getElementById("S_CAS");
			if ( rslt != null )
			{
				// Check if the CAS element has changed.
				if ( ! ComObjectEquals(rslt, m_cas ) )
				{
					// Setup a timer to give time for S_CAS to be ready.
					CASInitArgs args = new CASInitArgs(browser, rslt);
					TimerCallback cb = new TimerCallback( casInit );
					_logger.Info("Found S_CAS element" );
					// Due in 1000 ms with a period of -1, so the callback fires only once.
					this.m_casTimer = new System.Threading.Timer( cb, args, 1000, -1 );
				}
				rslt = null;
				return true;
			}
			// Search the frames.
			IHTMLFramesCollection2 frames = doc2.frames;
			if ( frames != null )
			{
				// Search frames.
				for (int i = 0, len = frames.length; i < len; i++)
				{
					object index = (object) i;
					IHTMLWindow2 win2 = frames.item( ref index ) as IHTMLWindow2;
					IHTMLDocument2 doc = Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop.ComUtil.getFrameDocument( win2 );
					if ( SiebelCheck( browser, doc ) )
					{
						return true;
					}
				}
			}
			return false;
		}

		private bool RecordMode
		{
			get
			{
				return m_status == SiebelStatus.STATUS_RECORD;
			}
		}

		private bool RecordPaused
		{
			get
			{
				return m_status == SiebelStatus.STATUS_PAUSE;
			}
		}

		private bool PlaybackMode
		{
			get
			{
				return m_status == SiebelStatus.STATUS_PLAYBACK;
			}
		}

		private void _StartRecord()
		{
			m_status = SiebelStatus.STATUS_RECORD;
			if ( m_cas != null )
			{
				StartCASRecorder();
			}
		}

		/// <summary>
		/// Calls StartRecording up to 10 times, sleeping 100 ms before each retry, until CAS
		/// returns an empty message. That is at most 9 sleeps, about 900 ms. The last message is
		/// logged whatever the outcome, and the caller must have m_cas set.
		/// </summary>
		private void StartCASRecorder()
		{
			string msg = "";
			for (int i = 0; i < 10; i++) {
				if (i > 0)
				{
					Thread.Sleep(100);
				}
				m_cas.StartRecording( out msg );
				// Retry until no error or empty message.
				if ( msg == null || msg == "" )
					break;
			}
			_logger.Info( "CAS.StartRecording(): " + msg );
		}

		/// <summary>
		/// Requires m_cas; _StopRecord and _InitPlayback check it before calling, and casInit calls
		/// it only after attaching CAS.
		/// </summary>
		private void StopCASRecorder()
		{
			string msg = null;
			m_cas.StopRecording( out msg );
			_logger.Info( "CAS.StopRecording(): " + msg );
		}

		private void _StopRecord()
		{
			if ( m_cas != null )
			{
				StopCASRecorder();
			}
			// The status becomes idle even when no CAS object is attached.
			m_status = SiebelStatus.STATUS_IDLE;
		}

		/// <summary>
		/// Maps UI status strings: RECORDING and CAPTURING both mean record, PAUSE means pause and
		/// STOPPED means idle. Any other value, including an empty one, leaves the status
		/// unchanged.
		/// </summary>
		private void _SetStatus(string status)
		{
			if (status == "PAUSE")
			{
				this.m_status = SiebelStatus.STATUS_PAUSE;
			}
			else if (status == "RECORDING")
			{
				this.m_status = SiebelStatus.STATUS_RECORD;
			}
			else if (status == "CAPTURING")
			{
				this.m_status = SiebelStatus.STATUS_RECORD;
			}
			else if (status =="STOPPED")
			{
				this.m_status = SiebelStatus.STATUS_IDLE;
			}
		}

		/// <summary>
		/// Turns the CAS recorder off and passes m_timeout to CAS as its submit timeout. Without
		/// CAS it does nothing; casInit calls it again once CAS attaches while the status is
		/// playback.
		/// </summary>
		private void _InitPlayback()
		{
            if (m_cas != null)
            {
                string retVal = "";
                StopCASRecorder();
                _logger.Info("Setting CAS SubmitTimeout:" + m_timeout);
                m_cas.SetSubmitTimeout(m_timeout, out retVal);
                if (!string.IsNullOrEmpty(retVal))
                {
                    _logger.Warn("Error in SetSubmitTimeout():" + retVal);
                }
            }
        }

		private void _StartPlayback(int timeout)
		{
			// The timeout from the start message also sets SubmitThread's wait; for example, 60000
			// gives 65000 ms.
			this.m_timeout = timeout;
			this.m_status = SiebelStatus.STATUS_PLAYBACK;
            _InitPlayback();
        }
		
		private void _StopPlayback()
		{
			m_status = SiebelStatus.STATUS_IDLE;
		}

		/// <summary>
		/// Stops any recording, then leaves the status idle whatever it was before.
		/// </summary>
		public void _Stop()
		{
			_StopRecord();
			_StopPlayback();
			m_status = SiebelStatus.STATUS_IDLE;
		}

		// _ISSCASEvents.
		void _ISSCASEvents.Record(string ods, string name, ref object args)
		{
			// Only the singleton is registered as the sink, so Instance is this object.
			Instance.OnSiebelEvent( ods, name, ref args );
		}

        // Send a message to the UI browser control.
        private void SendMessage(string msg)
		{	// Scripting->Web->Tools->Openscript.
			// Messages are dropped unless the UI is connected and the status is record or
			// playback. In the paused and idle states nothing is sent, including replies to UI
			// requests.
			if ( m_bConnected )
			{
				if ( RecordMode || PlaybackMode )
				{
					m_extensionManager.SendMessage( msg );
				}
			}
		}

		public void SendMessage( SiebelMessage sm )
		{
			// Serialises the message to XML and passes it to the gated string overload.
			SendMessage( sm.toXml() );
		}

		// Object for support of exclusion of recording for specific
		// web forward controls.
		private class ExcludedHIControl
		{
			private string m_id = null;
			private string m_clsid = null;
			private string m_progid = null;

			/// <summary>
			/// Empty or missing values become null, and the matchers treat null as matching any
			/// element. The clsid is only lower-cased, so it matches only when written bare,
			/// without the clsid: prefix or braces, which is the form StripClsid gives the
			/// element's value.
			/// </summary>
			public ExcludedHIControl( string id, string clsid, string progid )
			{
				m_id = string.IsNullOrEmpty(id) ? null : id;
				m_clsid = string.IsNullOrEmpty(clsid) ? null : clsid.ToLower();
				m_progid = string.IsNullOrEmpty(progid) ? null : progid;
			}

			/// <summary>
			/// For example, clsid:{ABC-1} becomes abc-1.
			/// </summary>
			private string StripClsid( string clsid )
			{
				clsid = clsid.ToLower();
				if ( clsid.StartsWith("clsid:") )
				{
					clsid = clsid.Substring("clsid:".Length);
				}
				if ( clsid.StartsWith("{") )
				{
					clsid = clsid.Substring(1);
				}
				if ( clsid.EndsWith("}") )
				{
					clsid = clsid.Substring(0, clsid.Length - 1);
				}
				return clsid;
			}

			private bool MatchesId( IHTMLElement ele )
			{
				if ( m_id == null )
					return true;
				object id = ele.getAttribute("id", 0 );
				// An exact, case-sensitive comparison with the element's id attribute.
				return id != null && m_id == id.ToString();
			}

			private bool MatchesClsid( IHTMLElement ele )
			{
				if ( m_clsid == null )
					return true;

				string encClsid = GetClsid( ele );
				SiebelManager._logger.Info("Matches clsid:" + encClsid + ":" + m_clsid );
				return encClsid != null 
					&& m_clsid == encClsid;
			}

			private string GetClsid( IHTMLElement ele )
			{
				if ( ele is IHTMLObjectElement )
				{
					IHTMLObjectElement i = ele as IHTMLObjectElement;
					string clsid = i.classid;
					if ( ! string.IsNullOrEmpty(clsid) )
					{
						return StripClsid(clsid);
					}
					return null;
				}
				return null;
			}

			/// <summary>
			/// Reads the default value of HKCR\CLSID\{clsid}\ProgID; the result is null when the
			/// key or the value is missing.
			/// </summary>
			private string GetProgid( string clsid )
			{
				clsid = "{" + clsid + "}";
				Microsoft.Win32.RegistryKey clsKey 
					= Microsoft.Win32.Registry.ClassesRoot.OpenSubKey( "CLSID\\" + clsid + "\\ProgID" );
				if ( clsKey != null )
				{
					object value = clsKey.GetValue( "" ); 
					if ( value != null )
					{
						return value.ToString();
					}
					clsKey.Close();
				}
				return null;
			}

			private bool MatchesProgid( IHTMLElement ele )
			{
				if ( m_progid == null )
					return true;

				string clsid = GetClsid( ele );
				if ( clsid == null )
					return false;
				string progid = GetProgid( clsid );
				SiebelManager._logger.Info("Matches progid:" + progid + ":" + m_progid );
				// A prefix match that ignores case; for example, a configured Sample.Control
				// matches Sample.Control.1.
				return progid != null && progid.StartsWith(m_progid, StringComparison.OrdinalIgnoreCase);
			}

			public bool Matches( IHTMLElement ele )
			{
				// All three conditions must hold, so an entry with no attributes matches every
				// element.
				return MatchesId(ele) && MatchesClsid(ele) && MatchesProgid(ele);
			}
		}

		// Internal arguments object for cas init callback.
		private class CASInitArgs
		{
			public IWebBrowser2 m_webBrowser = null;
			public IHTMLElement m_casElement = null;
			/// <summary>
			/// Carries the browser and the S_CAS element from SiebelCheck to the timer callback.
			/// </summary>
			public CASInitArgs( IWebBrowser2 browser, IHTMLElement casele )
			{
				m_webBrowser = browser;
				m_casElement = casele;
			}
		}

		// Extra object used to do submit with a timeout.
		private class SubmitThread
		{
			private cascomLib.ISSCASAutomation m_cas = null;
			private string m_ods = null;
			private string m_action = null;
			private object m_args = null;

			/// <summary>
			/// Set by DoSubmit once m_result is stored, whether the call succeeded or threw.
			/// </summary>
			private ManualResetEvent m_event = null;
			private SMCASResult m_result = null;

			public SubmitThread( cascomLib.ISSCASAutomation cas,
				string ods, string action, object args )
			{
				m_cas = cas;
				m_ods = ods;
				m_action = action;
				m_args = args;
			}

			/// <summary>
			/// Runs on the worker thread and turns every outcome into an SMCASResult, using -2 for
			/// an exception, before signalling.
			/// </summary>
			private void DoSubmit()
			{
                SiebelManager._logger.Debug("pre CAS.Submit(" + m_ods + ", " + m_action + ", " + m_args + ")");
				try
				{
					object retval = null;
					string msg = null;
					int code = m_cas.Submit(m_ods, m_action, m_args, out retval, out msg );
					SiebelManager._logger.Debug("post CAS.Submit(), code=" + code + ", error: " + msg 
						+ ( retval is string ? "retval:" + retval : "" ) );
					m_result = new SMCASResult(code, msg, retval);
				}
				catch ( System.Exception x )
				{
					SiebelManager._logger.Error("Unexpected error in CAS.Submit", x);
					m_result = new SMCASResult(-2, "Unexpected error in CAS.Submit", null);
				}
				m_event.Set();
			}
			
			/// <summary>
			/// Starts a new thread for each call and waits for the singleton's m_timeout plus
			/// m_extraTime. On a timeout it returns a -3 result at once; the worker keeps running,
			/// and no caller reads its later result.
			/// </summary>
			public SMCASResult Submit()
			{
				m_event = new ManualResetEvent(false);
				Thread t = new Thread(DoSubmit);
				t.Start();
				if ( ! m_event.WaitOne(SiebelManager.Instance.GetTimeout() + SiebelManager.Instance.m_extraTime, false ) )
				{
					return new SMCASResult(-3, "Timeout in CAS.Submit", null);
				}
				return m_result;
			}
		}

		// Internal states.
		private enum SiebelStatus{ STATUS_IDLE, STATUS_RECORD, STATUS_PAUSE, STATUS_PLAYBACK }
	}
}
