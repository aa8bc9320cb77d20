// TDS side of the SQL Server stand-in: packets, PRELOGIN, LOGIN7, SQL batches, RPC (sp_executesql),
// transaction manager requests, and the tokens of the replies (MS-TDS 7.4).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _s;
        private readonly Engine _e;
        private int _packetSize = 4096;
        private string _loginDb = "master";

        public TdsSession(TcpClient client, string folder)
        {
            _client = client;
            _s = client.GetStream();
            _e = new Engine(folder);
        }

        public void Run()
        {
            try
            {
                for (byte[] data; (data = Read(out byte type, out byte status)) != null;)
                {
                    // Status 0x08/0x10: a pooled connection is reused and must be reset.
                    if ((status & 0x18) != 0)
                        _e.Reset(_loginDb);
                    var w = _e.W = new TdsWriter();
                    int size = _packetSize;
                    switch (type)
                    {
                        case 0x12: Prelogin(w); break;
                        case 0x10: size = Login(data, w); break;
                        case 0x01: Batch(data, w); break;
                        case 0x03: Rpc(data, w); break;
                        case 0x0E: Transaction(data, w); break;
                        case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                        default:
                            w.Message(true, 4002, 16, "The incoming tabular data stream (TDS) protocol stream is incorrect.");
                            w.Done(0xFD, 0x02, 0, 0);
                            break;
                    }
                    w.EndMore();
                    Send(w.ToArray());
                    if ((_packetSize = size) == 0)
                        break;
                }
            }
            catch (Exception ex) when (!(ex is IOException) && !(ex is ObjectDisposedException))
            {
                Program.Log("session ended: " + ex);
            }
            catch (Exception) { }
            finally
            {
                _e.Dispose();
                _client.Close();
            }
        }

        #region Packets

        private byte[] Read(out byte type, out byte status)
        {
            type = status = 0;
            var ms = new MemoryStream();
            var h = new byte[8];
            for (bool first = true; ; first = false)
            {
                if (!Fill(h))
                    return null;
                if (first) { type = h[0]; status = h[1]; }
                var body = new byte[((h[2] << 8) | h[3]) - 8];
                if (!Fill(body))
                    return null;
                ms.Write(body, 0, body.Length);
                if ((h[1] & 0x01) != 0)
                    return ms.ToArray();
            }
        }

        private bool Fill(byte[] b)
        {
            for (int o = 0, n; o < b.Length; o += n)
                if ((n = _s.Read(b, o, b.Length - o)) <= 0)
                    return false;
            return true;
        }

        /// <summary>Sends a reply (packet type 0x04) in packets of the negotiated size.</summary>
        private void Send(byte[] msg)
        {
            byte id = 1;
            for (int off = 0; off == 0 || off < msg.Length;)
            {
                int n = Math.Min(_packetSize - 8, msg.Length - off);
                var pk = new byte[n + 8];
                pk[0] = 0x04;
                pk[1] = (byte)(off + n >= msg.Length ? 1 : 0);
                pk[2] = (byte)((n + 8) >> 8);
                pk[3] = (byte)(n + 8);
                // The SPID bytes are fixed, so every session reports the same id (51), whereas SQL
                // Server puts each connection's own session id in this header field.
                pk[5] = 51;
                pk[6] = id++;
                Buffer.BlockCopy(msg, off, pk, 8, n);
                _s.Write(pk, 0, pk.Length);
                if ((off += n) == 0)
                    break;
            }
        }

        /// <summary>Skips ALL_HEADERS (its first 4 bytes are its total length).</summary>
        private static int Headers(byte[] d)
        {
            int total = d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;
            return total >= 4 && total <= d.Length ? total : 0;
        }

        #endregion

        #region Requests

        /// <summary>Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID (empty) and MARS (off).</summary>
        private static void Prelogin(TdsWriter w)
        {
            var options = new[] { new byte[] { 13, 0, 0x06, 0x41, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; offset += options[i++].Length)
            {
                w.U8(i);
                w.U8(offset >> 8); w.U8(offset);
                w.U8(0); w.U8(options[i].Length);
            }
            w.U8(0xFF);
            foreach (byte[] o in options)
                w.Bytes(o);
        }

        /// <summary>Accepts any SQL login whose database exists; returns the packet size to use, 0 to close.</summary>
        private int Login(byte[] d, TdsWriter w)
        {
            string field(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
            int size = BitConverter.ToInt32(d, 8);
            // No password is read or checked, so any user name is accepted as long as the database
            // exists; SQL Server authenticates the LOGIN7 credentials and rejects a wrong password
            // with error 18456.
            string user = field(40), db = field(68), found = _e.FindDb(db.Length == 0 ? "master" : db);
            if (found == null)
            {
                w.Message(true, 4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
                w.Message(true, 18456, 14, "Login failed for user '" + user + "'.");
                w.Done(0xFD, 0x02, 0, 0);
                return 0;
            }
            _e.Db = _loginDb = found;
            size = size < 512 || size > 32767 ? 4096 : size;
            w.EnvChange(1, found, "master");
            w.EnvChange(7, TdsWriter.Collation, new byte[0]);
            w.EnvChange(4, size.ToString(), "4096");
            w.Token(0xAD, b =>
            {
                b.U8(1);
                b.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                b.BStr("Microsoft SQL Server");
                b.Bytes(new byte[] { 13, 0, 0x06, 0x41 });
            });
            w.Done(0xFD, 0, 0, 0);
            return size;
        }

        private void Batch(byte[] d, TdsWriter w)
        {
            int p = Headers(d);
            string sql = Encoding.Unicode.GetString(d, p, d.Length - p);
            _e.InProc = false;
            if (Execute(w, () => _e.Run(sql, new Dictionary<string, object>()), () => sql, 0xFD) && !w.HasDone)
                w.Done(0xFD, 0, 0, 0);
        }

        /// <summary>sp_executesql (ProcID 10 or by name): the statement, its declaration, then the parameters.</summary>
        private void Rpc(byte[] d, TdsWriter w)
        {
            var r = new TdsReader(d, Headers(d));
            _e.InProc = true;
            for (string text = "RPC"; r.P < d.Length;)
            {
                bool ok = Execute(w, () =>
                {
                    int nameLength = r.U16(), procId = nameLength == 0xFFFF ? r.U16() : 0;
                    string proc = nameLength == 0xFFFF ? null : r.Ucs2(nameLength);
                    r.U16();
                    var ps = new List<(string Name, object Value)>();
                    while (r.P < d.Length && d[r.P] != 0xFF && d[r.P] != 0x80 && d[r.P] != 0xFE)
                    {
                        string name = r.Ucs2(r.U8());
                        r.U8();
                        ps.Add((name, r.Value()));
                    }
                    r.P++;
                    // Only sp_executesql can be run; any other procedure, including system
                    // procedures such as sp_prepare or sp_execute that SQL Server runs, gets error
                    // 2812 here.
                    if (procId != 10 && !string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                        throw new SqlError(2812, "Could not find stored procedure '" + (proc ?? "#" + procId) + "'.");
                    text = ps.Count > 0 ? ps[0].Value as string : "";
                    var declared = ps.Count > 1 && ps[1].Value is string decl ? Regex.Matches(decl, @"@\w+").Select(m => m.Value).ToList() : new List<string>();
                    var prms = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 2; i < ps.Count; i++)
                        prms[ps[i].Name.Length > 0 ? ps[i].Name : i - 2 < declared.Count ? declared[i - 2] : "@p" + (i - 2)] = ps[i].Value;
                    _e.Run(text, prms);
                }, () => text, 0xFE);
                if (!ok)
                    break;
                w.U8(0x79);
                w.U32(0);
                w.Done(0xFE, 0, 0, 0);
            }
        }

        /// <summary>Transaction manager: 5 begin, 7 commit, 8 rollback (either may begin the next one).</summary>
        private void Transaction(byte[] d, TdsWriter w)
        {
            var r = new TdsReader(d, Headers(d));
            Execute(w, () =>
            {
                int type = r.U16();
                if (type == 5)
                    _e.Begin();
                else if (type == 7 || type == 8)
                {
                    r.BStr();
                    if (type == 7) _e.Commit();
                    else _e.Rollback();
                    if (r.P < d.Length && (r.U8() & 1) != 0)
                        _e.Begin();
                }
                else
                    throw new SqlError(40000, "Transaction manager request " + type + " is not supported by the SQL Server stand-in.");
                // Only a DONE token answers the request; SQL Server also sends an ENVCHANGE with
                // the transaction descriptor (type 8 on begin, 9 on commit, 10 on rollback), which
                // this stub never writes.
                w.Done(0xFD, 0, 0, 0);
            }, () => "transaction manager request", 0xFD);
        }

        /// <summary>Runs a request; a failure becomes an ERROR token and a DONE with the error flag.</summary>
        private static bool Execute(TdsWriter w, Action action, Func<string> text, byte doneToken)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex) when (!(ex is IOException))
            {
                (int number, byte cls, string message) = Describe(ex);
                Program.Log("error " + number + ": " + message + "\n    in: " + text());
                w.Message(true, number, cls, message);
                w.Done(doneToken, 0x02, 0, 0);
                return false;
            }
        }

        /// <summary>The SQL Server error number, class and text for a failure.</summary>
        private static (int, byte, string) Describe(Exception ex)
        {
            if (ex is SqlError se)
                return (se.Number, se.Class, se.Message);
            Match g, inner = Regex.Match(ex.Message, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
            string m = inner.Success ? inner.Groups[1].Value : ex.Message;
            if ((g = Regex.Match(m, @"no such table: (?:\w+\.)?(.+)")).Success)
                return (208, 16, "Invalid object name '" + g.Groups[1].Value + "'.");
            if ((g = Regex.Match(m, @"no such column: (.+)")).Success)
                return (207, 16, "Invalid column name '" + g.Groups[1].Value + "'.");
            if ((g = Regex.Match(m, @"(?:table|index) ""?(\w+)""? already exists")).Success)
                return (2714, 16, "There is already an object named '" + g.Groups[1].Value + "' in the database.");
            if ((g = Regex.Match(m, @"NOT NULL constraint failed: (\w+)\.(\w+)")).Success)
                return (515, 16, "Cannot insert the value NULL into column '" + g.Groups[2].Value + "', table '" + g.Groups[1].Value + "'; column does not allow nulls.");
            if (m.Contains("UNIQUE constraint failed"))
                return (2627, 14, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key (" + m + ").");
            return m.Contains("syntax error") ? (102, (byte)15, "Incorrect syntax (" + m + ").") : (50000, (byte)16, m);
        }

        #endregion
    }

    /// <summary>A result column's TDS type: the nullable variant of each type, so NULL always fits.</summary>
    internal sealed class Col
    {
        public const byte IntN = 0x26, BitN = 0x68, FltN = 0x6D, DateTimeN = 0x6F, DateTime2N = 0x2A, DateN = 0x28, TimeN = 0x29,
            GuidN = 0x24, NVarChar = 0xE7, VarChar = 0xA7, VarBinary = 0xA5;
        public string Name = "";
        public byte Type, Scale;
        public int Len;
        public bool IsVar => Type == NVarChar || Type == VarChar || Type == VarBinary;

        private Col Set(byte type, int len, byte scale = 0) { Type = type; Len = len; Scale = scale; return this; }

        /// <summary>The column for a declared T-SQL type (nvarchar(50), int, datetime...); null when unknown.</summary>
        public static Col FromDecl(string decl)
        {
            string d = decl.Trim().ToLowerInvariant();
            string[] args = d.Contains('(') ? d.Substring(d.IndexOf('(') + 1).TrimEnd(')').Split(',') : new string[0];
            int n = args.Length > 0 && int.TryParse(args[0], out int x) ? x : -1;
            var c = new Col();
            return d.Split('(')[0].Trim() switch
            {
                "int" or "integer" => c.Set(IntN, 4), "bigint" => c.Set(IntN, 8), "smallint" => c.Set(IntN, 2), "tinyint" => c.Set(IntN, 1),
                "bit" => c.Set(BitN, 1), "float" or "double" => c.Set(FltN, 8), "real" => c.Set(FltN, 4),
                "datetime" or "smalldatetime" => c.Set(DateTimeN, 8), "datetime2" or "datetimeoffset" => c.Set(DateTime2N, 8, 7),
                "date" => c.Set(DateN, 3), "time" => c.Set(TimeN, 5, 7), "uniqueidentifier" => c.Set(GuidN, 16),
                "nvarchar" or "nchar" => c.Set(NVarChar, n > 0 && n <= 4000 ? n * 2 : 0xFFFF), "sysname" => c.Set(NVarChar, 256),
                "ntext" or "xml" or "text" => c.Set(NVarChar, 0xFFFF), "varchar" or "char" => c.Set(VarChar, n > 0 && n <= 8000 ? n : 0xFFFF),
                "varbinary" or "binary" => c.Set(VarBinary, n > 0 && n <= 8000 ? n : 0xFFFF),
                "image" or "timestamp" or "rowversion" => c.Set(VarBinary, 0xFFFF),
                _ => null,
            };
        }

        /// <summary>A column of an expression with no type hint, typed by its values as SQL Server would.</summary>
        public static Col Infer(List<object[]> rows, int i, string name)
        {
            var values = rows.Select(r => r[i]).Where(v => !Conv.IsNull(v)).ToList();
            var c = new Col { Name = name };
            if (values.Count == 0 || values[0] is long)
                return c.Set(IntN, values.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? 4 : 8);
            if (values[0] is double)
                return c.Set(FltN, 8);
            if (values[0] is byte[])
                return c.Set(VarBinary, values.All(v => v is byte[] b && b.Length <= 8000) ? 8000 : 0xFFFF);
            return c.Set(NVarChar, values.All(v => Conv.ToStr(v).Length <= 4000) ? 8000 : 0xFFFF);
        }
    }

    internal sealed class TdsWriter
    {
        /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly MemoryStream _m = new MemoryStream();
        private int _lastDone = -1;

        public byte[] ToArray() => _m.ToArray();
        public bool HasDone => _lastDone >= 0;
        public void U8(int v) => _m.WriteByte((byte)v);
        public void U16(int v) => Le(v, 2);
        public void U32(long v) => Le(v, 4);
        public void Le(long v, int n) { for (int i = 0; i < n; i++) U8((int)(v >> (8 * i))); }
        public void Bytes(byte[] b) => _m.Write(b, 0, b.Length);
        public void BStr(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>A token with a 2-byte length before its body.</summary>
        public void Token(byte token, Action<TdsWriter> body)
        {
            var b = new TdsWriter();
            body(b);
            U8(token);
            U16((int)b._m.Length);
            Bytes(b.ToArray());
        }

        /// <summary>DONE / DONEPROC / DONEINPROC, marked "more follows" until EndMore clears the last one.</summary>
        public void Done(byte token, int status, int curCmd, long count)
        {
            U8(token);
            _lastDone = (int)_m.Position;
            U16(status | 0x01);
            U16(curCmd);
            Le(count, 8);
        }

        public void EndMore()
        {
            if (_lastDone >= 0)
                _m.GetBuffer()[_lastDone] &= 0xFE;
        }

        public void EnvChange(byte type, string now, string old) => Token(0xE3, b => { b.U8(type); b.BStr(now); b.BStr(old); });

        public void EnvChange(byte type, byte[] now, byte[] old) => Token(0xE3, b => { b.U8(type); b.U8(now.Length); b.Bytes(now); b.U8(old.Length); b.Bytes(old); });

        /// <summary>An ERROR (0xAA) or INFO (0xAB) token.</summary>
        public void Message(bool error, int number, byte cls, string text) => Token(error ? (byte)0xAA : (byte)0xAB, b =>
        {
            b.U32(number);
            // The state is always 1; SQL Server reports the error's actual state here.
            b.U8(1);
            b.U8(cls);
            b.U16(text.Length);
            b.Bytes(Encoding.Unicode.GetBytes(text));
            b.BStr("SQLSTANDIN");
            b.BStr("");
            // The line number is always 1, and the server name above is a fixed text; SQL Server
            // gives its own instance name and the line in the batch where the error arose.
            b.U32(1);
        });

        public void ColMetadata(Col[] cols)
        {
            U8(0x81);
            U16(cols.Length);
            foreach (Col c in cols)
            {
                U32(0);
                // Every column is flagged nullable, with user type 0, whatever its declaration;
                // SQL Server sets these flags from the column's actual nullability.
                U16(0x01);
                U8(c.Type);
                if (c.Type == Col.TimeN || c.Type == Col.DateTime2N) U8(c.Scale);
                else if (c.IsVar) U16(c.Len);
                else if (c.Type != Col.DateN) U8(c.Len);
                if (c.Type == Col.NVarChar || c.Type == Col.VarChar) Bytes(Collation);
                BStr(c.Name);
            }
        }

        public void Row(Col[] cols, object[] values)
        {
            U8(0xD1);
            for (int i = 0; i < cols.Length; i++)
                Value(cols[i], values[i]);
        }

        private void Value(Col c, object v)
        {
            if (Conv.IsNull(v))
            {
                Le(-1, !c.IsVar ? 0 : c.Len == 0xFFFF ? 8 : 2);
                if (!c.IsVar) U8(0);
                return;
            }
            DateTime dt = c.Type == Col.DateTimeN || c.Type == Col.DateTime2N || c.Type == Col.DateN ? Conv.ToDate(v) : default;
            int days = (dt.Date - DateTime.MinValue).Days;
            switch (c.Type)
            {
                case Col.IntN: U8(c.Len); Le(Conv.ToLong(v), c.Len); return;
                case Col.BitN: U8(1); U8(Conv.ToLong(v) != 0 ? 1 : 0); return;
                case Col.FltN:
                    U8(c.Len);
                    Bytes(c.Len == 4 ? BitConverter.GetBytes((float)Conv.ToDouble(v)) : BitConverter.GetBytes(Conv.ToDouble(v)));
                    return;
                case Col.DateTimeN:
                    // Days since 1900-01-01 and 1/300 seconds since midnight.
                    long t300 = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    U8(8);
                    U32((dt.Date - new DateTime(1900, 1, 1)).Days + (t300 >= 25920000 ? 1 : 0));
                    U32(t300 >= 25920000 ? 0 : t300);
                    return;
                case Col.DateTime2N: U8(8); Le(dt.TimeOfDay.Ticks, 5); Le(days, 3); return;
                case Col.DateN: U8(3); Le(days, 3); return;
                case Col.TimeN: U8(5); Le(Conv.ToTime(v).Ticks, 5); return;
                case Col.GuidN: U8(16); Bytes((v is byte[] g && g.Length == 16 ? new Guid(g) : Guid.Parse(Conv.ToStr(v))).ToByteArray()); return;
            }
            byte[] data = c.Type == Col.VarBinary ? v as byte[] ?? Encoding.UTF8.GetBytes(Conv.ToStr(v))
                : c.Type == Col.VarChar ? Encoding.Latin1.GetBytes(Conv.ToStr(v)) : Encoding.Unicode.GetBytes(Conv.ToStr(v));
            if (c.Len == 0xFFFF)
            {
                // PLP: total length, one chunk, then the zero-length terminator.
                Le(data.Length, 8);
                if (data.Length > 0)
                    U32(data.Length);
            }
            else
                U16(data.Length);
            Bytes(data);
            if (c.Len == 0xFFFF)
                U32(0);
        }
    }

    /// <summary>Reads RPC and transaction manager requests, and typed RPC parameter values as SQLite values.</summary>
    internal sealed class TdsReader
    {
        private readonly byte[] _d;
        public int P;

        public TdsReader(byte[] d, int p) { _d = d; P = p; }
        public int U8() => _d[P++];
        public int U16() => (int)Le(2);
        public byte[] Take(int n) { var b = new byte[n]; Buffer.BlockCopy(_d, P, b, 0, n); P += n; return b; }
        public string Ucs2(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
        public string BStr() => Ucs2(U8());
        private long Le(int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)_d[P++] << (8 * i); return v; }
        private static string Date(long days, long ticks) => Conv.Canon(DateTime.MinValue.AddDays(days).AddTicks(ticks));

        /// <summary>TYPE_INFO and value of one parameter: integers as long, floats as double, dates as ISO text.</summary>
        public object Value()
        {
            int t = U8();
            switch (t)
            {
                case 0x1F: return null;
                case 0x30: case 0x32: return Le(1);
                case 0x34: return (long)(short)Le(2);
                case 0x38: return (long)(int)Le(4);
                case 0x7F: return Le(8);
                case 0x3B: return (double)BitConverter.ToSingle(Take(4), 0);
                case 0x3E: return BitConverter.ToDouble(Take(8), 0);
                case 0x3D: return Fixed(0x6F, 8);
                case 0x3A: return Fixed(0x6F, 4);
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                    U8();
                    int len = U8();
                    return len == 0 ? null : Fixed(t, len);
                case 0x28:
                    return U8() == 0 ? null : Date(Le(3), 0);
                case 0x29: case 0x2A: case 0x2B:
                    int scale = U8();
                    if (U8() == 0)
                        return null;
                    long ticks = Le(scale <= 2 ? 3 : scale <= 4 ? 4 : 5) * (long)Math.Pow(10, 7 - scale);
                    if (t == 0x29)
                        return Conv.Canon(TimeSpan.FromTicks(ticks));
                    long days = Le(3);
                    // For a datetimeoffset parameter, the offset minutes are added to the UTC time
                    // and the offset itself is dropped, so only a local time without zone is kept;
                    // SQL Server stores the value together with its offset.
                    return Date(days, ticks + (t == 0x2B ? (short)Le(2) * TimeSpan.TicksPerMinute : 0));
                case 0x6A: case 0x6C:
                    // DECIMAL / NUMERIC: precision, scale, then sign and magnitude; stored as a double.
                    U16();
                    int places = U8(), size = U8();
                    if (size == 0)
                        return null;
                    return (U8() == 1 ? 1 : -1) * (double)new BigInteger(Take(size - 1), true, false) / Math.Pow(10, places);
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD: case 0x23: case 0x63: case 0x22:
                    bool isLong = t == 0x23 || t == 0x63 || t == 0x22, binary = t == 0xA5 || t == 0xAD || t == 0x22;
                    int max = (int)Le(isLong ? 4 : 2);
                    if (!binary) Take(5);
                    byte[] b = isLong ? Sized((int)Le(4)) : max == 0xFFFF ? Plp() : Sized((int)Le(2), 0xFFFF);
                    return b == null ? null : binary ? b : t == 0xE7 || t == 0xEF || t == 0x63 ? Encoding.Unicode.GetString(b) : (object)Encoding.Latin1.GetString(b);
                default:
                    throw new SqlError(8009, "The SQL Server stand-in does not read parameters of TDS type 0x" + t.ToString("X2") + ".");
            }
        }

        private object Fixed(int t, int len)
        {
            switch (t)
            {
                case 0x26: return len == 1 ? Le(1) : len == 2 ? (short)Le(2) : len == 4 ? (int)Le(4) : Le(8);
                case 0x68: return Le(1);
                case 0x6D: return len == 4 ? (double)BitConverter.ToSingle(Take(4), 0) : BitConverter.ToDouble(Take(8), 0);
                case 0x24: return new Guid(Take(16)).ToString();
            }
            // DATETIME: days since 1900-01-01 and 1/300 seconds; SMALLDATETIME: days and minutes.
            DateTime day1900 = new DateTime(1900, 1, 1);
            if (len == 4)
                return Conv.Canon(day1900.AddDays(Le(2)).AddMinutes(Le(2)));
            int days = (int)Le(4);
            return Conv.Canon(day1900.AddDays(days).AddTicks((long)Math.Round(Le(4) * (TimeSpan.TicksPerSecond / 300.0))));
        }

        private byte[] Sized(int n, int nullLength = -1) => n == nullLength || n < 0 ? null : Take(n);

        private byte[] Plp()
        {
            if (Le(8) == -1)
                return null;
            var ms = new MemoryStream();
            for (int n = (int)Le(4); n != 0; n = (int)Le(4))
                ms.Write(Take(n), 0, n);
            return ms.ToArray();
        }
    }
}
