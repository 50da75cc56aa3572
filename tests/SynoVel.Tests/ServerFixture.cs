/*
 * One server process is started per "server" collection. xUnit builds a single instance for every
 * test class in the collection and disposes it after the last one, which kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SynoVel.Tests
{
    /// <summary>
    /// Starts the server stand-in in its own process on a free loopback port and points
    /// DORVELIX_SERVER_URL at it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        private readonly Process server;
        public readonly string Url;

        public ServerFixture()
        {
            // Port 0 makes the system choose a free loopback port. It is read and then released so
            // the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorvelixServer.exe");
            // Under Mono the executable is started through the mono command, with its quoted path
            // as the first argument.
            var onMono = Type.GetType("Mono.Runtime") != null;
            server = Process.Start(new ProcessStartInfo(onMono ? "mono" : exe, (onMono ? "\"" + exe + "\" " : "") + Url + "/")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server prints its first line, so no test sends requests before
            // that.
            server.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("DORVELIX_SERVER_URL", Url);
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
