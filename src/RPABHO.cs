/*
 * Runs inside Internet Explorer as a browser helper object exposed to COM. When IE hands it a
 * site, it hooks navigation, document-complete and quit events and starts the shared WebSocket
 * client, whose messages overwrite the value that GetMessage returns. An element picker adds
 * mousemove handlers to the main document and to each reachable iframe. It outlines the element
 * under the pointer and records its XPath and its screen rectangle, corrected by the toolbar
 * offsets and scroll. Other members resolve XPaths back to elements, capture screen rectangles as
 * base64 PNG, send data to other windows by WM_COPYDATA and register the class under the IE
 * helper-object key.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using mshtml;
using SHDocVw;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace ZalriVel
{
    [ComVisible(true)]
    [Guid("8C8EE9E0-D01C-4A37-8797-3809C6BB4A70")]
    [ProgId("toIE")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IExtension))]
    public partial class RPABHO : IObjectWithSite, IExtension
    {
        #region IObjectWithSite

        /// <summary>
        /// Set by Setsite while IE is attached and set to null on detach; getIEStatus checks it for
        /// null.
        /// </summary>
        private SHDocVw.WebBrowser webBrowser;
        /// <summary>
        /// Assigned only on the top-level DocumentComplete. StartPicker, StopPicker and
        /// getElementByXpath use it, so a page must finish loading before they are called.
        /// </summary>
        private HTMLDocument mainDocument;
        /// <summary>
        /// The element last found under the pointer, which carries the red outline.
        /// </summary>
        private IHTMLElement activeElement;
        private string activeUrl;
        private string xpath;
        /// <summary>
        /// Holds only the newest message from the socket, so messages that arrive before GetMessage
        /// reads them are lost.
        /// </summary>
        private string message;
        /// <summary>
        /// This and the two fields below are set by the host through properties or setters, and
        /// GetPos adds them to page coordinates.
        /// </summary>
        private int toolBarHeight;
        private int toolBarWidth;
        private int scrollHeight;
        /// <summary>
        /// This and the three fields below hold the active element's rectangle in screen terms, as
        /// GetPos computes it.
        /// </summary>
        private float x;
        private float y;
        private float width;
        private float height;
        private string identity;

        public RPABHO()
        {
            // A new GUID per instance gives each browser window its own identity on the bus.
            Identity = CreatIEIDENTITY();
        }

        /// <summary>
        /// Unlike ImportFromDLL's signature, this one takes an int handle and the nested
        /// COPYDATASTRUCT, whose lpData is a raw pointer.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(int hWnd, int msg, int wParam, ref COPYDATASTRUCT lParam);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Returns the HRESULT of QueryInterface on the site for the asked interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Getsite(ref Guid guid, out IntPtr ppvsite)
        {
            // GetIUnknownForObject adds a reference, which is released after QueryInterface.
            // ppvsite carries its own reference, which the caller must release.
            IntPtr site = Marshal.GetIUnknownForObject(webBrowser);
            int hr = Marshal.QueryInterface(site, ref guid, out ppvsite);
            Marshal.Release(site);
            return hr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Setsite([MarshalAs(UnmanagedType.IUnknown)] object site)
        {
            // IE passes null when it detaches the helper.
            if (site == null)
            {
                // Runs while webBrowser is still set, because WindowClosing unsubscribes through
                // it.
                WindowClosing();
                webBrowser = null;
                return 0;
            }
            webBrowser = (SHDocVw.WebBrowser)site;
            RegisterEventHandlers();
            // IDENTITY must be set before register, which sends it. If Start fails to open within
            // its wait, register sends nothing and the receive loop exits at once.
            SocketClient client = SocketClient.Instance();
            client.IDENTITY = Identity;
            client.RaiseMessage += SocketClient_RaiseMessage;
            client.Start();
            client.register();
            client.IEStartReceiveMessage();
            return 0;
        }

        private void SocketClient_RaiseMessage(string msg)
        {
            // Called on SocketClient's background thread, not IE's UI thread.
            message = msg;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterEventHandlers()
        {
            webBrowser.BeforeNavigate2 += BeforeNavigate2;
            webBrowser.DocumentComplete += OnDocumentComplete;
            webBrowser.OnQuit += WindowClosing;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeforeNavigate2(object pDisp, ref object url)
        {
            // The URL arrives as a COM variant passed by reference.
            BeforeNavigate2(url.ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeforeNavigate2(string url)
        {
            // Leaving a page ends any active picking, so the handlers come off the old document
            // before it is replaced.
            if (mainDocument != null)
                StopPicker();
            activeUrl = url;
            WriteLog("BeforeNavigate2", url);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDocumentComplete(object pDisp, ref object url)
        {
            // DocumentComplete also fires for each frame with that frame's browser, so only the
            // top-level event stores the document.
            if (pDisp != webBrowser)
                return;
            mainDocument = (HTMLDocument)webBrowser.Document;
            activeUrl = url.ToString();
            WriteLog("DocumentComplete", activeUrl);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddMouseMoveListener(HTMLDocument document)
        {
            document.onmousemove += Document_onmousemove;
            // Frames whose document cannot be reached are skipped, and nested frames are handled
            // through FramesRecursion.
            foreach (IHTMLIFrameElement frame in document.getElementsByTagName("iframe"))
                FramesRecursion(frame);
        }

        private void Document_onmousemove(IHTMLEventObj e)
        {
            // Uses the document of the element that raised the event, so a frame's handler works
            // in that frame's coordinates.
            HandleMouseMove((HTMLDocument)e.srcElement.document, out _, out _);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveActiveElementStyle()
        {
            // Null-conditional because no element is active before the first move.
            activeElement?.style.removeAttribute(MARKSTYLE);
        }

        /// <summary>
        /// The outputs are the mouse's client point in the document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleMouseMove(HTMLDocument document, out int clientX, out int clientY)
        {
            clientX = document.parentWindow.@event.clientX;
            clientY = document.parentWindow.@event.clientY;
            IHTMLElement element = document.elementFromPoint(clientX, clientY);
            // Returning early on the same element means the outline, XPath and rectangle are
            // recomputed only when the element changes.
            if (element == activeElement)
                return;
            RemoveActiveElementStyle();
            activeElement = element;
            SetElementStyle(document, MARKSTYLE, "2px solid red");
            xpath = JoinXpath(element);
            float left = 0, top = 0;
            // Sums offsets up the offsetParent chain within the element's own document; for
            // example, offsetLeft 10 inside a parent at 100 gives left 110.
            for (IHTMLElement e = element; e != null; e = e.offsetParent)
            {
                left += e.offsetLeft;
                top += e.offsetTop;
            }
            GetPos(left, top, element.offsetWidth, element.offsetHeight);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowClosing()
        {
            // Every handler attached in Setsite and RegisterEventHandlers is removed here, and the
            // shared client stops its loop and closes.
            webBrowser.BeforeNavigate2 -= BeforeNavigate2;
            webBrowser.DocumentComplete -= OnDocumentComplete;
            webBrowser.OnQuit -= WindowClosing;
            SocketClient.Instance().RaiseMessage -= SocketClient_RaiseMessage;
            SocketClient.Instance().Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetBase64StringFromHTMLImageElement(string o)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetElementStyle(HTMLDocument document, string name, string value)
        {
            // The style goes on activeElement, so that field must be set first, as HandleMouseMove
            // does.
            activeElement.style.setAttribute(name, value);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private object InvokeMember(string o)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveMouseMoveListener(HTMLDocument document)
        {
            // Reverses AddMouseMoveListener, walking the frames through FrameDocument itself.
            document.onmousemove -= Document_onmousemove;
            foreach (IHTMLIFrameElement frame in document.getElementsByTagName("iframe"))
            {
                HTMLDocument frameDocument = FrameDocument(frame);
                if (frameDocument != null)
                    RemoveMouseMoveListener(frameDocument);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveAllStyle()
        {
            // Clears the outline from every element in the main document and its frames, not only
            // from activeElement.
            RemoveStyle(mainDocument);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetPos(float left, float top, float width, float height)
        {
            // For example, left 110, top 300, toolbar width 8, toolbar height 120 and scroll 200
            // give x 118 and y 220.
            x = left + toolBarWidth;
            y = top + toolBarHeight - scrollHeight;
            this.width = width;
            this.height = height;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveStyle(HTMLDocument document)
        {
            // document.all covers every element, so the cost grows with page size.
            foreach (IHTMLElement element in document.all)
                element.style.removeAttribute(MARKSTYLE);
            foreach (IHTMLIFrameElement frame in document.getElementsByTagName("iframe"))
            {
                HTMLDocument frameDocument = FrameDocument(frame);
                if (frameDocument != null)
                    RemoveStyle(frameDocument);
            }
        }


        /// <summary>
        /// Returns false for a null frame or one whose document cannot be reached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FramesRecursion(IHTMLIFrameElement frame)
        {
            // Together with AddMouseMoveListener this recurses through nested frames.
            HTMLDocument frameDocument = FrameDocument(frame);
            if (frameDocument == null)
                return false;
            AddMouseMoveListener(frameDocument);
            return true;
        }

        private static HTMLDocument FrameDocument(IHTMLIFrameElement frame)
        {
            try
            {
                // Late binding reaches contentWindow.document, and any failure, such as denied
                // access to a frame's document, yields null.
                return (HTMLDocument)((dynamic)frame).contentWindow.document;
            }
            catch (Exception)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private MemoryStream GetMemoryStream(int x, int y, int width, int height)
        {
            // A zero or negative width or height makes the Bitmap constructor throw. The bitmap is
            // disposed on return, but the PNG bytes already sit in the stream.
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.CopyFromScreen(x, y, 0, 0, new Size(width, height));
                MemoryStream stream = new MemoryStream();
                bitmap.Save(stream, ImageFormat.Png);
                return stream;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ImageToBase64(MemoryStream stream)
        {
            // Disposes the stream it is given. ToArray copies the whole buffer even though Save
            // left the position at the end.
            using (stream)
                return Convert.ToBase64String(stream.ToArray());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bitmap Base64ToImage(string base64)
        {
            return null;
        }

        #endregion

        #region Com Registration

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ComRegisterFunction]
        public static void RegisterBHO(Type type)
        {
            // The subkey is the class GUID in braces, and writing under HKEY_LOCAL_MACHINE
            // normally needs administrator rights. NoExplorer set to 1 keeps Windows Explorer from
            // loading the helper.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(BHOKEYNAME + "\\" + type.GUID.ToString("B")))
                key.SetValue("NoExplorer", 1);
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ComUnregisterFunction]
        public static void UnregisterBHO(Type type)
        {
            // false means a missing key does not throw, so unregistering twice is harmless.
            Registry.LocalMachine.DeleteSubKey(BHOKEYNAME + "\\" + type.GUID.ToString("B"), false);
        }

        #endregion

        #region Com Interface

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetMessage()
        {
            // null until the first message arrives.
            return message;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendMessage(string msg)
        {
            // Gives the caller no result; SocketClient drops the message when the socket is not
            // open.
            SocketClient.Instance().SendMessage(msg);
        }
        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool getIEStatus()
        {
            // True only while attached, not busy and fully loaded.
            return webBrowser != null && !webBrowser.Busy && webBrowser.ReadyState == tagREADYSTATE.READYSTATE_COMPLETE;
        }

        /// <summary>
        /// Reads and writes the toolBarHeight field; each property below does the same with its own.
        /// </summary>
        public int ToolBarHeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return toolBarHeight; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { toolBarHeight = value; }
        }

        public int ToolBarWidth
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return toolBarWidth; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { toolBarWidth = value; }
        }

        public int ScrollHeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return scrollHeight; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { scrollHeight = value; }
        }

        public IHTMLElement ActiveElement
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return activeElement; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { activeElement = value; }
        }

        public float X
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return x; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { x = value; }
        }

        public float Y
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return y; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { y = value; }
        }

        public float Width
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return width; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { width = value; }
        }

        public float Height
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return height; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { height = value; }
        }

        public string XPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return xpath; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { xpath = value; }
        }

        /// <summary>
        /// Fixed in the constructor and handed to SocketClient in Setsite.
        /// </summary>
        public string Identity { get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetToolBarHeight(int height)
        {
            toolBarHeight = height;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetToolBarWidth(int width)
        {
            toolBarWidth = width;
        }

        /// <summary>
        /// Returns that rectangle of the screen as a PNG image in base64.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetImage(int fromX, int fromY, int toX, int toY)
        {
            // The corners are start and end points; for example, (10, 20, 110, 70) captures 100×50
            // pixels from screen point 10,20.
            return ImageToBase64(GetMemoryStream(fromX, fromY, toX - fromX, toY - fromY));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartPicker()
        {
            // Throws if no top-level document has completed yet.
            AddMouseMoveListener(mainDocument);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IHTMLElement StopPicker()
        {
            RemoveMouseMoveListener(mainDocument);
            RemoveAllStyle();
            // activeElement is not cleared, so the caller gets the last element hovered.
            return activeElement;
        }

        /// <summary>
        /// Returns null where a step finds nothing, so callers must handle a null element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IHTMLElement getElementByXpath(string xpath)
        {
            // For example, "/html[1]/body[1]/div[2]" checks that the root is html, then takes the
            // first body child, then the second div child. Steps follow direct children only, tag
            // names match case-insensitively and a step without brackets counts as [1].
            IHTMLElement element = null;
            foreach (string step in xpath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // "div[2]" splits into "div", "2" and "", so parts[1] holds the index, and a
                // non-numeric index makes int.Parse throw.
                string[] parts = step.Split('[', ']');
                int n = parts.Length > 1 ? int.Parse(parts[1]) : 1;
                if (element == null)
                {
                    // The first step must name the root element with index 1, or the lookup fails.
                    element = mainDocument.documentElement;
                    if (n != 1 || !string.Equals(element.tagName, parts[0], StringComparison.OrdinalIgnoreCase))
                        return null;
                    continue;
                }
                IHTMLElementCollection children = (IHTMLElementCollection)element.children;
                int index = getChildIndexByName(children, n, parts[0]);
                if (index < 0)
                    return null;
                element = (IHTMLElement)children.item(index);
            }
            return element;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int getChildIndexByName(IHTMLElementCollection children, int n, string name)
        {
            // n is decremented only on a matching tag, so n = 2 returns the index of the second
            // match, and n below 1 never matches.
            for (int i = 0; i < children.length; i++)
                if (string.Equals(((IHTMLElement)children.item(i)).tagName, name, StringComparison.OrdinalIgnoreCase) && --n == 0)
                    return i;
            return -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void joinXpath(IHTMLElement element, ref string path)
        {
            if (element == null)
                return;
            // Counts earlier siblings with the same tagName to get a 1-based position, so the
            // second DIV under BODY becomes div[2].
            int n = 1;
            if (element.parentElement != null)
                foreach (IHTMLElement sibling in (IHTMLElementCollection)element.parentElement.children)
                {
                    if (sibling == element)
                        break;
                    if (sibling.tagName == element.tagName)
                        n++;
                }
            // Prepending and then recursing to the parent builds the path root-first, in
            // lowercase, in the form getElementByXpath reads; inside a frame the path stops at the
            // frame document's root.
            path = "/" + element.tagName.ToLower() + "[" + n + "]" + path;
            joinXpath(element.parentElement, ref path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string JoinXpath(IHTMLElement element)
        {
            string path = "";
            joinXpath(element, ref path);
            return path;
        }

        /// <summary>
        /// These are raised only after CopyData has found the target window.
        /// </summary>
        public event SendStringEvent OnSendString;
        public event SendBytesEvent OnSendBytes;

        /// <summary>
        /// Returns false when no window has that title; the result does not signal that the
        /// window read the data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SendString(string destWindow, uint flag, string str)
        {
            // The UTF-8 bytes are sent with no terminator, so the receiver must use cbData.
            if (!CopyData(destWindow, flag, Encoding.UTF8.GetBytes(str)))
                return false;
            OnSendString?.Invoke(this, flag, str);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SendBytes(string destWindow, uint flag, byte[] data)
        {
            if (!CopyData(destWindow, flag, data))
                return false;
            OnSendBytes?.Invoke(this, flag, data);
            return true;
        }

        private static bool CopyData(string destWindow, uint flag, byte[] data)
        {
            // Matches by window title only, since the class name is null.
            int hWnd = FindWindow(null, destWindow);
            if (hWnd == 0)
                return false;
            // dwData carries flag, and the bytes are copied into unmanaged memory that the
            // receiving window reads.
            COPYDATASTRUCT cds = new COPYDATASTRUCT { dwData = (IntPtr)flag, cbData = data.Length, lpData = Marshal.AllocHGlobal(data.Length) };
            try
            {
                Marshal.Copy(data, 0, cds.lpData, data.Length);
                // SendMessage waits until the receiver has handled WM_COPYDATA, so freeing the
                // buffer afterwards is correct; its return value is ignored.
                SendMessage(hWnd, ImportFromDLL.WM_COPYDATA, 0, ref cds);
            }
            finally
            {
                Marshal.FreeHGlobal(cds.lpData);
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteLog(string title, string msg)
        {
            // DebugPrintOpen is true, so each call writes to the log file.
            if (DebugPrintOpen)
                RPALog.WriteLog(title, msg);
        }
        

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CreatIEIDENTITY()
        {
            // The GUID is in its default hyphenated form after the "IE" prefix.
            return "IE" + Guid.NewGuid();
        }

        #endregion

        #region ComStruct

        // Comstruct
        public struct COPYDATASTRUCT
        {
            /// <summary>
            /// IntPtr fields match the pointer-sized Win32 layout in both 32- and 64-bit processes.
            /// </summary>
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        // BHOKEYNAME
        public static string BHOKEYNAME = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects";
        private static bool DebugPrintOpen = true;
        /// <summary>
        /// The CSS outline does not change layout, so the offsets that HandleMouseMove reads are
        /// unaffected by the marking.
        /// </summary>
        private const string MARKSTYLE = "outline";
        #endregion
    }
}
