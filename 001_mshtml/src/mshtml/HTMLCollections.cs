// The mshtml collection interfaces that the toolbar and its extensions call, each with only the members they use.
namespace mshtml
{
    using System.Collections;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLElementCollection : IEnumerable
    {
        int length { get; }
        object item(object name, object index);
    }

    [ComImport]
    [Guid("332C4426-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLFramesCollection2
    {
        object item(ref object pvarIndex);
        int length { get; }
    }

    // The coclass interface that IHTMLDocument2.frames returns.
    [ComImport]
    [Guid("332C4426-26CB-11D0-B483-00C04FD90119")]
    public interface FramesCollection : IHTMLFramesCollection2
    {
    }

    [ComImport]
    [Guid("3050F4C3-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLAttributeCollection : IEnumerable
    {
        object item(ref object name);
    }

    [ComImport]
    [Guid("3050F5AB-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLDOMChildrenCollection
    {
        int length { get; }
        object item(int index);
    }

    [ComImport]
    [Guid("3050F4A4-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLRectCollection
    {
        int length { get; }
        object item(ref object pvarIndex);
    }
}
