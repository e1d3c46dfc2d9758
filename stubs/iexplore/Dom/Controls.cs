// Stands in for Internet Explorer's hosting of ActiveX controls: an <object classid="clsid:..."> holds the registered control.
namespace IEStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;

    /// <summary>
    /// The control of an object element is made from the registry (the class registered for its classid, as a toolbar is)
    /// and sited on the element (IObjectWithSite.SetSite) once the page is parsed. IE's object element hands a
    /// QueryInterface that it cannot answer itself to its control: here the element is of a class made for the control's
    /// class, which implements the control's public interfaces by handing each call to the control.
    /// </summary>
    internal static class Controls
    {
        private static readonly Guid IID_IObjectWithSite = new Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352");
        private static readonly Dictionary<Type, Type> _elementClasses = new Dictionary<Type, Type>();
        private static ModuleBuilder _module;

        internal static ObjectElement Create(string classid)
        {
            if (classid == null || !classid.StartsWith("clsid:", StringComparison.OrdinalIgnoreCase))
                return new ObjectElement();
            try
            {
                object control = Registration.Create("{" + classid.Substring(6).Trim().Trim('{', '}').ToUpperInvariant() + "}");
                ObjectElement element = (ObjectElement)Activator.CreateInstance(ElementClass(control.GetType()));
                element.@object = control;
                return element;
            }
            catch (Exception e)
            {
                EventTarget.Report("control " + classid + ": " + e.Message);
                return new ObjectElement();
            }
        }

        internal static void Site(Document document)
        {
            foreach (ObjectElement element in document.ByTag("object").OfType<ObjectElement>().Where(o => o.@object != null).ToList())
            {
                try
                {
                    Registration.Call(element.@object, IID_IObjectWithSite, "SetSite", element);
                }
                catch (Exception e)
                {
                    Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    EventTarget.Report("control " + element.classid + ": " + inner.GetType().Name + ": " + inner.Message);
                }
            }
        }

        private static Type ElementClass(Type control)
        {
            lock (_elementClasses)
            {
                Type made;
                if (_elementClasses.TryGetValue(control, out made))
                    return made;
                if (_module == null)
                    _module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("IEStandIn.Controls"), AssemblyBuilderAccess.Run).DefineDynamicModule("Controls");
                TypeBuilder type = _module.DefineType("ObjectElement." + control.FullName, TypeAttributes.Public | TypeAttributes.Class, typeof(ObjectElement));
                type.DefineDefaultConstructor(MethodAttributes.Public);
                MethodInfo getControl = typeof(ObjectElement).GetProperty("object").GetGetMethod();
                foreach (Type face in control.GetInterfaces().Where(i => i.IsVisible && !i.IsAssignableFrom(typeof(ObjectElement))))
                {
                    type.AddInterfaceImplementation(face);
                    foreach (MethodInfo method in face.GetMethods())
                    {
                        Type[] parameters = method.GetParameters().Select(p => p.ParameterType).ToArray();
                        MethodBuilder forward = type.DefineMethod(face.FullName + "." + method.Name, MethodAttributes.Private | MethodAttributes.Virtual
                            | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot, method.ReturnType, parameters);
                        ILGenerator il = forward.GetILGenerator();
                        il.Emit(OpCodes.Ldarg_0);
                        il.Emit(OpCodes.Call, getControl);
                        il.Emit(OpCodes.Castclass, face);
                        for (short i = 1; i <= parameters.Length; i++)
                            il.Emit(OpCodes.Ldarg, i);
                        il.Emit(OpCodes.Callvirt, method);
                        il.Emit(OpCodes.Ret);
                        type.DefineMethodOverride(forward, method);
                    }
                }
                return _elementClasses[control] = type.CreateType();
            }
        }
    }
}
