// Stand-in for Microsoft SQL Server: the TDS 7.2+ side of one client connection (pre-login, login, batches, RPC).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Serves one client connection: reads TDS messages, runs them on an Engine, writes token streams back.
    /// </summary>
    class TdsSession
    {
        /// <summary>
        /// PRELOGIN answer: version 15.0.2000, encryption not supported, instance ok, no MARS.
        /// </summary>
        static readonly byte[] PreLoginReply = { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 };
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly TcpClient client;
        readonly Stream net;
        readonly string dataDir;
        readonly int spid;
        readonly MemoryStream buf = new MemoryStream();
        readonly BinaryWriter w;
        Engine engine;
        string loginDb;
        int packetSize = 4096;
        byte packetId;
        long tranId;

        public TdsSession(TcpClient client, string dataDir, int spid)
        {
            this.client = client;
            net = client.GetStream();
            this.dataDir = dataDir;
            this.spid = spid;
            w = new BinaryWriter(buf);
        }

        /// <summary>
        /// Message loop until the client closes the connection; the reset bit of a pooled connection returns it to its login database.
        /// </summary>
        public void Run()
        {
            try
            {
                var head = new byte[8];
                while (true)
                {
                    var body = new MemoryStream();
                    byte type = 0, status = 0;
                    do
                    {
                        net.ReadExactly(head);
                        (type, status) = body.Length == 0 ? (head[0], head[1]) : (type, status);
                        var part = new byte[((head[2] << 8) | head[3]) - 8];
                        net.ReadExactly(part);
                        body.Write(part);
                    }
                    while ((head[1] & 1) == 0);
                    if ((status & 0x18) != 0)
                    {
                        engine?.Reset(loginDb);
                    }
                    var p = body.ToArray();
                    int h = type is 1 or 3 or 14 ? BitConverter.ToInt32(p, 0) : 0;
                    switch (type)
                    {
                        case 0x12: w.Write(PreLoginReply); break;
                        case 0x10: Login(p); break;
                        // Attention is only acknowledged with a DONE carrying the attention bit.
                        // Batches here run to completion before the next message is read, so
                        // nothing is interrupted. SQL Server cancels the request that is running.
                        case 0x06: Done(0xFD, 0x20, 0, 0); break;
                        case 0x01: Batch(Encoding.Unicode.GetString(p, h, p.Length - h), null, false); break;
                        case 0x03: Rpc(p, h); break;
                        case 0x0E: Transaction(BitConverter.ToUInt16(p, h)); break;
                        default:
                            // Bulk load and every other message type not listed get error 50000
                            // here, while SQL Server accepts bulk load messages.
                            Error(new SqlError(50000, $"TDS message type {type} is not supported here."));
                            Done(0xFD, 2, 0, 0);
                            break;
                    }
                    Send();
                }
            }
            catch (IOException)
            {
                // The client closed the connection.
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("connection " + spid + ": " + e);
            }
            finally
            {
                engine?.Dispose();
                client.Close();
            }
        }

        /// <summary>
        /// LOGIN7: any user and password; the database comes from the login record and must exist.
        /// </summary>
        void Login(byte[] p)
        {
            uint version = BitConverter.ToUInt32(p, 4);
            int size = Math.Clamp(BitConverter.ToInt32(p, 8), 512, 32767);
            string Field(int at) => Encoding.Unicode.GetString(p, BitConverter.ToUInt16(p, at), BitConverter.ToUInt16(p, at + 2) * 2);
            // An empty database field in the login record gives master here. SQL Server uses the
            // login's default database instead.
            string db = Field(68) is "" ? "master" : Field(68);
            // A missing database is the only thing that fails a login here; the user name is used
            // only in the error text and the password is never read. SQL Server checks both
            // credentials and fails a wrong pair with error 18456.
            try
            {
                engine = new Engine(dataDir, db);
            }
            catch (SqlError)
            {
                Error(new SqlError(4060, $"Cannot open database \"{db}\" requested by the login. The login failed."));
                Error(new SqlError(18456, $"Login failed for user '{Field(40)}'."));
                Done(0xFD, 2, 0, 0);
                return;
            }
            loginDb = db;
            EnvChange(1, db, "master");
            Token(0xE3, [7, 5, .. Collation, 0]);
            Token(0xAD, [1, (byte)(version >> 24), (byte)(version >> 16), (byte)(version >> 8), (byte)version, .. B("Microsoft SQL Server"), 15, 0, 0x07, 0xD0]);
            if ((p[27] & 0x10) != 0 && version >= 0x74000000)
            {
                w.Write(new byte[] { 0xAE, 0xFF });
            }
            EnvChange(4, size.ToString(), "4096");
            Done(0xFD, 0, 0, 0);
            Send();
            packetSize = size;
        }

        /// <summary>
        /// Runs a batch (or sp_executesql's statement when inProc) and writes its results, DONE tokens and any error.
        /// </summary>
        bool Batch(string sql, Dictionary<string, object> pars, bool inProc)
        {
            var results = new List<StmtResult>();
            SqlError err = null;
            try
            {
                engine.Execute(sql, pars, results.Add);
            }
            catch (Exception e)
            {
                err = e as SqlError ?? new SqlError(50000, e.Message);
            }
            for (int i = 0; i < results.Count; i++)
            {
                var r = results[i];
                if (r.NewCatalog != null)
                {
                    EnvChange(1, r.NewCatalog, loginDb);
                }
                if (r.Names != null)
                {
                    Rows(r);
                }
                bool more = inProc || err != null || i < results.Count - 1;
                Done(inProc ? (byte)0xFF : (byte)0xFD, (more ? 1 : 0) | (r.Count >= 0 ? 0x10 : 0), r.Names != null ? 0xC1 : 0, r.Count);
            }
            if (err != null)
            {
                Error(err);
            }
            if (!inProc && (err != null || results.Count == 0))
            {
                Done(0xFD, err != null ? 2 : 0, 0, 0);
            }
            return err == null;
        }

        /// <summary>
        /// RPC: sp_executesql (id 10 or by name) with parameters by name, and sp_reset_connection.
        /// </summary>
        void Rpc(byte[] p, int pos)
        {
            while (pos < p.Length)
            {
                int nl = BitConverter.ToUInt16(p, pos);
                string name = nl == 0xFFFF ? (BitConverter.ToUInt16(p, pos + 2) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(p, pos + 2))
                    : Encoding.Unicode.GetString(p, pos + 2, nl * 2).ToLowerInvariant().Replace("dbo.", "");
                pos += 4 + (nl == 0xFFFF ? 2 : nl * 2);
                var args = new List<KeyValuePair<string, object>>();
                bool ok = true;
                try
                {
                    while (pos < p.Length && p[pos] != 0x80 && p[pos] < 0xFE)
                    {
                        string pn = Encoding.Unicode.GetString(p, pos + 1, p[pos] * 2);
                        pos += 2 + p[pos] * 2;
                        args.Add(new KeyValuePair<string, object>(pn.TrimStart('@'), Param(p, ref pos)));
                    }
                    if (name == "sp_executesql" && args.Count > 0 && args[0].Value is string sql)
                    {
                        var pars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        // The first two arguments, the statement and the parameter definition
                        // string, are skipped, and the definition is never parsed. Values bind by
                        // name alone, with the types they arrived in. SQL Server checks the passed
                        // parameters against the declared ones.
                        for (int i = 2; i < args.Count; i++)
                        {
                            pars[args[i].Key] = args[i].Value;
                        }
                        ok = Batch(sql, pars, true);
                    }
                    else if (name != "sp_reset_connection")
                    {
                        // Only sp_executesql and sp_reset_connection are known here. Any other
                        // procedure, including SQL Server's own system procedures such as
                        // sp_prepare and sp_execute, gets error 2812.
                        throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
                    }
                }
                catch (SqlError e)
                {
                    Error(e);
                    ok = false;
                    pos = p.Length;
                }
                w.Write(new byte[] { 0x79, 0, 0, 0, 0 });
                Done(0xFE, (ok ? 0 : 2) | (pos >= p.Length - 1 ? 0 : 1), 0, 0);
                pos++;
            }
        }

        /// <summary>
        /// One RPC parameter value (type info, then data) as long, double, string, byte[] or null; datetime as text.
        /// </summary>
        object Param(byte[] p, ref int pos)
        {
            byte type = p[pos++];
            if (type is 0x26 or 0x68 or 0x6D or 0x6F or 0x6A or 0x6C)
            {
                int scale = type is 0x6A or 0x6C ? p[pos + 2] : 0;
                pos += type is 0x6A or 0x6C ? 3 : 1;
                int len = p[pos++], at = pos;
                pos += len;
                // Decimal and numeric values become a double divided by ten to the scale, so
                // digits beyond double precision are lost. SQL Server keeps the exact value.
                return len == 0 ? null : type switch
                {
                    0x6D => len == 4 ? BitConverter.ToSingle(p, at) : BitConverter.ToDouble(p, at),
                    0x6F => Epoch.AddDays(BitConverter.ToInt32(p, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(p, at + 4) / 0.3)).ToString("yyyy-MM-dd HH:mm:ss.fff", Inv).Replace(".000", ""),
                    0x6A or 0x6C => (double)new System.Numerics.BigInteger(p.AsSpan(at + 1, len - 1), true) / Math.Pow(10, scale) * (p[at] == 1 ? 1 : -1),
                    _ => len switch { 1 => (long)p[at], 2 => (long)BitConverter.ToInt16(p, at), 4 => (long)BitConverter.ToInt32(p, at), _ => BitConverter.ToInt64(p, at) },
                };
            }
            if (type is not (0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0x63))
            {
                // Types SQL Server accepts as RPC parameters but this stub does not read, such as
                // uniqueidentifier, date and datetime2, fail the whole RPC here with error 8016.
                throw new SqlError(8016, $"Parameter type 0x{type:X2} is not supported here.");
            }
            bool ntext = type == 0x63;
            int max = ntext ? 0 : BitConverter.ToUInt16(p, pos);
            pos += (ntext ? 4 : 2) + (type == 0xA5 ? 0 : 5);
            int n = max == 0xFFFF ? 0 : ntext ? BitConverter.ToInt32(p, pos) : BitConverter.ToUInt16(p, pos);
            pos += max == 0xFFFF ? 0 : ntext ? 4 : 2;
            byte[] data = max == 0xFFFF ? Plp(p, ref pos) : n == -1 || (n == 0xFFFF && !ntext) ? null : p[pos..(pos += n)];
            return data == null ? null : type is 0xE7 or 0xEF or 0x63 ? Encoding.Unicode.GetString(data) : type == 0xA5 ? data : Encoding.Latin1.GetString(data);
        }

        /// <summary>
        /// A PLP value (max types): total length, then chunks up to a zero-length one.
        /// </summary>
        static byte[] Plp(byte[] p, ref int pos)
        {
            pos += 8;
            if (BitConverter.ToUInt64(p, pos - 8) == ulong.MaxValue)
            {
                return null;
            }
            var m = new MemoryStream();
            for (int n; (n = BitConverter.ToInt32(p, pos)) != 0; pos += 4 + n)
            {
                m.Write(p, pos + 4, n);
            }
            pos += 4;
            return m.ToArray();
        }

        /// <summary>
        /// Transaction manager requests: begin (5), commit (7) and rollback (8) on the current database.
        /// </summary>
        void Transaction(int req)
        {
            try
            {
                // BEGIN, COMMIT and ROLLBACK run only on the SQLite handle of the current
                // database. Work done in other databases opened by this session is not part of the
                // transaction, unlike a SQL Server transaction, which spans databases.
                engine.Execute(req switch { 5 => "BEGIN", 7 => "COMMIT", 8 => "ROLLBACK", _ => throw new SqlError(50000, $"Transaction request {req} is not supported here.") }, null, _ => { });
                var d = BitConverter.GetBytes(req == 5 ? ++tranId : tranId);
                Token(0xE3, req == 5 ? [8, 8, .. d, 0] : [(byte)(req + 2), 0, 8, .. d]);
                Done(0xFD, 0, 0, 0);
            }
            catch (SqlError x)
            {
                Error(x);
                Done(0xFD, 2, 0, 0);
            }
        }

        /// <summary>
        /// COLMETADATA and ROW tokens of a result set.
        /// </summary>
        void Rows(StmtResult r)
        {
            w.Write((byte)0x81);
            w.Write((ushort)r.Kinds.Length);
            for (int i = 0; i < r.Kinds.Length; i++)
            {
                var k = r.Kinds[i];
                w.Write(0);
                w.Write((ushort)1);
                if (k >= Kind.NVarChar)
                {
                    w.Write(k == Kind.VarBinary ? [0xA5, 0xFF, 0xFF] : [0xE7, .. BitConverter.GetBytes(k == Kind.NVarChar ? (ushort)8000 : (ushort)0xFFFF), .. Collation]);
                }
                else
                {
                    w.Write(k switch { Kind.Bit => (byte)0x68, Kind.Real or Kind.Float => (byte)0x6D, Kind.DateTime => (byte)0x6F, _ => (byte)0x26 });
                    w.Write(Size(k));
                }
                w.Write(B(r.Names[i]?.Length > 128 ? "" : r.Names[i] ?? ""));
            }
            foreach (var row in r.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < r.Kinds.Length; i++)
                {
                    Value(r.Kinds[i], row[i]);
                }
            }
        }

        /// <summary>
        /// Byte size of a fixed-size column type.
        /// </summary>
        static byte Size(Kind k)
        {
            return k switch { Kind.TinyInt or Kind.Bit => 1, Kind.SmallInt => 2, Kind.Int or Kind.Real => 4, _ => 8 };
        }

        /// <summary>
        /// One value of a ROW token, converted to the column's type (null when it does not convert).
        /// </summary>
        void Value(Kind k, object v)
        {
            if (k >= Kind.NVarChar)
            {
                bool chars = k != Kind.VarBinary;
                byte[] data = v == null ? null : !chars && v is byte[] b ? b
                    : (chars ? Encoding.Unicode : Encoding.UTF8).GetBytes(v is double d ? d.ToString("R", Inv) : v is byte[] b2 ? Convert.ToHexString(b2) : Convert.ToString(v, Inv));
                if (k == Kind.NVarChar)
                {
                    int n = Math.Min(data?.Length ?? 0, 8000);
                    w.Write(data == null ? (ushort)0xFFFF : (ushort)n);
                    w.Write(data ?? [], 0, n);
                }
                else
                {
                    w.Write(data == null ? ulong.MaxValue : (ulong)data.Length);
                    w.Write(data == null ? [] : data.Length > 0 ? [.. BitConverter.GetBytes(data.Length), .. data, 0, 0, 0, 0] : [0, 0, 0, 0]);
                }
                return;
            }
            double? num = v is long or double ? Convert.ToDouble(v) : double.TryParse(v as string, NumberStyles.Float, Inv, out double d2) ? d2 : null;
            DateTime? dt = v is string ds && DateTime.TryParse(ds, Inv, DateTimeStyles.None, out DateTime t) ? t : null;
            if (k == Kind.DateTime ? dt == null : num == null)
            {
                w.Write((byte)0);
                return;
            }
            w.Write(Size(k));
            long ticks = k == Kind.DateTime ? (long)Math.Round(dt.Value.TimeOfDay.TotalMilliseconds * 0.3) : 0;
            double x = num ?? 0;
            switch (k)
            {
                case Kind.DateTime: w.Write((dt.Value.Date - Epoch).Days + (ticks >= 25920000 ? 1 : 0)); w.Write((uint)(ticks % 25920000)); break;
                case Kind.Real: w.Write((float)x); break;
                case Kind.Float: w.Write(x); break;
                case Kind.Bit: w.Write((byte)(x != 0 ? 1 : 0)); break;
                case Kind.TinyInt: w.Write((byte)x); break;
                case Kind.SmallInt: w.Write((short)x); break;
                case Kind.Int: w.Write(v is long l1 ? (int)l1 : (int)x); break;
                default: w.Write(v is long l2 ? l2 : (long)x); break;
            }
        }

        /// <summary>
        /// A token with a two-byte length.
        /// </summary>
        void Token(byte token, byte[] body)
        {
            w.Write(token);
            w.Write((ushort)body.Length);
            w.Write(body);
        }

        /// <summary>
        /// A B_VARCHAR: length in characters, then UTF-16.
        /// </summary>
        static byte[] B(string v)
        {
            return [(byte)v.Length, .. Encoding.Unicode.GetBytes(v)];
        }

        /// <summary>
        /// ENVCHANGE with text values: 1 database, 4 packet size.
        /// </summary>
        void EnvChange(byte type, string now, string was)
        {
            Token(0xE3, [type, .. B(now), .. B(was)]);
        }

        /// <summary>
        /// An ERROR token of class 16, so that the client throws SqlException.
        /// </summary>
        void Error(SqlError e)
        {
            Token(0xAA, [.. BitConverter.GetBytes(e.Number), 1, 16, .. BitConverter.GetBytes((ushort)e.Message.Length), .. Encoding.Unicode.GetBytes(e.Message), .. B("SqlServerStandIn"), 0, 1, 0, 0, 0]);
        }

        /// <summary>
        /// DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF); status 1 more, 2 error, 0x10 count valid, 0x20 attention.
        /// </summary>
        void Done(byte token, int status, int cmd, long count)
        {
            w.Write(token);
            w.Write((ushort)status);
            w.Write((ushort)cmd);
            w.Write(Math.Max(count, 0));
        }

        /// <summary>
        /// Sends what has been written as type-4 packets of the negotiated size.
        /// </summary>
        void Send()
        {
            var data = buf.ToArray();
            buf.SetLength(0);
            for (int at = 0, n; at < data.Length; at += n)
            {
                n = Math.Min(packetSize - 8, data.Length - at);
                var pk = new byte[n + 8];
                pk[0] = 4;
                pk[1] = (byte)(at + n >= data.Length ? 1 : 0);
                pk[2] = (byte)((n + 8) >> 8);
                pk[3] = (byte)(n + 8);
                pk[4] = (byte)(spid >> 8);
                pk[5] = (byte)spid;
                pk[6] = ++packetId;
                Array.Copy(data, at, pk, 8, n);
                net.Write(pk);
            }
        }
    }
}
