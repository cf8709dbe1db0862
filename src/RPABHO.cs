using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;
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

        private SHDocVw.WebBrowser webBrowser;
        private HTMLDocument mainDocument;
        private IHTMLElement activeElement;
        private string activeUrl;
        private string xpath;
        private string message;
        private int toolBarHeight;
        private int toolBarWidth;
        private int scrollHeight;
        private float x;
        private float y;
        private float width;
        private float height;
        private string identity;

        /// <summary>
        /// This overload takes handles as int and passes this class's COPYDATASTRUCT, whose dwData
        /// and lpData are pointer-sized, unlike the one in ImportFromDLL.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(int hWnd, int msg, int wParam, ref COPYDATASTRUCT lParam);

        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        private static extern int FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Returns 0, read by COM as S_OK, with a null site pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Getsite(ref Guid guid, out IntPtr ppvsite)
        {
            ppvsite = IntPtr.Zero;
            return 0;
        }

        /// <summary>
        /// Returns 0 for every site, including the null site IE passes when it releases the add-on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Setsite([MarshalAs(UnmanagedType.IUnknown)] object site)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RegisterEventHandlers()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeforeNavigate2(object o, ref object p)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeforeNavigate2(string o)
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDocumentComplete(object o, ref object p)
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddMouseMoveListener(HTMLDocument o)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveActiveElementStyle()
        {
        }

        /// <summary>
        /// Both outputs are zero on every call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleMouseMove(HTMLDocument o, out int p, out int s)
        {
            p = 0;
            s = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowClosing()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetBase64StringFromHTMLImageElement(string o)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetElementStyle(HTMLDocument o, string p, string s)
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private object InvokeMember(string o)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveMouseMoveListener(HTMLDocument o)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveAllStyle()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetPos(float o, float p, float s, float v)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveStyle(HTMLDocument o)
        {
        }


        /// <summary>
        /// Returns true for every frame, including null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FramesRecursion(IHTMLIFrameElement frameDoc)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private MemoryStream GetMemoryStream(int o, int p, int s, int v)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ImageToBase64(MemoryStream o)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Bitmap Base64ToImage(string o)
        {
            return null;
        }

        #endregion

        #region Com Registration

        /// <summary>
        /// Run by regasm when the assembly is registered; UnregisterBHO is its counterpart on
        /// unregistration.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ComRegisterFunction]
        public static void RegisterBHO(Type type)
        {
        }

        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ComUnregisterFunction]
        public static void UnregisterBHO(Type type)
        {
        }

        #endregion

        #region Com Interface

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetMessage()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendMessage(string msg)
        {
        }
        

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool getIEStatus()
        {
            return true;
        }

        /// <summary>
        /// The getter returns 0 and the setter discards its value, so the toolBarHeight field is
        /// never read or written through this property; the same holds for the properties below.
        /// </summary>
        public int ToolBarHeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return 0; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { }
        }

        public int ToolBarWidth
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return 0; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { }
        }

        public int ScrollHeight
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return 0; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { }
        }

        public IHTMLElement ActiveElement
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { }
        }

        public float X
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return 0; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { }
        }

        public float Y
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return 0; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { }
        }

        public float Width
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return 0; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { }
        }

        public float Height
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return 0; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { }
        }

        public string XPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { }
        }

        /// <summary>
        /// Get-only, so it can be assigned only in a constructor or initializer.
        /// </summary>
        public string Identity { get; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetToolBarHeight(int height)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetToolBarWidth(int width)
        {
        }

        /// <summary>
        /// Returns null for every rectangle, whatever the coordinates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetImage(int fromX, int fromY, int toX, int toY)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartPicker()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IHTMLElement StopPicker()
        {
            return null;
        }

        /// <summary>
        /// Returns null for every path, so callers must handle a null element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IHTMLElement getElementByXpath(string xpath)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int getChildIndexByName(IHTMLElementCollection doc, int p, string name)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void joinXpath(IHTMLElement o, ref string p)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string JoinXpath(IHTMLElement element)
        {
            return null;
        }

        /// <summary>
        /// Raised for outgoing strings and byte arrays; with no subscribers these are null.
        /// </summary>
        public event SendStringEvent OnSendString;
        public event SendBytesEvent OnSendBytes;

        /// <summary>
        /// Returns true for every destination window and flag, so the result does not signal
        /// delivery.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SendString(string destWindow, uint flag, string str)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SendBytes(string destWindow, uint flag, byte[] data)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteLog(string title, string msg)
        {
        }
        

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CreatIEIDENTITY()
        {
            return null;
        }

        #endregion

        #region ComStruct

        // Comstruct
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        // BHOKEYNAME
        public static string BHOKEYNAME;
        private static bool DebugPrintOpen;
        #endregion
    }
}
