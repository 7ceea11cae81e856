// Plain stand-in support shared by the HTTP stand-ins (licence API, Firebase Realtime Database):
// an HttpListener on 127.0.0.1 that hands every request to the stand-in and writes its JSON answer.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandIns
{
    public abstract class LoopbackJsonServer : IDisposable
    {
        private HttpListener listener;

        protected LoopbackJsonServer(int port)
        {
            Port = port;
        }

        /// <summary>0 until Start picks a free port when none was given.</summary>
        public int Port { get; private set; }

        /// <summary>The answer to one request; status starts at 200.</summary>
        protected abstract string Answer(string method, string urlPath, string body, ref int status);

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
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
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
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    int status = 200;
                    byte[] bytes = Encoding.UTF8.GetBytes(Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body, ref status));
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }
    }
}
