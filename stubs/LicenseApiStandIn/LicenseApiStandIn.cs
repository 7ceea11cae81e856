// Plain stand-in for the vendor licence API (not reachable here): always refuses, every call answers
// status "error". An HttpListener on 127.0.0.1 answers every request (any method, any path, e.g.
// /v3/open/license/checkLicense/<key>/<domain>/<product>) with HTTP 200 and the DZAPIResponse
// envelope {"status":"error","message":"...","data":null}, so DZMAPIConnector reads it as a refusal.
// It makes no key and knows no licence.
using System;
using System.Threading;
using Newtonsoft.Json;

namespace LicenseApiStandIn
{
    public class LicenseApiServer : StandIns.LoopbackJsonServer
    {
        public const string Message = "Lizenz abgelehnt.";

        public LicenseApiServer(int port = 0) : base(port)
        {
        }

        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        protected override string Answer(string method, string urlPath, string body, ref int status)
        {
            return JsonConvert.SerializeObject(new { status = "error", message = Message, data = (object)null });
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
