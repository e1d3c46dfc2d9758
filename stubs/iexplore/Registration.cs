// Stands in for Internet Explorer's registry and its loading of toolbars, and for regasm's registration of a COM class.
namespace IEStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Microsoft.Win32;

    /// <summary>
    /// Mono keeps the registry in files: HKEY_LOCAL_MACHINE and HKEY_CLASSES_ROOT under MONO_REGISTRY_PATH (default
    /// /etc/mono/registry), HKEY_CURRENT_USER under ~/.mono/registry.
    /// </summary>
    public static class Registration
    {
        private const string ToolbarKey = @"Software\Microsoft\Internet Explorer\Toolbar";
        private static readonly Guid IID_IObjectWithSite = new Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352");
        private static readonly Guid IID_IDockingWindow = new Guid("012dd920-7b26-11d0-8ca9-00a0c92dbfe8");

        /// <summary>IE's version as IE11 keeps it (Version 9.11..., svcVersion 11...), written when it is missing.</summary>
        public static void WriteBrowserValues()
        {
            using (RegistryKey ie = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Internet Explorer"))
            {
                if (ie.GetValue("Version") == null)
                {
                    ie.SetValue("Version", "9.11.9600.18860");
                    ie.SetValue("svcVersion", "11.0.9600.18860");
                    ie.SetValue("svcUpdateVersion", "11.0.49");
                }
            }
        }

        private static string Clsid(Type type)
        {
            return "{" + type.GUID.ToString().ToUpperInvariant() + "}";
        }

        // the classes regasm registers: public, creatable, visible to COM, with a Guid of their own
        private static IEnumerable<Type> ComClasses(Assembly assembly)
        {
            return assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(GuidAttribute), false)
                && t.GetConstructor(Type.EmptyTypes) != null && ComVisible(t));
        }

        private static bool ComVisible(Type type)
        {
            ComVisibleAttribute visible = (ComVisibleAttribute)System.Attribute.GetCustomAttribute(type, typeof(ComVisibleAttribute), false)
                ?? (ComVisibleAttribute)System.Attribute.GetCustomAttribute(type.Assembly, typeof(ComVisibleAttribute));
            return visible == null || visible.Value;
        }

        /// <summary>regasm ASSEMBLY /codebase: the in-process server keys of each COM class, then its [ComRegisterFunction].</summary>
        public static void Register(string path)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            foreach (Type type in ComClasses(assembly))
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + Clsid(type)))
                using (RegistryKey server = key.CreateSubKey("InprocServer32"))
                using (RegistryKey version = server.CreateSubKey(assembly.GetName().Version.ToString()))
                {
                    key.SetValue(null, type.FullName);
                    server.SetValue(null, "mscoree.dll");
                    server.SetValue("ThreadingModel", "Both");
                    foreach (RegistryKey k in new[] { server, version })
                    {
                        k.SetValue("Class", type.FullName);
                        k.SetValue("Assembly", assembly.FullName);
                        k.SetValue("RuntimeVersion", assembly.ImageRuntimeVersion);
                        k.SetValue("CodeBase", new Uri(assembly.Location).AbsoluteUri);
                    }
                }
                CallUserFunction(type, typeof(ComRegisterFunctionAttribute));
                Console.WriteLine("registered " + Clsid(type) + " " + type.FullName);
            }
        }

        /// <summary>regasm /u: the class's [ComUnregisterFunction], then its keys go.</summary>
        public static void Unregister(string path)
        {
            foreach (Type type in ComClasses(Assembly.LoadFrom(path)))
            {
                CallUserFunction(type, typeof(ComUnregisterFunctionAttribute));
                Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + Clsid(type), false);
                Console.WriteLine("unregistered " + Clsid(type) + " " + type.FullName);
            }
        }

        // the static methods marked so on the class or, when it has none, on the nearest base class that has
        private static void CallUserFunction(Type type, Type attribute)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                List<MethodInfo> methods = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .Where(m => m.IsDefined(attribute, false)).ToList();
                foreach (MethodInfo m in methods)
                {
                    bool byKey = m.GetParameters()[0].ParameterType == typeof(string);
                    m.Invoke(null, new object[] { byKey ? (object)(@"HKEY_CLASSES_ROOT\CLSID\" + Clsid(type)) : type });
                }
                if (methods.Count > 0)
                    return;
            }
        }

        /// <summary>
        /// The toolbars of a new window, as IE makes them: each CLSID named under HKLM\...\Internet Explorer\Toolbar is
        /// created from its InprocServer32 keys (the assembly by name, else from its CodeBase), sited on the browser
        /// (IObjectWithSite.SetSite), shown (IDockingWindow.ShowDW) and put at the top of the window.
        /// </summary>
        internal static List<object> LoadToolbars(Browser browser)
        {
            List<object> bands = new List<object>();
            using (RegistryKey toolbars = Registry.LocalMachine.OpenSubKey(ToolbarKey))
            {
                foreach (string clsid in toolbars == null ? new string[0] : toolbars.GetValueNames())
                {
                    try
                    {
                        object band = Create(clsid);
                        Call(band, IID_IObjectWithSite, "SetSite", browser);
                        Call(band, IID_IDockingWindow, "ShowDW", true);
                        Control control = band as Control;
                        if (control != null)
                        {
                            control.Dock = DockStyle.Top;
                            browser.Frame.Controls.Add(control);
                        }
                        bands.Add(band);
                    }
                    catch (Exception e)
                    {
                        Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                        EventTarget.Report("toolbar " + clsid + ": " + inner.GetType().Name + ": " + inner.Message);
                    }
                }
            }
            return bands;
        }

        internal static object Create(string clsid)
        {
            using (RegistryKey server = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32"))
            {
                if (server == null)
                    throw new COMException("Class not registered");
                Assembly assembly;
                try
                {
                    assembly = Assembly.Load((string)server.GetValue("Assembly"));
                }
                catch (Exception)
                {
                    string codeBase = server.GetValue("CodeBase") as string;
                    if (codeBase == null)
                        throw;
                    assembly = Assembly.LoadFrom(new Uri(codeBase).LocalPath);
                }
                return Activator.CreateInstance(assembly.GetType((string)server.GetValue("Class"), true));
            }
        }

        // a call through the COM interface of that IID, which the object's own assembly declares (QueryInterface's part)
        internal static void Call(object band, Guid iid, string method, params object[] args)
        {
            Type face = band.GetType().GetInterfaces().FirstOrDefault(i => i.GUID == iid);
            if (face == null)
                return;
            MethodInfo m = face.GetMethod(method);
            ParameterInfo[] parameters = m.GetParameters();
            m.Invoke(band, args.Select((a, i) => a is IConvertible ? Convert.ChangeType(a, parameters[i].ParameterType) : a).ToArray());
        }

        /// <summary>A closing window lets its toolbar go: IDockingWindow.CloseDW, then SetSite(null).</summary>
        internal static void Unsite(object band)
        {
            try
            {
                Call(band, IID_IDockingWindow, "CloseDW", 0);
                Call(band, IID_IObjectWithSite, "SetSite", new object[] { null });
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                EventTarget.Report("toolbar closing: " + inner.GetType().Name + ": " + inner.Message);
            }
        }
    }
}
