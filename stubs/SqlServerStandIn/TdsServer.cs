// Plain stand-in for Microsoft SQL Server (not available on this machine): a small TDS listener on 127.0.0.1 that answers each statement with rows supplied by a test or run; no built-in answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SqlServerStandIn
{
    /// <summary>
    /// One supplied answer: the first entry whose Contains occurs in a statement (case-insensitive)
    /// answers it with a result set (Columns/Types/Rows), a row count (Affected) or an error.
    /// </summary>
    public sealed class ResultEntry
    {
        public string Contains { get; set; } = "";
        public string[] Columns { get; set; }
        public string[] Types { get; set; }
        public object[][] Rows { get; set; } = new object[0][];
        public int? Affected { get; set; }
        public string Error { get; set; }
    }

    /// <summary>A statement as the client sent it: the batch text, the @stmt of sp_executesql, or a procedure name.</summary>
    public sealed class ReceivedStatement
    {
        public string Text { get; set; }
        public string Procedure { get; set; }
        public string Declarations { get; set; }
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public override string ToString() => Text;
    }

    /// <summary>A row written by a bulk copy: the table as "insert bulk" named it and the values by column.</summary>
    public sealed class ReceivedBulkRow
    {
        public string Table { get; set; }
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    public sealed class ReceivedLogin
    {
        public string User { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }
        public string Server { get; set; }
        public string Application { get; set; }
    }

    public sealed class TdsServer : IDisposable
    {
        private readonly List<ResultEntry> entries = new List<ResultEntry>();
        private readonly List<ReceivedStatement> received = new List<ReceivedStatement>();
        private readonly List<ReceivedBulkRow> bulkRows = new List<ReceivedBulkRow>();
        private readonly List<ReceivedLogin> logins = new List<ReceivedLogin>();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly int requestedPort;
        private TcpListener listener;

        public TdsServer(int port = 0)
        {
            requestedPort = port;
        }

        public int Port { get; private set; }

        /// <summary>A connection string for this listener; "127.0.0.1,Port" is also the form to store as a server name.</summary>
        public string ConnectionString(string database = "x") =>
            $"Server=127.0.0.1,{Port};Database={database};User Id=u;Password=p;Connect Timeout=5";

        public IReadOnlyList<ReceivedStatement> Received { get { lock (received) return received.ToArray(); } }
        public IReadOnlyList<ReceivedBulkRow> BulkRows { get { lock (bulkRows) return bulkRows.ToArray(); } }
        public IReadOnlyList<ReceivedLogin> Logins { get { lock (logins) return logins.ToArray(); } }

        public TdsServer Start()
        {
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "TdsServer accept" }.Start();
            return this;
        }

        public void Stop()
        {
            listener?.Stop();
            lock (clients)
            {
                foreach (TcpClient c in clients) c.Close();
                clients.Clear();
            }
        }

        public void Dispose() => Stop();

        public void AddResult(string contains, string[] columns, string[] types, params object[][] rows) =>
            Add(new ResultEntry { Contains = contains, Columns = columns, Types = types, Rows = rows ?? new object[0][] });

        public void AddAffected(string contains, int count) => Add(new ResultEntry { Contains = contains, Affected = count });

        public void AddError(string contains, string message) => Add(new ResultEntry { Contains = contains, Error = message });

        public void Add(ResultEntry entry)
        {
            lock (entries) entries.Add(entry);
        }

        public void ClearResults()
        {
            lock (entries) entries.Clear();
        }

        public void ClearReceived()
        {
            lock (received) received.Clear();
            lock (bulkRows) bulkRows.Clear();
            lock (logins) logins.Clear();
        }

        /// <summary>
        /// Adds the entries of a JSON file: an array (or {"results": [...]}) of
        /// {"contains", "columns", "types", "rows"} or {"contains", "affected"} or {"contains", "error"}.
        /// </summary>
        public void LoadFile(string path)
        {
            JToken root = JToken.Parse(File.ReadAllText(path));
            JArray list = root as JArray ?? (JArray)root["results"];
            foreach (JObject o in list)
            {
                Add(new ResultEntry
                {
                    Contains = (string)o["contains"] ?? "",
                    Columns = o["columns"]?.ToObject<string[]>(),
                    Types = o["types"]?.ToObject<string[]>(),
                    Affected = (int?)o["affected"],
                    Error = (string)o["error"],
                    Rows = (o["rows"] as JArray)?.Select(r => ((JArray)r).Select(v => (v as JValue)?.Value).ToArray()).ToArray()
                        ?? new object[0][],
                });
            }
        }

        internal ResultEntry Find(string text)
        {
            lock (entries)
                return entries.FirstOrDefault(e => (text ?? "").IndexOf(e.Contains ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        internal void Record(ReceivedStatement statement)
        {
            lock (received) received.Add(statement);
        }

        internal void Record(ReceivedBulkRow row)
        {
            lock (bulkRows) bulkRows.Add(row);
        }

        internal void Record(ReceivedLogin login)
        {
            lock (logins) logins.Add(login);
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                client.NoDelay = true;
                lock (clients) clients.Add(client);
                new Thread(() =>
                {
                    new TdsSession(this, client.GetStream()).Run();
                    client.Close();
                    lock (clients) clients.Remove(client);
                }) { IsBackground = true, Name = "TdsServer connection" }.Start();
            }
        }
    }
}
