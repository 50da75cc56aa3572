/*
 * Serves HTTP with HttpListener, answering every request with the string a caller-supplied
 * function returns. The constructor registers the prefixes and starts listening at once. Run
 * starts an accept loop on a pool thread and answers each request on a further pool thread. Stop
 * ends listening, which also ends the loop.
 */
using log4net;
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace SynoVel.Util
{
    class WebServer
    {
        static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Called from several pool threads at once when requests overlap, so it has to tolerate
        /// concurrent calls.
        /// </summary>
        private readonly Func<HttpListenerContext, string> _responderMethod;
        private readonly HttpListener _listener = new HttpListener();

        public WebServer(string[] prefixes, Func<HttpListenerContext, string> method)
        {
            if (!HttpListener.IsSupported)
                throw new NotSupportedException("Needs Windows XP SP2, Server 2003 or later.");

            // URI prefixes are required, for example 
            // "http://localhost:8080/index/".
            if (prefixes == null || prefixes.Length == 0)
                throw new ArgumentException("prefixes");

            // A responder method is required
            if (method == null)
                throw new ArgumentException("method");

            foreach (string s in prefixes)
                _listener.Prefixes.Add(s);

            _responderMethod = method;
            _listener.Start();
        }

        public WebServer(Func<HttpListenerContext, string> method, params string[] prefixes)
            : this(prefixes, method)
        {
        }

        public void Run()
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                Console.WriteLine("Webserver running...");
                // Every exception from the loop is swallowed, including the one GetContext throws
                // after Stop, so the accept thread simply ends.
                try
                {
                    while (_listener.IsListening)
                    {
                        // GetContext is evaluated on the loop thread and blocks until a request
                        // arrives; only then is that context queued, so one thread accepts while
                        // others answer.
                        ThreadPool.QueueUserWorkItem((c) =>
                        {
                            var ctx = c as HttpListenerContext;
                            try
                            {
                                string rstr = _responderMethod(ctx);
                                byte[] buf = Encoding.UTF8.GetBytes(rstr);
                                // The length is the UTF-8 byte count, not the character count: "é"
                                // is one character but two bytes.
                                ctx.Response.ContentLength64 = buf.Length;
                                ctx.Response.OutputStream.Write(buf, 0, buf.Length);
                            }
                            catch (Exception ex)
                            {
                                // the client is told that the request failed
                                log.Warn("Error answering a request to " + ctx.Request.Url.AbsolutePath, ex);
                                ctx.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                            }
                            finally
                            {
                                // always close the stream
                                ctx.Response.OutputStream.Close();
                            }
                        }, _listener.GetContext());
                    }
                }
                catch
                {
                }
            });
        }

        public void Stop()
        {
            // Stop makes a pending GetContext throw, which ends Run's loop; Close then releases
            // the listener's resources.
            _listener.Stop();
            _listener.Close();
        }
    }
}
