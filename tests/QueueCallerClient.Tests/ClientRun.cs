/*
 * Runs Form1 as the program does, from a new current folder whose callerClient.ini points at the
 * queue server stand-in on a free 127.0.0.1 port. What the server receives and what the client
 * speaks are both read from standard output.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QueueCallerClient;
using WebSocketSharp.Server;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QueueCallerClient.Tests
{
    public sealed class ClientRun : IDisposable
    {
        public const string Mac = "00-00-00-00-00-01";
        public const string Heartbeat = "{\"type\":\"heartBeat\",\"windowArea\":\"7\",\"clientType\":\"PingjiaPad\"}";

        private readonly StringWriter output = new StringWriter();
        private readonly int port;
        public WebSocketServer Server;
        public Form1 Form;

        public ClientRun()
        {
            Console.SetOut(output);
            Form1.infoList = new ConcurrentQueue<string>();
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText("callerClient.ini", "[其他]\nwsServer=ws://127.0.0.1:1/\n\n[大厅系统]\n; area\nwindowArea = 7\n"
                + "wsServer=ws://127.0.0.1:" + port + "/\nmacAddress=" + Mac + "\n");
            StartServer();
            Form = new Form1();
        }

        public void StartServer()
        {
            Server = new WebSocketServer("ws://127.0.0.1:" + port);
            Server.ReuseAddress = true;
            Server.AddWebSocketService<QueueServer.Voice>("/voice");
            Server.Start();
        }

        public void Send(string message)
        {
            Server.WebSocketServices["/voice"].Sessions.Broadcast(message);
        }

        public string Seen()
        {
            lock (Console.Out) return output.ToString();
        }

        /// <summary>
        /// Waits up to seconds for text to appear in the output past position from.
        /// </summary>
        public bool WaitFor(string text, int seconds, int from = 0)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (Seen().IndexOf(text, from, StringComparison.Ordinal) < 0)
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            Form.heartTimer.Dispose();
            Server.Stop();
            Form.Dispose();
        }
    }
}
