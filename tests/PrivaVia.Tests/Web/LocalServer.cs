/*
 * Serves requests one at a time on a background task until disposed. Each request's body is read
 * in full and stored with its content type before the handler sees it. The handler's result is
 * then written back as UTF-8. Status is read after the handler returns, so a handler can change
 * the status of its own response.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PrivaVia.Tests.Web
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the web tests: answers each request (and the body it
    /// brought) with Status and the handler's content type and body, and keeps the last request body it got.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public string BaseUrl { get; }
        public string LastBody { get; private set; }
        public string LastContentType { get; private set; }
        public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;

        public LocalServer(Func<HttpListenerRequest, string, (string contentType, string body)> handler)
        {
            // Binding port 0 lets the system pick a free port. The probe is stopped before
            // HttpListener binds that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener, and the catch ends the
                    // loop and the task.
                    try { context = listener.GetContext(); } catch { return; }
                    using (var reader = new StreamReader(context.Request.InputStream))
                        LastBody = reader.ReadToEnd();
                    LastContentType = context.Request.ContentType;
                    var (contentType, body) = handler(context.Request, LastBody);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = (int)Status;
                    context.Response.ContentType = contentType;
                    // The length is the UTF-8 byte count, not the string length, so bodies with
                    // non-ASCII characters are sent whole.
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => listener.Close();
    }
}
