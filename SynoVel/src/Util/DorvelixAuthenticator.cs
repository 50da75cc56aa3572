using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SynoVel.Util
{
    /// <summary>
    /// The login through the browser: the server's web login page hands the login token back to a
    /// local address that this program listens on.
    /// </summary>
    static class DorvelixAuthenticator
    {
        private static readonly TimeSpan LoginTimeout = TimeSpan.FromMinutes(10);

        public static string OpenBrowserWithDorvelixLogin()
        {
            return OpenBrowserWithDorvelixLogin(url => Process.Start(url));
        }

        /// <summary>
        /// Listens on a free loopback port (as localhost, where Windows lets a user without
        /// administrator rights listen), opens the login page with that address, and waits
        /// until the page hands back the token. The browser is answered, then the listening stops.
        /// </summary>
        internal static string OpenBrowserWithDorvelixLogin(Action<string> openBrowser)
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var returnUrl = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();

            string token = null;
            var answered = new ManualResetEventSlim();
            var server = new WebServer(context =>
            {
                var received = context.Request.QueryString["token"];
                if (string.IsNullOrEmpty(received))
                {
                    return "<html><body>Waiting for the login.</body></html>";
                }
                token = received;
                answered.Set();
                return "<html><body>You are logged in to SynoVel and can close this page.</body></html>";
            }, returnUrl);
            try
            {
                server.Run();
                openBrowser(SynoVelUtil.GetCurrentEnvironmentBaseUrl() + "/login?returnurl=" + Uri.EscapeDataString(returnUrl));
                if (!answered.Wait(LoginTimeout))
                {
                    throw new TimeoutException("The login in the browser was not completed.");
                }
                // The answer to the browser is written after the responder returns.
                Thread.Sleep(500);
                return token;
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
