using System;
using System.IO;
using System.Threading;
using Xunit;

// Windows (WinForms under Mono) are not safe to drive from several threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WCClient.Tests
{
    /// <summary>The server stand-in, started once for the test process (its store is one per process) on a free port.</summary>
    static class TestServer
    {
        public static readonly string Url = Start();

        static string Start()
        {
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            string port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port.ToString();
            free.Stop();
            string dir = Path.Combine(Path.GetTempPath(), "wctests_" + Guid.NewGuid().ToString("N"));
            new Thread(() => Server.Program.Main(new[] { port, dir })) { IsBackground = true }.Start();
            Thread.Sleep(500);
            return "http://127.0.0.1:" + port;
        }
    }
}
