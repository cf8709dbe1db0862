// Stand-in for the robot's message bus (ESB) server: a relay on loopback with a WebSocket endpoint
// (for SocketClient) and a TCP endpoint (for ESBSocket). Each text or block that one client sends goes
// to every other connected client. Started in-process by tests and the example, or alone: stubs.exe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Stubs
{
    public class Bus : IDisposable
    {
        public const int WebSocketPort = 9910, TcpPort = 9911;
        private readonly WebSocketServer webSocket = new WebSocketServer(IPAddress.Loopback, WebSocketPort);
        private readonly TcpListener tcp = new TcpListener(IPAddress.Loopback, TcpPort);
        private readonly List<TcpClient> tcpClients = new List<TcpClient>();

        public Bus()
        {
            webSocket.AddWebSocketService<Peer>("/", peer => peer.Bus = this);
            webSocket.Start();
            tcp.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = tcp.AcceptTcpClient();
                    lock (tcpClients) tcpClients.Add(client);
                    new Thread(() => Read(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }

        private void Read(TcpClient client)
        {
            var block = new byte[65536];
            try
            {
                int n;
                while ((n = client.GetStream().Read(block, 0, block.Length)) > 0)
                    Relay(Encoding.UTF8.GetString(block, 0, n), client, null);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            lock (tcpClients) tcpClients.Remove(client);
        }

        private void Relay(string text, TcpClient fromTcp, string fromWebSocket)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            lock (tcpClients)
                foreach (var client in tcpClients)
                    if (client != fromTcp)
                        try { client.GetStream().Write(bytes, 0, bytes.Length); }
                        catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            var sessions = webSocket.WebSocketServices["/"].Sessions;
            foreach (var id in sessions.ActiveIDs)
                if (id != fromWebSocket)
                    sessions.SendTo(text, id);
        }

        public void Dispose()
        {
            webSocket.Stop();
            tcp.Stop();
            lock (tcpClients) tcpClients.ForEach(c => c.Close());
        }

        private class Peer : WebSocketBehavior
        {
            public Bus Bus;
            protected override void OnMessage(MessageEventArgs e) => Bus.Relay(e.Data, null, ID);
        }

        public static void Main()
        {
            using (new Bus())
            {
                Console.WriteLine($"Bus on ws://127.0.0.1:{WebSocketPort}/ and tcp 127.0.0.1:{TcpPort}; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
