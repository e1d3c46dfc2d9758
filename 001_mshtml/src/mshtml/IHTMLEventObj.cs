namespace mshtml
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLEventObj
    {
        IHTMLElement srcElement { get; }
        IHTMLElement fromElement { get; }
        IHTMLElement toElement { get; }
        int keyCode { get; }
        int button { get; }
        string type { get; }
    }
}
