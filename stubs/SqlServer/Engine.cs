// SQLite side of the SQL Server stand-in: one session's databases (a SQLite file each), statement
// execution, transactions, the sys / INFORMATION_SCHEMA views and the T-SQL functions SQLite lacks.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>An error sent back to the client as an ERROR token with this number and class.</summary>
    internal sealed class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Class;
        public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
    }

    internal sealed class Engine : IDisposable
    {
        public const string VersionText = "Microsoft SQL Server 2016 (RTM) - 13.0.1601.5 (X64), a stand-in on SQLite";

        private const string Columns = "FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%'";
        /// <summary>
        /// Every table and view is shown under schema dbo with schema_id 1. An INTEGER primary key
        /// counts as an identity column. SQL Server keeps real schemas and marks only declared
        /// IDENTITY columns.
        /// </summary>
        private const string Views =
            "CREATE TEMP TABLE sys_databases (name nvarchar(128) COLLATE NOCASE, database_id int, state tinyint, state_desc nvarchar(60), " +
            "compatibility_level tinyint, collation_name nvarchar(128), is_read_only bit);" +
            "CREATE TEMP VIEW sys_objects AS SELECT name, rowid AS object_id, 1 AS schema_id, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS type, " +
            "CASE type WHEN 'view' THEN 'VIEW' ELSE 'USER_TABLE' END AS type_desc FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%';" +
            "CREATE TEMP VIEW sys_tables AS SELECT * FROM sys_objects WHERE type = 'U';" +
            "CREATE TEMP VIEW sys_schemas AS SELECT 'dbo' AS name, 1 AS schema_id;" +
            "CREATE TEMP VIEW sys_columns AS SELECT p.name AS name, m.rowid AS object_id, p.cid + 1 AS column_id, p.\"notnull\" = 0 AND p.pk = 0 AS is_nullable, " +
            "p.pk = 1 AND upper(p.type) = 'INTEGER' AS is_identity " + Columns + ";" +
            "CREATE TEMP VIEW INFORMATION_SCHEMA_TABLES AS SELECT '@db' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, " +
            "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM main.sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%';" +
            "CREATE TEMP VIEW INFORMATION_SCHEMA_COLUMNS AS SELECT '@db' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name AS TABLE_NAME, p.name AS COLUMN_NAME, " +
            "p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, CASE p.\"notnull\" WHEN 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, " +
            "__typename(p.type) AS DATA_TYPE, __typelen(p.type) AS CHARACTER_MAXIMUM_LENGTH, p.pk = 1 AND upper(p.type) = 'INTEGER' AS IS_IDENTITY " + Columns + ";";

        private readonly string _folder;
        private readonly Dictionary<string, SqliteConnection> _connections = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);
        private SqliteConnection _tranConnection;
        private long _tranId;
        private Dictionary<string, object> _params = new Dictionary<string, object>();

        /// <summary>The current database, as its file is named.</summary>
        public string Db = "master";
        public int TranCount;
        /// <summary>Where the tokens of the current request go; InProc picks DONEINPROC (RPC) over DONE (batch).</summary>
        public TdsWriter W;
        public bool InProc;

        public Engine(string folder) { _folder = folder; }

        /// <summary>master, tempdb, model and msdb, then one database per .db file of the data folder.</summary>
        public List<string> Databases()
        {
            var list = new List<string> { "master", "tempdb", "model", "msdb" };
            foreach (string f in System.IO.Directory.GetFiles(_folder, "*.db").OrderBy(x => x, StringComparer.Ordinal))
                if (!list.Contains(Path.GetFileNameWithoutExtension(f), StringComparer.OrdinalIgnoreCase))
                    list.Add(Path.GetFileNameWithoutExtension(f));
            return list;
        }

        public string FindDb(string name) => Databases().FirstOrDefault(d => d.Equals(name, StringComparison.OrdinalIgnoreCase));

        private SqliteConnection Conn(string db)
        {
            if (_connections.TryGetValue(db, out SqliteConnection c))
                return c;
            if (db.Length == 0 || db.IndexOfAny(new[] { '/', '\\', '\0' }) >= 0 || db.Contains(".."))
                throw new SqlError(102, "Incorrect database name '" + db + "'.");
            c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(_folder, db + ".db"), Pooling = false, DefaultTimeout = 30 }.ToString());
            c.Open();
            AddFunctions(c);
            Raw(c, "PRAGMA journal_mode=WAL");
            Raw(c, Views.Replace("@db", db.Replace("'", "''")));
            return _connections[db] = c;
        }

        private static object Raw(SqliteConnection c, string sql, params object[] args)
        {
            using (SqliteCommand cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@" + i, args[i]);
                return cmd.ExecuteScalar();
            }
        }

        private void AddFunctions(SqliteConnection c)
        {
            c.CreateFunction<string, object, object>("__convert", (t, v) => Conv.To(t, v, -1), true);
            c.CreateFunction<string, object, object, object>("__convert", (t, v, s) => Conv.To(t, v, Conv.IsNull(s) ? -1 : (int)Conv.ToLong(s)), true);
            c.CreateFunction("__now", () => Conv.Canon(DateTime.Now), false);
            c.CreateFunction("__utcnow", () => Conv.Canon(DateTime.UtcNow), false);
            c.CreateFunction<string, object, object, object>("__dateadd", Conv.DateAdd, true);
            c.CreateFunction<string, object>("__serverproperty", Conv.ServerProperty, true);
            c.CreateFunction<object, object>("__dbid", v => Databases().FindIndex(d => d.Equals(Conv.ToStr(v), StringComparison.OrdinalIgnoreCase)) is int i && i >= 0 ? (object)(long)(i + 1) : null, false);
            c.CreateFunction<object, object>("__objname", v => Conv.IsNull(v) ? null : TSql.Tokenize(Conv.ToStr(v)).LastOrDefault(x => x.Name)?.T, true);
            c.CreateFunction<string, string>("__typename", t => t?.Split('(')[0].Trim().ToLowerInvariant() is string n && n == "integer" ? "int" : t?.Split('(')[0].Trim().ToLowerInvariant(), true);
            c.CreateFunction<string, object>("__typelen", t => t != null && t.Contains("char", StringComparison.OrdinalIgnoreCase) && t.Contains('(') && int.TryParse(t.Split('(', ')')[1], out int n) ? n : null, true);
        }

        #region Statements

        public void Run(string sql, Dictionary<string, object> parameters)
        {
            _params = parameters;
            foreach (Stmt s in TSql.Parse(TSql.Tokenize(sql)))
                Exec(s);
        }

        private void Exec(Stmt s)
        {
            if (s.Body != null)
                s.Body.ForEach(Exec);
            else if (s.T != null)
                Simple(s.T);
            else
            {
                using (SqliteCommand cmd = Command("SELECT CASE WHEN " + new Translator(s.Cond, this).All() + " THEN 1 ELSE 0 END"))
                {
                    Stmt next = Convert.ToInt64(cmd.ExecuteScalar()) == 1 ? s.Then : s.Else;
                    if (next != null)
                        Exec(next);
                }
            }
        }

        private void Simple(List<Tok> t)
        {
            string w = t[0].K == K.Word ? t[0].Up : "", w1 = t.Count > 1 && t[1].K == K.Word ? t[1].Up : "", name = t.Count > 2 ? t[2].T : "";
            var tr = new Translator(t, this);
            switch (w)
            {
                case "USE":
                    Use(t.Count > 1 ? t[1].T : "");
                    return;
                // SET options, DECLAREd variables and PRINT text are dropped and the statement
                // only gets a DONE. SQL Server instead applies the option, holds the variable or
                // sends the message.
                case "SET": case "DECLARE": case "PRINT":
                    break;
                case "BEGIN": Begin(); break;
                case "COMMIT": Commit(); break;
                case "ROLLBACK": Rollback(); break;
                // Every EXEC fails with 2812, system procedures included, unlike SQL Server, which
                // runs any procedure that exists.
                case "EXEC": case "EXECUTE":
                    throw new SqlError(2812, "Could not find stored procedure '" + (t.Count > 1 ? t[1].T : "") + "'.");
                case "TRUNCATE":
                    // TRUNCATE runs as DELETE FROM, so its DONE carries a row count, unlike SQL
                    // Server, whose TRUNCATE TABLE reports none.
                    Query(new Translator(new[] { new Tok(K.Word, "DELETE"), new Tok(K.Word, "FROM") }.Concat(t.Skip(2)).ToList(), this).All(), null, "DELETE");
                    return;
                case "CREATE":
                    if (w1 == "DATABASE")
                    {
                        if (FindDb(name) != null)
                            throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                        Conn(name);
                        break;
                    }
                    // CREATE of procedures, functions, triggers and other objects fails with
                    // 40000, where SQL Server would create them.
                    if (w1 != "VIEW" && w1 != "TABLE" && w1 != "INDEX" && w1 != "UNIQUE" && w1 != "CLUSTERED" && w1 != "NONCLUSTERED")
                        throw new SqlError(40000, "CREATE " + w1 + " is not supported by the SQL Server stand-in.");
                    Query(w1 == "TABLE" ? tr.CreateTable() : w1 == "VIEW" ? tr.All() : tr.CreateIndex(), null, w);
                    return;
                case "ALTER":
                    // Two kinds of ALTER only get a DONE and change nothing: an ALTER of anything
                    // but a table, and one AlterTable gives null for. SQL Server would make the
                    // change.
                    string alter = w1 == "TABLE" ? tr.AlterTable() : null;
                    if (alter == null)
                        break;
                    Query(alter, null, w);
                    return;
                default:
                    tr.FindHints();
                    Query(tr.Statement(), tr, w);
                    return;
            }
            Done(0, -1);
        }

        private SqliteCommand Command(string sql)
        {
            SqliteConnection c = Conn(Db);
            if (sql.Contains("sys_databases", StringComparison.OrdinalIgnoreCase))
            {
                Raw(c, "DELETE FROM temp.sys_databases");
                List<string> dbs = Databases();
                for (int i = 0; i < dbs.Count; i++)
                    Raw(c, "INSERT INTO temp.sys_databases VALUES (@0, @1, 0, 'ONLINE', 130, 'SQL_Latin1_General_CP1_CI_AS', 0)", dbs[i], i + 1);
            }
            SqliteCommand cmd = c.CreateCommand();
            cmd.CommandText = sql;
            foreach (var p in _params)
                cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            return cmd;
        }

        private void Done(int curCmd, long count) => W.Done(InProc ? (byte)0xFF : (byte)0xFD, count >= 0 ? 0x10 : 0, curCmd, Math.Max(count, 0));

        private void Query(string sql, Translator tr, string first)
        {
            using (SqliteCommand cmd = Command(sql))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                if (r.FieldCount == 0)
                {
                    int curCmd = first == "INSERT" ? 0xC3 : first == "DELETE" ? 0xC4 : first == "UPDATE" ? 0xC5 : 0;
                    Done(curCmd, curCmd != 0 ? r.RecordsAffected : -1);
                    return;
                }
                Col[] cols = Types(r, tr);
                var rows = new List<object[]>();
                while (r.Read())
                {
                    var v = new object[r.FieldCount];
                    r.GetValues(v);
                    rows.Add(v);
                }
                for (int i = 0; i < cols.Length; i++)
                    if (cols[i].Type == 0)
                        cols[i] = Col.Infer(rows, i, cols[i].Name);
                // Written aside first, so that a value that fails to convert leaves no half row in the reply.
                var result = new TdsWriter();
                result.ColMetadata(cols);
                foreach (object[] row in rows)
                    result.Row(cols, row);
                W.Bytes(result.ToArray());
                Done(0xC1, rows.Count);
            }
        }

        /// <summary>
        /// Each column's SQL Server type: the declared type of the table column it comes from, else the
        /// hint from the T-SQL text (CAST, COUNT, an alias of a subquery, a column of that name), else
        /// left open (Type 0) for the values to decide.
        /// </summary>
        private Col[] Types(SqliteDataReader r, Translator tr)
        {
            DataTable schema = r.GetSchemaTable();
            var cols = new Col[r.FieldCount];
            bool ordinal = tr?.Items != null && tr.Items.Count == r.FieldCount;
            for (int i = 0; i < cols.Length; i++)
            {
                string table = schema.Rows[i]["BaseTableName"] as string, column = schema.Rows[i]["BaseColumnName"] as string, db = schema.Rows[i]["BaseCatalogName"] as string;
                string decl = string.IsNullOrEmpty(table) || string.IsNullOrEmpty(column) ? null
                    : Raw(Conn(Db), "SELECT type FROM pragma_table_info(@0, @1) WHERE name = @2", table, string.IsNullOrEmpty(db) ? "main" : db, column) as string;
                string name = r.GetName(i);
                Item item = ordinal ? tr.Items[i] : null;
                if (decl == null && tr != null)
                    decl = Resolve(item?.Hint ?? (tr.Aliases.TryGetValue(name, out string h) ? h : null), tr);
                cols[i] = (decl != null ? Col.FromDecl(decl) : null) ?? new Col();
                cols[i].Name = item != null && item.Name == null ? "" : name;
            }
            return cols;
        }

        private string Resolve(string hint, Translator tr)
        {
            for (int n = 0; n < 8 && hint != null && hint.StartsWith("col:", StringComparison.Ordinal); n++)
            {
                string column = hint.Substring(4);
                if (!tr.Aliases.TryGetValue(column, out string h) || h == hint)
                    return Raw(Conn(Db), "SELECT p.type " + Columns + " AND p.name = @0 COLLATE NOCASE LIMIT 1", column) as string;
                hint = h;
            }
            return hint;
        }

        private void Use(string name)
        {
            string db = FindDb(name) ?? throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
            string old = Db;
            Conn(db);
            Db = db;
            W.EnvChange(1, db, old);
            W.Message(false, 5701, 0, "Changed database context to '" + db + "'.");
            Done(0, -1);
        }

        #endregion

        #region Transactions

        /// <summary>BEGIN IMMEDIATE, so that concurrent writers wait for each other instead of failing.</summary>
        public void Begin()
        {
            if (TranCount > 0)
            {
                TranCount++;
                return;
            }
            // The transaction lives on the current database's SQLite connection alone, and COMMIT
            // or ROLLBACK reach only that connection. After a USE inside it, statements run on
            // another file outside the transaction, unlike SQL Server, whose transaction spans
            // every database touched.
            _tranConnection = Conn(Db);
            Raw(_tranConnection, "BEGIN IMMEDIATE");
            TranCount = 1;
            W.EnvChange(8, BitConverter.GetBytes(++_tranId), new byte[0]);
        }

        public void Commit()
        {
            if (TranCount == 0)
                throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (TranCount > 1)
            {
                TranCount--;
                return;
            }
            Raw(_tranConnection, "COMMIT");
            TranCount = 0;
            W.EnvChange(9, new byte[0], BitConverter.GetBytes(_tranId));
        }

        public void Rollback()
        {
            if (TranCount == 0)
                throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            TranCount = 0;
            Raw(_tranConnection, "ROLLBACK");
            W.EnvChange(10, new byte[0], BitConverter.GetBytes(_tranId));
        }

        /// <summary>A pooled connection handed out again: back to the login database, no transaction.</summary>
        public void Reset(string loginDb)
        {
            if (TranCount > 0)
                Raw(_tranConnection, "ROLLBACK");
            TranCount = 0;
            Db = loginDb;
        }

        public void Dispose()
        {
            foreach (SqliteConnection c in _connections.Values)
                c.Dispose();
            _connections.Clear();
        }

        #endregion
    }

    /// <summary>Conversions between T-SQL types as stored in SQLite (datetimes as ISO text), and date functions.</summary>
    internal static class Conv
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly string[] Iso = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMdd HH:mm:ss.FFFFFFF", "HH:mm:ss.FFFFFFF" };
        private static readonly Dictionary<int, string> Styles = new Dictionary<int, string>
        {
            [101] = "MM/dd/yyyy", [102] = "yyyy.MM.dd", [103] = "dd/MM/yyyy", [104] = "dd.MM.yyyy", [105] = "dd-MM-yyyy", [108] = "HH:mm:ss",
            [110] = "MM-dd-yyyy", [111] = "yyyy/MM/dd", [112] = "yyyyMMdd", [120] = "yyyy-MM-dd HH:mm:ss", [121] = "yyyy-MM-dd HH:mm:ss.fff",
            [126] = "yyyy-MM-ddTHH:mm:ss.fff", [23] = "yyyy-MM-dd",
        };
        private static readonly Dictionary<string, string> Parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["yy"] = "year", ["yyyy"] = "year", ["mm"] = "month", ["m"] = "month", ["dd"] = "day", ["d"] = "day", ["wk"] = "week", ["ww"] = "week",
            ["hh"] = "hour", ["mi"] = "minute", ["n"] = "minute", ["ss"] = "second", ["s"] = "second", ["ms"] = "millisecond",
        };

        public static bool IsNull(object v) => v == null || v is DBNull;
        public static string Canon(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fffffff", Inv);
        public static string Canon(TimeSpan t) => t.ToString(@"hh\:mm\:ss\.fffffff", Inv);
        private static string Part(string p) => Parts.TryGetValue(p, out string full) ? full : p.ToLowerInvariant();

        public static long ToLong(object v) => v is long l ? l : v is double d ? (long)Math.Truncate(d)
            : v is string s ? (long)decimal.Truncate(decimal.Parse(s.Trim(), NumberStyles.Float, Inv)) : Convert.ToInt64(v, Inv);

        public static double ToDouble(object v) => v is string s ? double.Parse(s.Trim(), NumberStyles.Float, Inv) : Convert.ToDouble(v, Inv);

        public static DateTime ToDate(object v, int style = -1)
        {
            if (v is long || v is double)
                return new DateTime(1900, 1, 1).AddDays(ToDouble(v));
            string s = ToStr(v).Trim();
            if ((Styles.TryGetValue(style, out string fmt) && DateTime.TryParseExact(s, fmt, Inv, DateTimeStyles.None, out DateTime d))
                || DateTime.TryParseExact(s, Iso, Inv, DateTimeStyles.None, out d) || DateTime.TryParse(s, Inv, DateTimeStyles.None, out d))
                return d;
            throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
        }

        public static TimeSpan ToTime(object v) => v is string s && TimeSpan.TryParse(s, Inv, out TimeSpan t) ? t : ToDate(v).TimeOfDay;

        public static string ToStr(object v, int style = -1)
        {
            if (v is string s)
                return style > 0 && Styles.TryGetValue(style, out string fmt) && DateTime.TryParseExact(s.Trim(), Iso, Inv, DateTimeStyles.None, out DateTime d) ? d.ToString(fmt, Inv) : s;
            return v is double f ? f.ToString("R", Inv) : v is byte[] b ? Encoding.Unicode.GetString(b) : Convert.ToString(v, Inv);
        }

        /// <summary>CAST / CONVERT to a T-SQL type, giving the SQLite value that type is stored as.</summary>
        public static object To(string type, object v, int style)
        {
            if (IsNull(v))
                return null;
            // A character type given without a length is never cut, whereas SQL Server's CAST to
            // varchar or nvarchar without a length keeps at most 30 characters.
            int n = type.Contains('(') && int.TryParse(type.Split('(', ',', ')')[1], out int len) ? len : -1;
            switch (type.Split('(')[0].Trim())
            {
                case "int": case "integer": case "bigint": case "smallint": case "tinyint":
                    return ToLong(v);
                case "bit":
                    return v is string s && (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("false", StringComparison.OrdinalIgnoreCase))
                        ? (s.Length == 4 ? 1L : 0L) : ToDouble(v) != 0 ? 1L : 0L;
                // decimal, numeric and money come back as double, so exact values can lose digits,
                // unlike SQL Server, which keeps them exact.
                case "float": case "real": case "decimal": case "numeric": case "money": case "smallmoney":
                    return ToDouble(v);
                // datetime and smalldatetime keep seven fractional digits, and the result carries
                // no offset. SQL Server rounds datetime to 1/300 second and smalldatetime to the
                // minute.
                case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset":
                    return Canon(ToDate(v, style));
                case "date": return Canon(ToDate(v, style).Date);
                case "time": return Canon(ToTime(v));
                case "uniqueidentifier": return Guid.Parse(ToStr(v)).ToString();
                case "varbinary": case "binary": case "image":
                    return v is byte[] ? v : v is string str ? Encoding.Unicode.GetBytes(str) : BitConverter.GetBytes(ToLong(v)).Reverse().ToArray();
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname": case "xml":
                    string r = ToStr(v, style);
                    return n > 0 && r.Length > n ? r.Substring(0, n) : r;
                default: return v;
            }
        }

        public static object DateAdd(string part, object n, object d)
        {
            if (IsNull(n) || IsNull(d))
                return null;
            DateTime t = ToDate(d);
            long k = ToLong(n);
            // Only these parts are known; quarter, dayofyear, weekday, microsecond and nanosecond
            // give error 155, though SQL Server's DATEADD accepts them.
            return Canon(Part(part) switch
            {
                "year" => t.AddYears((int)k), "month" => t.AddMonths((int)k), "week" => t.AddDays(7 * k), "day" => t.AddDays(k), "hour" => t.AddHours(k), "minute" => t.AddMinutes(k),
                "second" => t.AddSeconds(k), "millisecond" => t.AddMilliseconds(k),
                _ => throw new SqlError(155, "'" + part + "' is not a recognized dateadd option."),
            });
        }

        public static object ServerProperty(string name) => name.ToLowerInvariant() switch
        {
            "productversion" => "13.0.1601.5", "productlevel" => "RTM", "edition" => "Express Edition (64-bit)", "engineedition" => 4L,
            "servername" or "machinename" => Environment.MachineName, "collation" => "SQL_Latin1_General_CP1_CI_AS",
            "isintegratedsecurityonly" or "isclustered" or "isfulltextinstalled" => 0L, _ => null,
        };
    }
}
