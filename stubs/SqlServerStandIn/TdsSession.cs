// Plain stand-in for Microsoft SQL Server: one client connection speaking TDS 7.x (PRELOGIN without encryption,
// LOGIN7, SQL batch, RPC/sp_executesql, attention) and answering with the entries the TdsServer was given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
        private static readonly DateTime Epoch1900 = new DateTime(1900, 1, 1);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly TdsServer server;
        private readonly Stream stream;
        private int packetSize = 4096;
        private byte packetId;
        private string bulkTable; // named by the last "insert bulk"

        public TdsSession(TdsServer server, Stream stream)
        {
            this.server = server;
            this.stream = stream;
        }

        public void Run()
        {
            try
            {
                while (ReadMessage(out byte type, out byte[] data))
                {
                    switch (type)
                    {
                        // The client's PRELOGIN options are not read and the reply is always the
                        // same, whereas SQL Server answers according to what the client asked for,
                        // such as its encryption request.
                        case 0x12: Send(PreLogin()); break;
                        // Any user name and password are accepted and only recorded, where SQL
                        // Server would refuse a login it cannot authenticate.
                        case 0x10: Login(data); break;
                        case 0x01: Send(Answer(() => Batch(data))); break;
                        case 0x03: Send(Answer(() => Rpc(data))); break;
                        case 0x07: Send(Answer(() => BulkLoad(data))); break;
                        case 0x06: Send(Tokens(w => Done(w, 0xFD, 0x20, 0, 0))); break; // attention: DONE_ATTN
                        // Other message types, such as transaction-manager requests, get a bare
                        // DONE, so no transaction is begun or ended and no transaction ENVCHANGE
                        // is sent, unlike SQL Server.
                        default: Send(Tokens(w => Done(w, 0xFD, 0, 0, 0))); break;       // e.g. transaction manager
                    }
                }
            }
            catch (Exception)
            {
                // client gone, listener stopped or a malformed login: drop the connection
            }
        }

        // ---- framing ----

        private bool ReadMessage(out byte type, out byte[] data)
        {
            var body = new MemoryStream();
            type = 0;
            data = null;
            while (true)
            {
                byte[] header = ReadExact(8);
                if (header == null) return false;
                type = header[0];
                byte[] part = ReadExact(((header[2] << 8) | header[3]) - 8);
                if (part == null) return false;
                body.Write(part, 0, part.Length);
                if ((header[1] & 0x01) != 0) break; // EOM; status 0x08/0x10 (reset connection) needs no action here
            }
            data = body.ToArray();
            return true;
        }

        private byte[] ReadExact(int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0) return null;
            return buffer;
        }

        private void Send(byte[] data)
        {
            int offset = 0;
            do
            {
                int n = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + n >= data.Length;
                var packet = new byte[n + 8];
                packet[0] = 0x04; // tabular result
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                // Every connection reports the same SPID, while SQL Server gives each session its
                // own.
                packet[5] = 0x34; // SPID 52
                packet[6] = ++packetId;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
            stream.Flush();
        }

        private static byte[] Tokens(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms, Encoding.Unicode)) write(w);
            return ms.ToArray();
        }

        // ---- login ----

        private static byte[] PreLogin()
        {
            // Options VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS; 5 * 5 bytes + terminator = 26.
            byte[][] values = { new byte[] { 13, 0, 0x10, 0x00, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            return Tokens(w =>
            {
                int offset = values.Length * 5 + 1;
                for (int i = 0; i < values.Length; i++)
                {
                    w.Write((byte)i);
                    w.Write((byte)(offset >> 8)); w.Write((byte)offset);
                    w.Write((byte)0); w.Write((byte)values[i].Length);
                    offset += values[i].Length;
                }
                w.Write((byte)0xFF);
                foreach (byte[] v in values) w.Write(v);
            });
        }

        private void Login(byte[] d)
        {
            uint version = BitConverter.ToUInt32(d, 4);
            int size = BitConverter.ToInt32(d, 8);
            string Field(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
            byte[] pass = new byte[BitConverter.ToUInt16(d, 46) * 2];
            Buffer.BlockCopy(d, BitConverter.ToUInt16(d, 44), pass, 0, pass.Length);
            for (int i = 0; i < pass.Length; i++)
            {
                int b = pass[i] ^ 0xA5;
                pass[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            string database = Field(68);
            server.Record(new ReceivedLogin
            {
                User = Field(40), Password = Encoding.Unicode.GetString(pass), Application = Field(48), Server = Field(52), Database = database,
            });
            if (size < 512 || size > 32767) size = 4096;
            if (version < 0x72000000 || version > 0x74000004) version = 0x74000004;

            Send(Tokens(w =>
            {
                // The requested database is acknowledged whether or not it exists, where SQL
                // Server would refuse one that is missing or that the login may not open.
                EnvChange(w, 1, BVarChar(database == "" ? "master" : database), BVarChar("master"));
                EnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
                EnvChange(w, 2, BVarChar("us_english"), BVarChar(""));
                byte[] ack = Tokens(a =>
                {
                    a.Write((byte)1); // SQL_TSQL
                    a.Write(new[] { (byte)(version >> 24), (byte)(version >> 16), (byte)(version >> 8), (byte)version });
                    a.Write(BVarChar("Microsoft SQL Server"));
                    a.Write(new byte[] { 13, 0, 0x10, 0x00 });
                });
                w.Write((byte)0xAD); w.Write((ushort)ack.Length); w.Write(ack);
                EnvChange(w, 4, BVarChar(size.ToString(Inv)), BVarChar("4096"));
                Done(w, 0xFD, 0, 0, 0);
            }));
            packetSize = size;
        }

        private static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type); w.Write(newValue); w.Write(oldValue);
        }

        private static byte[] BVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

        private static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
        {
            w.Write(token); w.Write(status); w.Write(command); w.Write(count);
        }

        // ---- requests ----

        private static byte[] Answer(Func<byte[]> handle)
        {
            try
            {
                return handle();
            }
            catch (Exception ex)
            {
                return Tokens(w => { Error(w, "SqlServerStandIn: " + ex.Message); Done(w, 0xFD, 0x02, 0, 0); });
            }
        }

        private byte[] Batch(byte[] d)
        {
            int start = BitConverter.ToInt32(d, 0); // ALL_HEADERS length (TDS 7.2+)
            var statement = new ReceivedStatement { Text = Encoding.Unicode.GetString(d, start, d.Length - start) };
            server.Record(statement);
            Match bulk = Regex.Match(statement.Text, @"^insert bulk (.+?) \(", RegexOptions.IgnoreCase);
            if (bulk.Success) bulkTable = bulk.Groups[1].Value;
            // SqlBulkCopy asks for @@trancount, the table's columns (FMTONLY) and its collations in one
            // batch; each of the three is answered by its own entry.
            string[] parts = Regex.Split(statement.Text, "(?=SET FMTONLY ON)|(?<=SET FMTONLY OFF)", RegexOptions.IgnoreCase);
            return Tokens(w =>
            {
                // No statement is executed: each part is answered only by the first matching
                // entry, and a part with no entry gets an empty DONE with count 0, where SQL
                // Server would run it or raise an error.
                for (int i = 0; i < parts.Length; i++) Result(w, server.Find(parts[i]), 0xFD, i < parts.Length - 1);
            });
        }

        private byte[] Rpc(byte[] d)
        {
            var r = new Reader(d) { Pos = BitConverter.ToInt32(d, 0) };
            return Tokens(w =>
            {
                while (r.Pos < d.Length)
                {
                    ushort nameLength = r.U16();
                    string procedure = nameLength == 0xFFFF ? ProcName(r.U16()) : r.Unicode(nameLength * 2);
                    r.U16(); // option flags
                    var statement = new ReceivedStatement { Text = procedure, Procedure = procedure };
                    for (int index = 0; r.Pos < d.Length && d[r.Pos] != 0x80 && d[r.Pos] != 0xFF; index++)
                    {
                        string name = r.Unicode(r.U8() * 2);
                        r.U8(); // status flags
                        object value = r.Value();
                        // SqlClient sends sp_executesql's @stmt and @params first, without names.
                        if (procedure == "sp_executesql" && index == 0)
                            statement.Text = value as string;
                        else if (procedure == "sp_executesql" && index == 1)
                            statement.Declarations = value as string;
                        else
                            statement.Parameters[name == "" ? "@" + index : name] = value;
                    }
                    bool more = r.Pos < d.Length;
                    if (more) r.Pos++; // batch separator
                    server.Record(statement);
                    ResultEntry entry = server.Find(statement.Text);
                    Result(w, entry, 0xFF, true);
                    // The return status is always 0 and no RETURNVALUE tokens follow, so no output
                    // parameter values are sent back, unlike SQL Server.
                    w.Write((byte)0x79); w.Write(0); // RETURNSTATUS 0
                    Done(w, 0xFE, (ushort)((more ? 0x01 : 0) | (entry?.Error != null ? 0x02 : 0)), 0, 0);
                }
            });
        }

        /// <summary>
        /// The bulk-load message that follows "insert bulk": COLMETADATA, a ROW token per row and DONE.
        /// Each row is recorded under the table the statement named, and DONE answers with the row count.
        /// </summary>
        private byte[] BulkLoad(byte[] d)
        {
            var r = new Reader(d);
            var columns = new List<KeyValuePair<string, int>>(); // name, position of its type in the COLMETADATA
            int rows = 0;
            while (r.Pos < d.Length && d[r.Pos] != 0xFD)
            {
                byte token = r.U8();
                if (token == 0x81)
                {
                    for (int count = r.U16(), i = 0; i < count; i++)
                    {
                        r.Pos += 6; // user type, flags
                        int info = r.Pos;
                        // Only four column types are accepted here; any other makes the whole
                        // message an error, though SQL Server would load it.
                        byte type = r.U8();
                        // TYPE_INFO of the types the project's bulk copies write: INTN, DATETIMN, NUMERICN, NVARCHAR
                        r.Pos += type == 0x26 || type == 0x6F ? 1 : type == 0x6C ? 3 : type == 0xE7 ? 7
                            : throw new NotSupportedException("bulk column type 0x" + type.ToString("X2"));
                        columns.Add(new KeyValuePair<string, int>(r.Unicode(r.U8() * 2), info));
                    }
                }
                else if (token == 0xD1)
                {
                    var row = new ReceivedBulkRow { Table = bulkTable };
                    foreach (KeyValuePair<string, int> c in columns) row.Values[c.Key] = r.Value(new Reader(d) { Pos = c.Value });
                    // Rows are only recorded and no table is written, so later statements see them
                    // only if an entry supplies them.
                    server.Record(row);
                    rows++;
                }
                else throw new NotSupportedException("bulk-load token 0x" + token.ToString("X2"));
            }
            return Tokens(w => Done(w, 0xFD, 0x10, 0, rows));
        }

        private static string ProcName(int id)
        {
            string[] names = { null, "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec",
                "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql", "sp_prepare",
                "sp_execute", "sp_prepexec", "sp_prepexecrpc", "sp_unprepare" };
            return id > 0 && id < names.Length ? names[id] : "proc#" + id;
        }

        // ---- answers ----

        private static void Result(BinaryWriter w, ResultEntry e, byte doneToken, bool more)
        {
            ushort status = (ushort)(0x10 | (more ? 0x01 : 0)); // DONE_COUNT (| DONE_MORE)
            if (e == null)
            {
                Done(w, doneToken, status, 0, 0);
            }
            else if (e.Error != null)
            {
                Error(w, e.Error);
                Done(w, doneToken, (ushort)(0x02 | (more ? 0x01 : 0)), 0, 0);
            }
            else if (e.Columns == null)
            {
                Done(w, doneToken, status, 0xC5, e.Affected ?? 0); // UPDATE
            }
            else
            {
                Column[] columns = e.Columns.Select((name, i) => new Column(name, e.Types != null && i < e.Types.Length ? e.Types[i] : "nvarchar",
                    e.Rows.Select(row => i < row.Length ? row[i] : null))).ToArray();
                w.Write((byte)0x81); w.Write((ushort)columns.Length);
                foreach (Column c in columns) c.WriteMetadata(w);
                foreach (object[] row in e.Rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < columns.Length; i++) columns[i].WriteValue(w, i < row.Length ? row[i] : null);
                }
                Done(w, doneToken, status, 0xC1, e.Rows.Length); // SELECT
            }
        }

        private static void Error(BinaryWriter w, string message)
        {
            byte[] body = Tokens(b =>
            {
                b.Write(50000); b.Write((byte)1); b.Write((byte)16);
                b.Write((ushort)message.Length); b.Write(Encoding.Unicode.GetBytes(message));
                b.Write(BVarChar("SqlServerStandIn")); b.Write(BVarChar("")); b.Write(1);
            });
            w.Write((byte)0xAA); w.Write((ushort)body.Length); w.Write(body);
        }

        private sealed class Column
        {
            private readonly string name;
            private readonly byte token, length, precision, scale;
            private readonly bool plp;

            public Column(string name, string type, System.Collections.Generic.IEnumerable<object> values)
            {
                this.name = name;
                string t = type.Trim().ToLowerInvariant();
                string[] args = t.Contains("(") ? t.Substring(t.IndexOf('(') + 1).TrimEnd(')').Split(',') : new string[0];
                switch (t.Split('(')[0].Trim())
                {
                    case "int": token = 0x26; length = 4; break;
                    case "bigint": token = 0x26; length = 8; break;
                    case "smallint": token = 0x26; length = 2; break;
                    case "tinyint": token = 0x26; length = 1; break;
                    case "bit": token = 0x68; length = 1; break;
                    case "float": token = 0x6D; length = 8; break;
                    case "real": token = 0x6D; length = 4; break;
                    case "money": token = 0x6E; length = 8; break;
                    case "datetime": token = 0x6F; length = 8; break;
                    case "date": token = 0x28; break;
                    case "datetime2": token = 0x2A; scale = 7; break;
                    case "uniqueidentifier": token = 0x24; length = 16; break;
                    case "varbinary": case "binary": case "image": token = 0xA5; plp = args.Contains("max") || t == "image"; break;
                    case "decimal": case "numeric":
                        token = 0x6A;
                        precision = args.Length > 0 ? byte.Parse(args[0].Trim(), Inv) : (byte)28;
                        scale = args.Length > 1 ? byte.Parse(args[1].Trim(), Inv) : (byte)10;
                        length = 17; // SqlBulkCopy sends each value as sign and 16 bytes after the length declared here
                        break;
                    case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": case "sysname": case "xml":
                        token = 0xE7;
                        plp = args.Contains("max") || t.EndsWith("text") || values.Any(v => v != null && Convert.ToString(v, Inv).Length > 4000);
                        break;
                    default: throw new NotSupportedException("column type " + type);
                }
            }

            public void WriteMetadata(BinaryWriter w)
            {
                w.Write(0u); w.Write((ushort)0x0001); w.Write(token); // user type, flags (nullable), type
                // Non-max character and binary columns always declare 8000 bytes, whatever size
                // the entry's type names (nvarchar(50) too), where SQL Server declares the
                // column's own length.
                if (token == 0xE7 || token == 0xA5) w.Write((ushort)(plp ? 0xFFFF : 8000));
                else if (token == 0x2A) w.Write(scale);
                else if (token != 0x28) w.Write(length);
                if (token == 0x6A) { w.Write(precision); w.Write(scale); }
                if (token == 0xE7) w.Write(Collation);
                w.Write(BVarChar(name));
            }

            public void WriteValue(BinaryWriter w, object v)
            {
                if (v == null || v is DBNull)
                {
                    if (plp) w.Write(ulong.MaxValue);
                    else if (token == 0xE7 || token == 0xA5) w.Write((ushort)0xFFFF);
                    else w.Write((byte)0);
                    return;
                }
                switch (token)
                {
                    case 0x26:
                        long l = Convert.ToInt64(v, Inv);
                        w.Write(length);
                        if (length == 1) w.Write((byte)l); else if (length == 2) w.Write((short)l); else if (length == 4) w.Write((int)l); else w.Write(l);
                        break;
                    case 0x68: w.Write((byte)1); w.Write((byte)(Convert.ToBoolean(v, Inv) ? 1 : 0)); break;
                    case 0x6D:
                        w.Write(length);
                        if (length == 4) w.Write(Convert.ToSingle(v, Inv)); else w.Write(Convert.ToDouble(v, Inv));
                        break;
                    case 0x6E:
                        long money = (long)Math.Round(Convert.ToDecimal(v, Inv) * 10000m);
                        w.Write((byte)8); w.Write((int)(money >> 32)); w.Write((uint)money);
                        break;
                    case 0x6F:
                        DateTime dt = ToDateTime(v);
                        w.Write((byte)8); w.Write((dt.Date - Epoch1900).Days); w.Write((uint)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                        break;
                    case 0x28: w.Write((byte)3); WriteDays(w, ToDateTime(v)); break;
                    case 0x2A:
                        DateTime d2 = ToDateTime(v);
                        w.Write((byte)8);
                        w.Write(BitConverter.GetBytes(d2.TimeOfDay.Ticks), 0, 5);
                        WriteDays(w, d2);
                        break;
                    case 0x24: w.Write((byte)16); w.Write((v is Guid g ? g : new Guid(v.ToString())).ToByteArray()); break;
                    case 0x6A:
                        decimal scaled = Math.Round(Convert.ToDecimal(v, Inv) * (decimal)Math.Pow(10, scale), MidpointRounding.AwayFromZero);
                        byte[] magnitude = BigInteger.Abs(BigInteger.Parse(scaled.ToString("F0", Inv), Inv)).ToByteArray();
                        // The value is always written as 17 bytes, while SQL Server sizes a
                        // decimal by its precision as 5, 9, 13 or 17 bytes.
                        w.Write(length); w.Write((byte)(scaled < 0 ? 0 : 1));
                        for (int i = 0; i < length - 1; i++) w.Write(i < magnitude.Length ? magnitude[i] : (byte)0);
                        break;
                    default:
                        byte[] bytes = token == 0xA5 ? (v as byte[] ?? Convert.FromBase64String(v.ToString())) : Encoding.Unicode.GetBytes(Convert.ToString(v, Inv));
                        if (plp)
                        {
                            w.Write((ulong)bytes.Length);
                            if (bytes.Length > 0) { w.Write(bytes.Length); w.Write(bytes); }
                            w.Write(0);
                        }
                        else
                        {
                            w.Write((ushort)bytes.Length); w.Write(bytes);
                        }
                        break;
                }
            }

            private static DateTime ToDateTime(object v) => v is DateTimeOffset o ? o.DateTime : Convert.ToDateTime(v, Inv);

            private static void WriteDays(BinaryWriter w, DateTime d) => w.Write(BitConverter.GetBytes((d.Date - DateTime.MinValue).Days), 0, 3);
        }

        // ---- RPC parameter values ----

        private sealed class Reader
        {
            private readonly byte[] d;
            public int Pos;

            public Reader(byte[] data) { d = data; }

            public byte U8() => d[Pos++];
            public ushort U16() { Pos += 2; return BitConverter.ToUInt16(d, Pos - 2); }
            public int I32() { Pos += 4; return BitConverter.ToInt32(d, Pos - 4); }
            public byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(d, Pos, b, 0, n); Pos += n; return b; }
            public string Unicode(int bytes) { Pos += bytes; return Encoding.Unicode.GetString(d, Pos - bytes, bytes); }

            public object Value() => Value(this);

            /// <summary>A value whose type and TYPE_INFO are read from info: this reader for an RPC parameter, the COLMETADATA for a bulk-load row.</summary>
            public object Value(Reader info)
            {
                byte type = info.U8();
                switch (type)
                {
                    case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: // INTN BITN FLTN MONEYN DATETIMN GUID
                    {
                        info.U8();
                        int n = U8();
                        if (n == 0) return null;
                        byte[] b = Bytes(n);
                        if (type == 0x26) return n == 1 ? b[0] : n == 2 ? BitConverter.ToInt16(b, 0) : n == 4 ? BitConverter.ToInt32(b, 0) : (object)BitConverter.ToInt64(b, 0);
                        if (type == 0x68) return b[0] != 0;
                        if (type == 0x6D) return n == 4 ? BitConverter.ToSingle(b, 0) : (object)BitConverter.ToDouble(b, 0);
                        if (type == 0x24) return new Guid(b);
                        if (type == 0x6E) return (n == 4 ? BitConverter.ToInt32(b, 0) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m;
                        return n == 4
                            ? Epoch1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
                            : Epoch1900.AddDays(BitConverter.ToInt32(b, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                    }
                    case 0x6A: case 0x6C: // DECIMALN NUMERICN
                    {
                        info.U8(); info.U8();
                        byte scale = info.U8();
                        int n = U8();
                        if (n == 0) return null;
                        bool positive = U8() == 1;
                        var magnitude = new BigInteger(Bytes(n - 1).Concat(new byte[] { 0 }).ToArray());
                        decimal value = (decimal)magnitude / (decimal)Math.Pow(10, scale);
                        return positive ? value : -value;
                    }
                    case 0x28: case 0x29: case 0x2A: case 0x2B: // DATEN TIMEN DATETIME2N DATETIMEOFFSETN
                    {
                        byte scale = type == 0x28 ? (byte)0 : info.U8();
                        int n = U8();
                        if (n == 0) return null;
                        int timeBytes = type == 0x28 ? 0 : scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        long time = 0;
                        for (int i = 0; i < timeBytes; i++) time |= (long)U8() << (8 * i);
                        var ticks = TimeSpan.FromTicks(time * (long)Math.Pow(10, 7 - scale));
                        if (type == 0x29) return ticks;
                        DateTime date = DateTime.MinValue.AddDays(U8() | (U8() << 8) | (U8() << 16)) + ticks;
                        if (type == 0x2B) return new DateTimeOffset(date, TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes((short)U16()));
                        return date;
                    }
                    case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (N)VARCHAR (N)CHAR VARBINARY BINARY
                    {
                        bool max = info.U16() == 0xFFFF;
                        if (type != 0xA5 && type != 0xAD) info.Pos += 5; // collation
                        byte[] b;
                        if (max) b = Plp();
                        else { int n = U16(); b = n == 0xFFFF ? null : Bytes(n); }
                        return Decode(type, b);
                    }
                    case 0x63: case 0x23: case 0x22: // NTEXT TEXT IMAGE
                    {
                        info.I32();
                        if (type != 0x22) info.Pos += 5;
                        int n = I32();
                        return Decode(type, n < 0 ? null : Bytes(n));
                    }
                    case 0xF1: // XML
                        if (info.U8() != 0) throw new NotSupportedException("xml with schema");
                        return Decode(0xE7, Plp());
                    default:
                        // Other types, such as table-valued parameters, throw here, and Answer
                        // turns that into an error for the whole request, though SQL Server
                        // accepts them.
                        throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
                }
            }

            private byte[] Plp()
            {
                if (BitConverter.ToUInt64(d, Pos) == ulong.MaxValue) { Pos += 8; return null; }
                Pos += 8;
                var ms = new MemoryStream();
                for (int n; (n = I32()) != 0;) ms.Write(Bytes(n), 0, n);
                return ms.ToArray();
            }

            private static object Decode(byte type, byte[] b)
            {
                if (b == null) return null;
                if (type == 0xA5 || type == 0xAD || type == 0x22) return b;
                // The collation sent with the parameter was skipped, so single-byte text is always
                // read as code page 1252, where SQL Server uses the collation's code page.
                if (type == 0xA7 || type == 0xAF || type == 0x23) return Encoding.GetEncoding(1252).GetString(b);
                return Encoding.Unicode.GetString(b);
            }
        }
    }
}
