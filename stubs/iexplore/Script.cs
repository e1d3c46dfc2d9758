// Stands in for Internet Explorer's script engine: a window's scripts run in Jint, with the window as the global object.
namespace IEStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using Jint;
    using Jint.Native;
    using Jint.Native.Object;
    using Jint.Runtime.Interop;

    /// <summary>
    /// The scripts of one window. Its global object is the script's window: it holds the window's expandos, the
    /// document, location and the window methods that scripts call (attachEvent, addEventListener, setTimeout, close...).
    /// </summary>
    internal class ScriptHost
    {
        internal readonly Engine Engine;
        private readonly Window _window;

        internal ScriptHost(Window window)
        {
            _window = window;
            // a script object or array handed to a host object's method arrives as an object the host reads late (IDispatch in IE)
            Engine = new Engine(o =>
            {
                o.Interop.CreateClrObject = target => new ScriptObject(this, target);
                o.SetTypeConverter(engine => new ArrayConverter(engine, this));
            });
            Engine.Execute("var window = this, self = this;");
            Browser browser = window.Browser;
            SetGlobal("document", window.document);
            SetGlobal("location", window.document == null ? null : window.location);
            SetGlobal("parent", browser.Parent == null ? (object)Global : window.parent);
            SetGlobal("top", browser.Parent == null ? (object)Global : window.top);
            SetGlobal("opener", window.opener);
            SetGlobal("frameElement", window.frameElement);
            SetGlobal("name", window.name);
            SetGlobal("event", null);
            Engine.SetValue("attachEvent", new Func<string, object, bool>(window.attachEvent));
            Engine.SetValue("detachEvent", new Action<string, object>(window.detachEvent));
            Engine.SetValue("addEventListener", new Action<string, object, object>((t, l, c) => window.addEventListener(t, l, true.Equals(c))));
            Engine.SetValue("removeEventListener", new Action<string, object, object>((t, l, c) => window.removeEventListener(t, l, true.Equals(c))));
            Engine.SetValue("alert", new Action<object>(m => Console.WriteLine("alert: " + m)));
            Engine.SetValue("confirm", new Func<object, bool>(m => true));
            Engine.SetValue("setTimeout", new Func<object, object, int>((code, ms) =>
            {
                browser.Post(() => Later(code, window));
                return 1;
            }));
            Engine.SetValue("clearTimeout", new Action<object>(id => { }));
            Engine.SetValue("close", new Action(() => browser.Top.Post(() => browser.Top.Close(true))));
            Engine.SetValue("open", new Func<string, string, string, object>((url, name, features) => window.open(url, name, features)));
            foreach (KeyValuePair<string, object> expando in window.Expandos)
                SetGlobal(expando.Key, expando.Value);
        }

        internal ObjectInstance Global
        {
            get { return Engine.Global; }
        }

        private void Later(object code, Window window)
        {
            try
            {
                Delegate function = code as Delegate;
                if (function != null)
                    Call(function, null, window);
                else
                    Execute(Convert.ToString(code));
            }
            catch (Exception e)
            {
                EventTarget.Report("setTimeout: " + e.Message);
                ReportError(e);
            }
        }

        /// <summary>A script error that no script caught goes to window.onerror, as in IE: (message, url, line).</summary>
        internal void ReportError(Exception e)
        {
            try
            {
                JsValue onerror = Global.Get("onerror");
                Jint.Runtime.JavaScriptException error = e as Jint.Runtime.JavaScriptException;
                if (onerror.IsCallable())
                    Engine.Invoke(onerror, e.Message, _window.document.url, error == null ? 0 : error.Location.Start.Line);
            }
            catch (Exception inner)
            {
                EventTarget.Report("onerror: " + inner.Message);
            }
        }

        internal void SetGlobal(string name, object value)
        {
            Engine.SetValue(name, ToJs(value));
        }

        internal bool TryGetGlobal(string name, out object value)
        {
            value = null;
            if (!Global.HasProperty(name))
                return false;
            value = ToClr(Global.Get(name));
            return true;
        }

        /// <summary>Runs script text (execScript); an error in it comes back as the COMException that IE gives.</summary>
        internal object Execute(string code)
        {
            try
            {
                return ToClr(Engine.Evaluate(code));
            }
            catch (Exception e)
            {
                throw new COMException("Script error: " + e.Message);
            }
        }

        internal JsValue ToJs(object value)
        {
            ScriptObject script = value as ScriptObject;
            return script != null ? script.Target : JsValue.FromObject(Engine, value);
        }

        /// <summary>A script value as the toolbar gets it through IDispatch: primitives, the DOM object itself, a function as a delegate, else an object it can read.</summary>
        internal object ToClr(JsValue v)
        {
            if (v == null || v.IsUndefined() || v.IsNull())
                return null;
            if (v.IsString())
                return v.AsString();
            if (v.IsBoolean())
                return v.AsBoolean();
            if (v.IsNumber())
            {
                double d = v.AsNumber();
                return d == Math.Floor(d) && Math.Abs(d) <= int.MaxValue ? (object)(int)d : d;
            }
            IObjectWrapper wrapper = v as IObjectWrapper;
            if (wrapper != null)
                return wrapper.Target;
            if (v.IsCallable())
                return v.ToObject();
            return v.IsObject() ? new ScriptObject(this, v.AsObject()) : v.ToObject();
        }

        /// <summary>A script array (Jint hands it over as object[]) as an object read late, as IE hands it over.</summary>
        private JsArray ToArrayObject(object[] array)
        {
            return new JsArray(Engine, array.Select(v => v is object[] ? ToArrayObject((object[])v) : ToJs(v)).ToArray());
        }

        private class ArrayConverter : DefaultTypeConverter
        {
            private readonly ScriptHost _host;

            internal ArrayConverter(Engine engine, ScriptHost host) : base(engine)
            {
                _host = host;
            }

            public override bool TryConvert(object value, Type type, IFormatProvider formatProvider, out object converted)
            {
                object[] array = value as object[];
                if (array == null || type != typeof(object))
                    return base.TryConvert(value, type, formatProvider, out converted);
                converted = new ScriptObject(_host, _host.ToArrayObject(array));
                return true;
            }
        }

        /// <summary>Calls a handler that a script attached: a script function gets the event, with this the current target.</summary>
        internal static void Call(Delegate function, EventObject e, EventTarget current)
        {
            Func<JsValue, JsValue[], JsValue> script = function as Func<JsValue, JsValue[], JsValue>;
            if (script == null)
            {
                function.DynamicInvoke(function.Method.GetParameters().Length == 0 ? new object[0] : new object[] { e });
                return;
            }
            Engine engine = current.EventWindow.Scripts.Engine;
            script(JsValue.FromObject(engine, current), e == null ? new JsValue[0] : new[] { JsValue.FromObject(engine, e) });
        }
    }

    /// <summary>
    /// A script object as the toolbar sees it (document.Script, a script's return value, an argument of a host method):
    /// through IReflect, calling its functions (InvokeMember with InvokeMethod) and reading its properties (GetProperty,
    /// "length", "0", ...). Jint fills the dictionary when it hands the object to a host method; reads are late.
    /// </summary>
    public class ScriptObject : Dictionary<string, object>, IReflect
    {
        private readonly ScriptHost _host;
        private readonly ObjectInstance _target;

        internal ScriptObject(ScriptHost host, ObjectInstance target)
        {
            _host = host;
            _target = target;
        }

        internal ObjectInstance Target
        {
            get { return _target; }
        }

        public object Call(string name, object[] args)
        {
            object[] values = (args ?? new object[0]).Select(a => a is ScriptObject ? ((ScriptObject)a)._target : a).ToArray();
            try
            {
                return _host.ToClr(_host.Engine.Invoke(_target.Get(name), _target, values));
            }
            catch (Exception e)
            {
                throw new COMException("Script error in " + name + ": " + e.Message);
            }
        }

        public object Get(string name)
        {
            return _host.ToClr(_target.Get(name));
        }

        public void Set(string name, object value)
        {
            _target.Set(name, _host.ToJs(value));
        }

        object IReflect.InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args,
            ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters)
        {
            if ((invokeAttr & BindingFlags.InvokeMethod) != 0)
                return Call(name, args);
            if ((invokeAttr & (BindingFlags.SetProperty | BindingFlags.PutDispProperty | BindingFlags.PutRefDispProperty | BindingFlags.SetField)) != 0)
            {
                Set(name, args[0]);
                return null;
            }
            return Get(name);
        }

        PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr)
        {
            return _target.HasProperty(name) ? new LateProperty(name, () => Get(name), v => Set(name, v)) : null;
        }

        PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            return ((IReflect)this).GetProperty(name, bindingAttr);
        }

        PropertyInfo[] IReflect.GetProperties(BindingFlags bindingAttr)
        {
            return _target.GetOwnPropertyKeys().Select(k => ((IReflect)this).GetProperty(k.ToString(), bindingAttr)).ToArray();
        }

        MemberInfo[] IReflect.GetMember(string name, BindingFlags bindingAttr)
        {
            PropertyInfo p = ((IReflect)this).GetProperty(name, bindingAttr);
            return p == null ? new MemberInfo[0] : new MemberInfo[] { p };
        }

        MemberInfo[] IReflect.GetMembers(BindingFlags bindingAttr)
        {
            return ((IReflect)this).GetProperties(bindingAttr);
        }

        MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return null;
        }

        MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr)
        {
            return null;
        }

        MethodInfo[] IReflect.GetMethods(BindingFlags bindingAttr)
        {
            return new MethodInfo[0];
        }

        FieldInfo IReflect.GetField(string name, BindingFlags bindingAttr)
        {
            return null;
        }

        FieldInfo[] IReflect.GetFields(BindingFlags bindingAttr)
        {
            return new FieldInfo[0];
        }

        Type IReflect.UnderlyingSystemType
        {
            get { return GetType(); }
        }
    }
}
