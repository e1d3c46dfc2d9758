// Stands in for Internet Explorer's SHDocVw interop: the enums and the browser event delegates that the toolbar uses.
namespace SHDocVw
{
    public enum OLECMDID
    {
        OLECMDID_ONUNLOAD = 37
    }

    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DODEFAULT = 0
    }

    public enum tagREADYSTATE
    {
        READYSTATE_UNINITIALIZED = 0,
        READYSTATE_LOADING = 1,
        READYSTATE_COMPLETE = 4
    }

    public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);

    public delegate void DWebBrowserEvents2_NavigateComplete2EventHandler(object pDisp, ref object URL);

    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

    public delegate void DWebBrowserEvents2_DownloadBeginEventHandler();

    public delegate void DWebBrowserEvents2_DownloadCompleteEventHandler();

    public delegate void DWebBrowserEvents2_WindowClosingEventHandler(bool IsChildWindow, ref bool Cancel);

    public delegate void DWebBrowserEvents_QuitEventHandler(ref bool Cancel);
}
