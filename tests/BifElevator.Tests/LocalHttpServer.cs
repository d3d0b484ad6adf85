using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace BifElevator.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 (a free port): Reply(path, parameters, request) gives the body, or null for 404.
    /// The parameters are the query and a POST's form body together.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<string, NameValueCollection, HttpListenerRequest, string> _reply;

        public LocalHttpServer(Func<string, NameValueCollection, HttpListenerRequest, string> reply)
        {
            _reply = reply;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public string Url { get; }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch
                {
                    return;
                }
                var parameters = HttpUtility.ParseQueryString(context.Request.Url.Query);
                using (var reader = new StreamReader(context.Request.InputStream))
                    parameters.Add(HttpUtility.ParseQueryString(await reader.ReadToEndAsync()));
                string body;
                try
                {
                    body = _reply(context.Request.Url.AbsolutePath, parameters, context.Request);
                }
                catch
                {
                    body = null;
                }
                context.Response.StatusCode = body == null ? 404 : 200;
                var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
