/*
 * Lists what the robot calls through IDispatch on the helper object: text and byte messages,
 * browser status, the element picker with its XPath and box, toolbar and scroll offsets,
 * screenshots and logging.
 */
using System.Runtime.InteropServices;
using mshtml;

namespace ZalriVel
{
    /// <summary>
    /// The COM interface the robot calls on the helper object.
    /// </summary>
    [ComVisible(true)]
    [Guid("36158457-E4CE-4679-A9BB-9F229FAB9C0D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IExtension
    {
        string GetMessage();
        void SendMessage(string msg);
        bool getIEStatus();
        int ToolBarHeight { get; set; }
        int ToolBarWidth { get; set; }
        int ScrollHeight { get; set; }
        IHTMLElement ActiveElement { get; set; }
        float X { get; set; }
        float Y { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        string XPath { get; set; }
        string Identity { get; }
        void SetToolBarHeight(int height);
        void SetToolBarWidth(int width);
        /// <summary>
        /// Takes two corners, not a size: (10, 20, 110, 70) gives a 100 by 50 PNG, returned as
        /// base64.
        /// </summary>
        string GetImage(int fromX, int fromY, int toX, int toY);
        void StartPicker();
        IHTMLElement StopPicker();
        IHTMLElement getElementByXpath(string xpath);
        bool SendString(string destWindow, uint flag, string str);
        bool SendBytes(string destWindow, uint flag, byte[] data);
        void WriteLog(string title, string msg);
    }
}
