/*
 * Keeps one WebSocket connection to a local server and turns incoming text into RaiseMessage
 * events. Start opens the socket and polls until it opens, closes or five seconds pass. The
 * library's receive callback queues messages under a lock, and a background thread from
 * IEStartReceiveMessage drains that queue while _IsStart is true. Callers use the order Start,
 * register, IEStartReceiveMessage, and Dispose stops the loop and closes the socket.
 */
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
        /// Locked on itself because the library's callback thread writes it and the dispatch thread
        /// reads it.
        /// </summary>
        private System.Collections.Generic.Queue<string> _MessageQueue =
            new System.Collections.Generic.Queue<string>();

        /// <summary>
        /// 发生服务器返回收到消息
        /// </summary>
        public event ReceiveServerMessage RaiseMessage;

        private WebSocket4Net.WebSocket _Socket;

        private Thread _SendMessageThread;
        /// <summary>
        /// Written from socket callbacks and read by Start's polling loop and the dispatch loop.
        /// </summary>
        private bool _IsStart = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SocketClient()
        {
            // ServerPath can be changed before Start, which reads it.
            ServerPath = "ws://127.0.0.1:9910/";
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SocketClient Instance()
        {
            if (_instance == null)
                _instance = new SocketClient();
            return _instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void register()
        {
            // Sends the identity as a plain message; if the socket is not open it returns -1 and
            // nothing is sent.
            SendMessage(IDENTITY);
        }

        /// <summary>
        /// Waits up to five seconds for the connection; returns whether it opened.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Start()
        {
            _Socket = new WebSocket4Net.WebSocket(ServerPath);
            _Socket.Opened += _Socket_Opened;
            _Socket.Closed += _Socket_Closed;
            _Socket.Error += _Socket_Error;
            _Socket.MessageReceived += _Socket_MessageReceived;
            _Socket.Open();
            // At most 50 waits of 100 ms, about five seconds, and the loop ends early once opened
            // or once the state becomes Closed.
            for (int i = 0; i < 50 && !_IsStart && _Socket.State != WebSocketState.Closed; i++)
                Thread.Sleep(100);
            return _IsStart;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _Socket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Called on the library's thread, so the lock guards against ReceiveMessage running at
            // the same time.
            lock (_MessageQueue)
                _MessageQueue.Enqueue(e.Message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _Socket_Opened(object sender, EventArgs e)
        {
            _IsStart = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _Socket_Error(object sender, ErrorEventArgs e)
        {
            RPALog.WriteLog("SocketClient", e.Exception.Message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _Socket_Closed(object sender, EventArgs e)
        {
            // Close events from an earlier socket, replaced by a later Start, do not clear the
            // flag.
            if (sender == _Socket)
                _IsStart = false;
        }

        /// <summary>
        /// 启动接收消息线程
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void IEStartReceiveMessage()
        {
            // The loop exits at once if _IsStart is false, so Start must have succeeded first.
            _SendMessageThread = new Thread(SendMessageHandler) { IsBackground = true };
            _SendMessageThread.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendMessageHandler()
        {
            while (_IsStart)
            {
                string message = ReceiveMessage();
                // Sleeps 10 ms when idle, and the event runs on this thread.
                if (message == null)
                    Thread.Sleep(10);
                else
                    RaiseMessage?.Invoke(message);
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int SendMessage(string Message)
        {
            if (_Socket == null || _Socket.State != WebSocketState.Open)
                return -1;
            _Socket.Send(Message);
            // Returns the character count, not the number of bytes sent.
            return Message.Length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReceiveMessage()
        {
            lock (_MessageQueue)
                return _MessageQueue.Count > 0 ? _MessageQueue.Dequeue() : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Clearing the flag first lets the dispatch loop end even before the Closed event
            // arrives.
            _IsStart = false;
            _Socket?.Close();
        }

        public string IDENTITY;

        /// <summary>
        /// Server Socket Path
        /// </summary>
        public string ServerPath { get; set; }
    }
}
