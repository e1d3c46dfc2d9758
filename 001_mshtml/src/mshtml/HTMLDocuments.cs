// The mshtml document interfaces that the toolbar and its extensions call, each with only the members they use.
namespace mshtml
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLDocument
    {
        object Script { get; }
    }

    [ComImport]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        IHTMLElementCollection all { get; }
        IHTMLElement body { get; }
        IHTMLElement activeElement { get; }
        IHTMLElementCollection forms { get; }
        string title { get; }
        string readyState { get; }
        FramesCollection frames { get; }
        IHTMLLocation location { get; }
        string referrer { get; }
        string url { get; }
        string designMode { get; }
        string cookie { get; set; }
        IHTMLWindow2 parentWindow { get; }
        IHTMLElement elementFromPoint(int x, int y);
    }

    [ComImport]
    [Guid("3050F485-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLDocument3
    {
        bool attachEvent(string @event, object pdisp);
        void detachEvent(string @event, object pdisp);
        IHTMLElement documentElement { get; }
        IHTMLElementCollection getElementsByName(string v);
        IHTMLElement getElementById(string v);
        IHTMLElementCollection getElementsByTagName(string v);
    }

    [ComImport]
    [Guid("3050F69A-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLDocument4
    {
        void focus();
        IHTMLEventObj CreateEventObject(ref object pvarEventObject);
    }

    [ComImport]
    [Guid("305104B8-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLDocument7
    {
        IHTMLElementCollection getElementsByClassName(string v);
    }

    [ComImport]
    [Guid("305104BC-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IDocumentEvent
    {
        IDOMEvent createEvent(string eventType);
    }

    [ComImport]
    [Guid("163BB1E0-6E00-11CF-837A-48DC04C10000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLLocation
    {
        string href { get; }
        string protocol { get; }
        string hostname { get; }
        string port { get; }
        string pathname { get; }
    }

    [ComImport]
    [Guid("3050F648-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMarkupContainer2
    {
        void OwningDoc(out IHTMLDocument2 ppDoc);
        void CreateChangeLog(IHTMLChangeSink pChangeSink, out IHTMLChangeLog ppChangeLog, int fForward, int fBackward);
        void RegisterForDirtyRange(IHTMLChangeSink pChangeSink, out uint pdwCookie);
        void UnRegisterForDirtyRange(uint dwCookie);
    }

    [ComImport]
    [Guid("3050F64A-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHTMLChangeSink
    {
        void Notify();
    }

    [ComImport]
    [Guid("3050F649-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHTMLChangeLog
    {
    }
}
