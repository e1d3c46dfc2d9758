/*
 * Registers and unregisters a browser toolbar COM class in the Windows registry, adjusts the
 * browser's tab and process settings during registration, finds the top browser process that hosts
 * the toolbar, and reads the installed .NET Framework versions. RegisterToolBar writes the CLSID
 * entries and then calls SetIE8Mode twice and SetIE11EmptyTab. Each of those setters walks an
 * ordered array of registry locations downward and writes to the first location it can use.
 * GetProcess keeps the root process in a static field, so once a non-null root is found it is
 * reused by every later call and by IsRelaventProcess. IsFirstLoad and SetFirstLoad share one
 * per-user value under a fixed CLSID key.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using System.Security.Principal;
using Microsoft.Win32;
using mshtml;

using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class ToolBarUtil
    {
        /// <summary>
        /// DWORD value name that SetIE11EmptyTab reads and forces to 0.
        /// </summary>
        private const string IE11_EmptyTab_Name = "MaxCountPerFrameWindowPerContentProcess";

        /// <summary>
        /// Index 0 is machine-wide and index 1 is per-user. SetIE11EmptyTab checks index 1 first
        /// and only ever creates the value at index 1.
        /// </summary>
        private static readonly KeyValuePair<UIntPtr, string>[] IE11_EmptyTab_Location = {
            new KeyValuePair<UIntPtr, string>(Win32API.RegHive.HKEY_LOCAL_MACHINE, @"Software\Microsoft\Internet Explorer\EmptyTab"),
            new KeyValuePair<UIntPtr, string>(Win32API.RegHive.HKEY_CURRENT_USER, @"Software\Microsoft\Internet Explorer\EmptyTab")
        };
        /// <summary>
		/// the path to iexplore registry key
		/// </summary>
        private static readonly KeyValuePair<RegistryKey, string>[] IE8_Reg_Location ={
            new KeyValuePair<RegistryKey, string>(Registry.LocalMachine, @"Software\Microsoft\Internet Explorer\Main"),
            new KeyValuePair<RegistryKey, string>(Registry.CurrentUser, @"Software\Microsoft\Internet Explorer\Main"),
            new KeyValuePair<RegistryKey, string>(Registry.CurrentUser, @"Software\Policies\Microsoft\Internet Explorer\Main"),
            new KeyValuePair<RegistryKey, string>(Registry.LocalMachine, @"SOFTWARE\Policies\Microsoft\Internet Explorer\Main")
        };
        
		/// <summary>
		/// Key whose value names are toolbar CLSIDs. RegisterToolBar adds the guid with data 0 and
		/// UnregisterToolBar deletes it.
		/// </summary>
		private const string _toolBarKeyName = @"Software\Microsoft\Internet Explorer\Toolbar";
		/// <summary>
		/// GetVersionFromRegistry scans the subkeys of this key whose names begin with
		/// _netVersionPrefix.
		/// </summary>
		private const string _netFrameworkKeyName = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
		private const string _netVersionPrefix = "v";
		private const string _netVersionKeyName = "Version";
        //detect if .net is installed
        private const string _netVersionInstallKeyName = "Install";
        /// <summary>
        /// The Install value is converted with ToString before the comparison, so a DWORD 1 matches
        /// this string.
        /// </summary>
        private const string _netVersionInstalled = "1";

        /// <summary>
        /// DWORD value names written through SetIE8Mode from RegisterToolBar: TabProcGrowth is set
        /// to 1 and FrameMerging to 0.
        /// </summary>
        private const string IE8_Key_TabProcGrowth = "TabProcGrowth";
        private const string IE8_Key_FrameMerging = "FrameMerging";
        /// <summary>
        /// The current Windows account name is appended to this prefix, which gives each user a
        /// separate flag under the same CLSID key.
        /// </summary>
        private const string TOOLBAR_FIRSTLOAD = "FirstLoad_";

        private static ILog _logger = LogManager.GetLogger(typeof(ToolBarUtil));
        /// <summary>
        /// Cached by GetProcess. It stays null until a lookup returns a process.
        /// </summary>
        private static Process _toolbarRootProcess = null;

        #region Register, Unregister
        public static void RegisterToolBar(string guid, string name)
		{
			// CreateSubKey also opens an existing key, so registering again overwrites these
			// values instead of failing.
			RegistryKey regKey = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + guid);
			RegistryKey regKeyInprocServer = regKey.CreateSubKey("Implemented Categories");
			RegistryKey key = regKey.CreateSubKey("InprocServer32");
            regKey.SetValue(null, "OpenScript Toolbar");
            regKey.SetValue("MenuText", name);
            regKey.SetValue("HelpText", name);
            // The default value names mscoree.dll, the .NET runtime loader. The Class, Assembly
            // and RuntimeVersion values below tell it which managed type to load.
            // ResetRuntimeVersionForDotNet4 later rewrites RuntimeVersion.
            key.SetValue(null, "mscoree.dll");
			key.SetValue("ThreadingModel", "Both");
            key.SetValue("Class", @"Oracle.GALDELIX.OpenScript.IEToolBar.OpenScriptToolBar");
            key.SetValue("Assembly", @"OpenScript Toolbar");
            key.SetValue("RuntimeVersion", @"v2.0.50727");

			//add reg key HKLM:Software\Microsoft\Internet Explorer\Toolbar name:{guid} value:0
			RegistryKey toolbarKey = Registry.LocalMachine.OpenSubKey(_toolBarKeyName, true);
			if (toolbarKey == null) 
				toolbarKey = Registry.LocalMachine.CreateSubKey(_toolBarKeyName);
			// The value is added only when it is absent, so data already stored for this guid is
			// kept.
			if (toolbarKey.GetValue(guid) == null)
				toolbarKey.SetValue(guid, 0);
			toolbarKey.Close();

            // The search starts at the last location, HKLM policies, and then tries HKCU policies,
            // HKCU main and HKLM main. TabProcGrowth goes to the first of these that opens for
            // writing.
            SetIE8Mode(IE8_Reg_Location.Length - 1, IE8_Key_TabProcGrowth, 1);
            // The search starts at index 1, so only HKCU main and then HKLM main are tried for
            // FrameMerging.
            SetIE8Mode(1, IE8_Key_FrameMerging, 0);

            SetIE11EmptyTab();
		}

        // Software\Microsoft\Internet Explorer\EmptyTab  MaxCountPerFrameWindowPerContentProcess  0
        public static void SetIE11EmptyTab()
        {
            // No need to do this on any browser less than IE11
            if (BrowserUtil.GetBrowserMajorVersion() < 11) return;

            // Trace: if the per-user value is found, it is set to 0 when nonzero and the loop
            // stops. If it is missing, the machine value is checked in the same way. If both are
            // missing, 0 is created at the per-user location. Any exception is ignored and the
            // next index is tried.
            for (int i = 1; i >= 0; i--)
            {
                try
                {
                    int? value = Win32API.GetRegKey64Dword(IE11_EmptyTab_Location[i].Key, IE11_EmptyTab_Location[i].Value, IE11_EmptyTab_Name);
                    if (value == null)
                    {
                        if (i == 0)
                        {
                            Win32API.SetRegKey64Dword(IE11_EmptyTab_Location[1].Key, IE11_EmptyTab_Location[1].Value, IE11_EmptyTab_Name, 0);
                            break;
                        }
                    }
                    if (value != null)
                    {
                        if (value != 0)
                        {
                            Win32API.SetRegKey64Dword(IE11_EmptyTab_Location[i].Key, IE11_EmptyTab_Location[i].Value, IE11_EmptyTab_Name, 0);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Walks IE8_Reg_Location from startToSearch down to 0 and writes keyValue as a DWORD to
        /// the first Main key that opens for writing. If none opens, HKCU main is created and
        /// written when the walk reaches index 0. An exception, such as denied write access on a
        /// machine key, moves on to the next index.
        /// </summary>
        public static void SetIE8Mode(int startToSearch, string keyName, object keyValue)
        {
            if (BrowserUtil.GetBrowserMajorVersion() < 8) return; // nothing needed

            for (int i = startToSearch; i >= 0; i--)
            {
                try
                {
                    RegistryKey ieMainKey = IE8_Reg_Location[i].Key.OpenSubKey(IE8_Reg_Location[i].Value, true);
                    if (ieMainKey == null)
                    {
                        if (i == 0)
                        {
                            ieMainKey = IE8_Reg_Location[1].Key.CreateSubKey(IE8_Reg_Location[1].Value);
                        }
                    }
                    if (ieMainKey != null)
                    {
                        ieMainKey.SetValue(keyName, keyValue, RegistryValueKind.DWord);
                        break;
                    }
                }
                catch (System.Exception ex)
                {
                }
            }
        }
        
		/// <summary>
		/// DeleteValue with false does not throw when the guid value is missing.
		/// </summary>
		public static void UnregisterToolBar(string guid)
		{
			//delete reg key HKLM:Software\Microsoft\Internet Explorer\Toolbar name:{guid}
			RegistryKey toolbarKey = Registry.LocalMachine.OpenSubKey(_toolBarKeyName,true);
			if (toolbarKey != null)
				toolbarKey.DeleteValue(guid,false);

			// The check comes first because DeleteSubKeyTree throws when the subkey does not
			// exist.
			if (Registry.ClassesRoot.OpenSubKey("CLSID").OpenSubKey(guid) != null)
			{
				Registry.ClassesRoot.CreateSubKey("CLSID").DeleteSubKeyTree(guid);
			}
		}
		#endregion

		#region Process
		public static Process GetProcess()
		{
            // The walk runs only until a root is found. Before version 8 the browser process
            // itself is the root.
            if (_toolbarRootProcess == null)
            {
                if (BrowserUtil.GetBrowserMajorVersion() < 8)
                {
                    _toolbarRootProcess = BrowserUtil.GetBrowserProcess();
                }
                else
                {
                    Process parentTopProcess = BrowserUtil.GetBrowserProcess();
                    // Climbs parent by parent while each parent's name is iexplore
                    // (case-insensitive). The result is the topmost browser process in an unbroken
                    // browser ancestry, e.g. a tab process whose parent is the frame process
                    // yields the frame process.
                    while ( parentTopProcess != null)
                    {
                        try
                        {
                            // Reading Handle or the parent can throw, for example for an exited
                            // process. The walk then stops at the last process reached.
                            Process parentProcess = Win32API.GetParentProcess(parentTopProcess.Handle);
                            if (parentProcess != null && parentProcess.ProcessName.Equals("iexplore", StringComparison.OrdinalIgnoreCase))
                            {
                                parentTopProcess = parentProcess;
                            }
                            else
                            {
                                break;
                            }
                        }
                        catch
                        {
                            break;
                        }
                    }
                    _toolbarRootProcess = parentTopProcess;
                }
            }
			return _toolbarRootProcess;
		}


		/// <summary>
		/// Same climb as GetProcess but done with process IDs and not cached, so each call walks
		/// the chain again. If a parent cannot be opened by ID, the walk stops at the current ID.
		/// </summary>
		public static Int64 GetProcessID()
		{
            if (BrowserUtil.GetBrowserMajorVersion() < 8)
            {
                return Convert.ToInt64(BrowserUtil.GetBrowserProcess().Id);
            }
            else
            {
                int processID = BrowserUtil.GetBrowserProcess().Id;
                while (processID > 0)
                {
                    int parentId = Win32API.GetParentProcessID(processID);
                    try
                    {
                        Process parentProcess = Process.GetProcessById(parentId);
                        if (parentProcess != null && parentProcess.ProcessName.Equals("iexplore", StringComparison.OrdinalIgnoreCase))
                        {
                            processID = parentProcess.Id;
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch
                    {
                        break;
                    }
                }
                return Convert.ToInt64(processID);
            }
		}

		public static IList<Process> GetAllRelaventProcess()
		{
			Dictionary<int, Process> processMap = new Dictionary<int, Process>();
            // Starts from the root found by GetProcessID. The map is keyed by process ID, so any
            // process added twice appears only once in the returned list.
            Win32API.GetChildren(Process.GetProcessById((int)GetProcessID()), processMap);

			List<Process> allRelaventProcess = new List<Process>(processMap.Values);

			return allRelaventProcess;
		}

		/// <summary>
		/// True when pid is the root from GetProcess or descends from it. E.g. 500 → 400 → 300,
		/// with root 300, returns true. A chain that reaches 0 or a negative ID first returns
		/// false.
		/// </summary>
		public static bool IsRelaventProcess(int pid)
		{
			Process modelProcess = ToolBarUtil.GetProcess();

			Dictionary<int, object> cycleCheckMap = new Dictionary<int, object>();
			while (pid > 0)
			{
                if (pid == modelProcess.Id)
                    break;

				// The visited map stops the loop if parent lookups ever lead back to an ID already
				// seen.
				if (cycleCheckMap.ContainsKey(pid))
					break; // cycle

				cycleCheckMap.Add(pid, new object());
                pid = WindowsHook.GetParentProcessId(pid);
			}

            return pid > 0 && pid == modelProcess.Id;
		}

		/// <summary>
		/// get Browser guid from property file
		/// </summary>
		/// <returns></returns>
		public static string GetBrowserGuid()
		{
			// The file is read from the current user's roaming application-data folder. The method
			// returns null when the file has no guid entry.
			Dictionary<string, string> props = FileUtil.LoadProperties(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
				+ @"\Oracle\Application Testing Suite\browserHelper.properties");
			string guid = null;
			props.TryGetValue("guid", out guid);
			return guid;
		}

        public static bool IsFirstLoad()
        {
            try
            {
                RegistryKey toolbarKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\{B56F75D1-0D4A-478a-B39F-E8D42F59DF7B}", false);
                if (toolbarKey != null)
                {
                    // A missing value counts as first load.
                    object firstvalue = toolbarKey.GetValue(TOOLBAR_FIRSTLOAD + WindowsIdentity.GetCurrent().Name);
                    toolbarKey.Close();
                    // The compare ignores case, so the "True" that SetFirstLoad stores through
                    // bool.ToString counts as true.
                    if (firstvalue == null)
                        return true;
                    else
                        return (0 == String.Compare(firstvalue.ToString(), "true", true));

                }
            }
            catch (Exception e)
            {
                _logger.Error(e);            
            }
            // Reached when the CLSID key is absent or reading it throws.
            return false;
        }

        public static void SetFirstLoad(bool isFirstLoad)
        {
            try
            {
                RegistryKey toolbarKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\{B56F75D1-0D4A-478a-B39F-E8D42F59DF7B}", true);
                if (toolbarKey != null)
                {
                    // Stores "True" or "False". Nothing is written if the CLSID key does not
                    // exist.
                    toolbarKey.SetValue(TOOLBAR_FIRSTLOAD + WindowsIdentity.GetCurrent().Name, isFirstLoad.ToString());
                    toolbarKey.Close();
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
        }
        /// <summary>
        /// NET installation starting from V2
        /// </summary>
        /// <returns></returns>
        public static float GetMinimumNetFrameworkVersion()
        {
            // Stays at Single.MaxValue when no version string parses, so callers get MaxValue when
            // no installed version is found.
            float netVersion = Single.MaxValue;
            List<string> versions = GetVersionFromRegistry();

            foreach (string version in versions)
            {
                // Only the first three characters are parsed with the invariant culture, e.g.
                // "3.5.30729" becomes 3.5. Entries that do not parse are skipped.
                string majorVersion = version;
                // Example of expected versions: v2.0.50727, 2.0.50077, 3.0.30428
                // The first 3 chars are the one to check.
                if (version.Trim().Length >= 3)
                    majorVersion = version.Substring(0, 3);

                float nextVersion = 0;
                if (Single.TryParse(majorVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out nextVersion))
                {
                    if (nextVersion < netVersion)
                        netVersion = nextVersion;
                }
            }

            return netVersion;
        }

        /// <summary>
        /// Taken from here: http://support.microsoft.com/kb/318785
        /// </summary>
        /// <returns></returns>
        static List<string> GetVersionFromRegistry()
        {
            // Opens the registry key for the .NET Framework entry.
            List<string> netVersions = new List<string>();
            // Opens HKLM on the local machine. It reads only; no subkey is opened for writing.
            using (RegistryKey ndpKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "").OpenSubKey(_netFrameworkKeyName))
            {
                // Collects the value of the Version string for each installed NDP subkey.
                string[] subkeyNames = ndpKey.GetSubKeyNames();
                foreach (string versionKeyName in subkeyNames)
                {
                    // Only keys named like v2.0.50727 or v4 are examined. Other subkeys are
                    // ignored.
                    if (versionKeyName.StartsWith(_netVersionPrefix))
                    {
                        RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                        string name = (string)versionKey.GetValue(_netVersionKeyName, "");
                        // A missing Install value becomes an empty string and so never counts as
                        // installed.
                        string install = versionKey.GetValue(_netVersionInstallKeyName, "").ToString();
                        if ( install == _netVersionInstalled )
                        {
                            if ( !string.IsNullOrEmpty(name))
                            {
                                netVersions.Add(name);
                            }
                        }

                        // When the version key has no Version value of its own, one level of its
                        // child keys is searched with the same Install and Version rule.
                        if (!string.IsNullOrEmpty(name))
                            continue;
                        else
                        {
                            string[] subKeyNames = versionKey.GetSubKeyNames();
                            foreach (string subKeyName in subKeyNames)
                            {
                                RegistryKey subKey = versionKey.OpenSubKey(subKeyName);
                                name = (string)subKey.GetValue(_netVersionKeyName, "");
                                install = subKey.GetValue(_netVersionInstallKeyName, "").ToString();
                                if (install == _netVersionInstalled)
                                {
                                    if ( !string.IsNullOrEmpty(name))
                                    {
                                        netVersions.Add(name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return netVersions;
        }

        /// <summary>
        /// Sets the runtime version to 4 for the toolbar's in-process server and its subkeys.
        /// </summary>
        /// <param name="guid"></param>
        public static void ResetRuntimeVersionForDotNet4(string guid)
        {
            // Returns quietly if either the CLSID key or its InprocServer32 subkey is missing.
            RegistryKey toolbarGuidKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + guid, true);
            if ( toolbarGuidKey == null )
                return;

            RegistryKey inprocServer32 = toolbarGuidKey.OpenSubKey("InprocServer32", true);
            if ( inprocServer32 == null )
                return;

            inprocServer32.SetValue("RuntimeVersion", @"v4.0.30319");
            string[] subKeys = inprocServer32.GetSubKeyNames();
            if ( subKeys != null && subKeys.Length > 0 )
            {
                // Only the immediate subkeys of InprocServer32 are updated. Deeper levels keep
                // their RuntimeVersion.
                foreach ( string subKey in subKeys )
                {
                    if ( string.IsNullOrEmpty(subKey) )
                        continue;

                    RegistryKey key = inprocServer32.OpenSubKey(subKey, true);
                    if (key == null)
                        continue;
                    key.SetValue("RuntimeVersion", @"v4.0.30319");
                }
            }
        }

        #endregion
	}
}
