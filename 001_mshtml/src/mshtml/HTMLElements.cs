// The mshtml element, node and style interfaces that the toolbar and its extensions call, each with only the members they use.
namespace mshtml
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLElement
    {
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
        object getAttribute(string strAttributeName, int lFlags = 0);
        bool removeAttribute(string strAttributeName, int lFlags = 1);
        string className { get; }
        string id { get; }
        string tagName { get; }
        IHTMLElement parentElement { get; }
        IHTMLStyle style { get; }
        object document { get; }
        string title { get; }
        void scrollIntoView(object varargStart);
        int offsetLeft { get; }
        int offsetTop { get; }
        int offsetWidth { get; }
        int offsetHeight { get; }
        IHTMLElement offsetParent { get; }
        string innerHTML { get; }
        string innerText { get; }
        string outerHTML { get; }
        void click();
        object children { get; }
        object all { get; }
    }

    [ComImport]
    [Guid("3050F434-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLElement2
    {
        IHTMLCurrentStyle currentStyle { get; }
        IHTMLRectCollection getClientRects();
        IHTMLRect getBoundingClientRect();
        void focus();
        int scrollTop { get; set; }
        int scrollLeft { get; set; }
        bool attachEvent(string @event, object pdisp);
        void detachEvent(string @event, object pdisp);
        IHTMLElementCollection getElementsByTagName(string v);
    }

    [ComImport]
    [Guid("3050F673-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLElement3
    {
        bool FireEvent(string bstrEventName, ref object pvarEventObject);
    }

    [ComImport]
    [Guid("3050F80F-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLElement4
    {
        IHTMLDOMAttribute getAttributeNode(string bstrName);
    }

    [ComImport]
    [Guid("305106F8-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLElement6
    {
        IHTMLElementCollection getElementsByClassName(string v);
    }

    [ComImport]
    [Guid("3050F4D0-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLUniqueName
    {
        int uniqueNumber { get; }
    }

    [ComImport]
    [Guid("3050F5DA-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLDOMNode
    {
        int nodeType { get; }
        IHTMLDOMNode parentNode { get; }
        object childNodes { get; }
        object attributes { get; }
        string nodeName { get; }
        object nodeValue { get; }
        IHTMLDOMNode previousSibling { get; }
        IHTMLDOMNode nextSibling { get; }
    }

    [ComImport]
    [Guid("3050F4B0-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLDOMAttribute
    {
        bool specified { get; }
    }

    [ComImport]
    [Guid("3050F810-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLDOMAttribute2
    {
        string name { get; }
        string value { get; }
    }

    [ComImport]
    [Guid("3050F25E-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLStyle
    {
        object backgroundColor { get; set; }
        string backgroundImage { get; set; }
        string borderLeftWidth { get; }
        object getAttribute(string strAttributeName, int lFlags = 0);
        bool removeAttribute(string strAttributeName, int lFlags = 1);
    }

    [ComImport]
    [Guid("3050F3DB-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLCurrentStyle
    {
        object backgroundColor { get; }
        string backgroundImage { get; }
        string borderColor { get; }
        string borderWidth { get; }
    }

    [ComImport]
    [Guid("3050F4A3-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLRect
    {
        int left { get; }
        int top { get; }
        int right { get; }
        int bottom { get; }
    }

    [ComImport]
    [Guid("305104C5-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface ISVGElement
    {
    }
}
