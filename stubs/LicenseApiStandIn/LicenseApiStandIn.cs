// Plain stand-in for the vendor licence API (not reachable here): always refuses, every call answers
// status "error". An HttpListener on 127.0.0.1 answers every request (any method, any path, e.g.
// /v3/open/license/checkLicense/<key>/<domain>/<product>) with HTTP 200 and the DZAPIResponse
// envelope {"status":"error","message":"...","data":null}, so DZMAPIConnector reads it as a refusal.
// It makes no key and knows no licence.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LicenseApiStandIn
{
    public class LicenseApiServer : IDisposable
    {
        public const string Message = "Lizenz abgelehnt.";
        private HttpListener listener;

        public LicenseApiServer(int port = 0)
        {
            Port = port;
        }

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        public void Start()
        {
            if (Port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public void Stop()
        {
            if (listener != null && listener.IsListening)
            {
                listener.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    context.Request.InputStream.CopyTo(Stream.Null);
                    byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { status = "error", message = Message, data = (object)null }));
                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        public static void Main(string[] args)
        {
            using (var server = new LicenseApiServer(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                server.Start();
                Console.WriteLine(server.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
