/*
 * Connects to a local TCP server on the loopback port and exchanges UTF-8 text with it. The
 * client, queue and lock are static, so every instance, including the one from instance(), shares
 * one connection. register must run before sendMessage or beginReceiveMessage, which use the
 * client it creates. Received data goes from a background reader thread into a locked queue, and
 * receiveMessage polls that queue without blocking.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace ZalriVel
{
    public class ESBSocket
    {
        /// <summary>
        /// Stays null until register runs; unregister closes it but does not clear it.
        /// </summary>
        static TcpClient _tcpClient = null;

        // 单例
        static ESBSocket _instance = null;

        /// <summary>
        /// The receive buffer size in bytes, cast to int in the reader thread, so each read takes
        /// at most 65536 bytes.
        /// </summary>
        private const Decimal _SOCKET_REC = 65536M;

        // the bus's TCP port on this machine
        private const int _SOCKET_PORT = 9911;

        /// <summary>
        /// Holds one string per successful Read; the reader does not restore the message boundaries
        /// that makeMessage builds.
        /// </summary>
        static Queue _msgQueue = new Queue();

        // message queue lock
        static object _msgLock = new object();

        public ESBSocket()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void register()
        {
            _tcpClient = new TcpClient();
            // Connect blocks until it succeeds or throws, so a missing server makes register
            // throw.
            _tcpClient.Connect(IPAddress.Loopback, _SOCKET_PORT);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void unregister()
        {
            // Closing the client makes a pending Read in the reader thread throw, which ends that
            // thread quietly.
            _tcpClient.Close();
        }

        /// <summary>
        /// One line: channel|from|to|time|length|data, data last.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string makeMessage(decimal channel, string from_, string to_, string data, int length)
        {
            // For example, makeMessage(3, "a", "b", "hi", 2) gives "3|a|b|", then the time, then
            // "|2|hi". The length is passed in and never checked against data.
            return $"{channel}|{from_}|{to_}|{GetTime()}|{length}|{data}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ESBSocket instance()
        {
            if (_instance == null)
                _instance = new ESBSocket();
            return _instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int sendMessage(string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            // Writes the bytes as they are, with no terminator or length prefix added.
            _tcpClient.GetStream().Write(bytes, 0, bytes.Length);
            return bytes.Length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void beginReceiveMessage()
        {
            NetworkStream stream = _tcpClient.GetStream();
            // A background thread does not keep the process alive. The loop ends when Read returns
            // 0 because the peer closed, and the catch ends it when the stream fails or is
            // disposed.
            new Thread(() =>
            {
                byte[] block = new byte[(int)_SOCKET_REC];
                try
                {
                    int n;
                    while ((n = stream.Read(block, 0, block.Length)) > 0)
                        lock (_msgLock)
                            _msgQueue.Enqueue(Encoding.UTF8.GetString(block, 0, n));
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            }) { IsBackground = true }.Start();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string receiveMessage()
        {
            // Returns null at once when the queue is empty, so callers must poll.
            lock (_msgLock)
                return _msgQueue.Count > 0 ? (string)_msgQueue.Dequeue() : null;
        }
    }
}
