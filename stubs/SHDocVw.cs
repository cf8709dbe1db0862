// Stand-in for Internet Explorer itself, the SHDocVw interop: a browser that loads a page file into
// the mshtml stand-in and raises the events that IE raises. Only the members that the project calls.
using System.Runtime.InteropServices;
using System.Xml.Linq;
using mshtml;

namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL);
    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);
    public delegate void DWebBrowserEvents2_OnQuitEventHandler();

    /// <summary>
    /// IE's enum also has READYSTATE_LOADED and READYSTATE_INTERACTIVE, which this stub lacks.
    /// </summary>
    public enum tagREADYSTATE
    {
        READYSTATE_UNINITIALIZED = 0,
        READYSTATE_LOADING = 1,
        READYSTATE_COMPLETE = 4
    }

    [ComVisible(true)]
    public interface WebBrowser
    {
        object Document { get; }
        bool Busy { get; }
        tagREADYSTATE ReadyState { get; }
        event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
        event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        event DWebBrowserEvents2_OnQuitEventHandler OnQuit;
        void Navigate(string URL);
        void Quit();
    }

    [ComVisible(true)]
    public class WebBrowserClass : WebBrowser
    {
        public object Document { get; private set; }
        public bool Busy { get; private set; }
        public tagREADYSTATE ReadyState { get; private set; }
        public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public event DWebBrowserEvents2_OnQuitEventHandler OnQuit;

        /// <summary>
        /// Loads the file synchronously, raising DocumentComplete before returning, unlike IE,
        /// whose Navigate returns at once and loads in the background.
        /// </summary>
        public void Navigate(string URL)
        {
            object url = URL;
            BeforeNavigate2?.Invoke(this, ref url);
            Busy = true;
            ReadyState = tagREADYSTATE.READYSTATE_LOADING;
            Document = HTMLDocument.Load(XElement.Load(URL));
            Busy = false;
            ReadyState = tagREADYSTATE.READYSTATE_COMPLETE;
            DocumentComplete?.Invoke(this, ref url);
        }

        public void Quit() => OnQuit?.Invoke();
    }
}
