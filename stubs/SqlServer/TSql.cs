// T-SQL side of the SQL Server stand-in: tokens, statements (with IF / BEGIN...END), the
// translation of one statement to SQLite, and the SQL Server type each result column should carry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal enum K { Word, Id, Str, Num, Var, Op }

    internal sealed class Tok
    {
        public readonly K K;
        public readonly string T;
        public Tok(K k, string t) { K = k; T = t; }
        public bool Is(string w) => K == K.Word && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
        public bool Op(string o) => K == K.Op && T == o;
        public bool Name => K == K.Word || K == K.Id;
        public string Up => T.ToUpperInvariant();
    }

    /// <summary>A simple statement (T), an IF (Cond, Then, Else) or a BEGIN...END block (Body).</summary>
    internal sealed class Stmt
    {
        public List<Tok> T, Cond;
        public Stmt Then, Else;
        public List<Stmt> Body;
    }

    /// <summary>One item of a SELECT list: its output name (alias or column) and type hint.</summary>
    internal sealed class Item
    {
        public string Name, Hint;
    }

    internal static class TSql
    {
        private static readonly Regex Lexer = new Regex(
            @"\s+|--[^\n]*|/\*[\s\S]*?\*/|(?<s>[Nn]?'(?:[^']|'')*')|(?<i>\[(?:[^\]]|\]\])*\]|""(?:[^""]|"""")*"")|(?<v>@@?[\w@$#]*)" +
            @"|(?<n>0[xX][0-9a-fA-F]*|(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)|(?<w>[\p{L}_#][\w@$#]*)|(?<o><=|>=|<>|!=|\|\||!<|!>|[\s\S])", RegexOptions.Compiled);

        public static List<Tok> Tokenize(string s)
        {
            var list = new List<Tok>();
            for (Match m = Lexer.Match(s); m.Success; m = m.NextMatch())
            {
                string v = m.Value;
                if (m.Groups["s"].Success)
                {
                    int q = v.IndexOf('\'');
                    list.Add(new Tok(K.Str, v.Substring(q + 1, v.Length - q - 2).Replace("''", "'")));
                }
                else if (m.Groups["i"].Success)
                    list.Add(new Tok(K.Id, v.Substring(1, v.Length - 2).Replace(v[0] == '[' ? "]]" : "\"\"", v[0] == '[' ? "]" : "\"")));
                else if (m.Groups["v"].Success) list.Add(new Tok(K.Var, v));
                else if (m.Groups["n"].Success) list.Add(new Tok(K.Num, v));
                else if (m.Groups["w"].Success) list.Add(new Tok(K.Word, v));
                else if (m.Groups["o"].Success) list.Add(new Tok(K.Op, v));
            }
            return list;
        }

        public static List<Stmt> Parse(List<Tok> t)
        {
            var list = new List<Stmt>();
            for (int i = 0; i < t.Count;)
            {
                Stmt s = ParseOne(t, ref i);
                if (s != null)
                    list.Add(s);
            }
            return list;
        }

        private static Stmt ParseOne(List<Tok> t, ref int i)
        {
            while (i < t.Count && (t[i].Op(";") || t[i].Is("GO"))) i++;
            if (i >= t.Count)
                return null;
            if (t[i].Is("IF"))
            {
                var cond = new List<Tok>();
                for (i++; i < t.Count && !(Depth(cond) == 0 && cond.Count > 0 && (StartsStatement(t, i, null) || t[i].Op(";"))); i++)
                    cond.Add(t[i]);
                var s = new Stmt { Cond = cond, Then = ParseOne(t, ref i) };
                int j = i;
                while (j < t.Count && t[j].Op(";")) j++;
                if (j < t.Count && t[j].Is("ELSE"))
                {
                    i = j + 1;
                    s.Else = ParseOne(t, ref i);
                }
                return s;
            }
            if (t[i].Is("BEGIN") && !(i + 1 < t.Count && (t[i + 1].Is("TRAN") || t[i + 1].Is("TRANSACTION"))))
            {
                var block = new Stmt { Body = new List<Stmt>() };
                for (i++; ;)
                {
                    while (i < t.Count && t[i].Op(";")) i++;
                    if (i >= t.Count || t[i].Is("END") && ++i > 0)
                        return block;
                    Stmt s = ParseOne(t, ref i);
                    if (s != null)
                        block.Body.Add(s);
                }
            }
            var st = new List<Tok> { t[i++] };
            for (int d = 0, cases = 0; i < t.Count; i++)
            {
                Tok k = t[i];
                if (d == 0 && (k.Op(";") || k.Is("GO") || ((k.Is("ELSE") || k.Is("END")) && cases == 0) || StartsStatement(t, i, st)))
                    break;
                cases += k.Is("CASE") ? 1 : k.Is("END") ? -1 : 0;
                d += k.Op("(") ? 1 : k.Op(")") ? -1 : 0;
                st.Add(k);
            }
            return new Stmt { T = st };
        }

        private static int Depth(List<Tok> t) => t.Count(x => x.Op("(")) - t.Count(x => x.Op(")"));

        /// <summary>Whether t[i] begins a new statement, T-SQL needing no separator between them.</summary>
        private static bool StartsStatement(List<Tok> t, int i, List<Tok> cur)
        {
            if (t[i].K != K.Word)
                return false;
            string p = i > 0 && t[i - 1].K == K.Word ? t[i - 1].Up : "";
            string first = cur != null && cur[0].K == K.Word ? cur[0].Up : "";
            bool ddl = first == "CREATE" || first == "ALTER";
            switch (t[i].Up)
            {
                case "SELECT":
                    if (p == "UNION" || p == "ALL" || p == "EXCEPT" || p == "INTERSECT" || ddl || first == "WITH")
                        return false;
                    return !(first == "INSERT" && !cur.Any(x => x.Is("VALUES")));
                case "INSERT": case "UPDATE": case "DELETE":
                    return !((p == "ON" || p == "FOR") && ddl);
                case "SET":
                    return !ddl && !(first == "UPDATE" && !cur.Skip(1).Any(x => x.Is("SET")));
                case "IF":
                    return !(p == "TABLE" || p == "VIEW" || p == "INDEX" || p == "DATABASE" || p == "PROCEDURE" || p == "FUNCTION" || p == "TRIGGER");
                case "DROP": return first != "ALTER";
                case "ROLLBACK": return p != "WITH";
                case "CREATE": case "ALTER": case "USE": case "BEGIN": case "COMMIT": case "DECLARE": case "PRINT": case "EXEC": case "EXECUTE": case "TRUNCATE":
                    return true;
                default: return false;
            }
        }
    }

    /// <summary>Translates one T-SQL statement (or condition) to SQLite and works out its column type hints.</summary>
    internal sealed class Translator
    {
        /// <summary>
        /// LEN maps to SQLite length, which counts trailing spaces, while SQL Server's LEN leaves
        /// them out; for example, 'ab  ' gives 4 here and 2 there.
        /// </summary>
        private static readonly Dictionary<string, string> Functions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["ISNULL"] = "ifnull", ["SUBSTRING"] = "substr", ["LEN"] = "length", ["GETDATE"] = "__now", ["SYSDATETIME"] = "__now",
            ["GETUTCDATE"] = "__utcnow", ["SYSUTCDATETIME"] = "__utcnow", ["SCOPE_IDENTITY"] = "last_insert_rowid",
            ["SERVERPROPERTY"] = "__serverproperty", ["DB_ID"] = "__dbid", ["COUNT_BIG"] = "count",
        };
        private static readonly HashSet<string> ListEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "FROM", "INTO", "WHERE", "UNION", "EXCEPT", "INTERSECT", "ORDER", "GROUP", "HAVING", "OPTION", "FOR" };

        private readonly List<Tok> _t;
        private readonly int[] _match;
        private readonly Engine _e;

        /// <summary>The first top-level SELECT's items in order (empty when it has a *).</summary>
        public List<Item> Items;
        /// <summary>Type hints of aliases anywhere in the statement, for columns read through subqueries.</summary>
        public readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Translator(List<Tok> t, Engine e)
        {
            _t = t;
            _e = e;
            _match = Enumerable.Repeat(-1, t.Count).ToArray();
            var open = new Stack<int>();
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Op("(")) open.Push(i);
                else if (t[i].Op(")") && open.Count > 0) { int o = open.Pop(); _match[o] = i; _match[i] = o; }
            }
        }

        private int Match(int i) => _match[i] < 0 ? _t.Count - 1 : _match[i];
        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        public string All() => Sub(0, _t.Count);

        /// <summary>The statement as SQLite text: INSERT gets INTO, DELETE gets FROM.</summary>
        public string Statement()
        {
            if (_t.Count > 1 && _t[0].Is("INSERT") && !_t[1].Is("INTO"))
                return "INSERT INTO " + Sub(1, _t.Count);
            if (_t.Count > 1 && _t[0].Is("DELETE") && !_t[1].Is("FROM"))
                return "DELETE FROM " + Sub(1, _t.Count);
            return All();
        }

        private string Sub(int a, int b)
        {
            var o = new StringBuilder();
            Tr(a, b, o);
            return o.ToString().Trim();
        }

        /// <summary>Translates the tokens a..b of one nesting level; TOP n becomes LIMIT n at its end.</summary>
        private void Tr(int a, int b, StringBuilder o)
        {
            string limit = null;
            for (int i = a; i < b; i++)
            {
                Tok k = _t[i];
                bool call = i + 1 < b && _t[i + 1].Op("(");
                // In the chain below, + becomes || only when a string literal stands next to it.
                // Between two string columns or variables it stays +, which SQLite adds as
                // numbers, while SQL Server joins the strings. Table hints such as WITH (NOLOCK)
                // and COLLATE with its collation name are dropped from the text, so a collation
                // written in a query has no effect here, unlike in SQL Server.
                if (k.Op("("))
                {
                    o.Append('(').Append(Sub(i + 1, Match(i))).Append(") ");
                    i = Match(i);
                }
                else if (k.K == K.Str)
                    o.Append('\'').Append(k.T.Replace("'", "''")).Append("' ");
                else if (k.K == K.Num && k.T.Length > 1 && (k.T[1] == 'x' || k.T[1] == 'X'))
                    o.Append("X'").Append(k.T.Length % 2 == 1 ? "0" : "").Append(k.T.Substring(2)).Append("' ");
                else if (k.K == K.Num)
                    o.Append(k.T).Append(' ');
                else if (k.K == K.Var)
                    o.Append(VarText(k.T)).Append(' ');
                else if (k.Op("+") && ((i > a && _t[i - 1].K == K.Str) || (i + 1 < b && _t[i + 1].K == K.Str)))
                    o.Append("|| ");
                else if (k.K == K.Op)
                    o.Append(k.T).Append(' ');
                else if (k.K == K.Id || (i + 1 < b && _t[i + 1].Op(".")))
                    i = Name(i, b, o);
                else if (call && Function(i, Match(i + 1), o))
                    i = Match(i + 1);
                else if (k.Is("TOP") && i > a && (_t[i - 1].Is("SELECT") || _t[i - 1].Is("DISTINCT") || _t[i - 1].Is("ALL")))
                {
                    int j = i + 1;
                    limit = j < b && _t[j].Op("(") ? Sub(j + 1, Match(j)) : Sub(j, j + 1);
                    j = j < b && _t[j].Op("(") ? Match(j) + 1 : j + 1;
                    // PERCENT and WITH TIES are skipped, so TOP 10 PERCENT yields LIMIT 10 (ten
                    // rows, not ten percent of them), and rows tied with the last one are left
                    // out, unlike in SQL Server.
                    if (j < b && _t[j].Is("PERCENT")) j++;
                    if (j + 1 < b && _t[j].Is("WITH") && _t[j + 1].Is("TIES")) j += 2;
                    i = j - 1;
                }
                else if (k.Is("WITH") && call && i + 2 < b && _t[i + 2].Up.EndsWith("LOCK", StringComparison.Ordinal))
                    i = Match(i + 1);
                else if (k.Is("COLLATE"))
                    i++;
                else if (k.Is("CURRENT_TIMESTAMP"))
                    o.Append("__now() ");
                else
                    o.Append(k.Is("sysdatabases") ? "sys_databases" : k.T).Append(' ');
            }
            if (limit != null)
                o.Append("LIMIT ").Append(limit).Append(' ');
        }

        /// <summary>A dotted name: [db].[dbo].[T] becomes "T", sys.X and INFORMATION_SCHEMA.X the views sys_X.</summary>
        private int Name(int i, int b, StringBuilder o)
        {
            var parts = new List<Tok>();
            int j = i;
            while (j < b && (_t[j].Name || _t[j].Op("*")))
            {
                parts.Add(_t[j++]);
                if (j >= b || !_t[j].Op("."))
                    break;
                for (j++; j < b && _t[j].Op("."); j++)
                    parts.Add(new Tok(K.Id, ""));
            }
            int dbo = parts.FindLastIndex(p => p.T.Length == 0 || p.T.Equals("dbo", StringComparison.OrdinalIgnoreCase));
            if (dbo >= 0 && dbo < parts.Count - 1)
                parts = parts.Skip(dbo + 1).ToList();
            int sys = parts.FindIndex(p => p.T.Equals("sys", StringComparison.OrdinalIgnoreCase) || p.T.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase));
            if (sys >= 0 && sys < parts.Count - 1)
                parts = new[] { new Tok(K.Id, parts[sys].T + "_" + parts[sys + 1].T) }.Concat(parts.Skip(sys + 2)).ToList();
            o.Append(string.Join(".", parts.Select(p => p.Op("*") ? "*" : p.Is("sysdatabases") ? "sys_databases" : Quote(p.T)))).Append(' ');
            return j - 1;
        }

        private string VarText(string v) => v.ToUpperInvariant() switch
        {
            "@@IDENTITY" => "last_insert_rowid()", "@@ROWCOUNT" => "changes()", "@@VERSION" => "'" + Engine.VersionText + "'",
            "@@SERVERNAME" => "'" + Environment.MachineName + "'", "@@SPID" => "51", "@@TRANCOUNT" => _e.TranCount.ToString(), "@@ERROR" => "0",
            _ => v.StartsWith("@@", StringComparison.Ordinal) ? "NULL" : v,
        };

        /// <summary>Splits the tokens a..b at top-level commas.</summary>
        private List<(int A, int B)> Args(int a, int b)
        {
            var list = new List<(int, int)>();
            int start = a;
            for (int i = a; i < b; i++)
            {
                if (_t[i].Op("(")) i = Match(i);
                else if (_t[i].Op(",")) { list.Add((start, i)); start = i + 1; }
            }
            if (b > start)
                list.Add((start, b));
            return list;
        }

        /// <summary>A type written in T-SQL (int, nvarchar(max), decimal(18,2)), lower case.</summary>
        private string TypeText(int a, int b) => string.Concat(_t.Skip(a).Take(b - a).Select(x => x.T)).ToLowerInvariant();

        /// <summary>The index of the last top-level AS in a..b (the one of CAST(x AS type)).</summary>
        private int LastAs(int a, int b)
        {
            int at = -1;
            for (int j = a; j < b; j++)
            {
                if (_t[j].Op("(")) j = Match(j);
                else if (_t[j].Is("AS")) at = j;
            }
            return at;
        }

        private bool Function(int i, int m, StringBuilder o)
        {
            var args = Args(i + 2, m);
            string arg(int n) => n < args.Count ? Sub(args[n].A, args[n].B) : "NULL";
            string rest(int from) => string.Concat(args.Skip(from).Select(x => ", " + Sub(x.A, x.B)));
            string name = _t[i].Up, text;
            switch (name)
            {
                case "CAST": case "TRY_CAST":
                    int at = LastAs(i + 2, m);
                    if (at < 0)
                        return false;
                    text = "__convert('" + TypeText(at + 1, m) + "', " + Sub(i + 2, at) + ")";
                    break;
                case "CONVERT": case "TRY_CONVERT":
                    text = "__convert('" + TypeText(args[0].A, args[0].B) + "'" + rest(1) + ")";
                    break;
                case "DATEADD":
                    text = "__dateadd('" + TypeText(args[0].A, args[0].B) + "'" + rest(1) + ")";
                    break;
                case "OBJECT_ID":
                    text = "(SELECT rowid FROM main.sqlite_master WHERE type IN ('table','view') AND name = __objname(" + arg(0) + "))";
                    break;
                case "DB_NAME": text = "'" + _e.Db.Replace("'", "''") + "'"; break;
                default:
                    if (!Functions.TryGetValue(name, out string f))
                        return false;
                    text = f + "(" + Sub(i + 2, m) + ")";
                    break;
            }
            o.Append(text).Append(' ');
            return true;
        }

        #region Type hints

        public void FindHints()
        {
            for (int i = 0, depth = 0; i < _t.Count; i++)
            {
                depth += _t[i].Op("(") ? 1 : _t[i].Op(")") ? -1 : 0;
                if (!_t[i].Is("SELECT"))
                    continue;
                List<Item> items = SelectItems(i + 1);
                foreach (Item it in items.Where(x => x.Name != null && x.Hint != null && x.Hint != "col:" + x.Name))
                    Aliases.TryAdd(it.Name, it.Hint);
                if (depth == 0 && Items == null)
                    Items = items.Any(x => x.Hint == "*") ? new List<Item>() : items;
            }
        }

        private List<Item> SelectItems(int j)
        {
            int n = _t.Count;
            while (j < n && (_t[j].Is("ALL") || _t[j].Is("DISTINCT"))) j++;
            if (j < n && _t[j].Is("TOP"))
            {
                j = j + 1 < n && _t[j + 1].Op("(") ? Match(j + 1) + 1 : j + 2;
                if (j < n && _t[j].Is("PERCENT")) j++;
                if (j + 1 < n && _t[j].Is("WITH") && _t[j + 1].Is("TIES")) j += 2;
            }
            var items = new List<Item>();
            int start = j;
            for (; j < n; j++)
            {
                Tok k = _t[j];
                if (k.Op("(")) j = Match(j);
                else if (k.Op(")") || k.Op(";") || (k.K == K.Word && ListEnd.Contains(k.T))) break;
                else if (k.Op(",")) { items.Add(ItemOf(start, j)); start = j + 1; }
            }
            items.Add(ItemOf(start, j));
            return items;
        }

        private Item ItemOf(int a, int b)
        {
            string alias = null;
            if (b - a >= 3 && _t[b - 2].Is("AS") && (_t[b - 1].Name || _t[b - 1].K == K.Str))
                alias = _t[(b -= 2) + 1].T;
            else if (b - a >= 2 && _t[b - 1].Name && !_t[b - 2].Op(".") && !_t[b - 1].Is("END") && !_t[b - 1].Is("NULL"))
                alias = _t[--b].T;
            else if (b - a >= 3 && _t[a].Name && _t[a + 1].Op("="))
                alias = _t[(a += 2) - 2].T;
            string hint = HintOf(a, b);
            return new Item { Name = alias ?? (hint != null && hint.StartsWith("col:", StringComparison.Ordinal) && IsChain(a, b) ? hint.Substring(4) : null), Hint = hint };
        }

        private bool IsChain(int a, int b)
        {
            for (int i = a; i < b; i++)
                if ((i - a) % 2 == 0 ? !(_t[i].Name || _t[i].Op("*")) : !_t[i].Op("."))
                    return false;
            return b > a && (b - a) % 2 == 1;
        }

        /// <summary>The type of an expression as far as its text tells: a T-SQL type, "col:Name" or "*".</summary>
        private string HintOf(int a, int b)
        {
            if (b <= a)
                return null;
            Tok f = _t[a];
            if (IsChain(a, b))
                return _t[b - 1].Op("*") ? "*" : f.Is("NULL") ? null : "col:" + _t[b - 1].T;
            if (f.K == K.Var && b - a == 1)
                return f.Up == "@@IDENTITY" ? "numeric(38,0)" : f.Up == "@@ROWCOUNT" || f.Up == "@@SPID" || f.Up == "@@TRANCOUNT" || f.Up == "@@ERROR" ? "int" : null;
            if (f.Op("(") && Match(a) == b - 1)
                return HintOf(a + 1, b - 1);
            if (f.Is("CASE"))
            {
                // The type of the first THEN branch.
                int then = -1;
                for (int i = a + 1; i < b; i++)
                {
                    if (_t[i].Op("(")) i = Match(i);
                    else if (then < 0 && _t[i].Is("THEN")) then = i;
                    else if (then >= 0 && (_t[i].Is("WHEN") || _t[i].Is("ELSE") || _t[i].Is("END"))) return HintOf(then + 1, i);
                }
                return null;
            }
            if (f.K != K.Word || a + 1 >= b || !_t[a + 1].Op("(") || Match(a + 1) != b - 1)
                return null;
            var args = Args(a + 2, b - 1);
            int at = LastAs(a + 2, b - 1);
            return f.Up switch
            {
                "CAST" or "TRY_CAST" => at < 0 ? null : TypeText(at + 1, b - 1),
                "CONVERT" or "TRY_CONVERT" => args.Count > 0 ? TypeText(args[0].A, args[0].B) : null,
                "MAX" or "MIN" or "SUM" or "AVG" or "ISNULL" or "COALESCE" => args.Count > 0 ? HintOf(args[0].A, args[0].B) : null,
                "COUNT" or "DB_ID" or "OBJECT_ID" => "int",
                "COUNT_BIG" => "bigint", "SCOPE_IDENTITY" => "numeric(38,0)", "GETDATE" or "GETUTCDATE" or "DATEADD" => "datetime",
                "SYSDATETIME" or "SYSUTCDATETIME" => "datetime2", "SERVERPROPERTY" or "DB_NAME" => "nvarchar(128)",
                _ => null,
            };
        }

        #endregion

        #region DDL

        /// <summary>CREATE TABLE with the T-SQL column types kept as declared types; IDENTITY becomes the rowid.</summary>
        public string CreateTable()
        {
            var name = new StringBuilder();
            int i = Name(2, _t.Count, name) + 1;
            if (i >= _t.Count || !_t[i].Op("("))
                throw new SqlError(102, "Incorrect syntax near the table name.");
            var columns = new List<(string Name, string Sql, bool Identity, bool Pk)>();
            var constraints = new List<string>();
            List<string> pk = null;
            // Table-level CHECK and INDEX entries fall through every branch below and are dropped,
            // and Column skips column CHECK clauses too, so SQLite never enforces these checks,
            // unlike SQL Server.
            foreach (var (a, b) in Args(i + 1, Match(i)))
            {
                int j = _t[a].Is("CONSTRAINT") ? a + 2 : a;
                if (_t[j].Is("PRIMARY") || _t[j].Is("UNIQUE"))
                {
                    int g = _t.FindIndex(j, x => x.Op("("));
                    var cols = Args(g + 1, Match(g)).Select(x => _t[x.A].T).ToList();
                    if (_t[j].Is("PRIMARY")) pk = cols;
                    else constraints.Add("UNIQUE (" + string.Join(", ", cols.Select(Quote)) + ")");
                }
                else if (_t[j].Is("FOREIGN"))
                    constraints.Add(Sub(j, b));
                else if (!_t[j].Is("CHECK") && !_t[j].Is("INDEX") && j == a)
                    columns.Add(Column(a, b));
            }
            var defs = new List<string>();
            bool identityPk = false;
            foreach (var c in columns)
            {
                bool isPk = c.Pk || (pk != null && pk.Count == 1 && pk[0].Equals(c.Name, StringComparison.OrdinalIgnoreCase));
                // An IDENTITY column becomes the rowid only when it is the key or no key is
                // declared at all. If another column is the primary key, the IDENTITY mark is
                // lost, and the column gets no generated values, unlike in SQL Server.
                identityPk |= c.Identity && (isPk || (pk == null && !columns.Any(x => x.Pk)));
                defs.Add(c.Identity && (isPk || (pk == null && !columns.Any(x => x.Pk))) ? Quote(c.Name) + " Integer NOT NULL PRIMARY KEY AUTOINCREMENT" : c.Sql);
            }
            if (pk != null && !(identityPk && pk.Count == 1))
                defs.Add("PRIMARY KEY (" + string.Join(", ", pk.Select(Quote)) + ")");
            return "CREATE TABLE " + name.ToString().Trim() + " (" + string.Join(", ", defs.Concat(constraints)) + ")";
        }

        /// <summary>One column definition with the clauses SQLite keeps (NOT NULL, DEFAULT, UNIQUE, REFERENCES).</summary>
        private (string Name, string Sql, bool Identity, bool Pk) Column(int a, int b)
        {
            string type = "blob";
            int j = a + 1;
            if (j < b && _t[j].Name && !_t[j].Is("AS"))
            {
                type = _t[j++].T.ToLowerInvariant();
                if (j < b && _t[j].Op("("))
                {
                    string arg = TypeText(j + 1, Match(j));
                    type += "(" + (arg == "max" ? "-1" : arg) + ")";
                    j = Match(j) + 1;
                }
            }
            bool identity = false, pk = false;
            var sql = new StringBuilder(Quote(_t[a].T) + " " + type);
            if (type.Contains("char") || type.StartsWith("text", StringComparison.Ordinal) || type.StartsWith("ntext", StringComparison.Ordinal) || type == "sysname")
                sql.Append(" COLLATE NOCASE");
            for (; j < b; j++)
            {
                switch (_t[j].Up)
                {
                    case "IDENTITY":
                        identity = true;
                        // The seed and increment in IDENTITY(seed, increment) are skipped, so
                        // values start at 1 and step by 1 as SQLite AUTOINCREMENT does, while SQL
                        // Server honours both numbers.
                        if (j + 1 < b && _t[j + 1].Op("(")) j = Match(j + 1);
                        break;
                    case "NOT":
                        if (j + 1 < b && _t[j + 1].Is("NULL") && ++j > 0) sql.Append(" NOT NULL");
                        break;
                    case "PRIMARY":
                        pk = true;
                        sql.Append(" NOT NULL PRIMARY KEY");
                        j++;
                        break;
                    case "UNIQUE": sql.Append(" UNIQUE"); break;
                    // A column COLLATE clause is dropped here, so only the NOCASE collation added
                    // above for character types applies, whatever collation the T-SQL names.
                    case "CONSTRAINT": case "COLLATE": j++; break;
                    case "CHECK": case "WITH":
                        if (j + 1 < b && _t[j + 1].Op("(")) j = Match(j + 1);
                        break;
                    case "DEFAULT":
                        int e = j + 1 + (j + 2 < b && _t[j + 1].Op("-") ? 1 : 0);
                        e = _t[e].Op("(") ? Match(e) : e + 1 < b && _t[e + 1].Op("(") ? Match(e + 1) : e;
                        sql.Append(" DEFAULT (").Append(Sub(j + 1, e + 1)).Append(')');
                        j = e;
                        break;
                    case "REFERENCES":
                        sql.Append(' ').Append(Sub(j, b));
                        j = b;
                        break;
                }
            }
            return (_t[a].T, sql.ToString(), identity, pk);
        }

        /// <summary>CREATE [UNIQUE] [NON]CLUSTERED INDEX name ON table (columns), without the storage options.</summary>
        public string CreateIndex()
        {
            int on = _t.FindIndex(x => x.Is("ON")), g = on < 0 ? -1 : _t.FindIndex(on, x => x.Op("("));
            if (g < 0)
                throw new SqlError(102, "Incorrect syntax in CREATE INDEX.");
            string head = new Translator(_t.Take(on).Where(x => !x.Is("CLUSTERED") && !x.Is("NONCLUSTERED")).ToList(), _e).All();
            return head + " ON " + Sub(on + 1, g) + " (" + Sub(g + 1, Match(g)) + ")";
        }

        /// <summary>ALTER TABLE: ADD column and DROP COLUMN go to SQLite; constraint changes are ignored (null).</summary>
        public string AlterTable()
        {
            var name = new StringBuilder("ALTER TABLE ");
            int i = Name(2, _t.Count, name) + 1;
            if (i + 1 >= _t.Count)
                return null;
            if (_t[i].Is("ADD") && !new[] { "CONSTRAINT", "PRIMARY", "FOREIGN", "UNIQUE", "CHECK" }.Any(_t[i + 1].Is))
                return name + "ADD COLUMN " + Column(i + 1, _t.Count).Sql;
            if (_t[i].Is("DROP") && _t[i + 1].Is("COLUMN"))
                return name + "DROP COLUMN " + Sub(i + 2, _t.Count);
            return null;
        }

        #endregion
    }
}
