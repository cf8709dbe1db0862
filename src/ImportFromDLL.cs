/*
 * Declares Win32 constants, the structures they need and P/Invoke signatures for window lookup,
 * messaging, accessibility and GDI calls. The RPABHO class reads WM_COPYDATA from here.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ZalriVel
{
    public class ImportFromDLL
    {
        /// <summary>
        /// The message number that Windows uses to pass a block of data to another window's
        /// procedure.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;

        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public int dwData;
            public int cbData;
            /// <summary>
            /// Marshals the string as a pointer to an ANSI copy, and cbData must give that length
            /// in bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)] public string lpData;
        }

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(
            IntPtr hWnd, // handle to destination window 
            int Msg, // message 
            IntPtr wParam, // first message parameter 
            ref COPYDATASTRUCT pcd // second message parameter
        );

        /// <summary>
        /// Pass null for either argument to leave it out of the match; IntPtr.Zero means no window
        /// matched.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

        [DllImport("User32.dll", EntryPoint = "GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Returns IntPtr.Zero when the process has no console.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetConsoleWindow")]
        public static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Searches the children of hwndParent, starting after hwndChildAfter, or from the first
        /// child when that is zero.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "FindWindowEx")]
        public static extern IntPtr FindWindowEx(
            IntPtr hwndParent, // handle to parent window
            IntPtr hwndChildAfter, // handle to child window 
            string lpszClass, // class name 
            string lpszWindow // window name
        );

        /// <summary>
        /// The same string always gives the same message number across the system; zero means
        /// failure, and the reason can be read through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern UInt32 RegisterWindowMessage(string lpString);

        /// <summary>
        /// PreserveSig false turns a failing HRESULT into an exception, and the returned interface
        /// comes back as a managed object.
        /// </summary>
        [DllImport("oleacc.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern object ObjectFromLresult(UIntPtr lResult,
            [MarshalAs(UnmanagedType.LPStruct)] Guid refiid, IntPtr wParam);

        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            /// <summary>
            /// SMTO_ABORTIFHUNG returns without waiting when the target thread seems hung.
            /// </summary>
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }

        [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SendMessageTimeout(
            IntPtr hWnd,
            uint Msg,
            UIntPtr wParam,
            IntPtr lParam,
            SendMessageTimeoutFlags fuFlags,
            uint uTimeout,
            out UIntPtr lpdwResult);

        /// <summary>
        /// dwRop selects the raster operation that combines source and destination pixels.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        public static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc,
            int nXSrc, int nYSrc, int dwRop);

        [DllImport("gdi32.dll", EntryPoint = "CreateDC")]
        public static extern IntPtr CreateDC(string lpszDriver,
            string lpszDevice,
            string lpszOutput,
            IntPtr lpInitData
        );
    }
}
