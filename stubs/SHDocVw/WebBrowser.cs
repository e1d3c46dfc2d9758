// Stands in for Internet Explorer's SHDocVw interop: the browser interfaces and the WebBrowserClass that the toolbar calls.
namespace SHDocVw
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("0002DF05-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWebBrowserApp
    {
        object Document { get; }
    }

    [ComImport]
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWebBrowser2 : IWebBrowserApp
    {
        string LocationURL { get; }
        void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut);
    }

    // The browser object that Internet Explorer hands to the toolbar; a host implements it and raises its events.
    public abstract class WebBrowserClass : IWebBrowser2
    {
        public abstract object Document { get; }
        public abstract string LocationURL { get; }
        public abstract string LocationName { get; }
        public abstract bool Busy { get; }
        public abstract tagREADYSTATE ReadyState { get; }
        public abstract int HWND { get; }
        public abstract string StatusText { get; }
        public abstract void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
        public abstract void GoBack();
        public abstract void GoForward();
        public abstract void Refresh();
        public abstract void Quit();
        public abstract void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut);

        public abstract event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
        public abstract event DWebBrowserEvents2_NavigateComplete2EventHandler NavigateComplete2;
        public abstract event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public abstract event DWebBrowserEvents2_DownloadBeginEventHandler DownloadBegin;
        public abstract event DWebBrowserEvents2_DownloadCompleteEventHandler DownloadComplete;
        public abstract event DWebBrowserEvents2_WindowClosingEventHandler WindowClosing;
        // DWebBrowserEvents.Quit, named on the class after its event interface since Quit() is a method.
        public abstract event DWebBrowserEvents_QuitEventHandler DWebBrowserEvents_Event_Quit;
    }
}
