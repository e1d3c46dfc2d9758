// The mshtml event interfaces (besides IHTMLEventObj) that the toolbar calls, each with only the members it uses.
namespace mshtml
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("3050F48B-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLEventObj2
    {
        string propertyName { get; set; }
        int button { get; set; }
        int clientX { get; set; }
        int clientY { get; set; }
        int keyCode { get; set; }
    }

    [ComImport]
    [Guid("305104B9-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IEventTarget
    {
        void addEventListener(string type, object listener, bool useCapture);
        void removeEventListener(string type, object listener, bool useCapture);
        bool dispatchEvent(IDOMEvent evt);
    }

    [ComImport]
    [Guid("305104BA-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IDOMEvent
    {
        IEventTarget currentTarget { get; }
        IEventTarget target { get; }
        string type { get; }
        void initEvent(string eventType, bool canBubble, bool cancelable);
        IHTMLElement srcElement { get; }
    }

    [ComImport]
    [Guid("305106CE-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IDOMMouseEvent
    {
        ushort button { get; }
        void initMouseEvent(string eventType, bool canBubble, bool cancelable, IHTMLWindow2 viewArg, int detailArg,
            int screenXArg, int screenYArg, int clientXArg, int clientYArg, bool ctrlKeyArg, bool altKeyArg,
            bool shiftKeyArg, bool metaKeyArg, ushort buttonArg, IEventTarget relatedTargetArg);
    }

    [ComImport]
    [Guid("305106D6-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IDOMKeyboardEvent
    {
        int keyCode { get; }
    }

    [ComImport]
    [Guid("305106DA-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IDOMMutationEvent
    {
        string attrName { get; }
    }
}
