/*
 * Loads toolbar extensions listed in an XML configuration file and passes browser, connection,
 * command and playback events on to each of them. Initialize fills the singleton's list by
 * creating each configured class through reflection. It then calls each extension's Initialize
 * with the manager itself, and after that subscribes to IEManager status changes. Terminate calls
 * each extension's Terminate and then removes that subscription. The static dispatchers walk the
 * shared list in load order, logging and swallowing any exception one extension throws so the next
 * one still runs; those returning bool stop at the first extension that reports the event handled.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using SHDocVw;
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Extensions
{
	public class ExtensionManager
	{
		private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ExtensionManager));

		/// <summary>
		/// Single shared instance, created on the first read of Instance and reused afterwards.
		/// </summary>
		private static ExtensionManager m_instance;
		/// <summary>
		/// Extensions in the order their elements appear in the configuration; only those actually
		/// created are added, and load appends without clearing.
		/// </summary>
		List<IToolbarExtension> m_extensions;

		public static ExtensionManager Instance
		{
			get 
			{
				if (m_instance == null)
					m_instance = new ExtensionManager();
				return m_instance;
			}
		}

		/// <summary>
		/// Returns the live list rather than a copy, so any change a caller makes is seen by every
		/// dispatcher.
		/// </summary>
		public List<IToolbarExtension> Extensions
		{
			get 
			{	
				return m_extensions;
			}
		}

		private ExtensionManager()
		{
			m_extensions = new List<IToolbarExtension>();
		}

		private static string GetConfigFile()
		{
			// A bare file name, so GetFilePath resolves it against the directory of the calling
			// assembly.
			return GetFilePath("OpenScriptToolbarExtensions.cfg");
		}

		private static string GetFilePath(string file)
		{
			// allow config file to be rooted, absolute or relative path
			// if the path is not rooted, it is taken relative to the calling assembly's directory
			if (Path.IsPathRooted(file))
				return file;
			// Example: a relative "ext\a.dll" becomes "<directory of the calling
			// assembly>\ext\a.dll", while "C:\x\a.dll" is returned unchanged above.
			string basePath = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
			return Path.Combine(basePath, file);
		}

		/// <summary>
		/// A missing file, malformed XML or wrong root is logged as a warning and does not throw,
		/// so Initialize goes on with whatever the list already holds.
		/// </summary>
		private void load(string configFile)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(configFile);
				XmlElement root = doc.DocumentElement;
				// The root must be named exactly "extensions"; otherwise the throw lands in the
				// catch below and nothing is loaded.
				if (root.Name != "extensions")
					throw new Exception("Invalid extensions configuration");

				// GetElementsByTagName searches all descendants, so extension elements at any
				// depth under the root are picked up.
				XmlNodeList eles = root.GetElementsByTagName("extension");

				foreach (XmlNode n in eles)
				{
					IToolbarExtension ext = loadExtension((XmlElement)n);
					if (ext != null)
						m_extensions.Add(ext);
					else
						_logger.Warn("Unable to load toolbar extension");
				}
			}
			catch (Exception ex)
			{
				_logger.Warn("Error loading extensions configuration", ex);
			}
		}

		/// <summary>
		/// Expects a name attribute, a class child naming the type, and an assembly child whose
		/// text is a file path, or an assembly display name when its registered attribute is true.
		/// Returns null instead of throwing so load can log and skip the entry.
		/// </summary>
		private IToolbarExtension loadExtension(XmlElement ele)
		{
			string name = Util.XmlUtil.getAttr(ele, "name", "<untitled>");
			string className = Util.XmlUtil.getChildText(ele, "class", null);
			string assemblyPath = null;
			bool registered = false;
			XmlElement assele = Util.XmlUtil.getChild(ele, "assembly");
			if (assele != null)
			{
				assemblyPath = Util.XmlUtil.getText(assele, null);
				registered = Util.XmlUtil.getAttrBool(assele, "registered", false);
			}

			// Assembly text and class name are both required; a missing name only affects log
			// text, defaulting to "<untitled>".
			if (assemblyPath == null || className == null)
			{
				_logger.Error("Invalid toolbar extension: " + name);
				return null;
			}

			// load the extension
			try
			{
				AssemblyName assName;
				// When registered, the text is parsed directly as an assembly name for the loader
				// to resolve; otherwise it is resolved by GetFilePath, and the identity is read
				// from that file before loading by name.
				if (registered)
					assName = new AssemblyName(assemblyPath);
				else
				{
					string filePath = GetFilePath(assemblyPath);
					assName = AssemblyName.GetAssemblyName(filePath);
				}

				Assembly ass = Assembly.Load(assName);
				// CreateInstance returns null when the type is not found, and casting null yields
				// null, which load logs as a failure; a type not implementing IToolbarExtension
				// throws InvalidCastException, caught below.
				object o = ass.CreateInstance(className);

				return (IToolbarExtension)o;
			}
			catch (Exception ex)
			{
				_logger.Error("Error loading toolbar extension: " + name, ex);
				return null;
			}
		}

		/// <summary>
		/// Adapts IEManager's parameterless event to the per-extension dispatcher by reading the
		/// status current when the event fires.
		/// </summary>
		static void IEManager_OnStatusChanged()
		{
			OnStatusChanged(Core.IEManager.Status);
		}

		public void SendMessage(string msg)
		{
			Remote.OpenScriptController.Instance.SendMessage(msg);
		}

		/// <summary>
		/// Reached by extensions through the instance they receive in Initialize; hands back the
		/// element DOMPathCap last recorded as captured.
		/// </summary>
		public IHTMLElement GetCapturedElement()
		{
			return Oracle.GALDELIX.OpenScript.IEToolBar.Record.DOMPathCap.LastElementActual;
		}

		/// <summary>
		/// Must run before the other dispatchers, since they iterate the list it fills; the status
		/// handler is attached only after every extension has been initialized.
		/// </summary>
		public static void Initialize()
		{
			Instance.load(GetConfigFile());
			foreach (IToolbarExtension e in Instance.Extensions)
			{
				try
				{
					e.Initialize(Instance);
				}
				catch (Exception ex)
				{
					_logger.Warn("Unhandled exception in extension.Initialize()", ex);
				}
			}

			Core.IEManager.Instance.OnStatusChanged += new Core.IEManager.StatusChangedHandler(IEManager_OnStatusChanged);
		}

		public static void Terminate()
		{
			foreach (IToolbarExtension e in Instance.Extensions)
			{
				try
				{
					e.Terminate();
				}
				catch (Exception ex)
				{
					_logger.Warn("Unhandled exception in extension.Terminate()", ex);
				}
			}

			// Removing a freshly created delegate works because delegates for the same static
			// method compare equal.
			Core.IEManager.Instance.OnStatusChanged -= new Core.IEManager.StatusChangedHandler(IEManager_OnStatusChanged);
		}

		public static void OnPageComplete(IWebBrowser2 browser, IHTMLDocument2 doc) 
		{
			foreach (IToolbarExtension e in Instance.Extensions)
			{
				try
				{
					e.OnPageComplete(browser, doc);
				}
				catch (Exception ex)
				{
					_logger.Warn("Unhandled exception in extension.OnPageComplete()", ex);
				}
			}
		}

		public static void OnBeforeNavigate(string url,bool isTop,string framename)
        {
            foreach (IToolbarExtension e in Instance.Extensions)
            {
                try
                {
                    e.OnBeforeNavigate(url, isTop, framename);
                }
                catch (Exception ex)
                {
                    _logger.Warn("Unhandled exception in extension.OnBeforeNavigate()", ex);
                }
            }
        }

		public static void OnQuit(IWebBrowser2 browser)
		{
			foreach (IToolbarExtension e in Instance.Extensions)
			{
				try
				{
					e.OnQuit(browser);
				}
				catch (Exception ex)
				{
					_logger.Warn("Unhandled exception in extension.OnQuit()", ex);
				}
			}
        }
        /// <summary>
        /// Skips the extension whose ID equals extensionGUID, so the one raising the request is not
        /// asked about its own action; the first other extension returning true ends the loop with
        /// true.
        /// </summary>
        public static bool OnBeforeCreateAction(Guid extensionGUID, string extensionName,IHTMLElement src, Type actionType)
        {
            foreach (IToolbarExtension e in Instance.Extensions)
            {
                try
                {
                    if (extensionGUID.Equals(e.ID))
                    {
                        continue;
                    }
                    if (e.OnBeforeCreateAction(extensionGUID, extensionName, src, actionType))
                        return true;
                }
                catch (Exception ex)
                {
                    _logger.Warn("Unhandled exception in extension.OnBeforeCreateAction()", ex);
                }
            }

            return false;
        }

		//methods for iterating over all the toolbar extensions
		// returns whether the message was handled (if so, no further extensions will even see the message
		// ie, the first extension that 'handles' the message, wins)
		public static bool IsFlexSupportEnabled()
		{
			return FlexExtension.IsFlexSupportEnabled();
		}

        /// <summary>
        /// FlexExtension sees every message first; anything it parses as one of its own messages is
        /// consumed and never reaches the configured extensions.
        /// </summary>
        public static bool OnMessage(string msg)
        {
			if (FlexExtension.OnMessage(msg))
				return true;

			foreach (IToolbarExtension e in Instance.Extensions)
			{
				try
				{
					if (e.OnMessage(msg))
						return true;
				}
				catch (Exception ex)
				{
					_logger.Warn("Unhandled exception in extension.OnMessage()", ex);
				}
			}

			return false;
		}

		public static void OnStatusChanged(Core.IEManager.BHOStatus status)
		{
			foreach (IToolbarExtension e in Instance.Extensions)
			{
				try
				{
					e.OnStatusChanged(status);
				}
				catch (Exception ex)
				{
					_logger.Warn("Unhandled exception in extension.OnStatusChanged()", ex);
				}
			}
		}

		public static void OnConnected()
		{
			foreach (IToolbarExtension e in Instance.Extensions)
			{
				try
				{
					e.OnConnected();
				}
				catch (Exception ex)
				{
					_logger.Warn("Unhandled exception in extension.OnConnected()", ex);
				}
			}
		}

		public static void OnBeforeDisconnected()
		{
			foreach (IToolbarExtension e in Instance.Extensions)
			{
				try
				{
					e.OnBeforeDisconnected();
				}
				catch (Exception ex)
				{
					_logger.Warn("Unhandled exception in extension.OnBeforeDisConnected()", ex);
				}
			}
		}

		/// <summary>
		/// result is passed by ref so the handling extension can replace it; a change made by an
		/// extension that then returns false or throws remains visible to the next extension and to
		/// the caller.
		/// </summary>
		public static bool OnCommand(Command.CommandBase command, ref Result.ResultBase result)
		{
			foreach (IToolbarExtension e in Instance.Extensions)
			{
				try
				{
					if (e.OnCommand(command, ref result))
					{
						return true;
					}
				}
				catch (Exception ex)
				{
					_logger.Warn("Unhandled exception in extension.OnCommand()", ex);
				}
			}

			return false;
		}

		/// <summary>
		/// Same first-handler-wins rule and ref result handling as OnCommand, applied to playback
		/// of an action.
		/// </summary>
		public static bool OnPlayAction(Actions.ActionBase action, ref Result.ResultBase result)
		{
			foreach (IToolbarExtension e in Instance.Extensions)
			{
				try
				{
					if (e.OnPlayAction(action, ref result))
					{
						return true;
					}
				}
				catch (Exception ex)
				{
					_logger.Warn("Unhandled exception in extension.OnPlayAction()", ex);
				}
			}

			return false;
		}
	}
}
