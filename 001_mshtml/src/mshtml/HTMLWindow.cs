// The mshtml window and frame interfaces that the toolbar and its extensions call, each with only the members they use.
namespace mshtml
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("332C4427-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLWindow2
    {
        string name { get; }
        IHTMLWindow2 parent { get; }
        IHTMLLocation location { get; }
        object opener { get; }
        IHTMLWindow2 open(string url = "", string name = "", string features = "", bool replace = false);
        IHTMLDocument2 document { get; }
        void focus();
        object execScript(string code, string language = "JScript");
    }

    [ComImport]
    [Guid("3050F4AE-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLWindow3
    {
        bool attachEvent(string @event, object pdisp);
        void detachEvent(string @event, object pdisp);
    }

    [ComImport]
    [Guid("3050F6CF-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLWindow4
    {
        IHTMLFrameBase frameElement { get; }
    }

    [ComImport]
    [Guid("3050F311-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLFrameBase
    {
        string name { get; }
    }

    [ComImport]
    [Guid("3050F6DB-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLFrameBase2
    {
        IHTMLWindow2 contentWindow { get; }
    }

    [ComImport]
    [Guid("3050F313-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLFrameElement
    {
    }

    [ComImport]
    [Guid("3050F315-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLIFrameElement
    {
    }

    [ComImport]
    [Guid("3050F319-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLFrameSetElement
    {
    }
}
