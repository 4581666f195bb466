// Stand-in for the game's activation and logging web service (http://activation.example/logging/game/), which
// can't be had: the licence check always refuses ("state=invalid_key"), every other request is kept and
// answered "state=ok". It serves as the HTTP proxy the game's requests go through (http_proxy), so the
// game's own addresses reach it unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LoggingService
{
    public sealed class LoggingService : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly List<string> _received = new List<string>();
        private volatile bool _stopped;

        public LoggingService(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Every request received (path and query), in order.</summary>
        public IReadOnlyList<string> Received
        {
            get
            {
                lock (_received)
                    return _received.ToArray();
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = _listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var target = (reader.ReadLine() ?? "").Split(' ');
                        while (!string.IsNullOrEmpty(reader.ReadLine()))
                        {
                        }
                        var request = target.Length > 1 ? Uri.UnescapeDataString(new Uri(new Uri("http://activation.example"), target[1]).PathAndQuery) : "";
                        lock (_received)
                            _received.Add(request);
                        Console.WriteLine(request);
                        var body = Encoding.UTF8.GetBytes(request.Contains("/activation.php") ? "state=invalid_key" : "state=ok");
                        var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
            }
            catch (Exception) when (_stopped)
            {
            }
        }

        /// <summary>dotnet run --project stubs/LoggingService [PORT]: serves until stopped.</summary>
        public static void Main(string[] args)
        {
            using (var service = new LoggingService(args.Length > 0 ? int.Parse(args[0]) : 8080))
            {
                Console.WriteLine("listening on 127.0.0.1:" + service.Port + " (http_proxy=http://127.0.0.1:" + service.Port + ")");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
