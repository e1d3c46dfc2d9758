// Stands in for Internet Explorer's window object (mshtml): one per loaded document, with its scripts and its expandos.
namespace IEStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.InteropServices.Expando;
    using mshtml;

    /// <summary>
    /// The window of a document. Properties that it does not have are added as expandos (IExpando, as IDispatchEx
    /// does for the real window): a caller asks IReflect.GetProperty and IExpando.AddProperty, and the property's
    /// value is shared with the window's scripts, where window is the global object.
    /// </summary>
    public class Window : EventTarget, IHTMLWindow2, IHTMLWindow3, IHTMLWindow4, IExpando, IServiceProvider
    {
        private readonly Dictionary<string, object> _expandos = new Dictionary<string, object>();
        private ScriptHost _scripts;
        private object _event;

        internal readonly Browser Browser;

        internal Window(Browser browser)
        {
            Browser = browser;
        }

        internal ScriptHost Scripts
        {
            get { return _scripts ?? (_scripts = new ScriptHost(this)); }
        }

        internal Dictionary<string, object> Expandos
        {
            get { return _expandos; }
        }

        internal override Window EventWindow
        {
            get { return this; }
        }

        internal override EventTarget EventParent
        {
            get { return null; }
        }

        /// <summary>The event whose handlers are running, else null.</summary>
        public object @event
        {
            get { return _event; }
            set
            {
                _event = value;
                if (_scripts != null)
                    _scripts.SetGlobal("event", value);
            }
        }

        public object Script
        {
            get { return new ScriptObject(Scripts, Scripts.Global); }
        }

        public string name
        {
            get { return Browser.Name ?? ""; }
        }

        public IHTMLWindow2 parent
        {
            get { return Browser.Parent == null ? this : Browser.Parent.Window; }
        }

        public IHTMLWindow2 top
        {
            get { return Browser.Top.Window; }
        }

        public IHTMLLocation location
        {
            get { return document.location; }
        }

        // settable: the toolbar sets it on the windows it opens
        public object opener { get; set; }

        public IHTMLWindow2 open(string url = "", string name = "", string features = "", bool replace = false)
        {
            return InternetExplorer.NewWindow(string.IsNullOrEmpty(url) ? "about:blank" : Document.Resolve(url), 0, name, this).Window;
        }

        internal Document Document { get; set; }

        public IHTMLDocument2 document
        {
            get { return Document; }
        }

        public void focus()
        {
        }

        public object execScript(string code, string language = "JScript")
        {
            return Scripts.Execute(code);
        }

        public IHTMLFrameBase frameElement
        {
            get { return Browser.FrameElement; }
        }

        /// <summary>IServiceProvider.QueryService(SID_SWebBrowserApp) as IE answers it: the browser of this window or frame.</summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            return serviceType.IsInstanceOfType(Browser) ? Browser : null;
        }

        #region expandos

        internal object GetExpando(string name)
        {
            object value;
            if (_scripts != null && _scripts.TryGetGlobal(name, out value))
                return value;
            return _expandos.TryGetValue(name, out value) ? value : null;
        }

        internal void SetExpando(string name, object value)
        {
            _expandos[name] = value;
            if (_scripts != null)
                _scripts.SetGlobal(name, value);
        }

        private bool HasExpando(string name)
        {
            object value;
            return _expandos.ContainsKey(name) || (_scripts != null && _scripts.TryGetGlobal(name, out value));
        }

        PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr)
        {
            return GetType().GetProperty(name, bindingAttr) ?? (HasExpando(name) ? new LateProperty(name, () => GetExpando(name), v => SetExpando(name, v)) : null);
        }

        PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            return ((IReflect)this).GetProperty(name, bindingAttr);
        }

        PropertyInfo IExpando.AddProperty(string name)
        {
            if (!HasExpando(name))
                SetExpando(name, null);
            return ((IReflect)this).GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        }

        FieldInfo IExpando.AddField(string name)
        {
            return null;
        }

        MethodInfo IExpando.AddMethod(string name, Delegate method)
        {
            SetExpando(name, method);
            return null;
        }

        void IExpando.RemoveMember(MemberInfo m)
        {
            _expandos.Remove(m.Name);
        }

        MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return GetType().GetMethod(name, bindingAttr, binder, types, modifiers);
        }

        MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr)
        {
            return GetType().GetMethod(name, bindingAttr);
        }

        MethodInfo[] IReflect.GetMethods(BindingFlags bindingAttr)
        {
            return GetType().GetMethods(bindingAttr);
        }

        FieldInfo IReflect.GetField(string name, BindingFlags bindingAttr)
        {
            return GetType().GetField(name, bindingAttr);
        }

        FieldInfo[] IReflect.GetFields(BindingFlags bindingAttr)
        {
            return GetType().GetFields(bindingAttr);
        }

        PropertyInfo[] IReflect.GetProperties(BindingFlags bindingAttr)
        {
            List<PropertyInfo> all = new List<PropertyInfo>(GetType().GetProperties(bindingAttr));
            foreach (string name in _expandos.Keys)
                all.Add(((IReflect)this).GetProperty(name, bindingAttr));
            return all.ToArray();
        }

        MemberInfo[] IReflect.GetMember(string name, BindingFlags bindingAttr)
        {
            PropertyInfo p = ((IReflect)this).GetProperty(name, bindingAttr);
            return p != null ? new MemberInfo[] { p } : GetType().GetMember(name, bindingAttr);
        }

        MemberInfo[] IReflect.GetMembers(BindingFlags bindingAttr)
        {
            return GetType().GetMembers(bindingAttr);
        }

        object IReflect.InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args,
            ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters)
        {
            if (GetType().GetMember(name, BindingFlags.Public | BindingFlags.Instance).Length > 0)
                return GetType().InvokeMember(name, invokeAttr, binder, this, args, modifiers, culture, namedParameters);
            if ((invokeAttr & (BindingFlags.SetProperty | BindingFlags.PutDispProperty | BindingFlags.PutRefDispProperty)) != 0)
            {
                SetExpando(name, args[0]);
                return null;
            }
            if ((invokeAttr & BindingFlags.InvokeMethod) != 0)
                return new ScriptObject(Scripts, Scripts.Global).Call(name, args);
            return GetExpando(name);
        }

        Type IReflect.UnderlyingSystemType
        {
            get { return GetType(); }
        }

        #endregion
    }

    /// <summary>A property found late: an expando of a window, or a property of a script object.</summary>
    internal class LateProperty : PropertyInfo
    {
        private readonly string _name;
        private readonly Func<object> _get;
        private readonly Action<object> _set;

        internal LateProperty(string name, Func<object> get, Action<object> set)
        {
            _name = name;
            _get = get;
            _set = set;
        }

        public override string Name
        {
            get { return _name; }
        }

        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            return _get();
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            _set(value);
        }

        public override Type PropertyType
        {
            get { return typeof(object); }
        }

        public override PropertyAttributes Attributes
        {
            get { return PropertyAttributes.None; }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override Type DeclaringType
        {
            get { return null; }
        }

        public override Type ReflectedType
        {
            get { return null; }
        }

        public override MethodInfo[] GetAccessors(bool nonPublic)
        {
            return new MethodInfo[0];
        }

        public override MethodInfo GetGetMethod(bool nonPublic)
        {
            return null;
        }

        public override MethodInfo GetSetMethod(bool nonPublic)
        {
            return null;
        }

        public override ParameterInfo[] GetIndexParameters()
        {
            return new ParameterInfo[0];
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            return new object[0];
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return new object[0];
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return false;
        }
    }
}
