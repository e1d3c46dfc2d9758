/*
 * Turns a WSDL location into a compiled client proxy library and then calls the proxy's operations
 * with generated sample arguments. The constructor finds a framework folder containing csc.exe and
 * the SDK Bin folder containing wsdl.exe through the registry. Execute has wsdl.exe write a SOAP
 * client source file into the output directory, compiles the .cs files there into a DLL, loads it,
 * and configures each HTTP client protocol subclass before invoking its operations. GenerateValue
 * builds the arguments recursively and shares m_typesInProgress with itself to stop on cyclic
 * types. Errors are written to Trace and not rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web.Services.Description;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Web.Services.Protocols;
using Microsoft.Win32;

namespace DotNetParser
{
    /// <summary>
    /// One instance holds the tool paths found at construction, so it must be constructed before
    /// Execute can launch either tool.
    /// </summary>
    [Serializable]
    class Parser
    {
        #region private instance variables
        /// <summary>
        /// Folder from which wsdl.exe is run, ending in Bin after a successful lookup; if the
        /// lookup fails it stays null or holds the registry value without Bin.
        /// </summary>
        private string m_sdkPath = null;
        /// <summary>
        /// Framework folder containing csc.exe, stored with a trailing separator; stays null if no
        /// folder qualifies.
        /// </summary>
        private string m_dotNetPath = null;
        /// <summary>
        /// Types whose sample value GenerateValue is building right now; a type found here yields
        /// null, so self-referencing types cannot recurse forever.
        /// </summary>
        private List<Type> m_typesInProgress = new List<Type>();
        #endregion     

        #region Constructor
        public Parser()
        {            
            // The InstallRoot value under this key names the folder holding one subfolder per
            // framework version; the key is closed at the end of the constructor.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework");

            // Only folders that contain csc.exe and are named v<version> count. A major version 2
            // folder wins at once and ends the loop; otherwise the highest version seen is kept,
            // so with v1.1 and v4.0 present, v4.0 is chosen.
            try
            {

                string sInstallRoot = (string)regKey.GetValue("InstallRoot");

                Version maxVersion = new Version(0, 0, 0, 0);
                Version v20 = maxVersion;
                string[] folderDirs = Directory.GetDirectories(sInstallRoot);
                foreach (string folder in folderDirs)
                {
                    if (File.Exists(folder + Path.DirectorySeparatorChar + "csc.exe"))
                    {
                        string version = folder;
                        if (folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            version = version.Substring(0, version.Length - 1);
                        int idx = folder.LastIndexOf(Path.DirectorySeparatorChar);
                        if (idx != -1)
                        {
                            version = version.Substring(idx + 1);
                            if (version.StartsWith("v"))
                            {
                                // Parses the text after the 'v'; a name that is not a version
                                // string throws, which ends the whole search with whatever path
                                // was picked so far.
                                Version v = new Version(version.Substring(1));
                                if (v.Major == 2)
                                {
                                    m_dotNetPath = folder + Path.DirectorySeparatorChar;
                                    break;
                                }
                                else if (v.CompareTo(maxVersion) > 0)
                                {
                                    maxVersion = v;
                                    m_dotNetPath = folder + Path.DirectorySeparatorChar;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) 
            {
                Trace.WriteLine("File not found", m_sdkPath + "csc.exe");
            }

            // The 2.0 SDK root is read from the native registry view first and then from
            // Wow6432Node; either root is accepted only if Bin\wsdl.exe exists below it.
            try
            {
                //Get StubGenerator Path
                m_sdkPath = (string)regKey.GetValue("sdkInstallRootv2.0");
                if (m_sdkPath == null || !File.Exists(m_sdkPath + Path.DirectorySeparatorChar + "Bin" + Path.DirectorySeparatorChar + "wsdl.exe"))
                {
                    RegistryKey regKey64 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\.NETFramework");
                    if (regKey64 != null)
                    {
                        m_sdkPath = (string)regKey64.GetValue("sdkInstallRootv2.0");
                        if (m_sdkPath == null || !File.Exists(m_sdkPath + Path.DirectorySeparatorChar + "Bin" + Path.DirectorySeparatorChar + "wsdl.exe"))
                        {
                            // This exception is caught below, so construction still completes,
                            // only with m_sdkPath not pointing at Bin.
                            throw new FileNotFoundException("File not found", m_sdkPath + "wsdl.exe");
                        }
                        regKey64.Close();
                    }
                    else
                    {
                        throw new FileNotFoundException("File not found", m_sdkPath + "wsdl.exe");
                    }
                }
                // Reached only on success; GeneralCodes appends a separator and wsdl.exe to this
                // value.
                m_sdkPath = m_sdkPath + Path.DirectorySeparatorChar + "Bin";
            }
            catch (Exception e)
            {
                Trace.WriteLine("File not found", m_sdkPath + "wsdl.exe");
            }
            if (regKey != null)
            {
                regKey.Close();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Generates and compiles the proxy for the given WSDL path or URL into outDir and then
        /// exercises it; any failure is traced and not rethrown.
        /// </summary>
        public void Execute(string wsdl, string outDir)
        {
            UtilWSDL.GetWSDLName(wsdl);

            string asmFileName = null;

            try
            {
                asmFileName = GenerateAssembly(wsdl, outDir);

                if (asmFileName == null)
                {
                    throw new Exception("No assembly generated.");
                }

                ExerciseType(asmFileName);
                Trace.WriteLine("Execute finished");
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: Execute: " + e.ToString());
            }
        }

        /// <summary>
        /// Loads the compiled library and creates an instance of each class with a public
        /// parameterless constructor; only subclasses of the HTTP client protocol types are
        /// configured and have their methods called.
        /// </summary>
        public void ExerciseType(string asmFileName)
        {
            try
            {
                Assembly asm = Assembly.LoadFile(asmFileName);
                if (asm == null)
                {
                    return;
                }

                Type[] types = null;

                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // Loader errors are joined one per line, so the trace shows why each type
                    // failed to load and not only the outer exception.
                    string newExceptionText = "";
                    foreach (Exception inner in e.LoaderExceptions)
                    {
                        newExceptionText += (inner.ToString() + Environment.NewLine);
                    }

                    throw new Exception(newExceptionText, e);
                }

                Type type = null;
                foreach (Type t in types)
                {
                    // An instance is created even for classes that are not protocol clients; those
                    // are only reported by name below.
                    if (t.IsClass && t.GetConstructor(Type.EmptyTypes) != null)
                    {
                        type = t;
                        Trace.Assert(type != null, "No valid web service proxy found");

                        // Create a new instance of the web service (proxy)
                        object toCall = type.GetConstructor(Type.EmptyTypes).Invoke(new object[] { });

                        if (IsWebServiceProtocol(type))
                        {

                            HttpWebClientProtocol proto = null;
                            try
                            {
                                // SOAP proxies are tried first, and a type whose full name
                                // contains SOAP12 is switched to SOAP 1.2; HTTP GET and POST
                                // proxies fail this cast and fall back to their common base type.
                                proto = (SoapHttpClientProtocol)toCall;
                                if (type.FullName.Contains("SOAP12"))
                                {
                                    ((SoapHttpClientProtocol)proto).SoapVersion = SoapProtocolVersion.Soap12;
                                }
                            }
                            catch (InvalidCastException icase)
                            {
                                proto = (HttpWebClientProtocol)toCall;
                            }

                            // Timeout is in milliseconds, so each call attempt waits at most two
                            // seconds; the retries in ConstructAndInvoke come on top of this.
                            proto.Timeout = 2000;

                            if (proto.Url.ToLower().StartsWith("https:"))
                            {
                                string newUrl = proto.Url;
                                newUrl = newUrl.Replace("https:", "http:");
                                proto.Url = newUrl;
                            }

                            if (proto.Url.ToLower().StartsWith("http://localhost"))
                            {
                                proto.Url = proto.Url.Replace("http://localhost", "http://" + Environment.MachineName);
                            }

                            GetProtocol(proto);
                            // DeclaredOnly limits the calls to methods of the generated proxy
                            // itself, leaving out members inherited from the client base classes.
                            MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                            foreach (MethodInfo method in methods)
                            {
                                if (IsValidMethod(method))
                                {
                                    ConstructAndInvoke(toCall, method);
                                }
                            }
                        }
                        else
                        {
                            Trace.WriteLine("Non-standard type discovered: " + toCall.GetType().Name);                           
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error: ExerciseType: " + e.ToString());
            }
        }

        /// <summary>
        /// Maps a client to a display suffix: " (Get)", " (Post)", empty for SOAP, otherwise the
        /// class name without its ClientProtocol ending.
        /// </summary>
        private string GetProtocol(HttpWebClientProtocol proto)
        {

            if (proto is System.Web.Services.Protocols.HttpGetClientProtocol)
            {
                return " (Get)";
            }
            if (proto is System.Web.Services.Protocols.HttpPostClientProtocol)
            {
                return " (Post)";
            }
            if (proto is System.Web.Services.Protocols.SoapHttpClientProtocol)
            {
                return string.Empty;
            }
            string name = proto.GetType().Name;
            if (name.EndsWith("ClientProtocol"))
            {
                return name.Substring(0, name.Length - "ClientProtocol".Length);
            }
            return string.Empty;
        }

        /// <summary>
        /// Only subclasses count, directly or indirectly; the three base protocol types themselves
        /// return false.
        /// </summary>
        private bool IsWebServiceProtocol(Type type)
        {
            return type.IsSubclassOf(typeof(System.Web.Services.Protocols.SoapHttpClientProtocol))
                    || type.IsSubclassOf(typeof(System.Web.Services.Protocols.HttpGetClientProtocol))
                    || type.IsSubclassOf(typeof(System.Web.Services.Protocols.HttpPostClientProtocol));
        }

        /// <summary>
        /// Drops the Begin/End and Async variants of each operation and the add_/remove_ event
        /// accessors, so only the synchronous operation methods are called.
        /// </summary>
        private bool IsValidMethod(MethodInfo method)
        {
            return !method.Name.StartsWith("Begin") && !method.Name.StartsWith("End") &&
                    !method.Name.EndsWith("Async") &&
                    !method.Name.StartsWith("add_") && !method.Name.StartsWith("remove_");
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Order matters: wsdl.exe writes the source before csc compiles it. The returned path is
        /// where the DLL is expected, whether or not compilation produced it.
        /// </summary>
        private string GenerateAssembly(string wsdl, string outDir)
        {
            GeneralCodes(wsdl, outDir);
            string asmFileName = Compile2Dll(wsdl, outDir);
            return asmFileName;
        }

        /// <summary>
        /// Runs wsdl.exe for the SOAP protocol. For C:\in\my-svc.wsdl and outDir "out", the name is
        /// my_svc, the code file is out\my_svcSOAP.cs and the namespace is
        /// Example.WebServices.my_svc.SOAP.
        /// </summary>
        private void GeneralCodes(string wsdl, string outDir)
        {
            string serviceName = UtilWSDL.GetWSDLName(wsdl);
            string servicePath = outDir + Path.DirectorySeparatorChar + serviceName;

            if (!Directory.Exists(outDir))
            {
                Directory.CreateDirectory(outDir);
            }            

            string command = m_sdkPath + Path.DirectorySeparatorChar + "wsdl.exe";
            string protocol = "SOAP";
            string codeFile = servicePath + protocol + ".cs";
            string arg = "/nologo /namespace:Example.WebServices.%WSDLFILE%.%PROTOCOL% /protocol:%PROTOCOL% /o:%CODEFILE% %WSDL%";

            arg = arg.Replace("%WSDLFILE%", serviceName);
            arg = arg.Replace("%PROTOCOL%", protocol);
            arg = arg.Replace("%CODEFILE%", "\"" + codeFile + "\"");
            // Spaces in the WSDL location become %20 because this part of the argument string is
            // not quoted, so the location stays a single argument.
            arg = arg.Replace("%WSDL%", wsdl.Replace(" ", "%20"));

            string[] argArray = arg.Split(' ');
                        
            Process p;
            
            try
            {
                p = UtilProcess.LaunchProcess(command, arg);
                // Waits up to 20 seconds and then reads the tool's output, which blocks until the
                // tool closes its streams; the process is not killed.
                p.WaitForExit(20000);
                UtilProcess.TraceFromProcess(p);
                p = null;
            }
            finally
            {
                p = null;
            }
        }

        /// <summary>
        /// Compiles every .cs file in outDir, not only the one just generated, into
        /// &lt;outDir&gt;\&lt;name&gt;.dll with references to System, System.Xml and
        /// System.Web.Services.
        /// </summary>
        private string Compile2Dll(string wsdl, string outDir)
        {
            string serviceName = UtilWSDL.GetWSDLName(wsdl);
            string servicePath = outDir + Path.DirectorySeparatorChar + serviceName;
            string outputDll = servicePath + ".dll";
            string command = m_dotNetPath + Path.DirectorySeparatorChar + "csc.exe";
            string arg = "/nologo /out:%OUTLIB% /target:library /r:System.Xml.dll /r:System.dll /r:System.Web.Services.dll %INDIR%\\*.cs";
            arg = arg.Replace("%OUTLIB%", "\"" + outputDll + "\"");
            arg = arg.Replace("%INDIR%\\*.cs", "\"" + outDir + Path.DirectorySeparatorChar + "*.cs\"");

            Process p = UtilProcess.LaunchProcess(command, arg);
            // The output is read to the end first, so by the time WaitForExit is called the
            // compiler has closed its streams.
            UtilProcess.TraceFromProcess(p);
            p.WaitForExit();
            p = null;

            return outputDll;
        }

        /// This method calls the proxy client method using generated
        ///   sample values for its parameters
        private void ConstructAndInvoke(object toCall, MethodInfo method)
        {
            // Generate a value for each parameter
            ParameterInfo[] arguments = method.GetParameters();
            // Each parameter gets one generated value; a parameter whose type GenerateValue cannot
            // build receives null.
            object[] parameterValues = new object[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                ParameterInfo parameter = arguments[i];
                parameterValues[i] = GenerateValue(parameter.ParameterType);
            }

            // Invoke the web service
            int retryCount = 3; // if timeouts keep us from testing some methods, we retry some N times
            // At most three attempts. Only a socket error found in the exception text leads to
            // another attempt; a WebException ends the call quietly, and anything else is traced
            // once.
            while (retryCount-- > 0)
            {
                try
                {
                    method.Invoke(toCall, parameterValues);
                    break;
                }
                catch (Exception e)
                {
                    // Matching uses the full exception text, so a socket error wrapped in the
                    // TargetInvocationException thrown by Invoke is still recognised.
                    string s = e.ToString();
                    if (s.IndexOf("Sockets.SocketException") >= 0)
                    {
                        Trace.WriteLine("Retrying: " + e.Message);
                        continue;
                    }
                    if (s.IndexOf("WebException") >= 0)
                    {
                        //eat this - server is reporting back 300 or 400 level error
                        return;
                    }
                    Trace.WriteLine("ConstructAndInvoke(Unexpected): " + e.ToString());
                    return;
                }
            }
        }

        /// <summary>
        /// Picks a zero-like value: 0 for Int16, Int32, Int64 and Byte, 0.0 for Double, Single and
        /// Decimal, an empty string, true for Boolean, and the first declared value of an enum.
        /// ConvertValue then fits the boxed value to the exact type, e.g. int 0 becomes Int64 0L;
        /// any other type gives null.
        /// </summary>
        public static object GetDefaultValue(Type type)
        {
            object val = null;
            if (type == typeof(Int32) || type == typeof(Int16) || type == typeof(Int64) || type == typeof(Byte))
            {
                val = 0;
            }
            else if (type == typeof(Double) || type == typeof(Single) || type == typeof(Decimal))
            {
                val = 0.0;
            }
            else if (type == typeof(String))
            {
                val = string.Empty;
            }
            else if (type == typeof(Boolean))
            {
                val = true;
            }
            else if (type.IsEnum)
            {
                Array array = Enum.GetValues(type);
                val = array.GetValue(0);
            }
            try
            {
                // A conversion failure returns null instead of throwing to the caller.
                return ConvertValue(val, type);
            }
            catch (Exception)
            {
                Trace.WriteLine("Error converting value: " + (string)val + " to type " + type.Name);
                return null;
            }


        }

        /// <summary>
        /// Enums are parsed from the value's text. Other values pass through ConvertNull first, so
        /// null or the string "null" gives null without calling ChangeType.
        /// </summary>
        public static object ConvertValue(object data, Type type)
        {
            if (type.IsEnum)
            {
                return System.Enum.Parse(type, data.ToString());
            }
            else
            {
                object oVal = ConvertNull(data);
                if (oVal != null)
                    return System.Convert.ChangeType(oVal, type);
                return null;
            }
        }

        /// If the data is a string with the value "null", we return null.
        /// The .NET string "null" isn't null, it can't be assigned to anything
        /// without an invocation telling us to do so, so we return null.
        public static object ConvertNull(object value)
        {
            if (value != null && !(value is string && (string)value == "null"))
            {
                return value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Types that GenerateValue fills directly without recursing. Those GetDefaultValue has no
        /// case for, such as DateTime or Char, end up null.
        /// </summary>
        public static bool IsSimpleType(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type == typeof(Decimal);
        }

        
        /// <summary>
        /// Finds an element type by stripping every "[]" from the full name and searching the array
        /// type's assembly for a type with that exact name; returns null when none matches.
        /// </summary>
        private Type GetArrayType(Type type)
        {
            string baseType = type.FullName.Replace("[]", "");
            foreach (Type t in type.Assembly.GetTypes())
            {
                if (t.FullName == baseType)
                {
                    return t;
                }
            }
            return null;
        }

        /// Generates a value one might use to test an API
        private object GenerateValue(Type type)
        {
            // Strings get the literal "string" and other simple types their default value.
            if (IsSimpleType(type))
            {
                if (type == typeof(string))
                {
                    return "string";
                }
                return GetDefaultValue(type);
            }
            if (type.IsArray) {
                // Arrays get exactly one element built recursively from the element type, e.g.
                // Foo[] becomes a one-item array holding a filled Foo; the element stays unset if
                // the element type is not found.
                Array arrayType = (Array) type.GetConstructor(new Type[] { typeof(int) }).Invoke(new object[] { 1 });

                Type baseType = GetArrayType(type);
                if (baseType != null)
                {
                    object val = GenerateValue(baseType);
                    arrayType.SetValue(val, 0);
                }
                return arrayType;
            }
            // Other types need a public parameterless constructor; without one the result is null.
            ConstructorInfo constructor = type.GetConstructor(Type.EmptyTypes);
            if (constructor != null)
            {
                // A type already being built yields null, so for a Node with a Node field the
                // inner field is null instead of looping.
                if (m_typesInProgress.Contains(type))
                {
                    return null;
                }
                m_typesInProgress.Add(type);
                try
                {
                    object obj = constructor.Invoke(new object[] { });
                    // Public fields are filled first, then writable public properties, each with a
                    // recursively generated value converted to the member's type.
                    FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
                    foreach (FieldInfo field in fields)
                    {
                        object val = GenerateValue(field.FieldType);
                        field.SetValue(obj, ConvertValue(val, field.FieldType));
                    }

                    PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    foreach (PropertyInfo prop in properties)
                    {
                        if (prop.CanWrite)
                        {
                            object val = null;
                            // Under the XmlSerializer convention a Boolean named XxxSpecified
                            // marks the optional member Xxx as present, so setting it true makes
                            // the generated value be sent.
                            if (prop.Name.EndsWith("Specified") && prop.PropertyType.Equals(typeof(System.Boolean)))
                            {
                                val = true;
                            }
                            else
                            {
                                // Header flags ending in MustUnderstand, MustUnderstand12 or Relay
                                // get false or "0" and skip value generation.
                                if (prop.Name.EndsWith("MustUnderstand") || prop.Name.EndsWith("MustUnderstand12") || prop.Name.EndsWith("Relay"))
                                {
                                    //if value is 0 for relay, then we get an error about setting relay only to 1
                                    if (prop.PropertyType.Equals(typeof(System.Boolean)))
                                    {
                                        val = false;
                                    }
                                    else
                                    {
                                        val = "0";
                                    }
                                    prop.SetValue(obj, val, null);
                                    continue;
                                }

                                //Call GenerateValue on the Property's type
                                val = GenerateValue(prop.PropertyType);
                            }

                            prop.SetValue(obj, ConvertValue(val, prop.PropertyType), null);
                        }
                    }
                    return obj;
                }
                finally
                {
                    // Removing in finally lets later, non-nested builds use the type again even if
                    // its constructor or a setter throws.
                    m_typesInProgress.Remove(type);
                }
            }
            return null;
        }
        #endregion
    }
}
