using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using esb.net.lib.server.helper;
using SuperSocket.ClientEngine;
using WebSocket4Net;

namespace ZalriVel
{
    public class SocketClient : IDisposable
    {
        // 单例
        private static SocketClient _instance = null;

        /// <summary>
        /// Queue&lt;string&gt; is not thread-safe; any access from more than one thread needs
        /// outside locking.
        /// </summary>
        private System.Collections.Generic.Queue<string> _MessageQueue =
            new System.Collections.Generic.Queue<string>();

        /// <summary>
        /// 发生服务器返回收到消息
        /// </summary>
        public event ReceiveServerMessage RaiseMessage;

        /// <summary>
        /// Created and wired to the four handlers below; WebSocket4Net may raise those events on
        /// threads other than the caller's.
        /// </summary>
        private WebSocket4Net.WebSocket _Socket;

        private Thread _SendMessageThread;
        /// <summary>
        /// Starts false.
        /// </summary>
        private bool _IsStart = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SocketClient()
        {
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SocketClient Instance()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void register()
        {
        }

        /// <summary>
        /// Returns true on every call, so the result does not signal that a connection opened.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Start()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _Socket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _Socket_Opened(object sender, EventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _Socket_Error(object sender, ErrorEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _Socket_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 启动接收消息线程
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void IEStartReceiveMessage()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendMessageHandler()
        {
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int SendMessage(string Message)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReceiveMessage()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }

        /// <summary>
        /// Public mutable field; any caller can overwrite it.
        /// </summary>
        public string IDENTITY;

        /// <summary>
        /// Server Socket Path
        /// </summary>
        public string ServerPath { get; set; }
    }
}
