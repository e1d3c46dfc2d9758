// Stands in for the MSXML interop: the XML document interface that the toolbar reads from an XML page (IE 6-8).
namespace MSXML2
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("2933BF95-7B36-11D2-B20E-00C04F983E60")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IXMLDOMDocument2
    {
        string xml { get; }
    }
}
