using System;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace ZalriVel
{
    public class ESBSocket
    {
        /// <summary>
        /// Static fields are shared by every ESBSocket object, so all instances use one connection
        /// and one queue.
        /// </summary>
        static TcpClient _tcpClient = null;

        // 单例
        static ESBSocket _instance = null;

        /// <summary>
        /// 65536 = 64 × 1024, the receive size, held as a decimal.
        /// </summary>
        private const Decimal _SOCKET_REC = 65536M;

        /// <summary>
        /// System.Collections.Queue is not synchronized on its own; _msgLock is kept beside it for
        /// that.
        /// </summary>
        static Queue _msgQueue = new Queue();

        // message queue lock
        static object _msgLock = new object();

        /// <summary>
        /// Public even though instance() exists, so extra objects can be created; they still share
        /// the static state.
        /// </summary>
        public ESBSocket()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void register()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void unregister()
        {
        }

        /// <summary>
        /// Returns null for every input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string makeMessage(decimal channel, string from_, string to_, string data, int length)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetTime()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ESBSocket instance()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int sendMessage(string message)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void beginReceiveMessage()
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string receiveMessage()
        {
            return null;
        }
    }
}
