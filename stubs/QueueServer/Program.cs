/*
 * Stand-in for the queue server, which cannot be had here. `mono QueueServer.exe [url]` listens
 * on url (by default ws://127.0.0.1:8080, the shipped ini's address) and serves the path /voice:
 * it prints each message a client sends as one line, answers each heartBeat with
 * {"type":"heartBeat"}, and sends each line read from standard input to every connected client.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace QueueServer
{
    public class Voice : WebSocketBehavior
    {
        protected override void OnMessage(MessageEventArgs e)
        {
            JObject msg = null;
            try
            {
                msg = JObject.Parse(e.Data);
            }
            catch (JsonException)
            {
            }
            Console.WriteLine(msg == null ? e.Data : msg.ToString(Formatting.None));
            if (msg != null && (string)msg["type"] == "heartBeat")
                Send("{\"type\":\"heartBeat\"}");
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "ws://127.0.0.1:8080";
            WebSocketServer server = new WebSocketServer(url);
            server.AddWebSocketService<Voice>("/voice");
            server.Start();
            Console.WriteLine("listening on " + url + "/voice");
            string line;
            while ((line = Console.ReadLine()) != null)
                server.WebSocketServices["/voice"].Sessions.Broadcast(line);
            server.Stop();
        }
    }
}
