// Stand-in support: a small HTTP server on 127.0.0.1 for the camera and vendor-server stand-ins.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace quavoza.top0CameraTool.Stubs
{
    public static class HttpStandIn
    {
        /// <summary>
        /// Serve every request with the handler on a free port of 127.0.0.1; the listener's port
        /// </summary>
        public static int Start(Action<HttpListenerContext> handle)
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            handle(context);
                        }
                        catch (Exception e)
                        {
                            Reply(context, 500, e.Message);
                        }
                    });
                }
            }) { IsBackground = true }.Start();
            return port;
        }

        public static void Reply(HttpListenerContext context, int status, string text, string contentType = "text/plain")
        {
            Reply(context, status, Encoding.UTF8.GetBytes(text), contentType);
        }

        public static void Reply(HttpListenerContext context, int status, byte[] body, string contentType)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
