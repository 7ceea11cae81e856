// Plain stand-in for the Firebase Realtime Database (not reachable here): an HttpListener on
// 127.0.0.1 serving a JSON tree kept in memory. GET /<path>.json returns the subtree at path or
// null; PATCH /<path>.json merges the body's keys (a key may be a/b/c; a null value deletes) into
// the node at path, creating it, and returns the body. The auth query value is ignored. The tree
// starts EMPTY: no user, no functions, no credits; only a caller's own HTTP call puts data there.
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FirebaseStandIn
{
    public class FirebaseServer : StandIns.LoopbackJsonServer
    {
        private readonly JObject root = new JObject();

        public FirebaseServer(int port = 0) : base(port)
        {
        }

        /// <summary>With trailing slash, usable as FirebaseConfig.BasePath.</summary>
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        protected override string Answer(string method, string urlPath, string body, ref int status)
        {
            lock (root)
            {
                return Handle(method, urlPath, body, ref status);
            }
        }

        private string Handle(string method, string urlPath, string body, ref int status)
        {
            if (!urlPath.EndsWith(".json"))
            {
                status = 404;
                return "{\"error\":\"path must end with .json\"}";
            }
            string[] path = Segments(urlPath.Substring(0, urlPath.Length - 5));
            if (method == "GET")
            {
                JToken node = root;
                foreach (string key in path)
                {
                    node = (node as JObject)?[key];
                }
                return node == null || (node is JObject o && !o.HasValues) ? "null" : node.ToString(Formatting.None);
            }
            if (method == "PATCH")
            {
                JObject update;
                try
                {
                    update = JToken.Parse(body) as JObject;
                }
                catch (JsonException)
                {
                    update = null;
                }
                if (update == null)
                {
                    status = 400;
                    return "{\"error\":\"PATCH body must be a JSON object\"}";
                }
                foreach (JProperty property in update.Properties())
                {
                    string[] target = path.Concat(Segments(property.Name)).ToArray();
                    if (target.Length == 0)
                    {
                        continue;
                    }
                    JObject parent = root;
                    foreach (string key in target.Take(target.Length - 1))
                    {
                        if (!(parent[key] is JObject child))
                        {
                            parent[key] = child = new JObject();
                        }
                        parent = child;
                    }
                    if (property.Value.Type == JTokenType.Null)
                    {
                        parent.Remove(target.Last());
                    }
                    else
                    {
                        parent[target.Last()] = property.Value.DeepClone();
                    }
                }
                return update.ToString(Formatting.None);
            }
            status = 405;
            return "{\"error\":\"only GET and PATCH are served\"}";
        }

        private static string[] Segments(string path)
        {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        }

        public static void Main(string[] args)
        {
            using (var server = new FirebaseServer(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                server.Start();
                Console.WriteLine(server.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
