// Stand-in for SQL Server Management Objects (SMO), which is not served: the server, its databases
// and tables, and the scripter that scripts a table as CREATE TABLE or its rows as INSERT statements.
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.SqlServer.Management.Smo
{
    /// <summary>
    /// The server behind a connection; its databases are read when first asked for.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Only the data source is kept from the server's connection, unlike SMO, whose Server also
        /// carries the name of the instance it was given.
        /// </summary>
        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
            Databases = new DatabaseCollection(this);
        }

        internal ServerConnection ConnectionContext { get; }

        public DatabaseCollection Databases { get; }

        /// <summary>
        /// The caller's connection string with the catalog set to the given database.
        /// </summary>
        internal string ConnectionStringFor(string database)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionContext.SqlConnectionObject.ConnectionString);
            builder.InitialCatalog = database;
            return builder.ConnectionString;
        }

        internal string Name
        {
            get { return new SqlConnectionStringBuilder(ConnectionContext.SqlConnectionObject.ConnectionString).DataSource; }
        }
    }

    public class DatabaseCollection : IEnumerable<Database>
    {
        private readonly Server _server;

        internal DatabaseCollection(Server server)
        {
            _server = server;
        }

        /// <summary>
        /// Null when the server has no database of that name (compared without case).
        /// </summary>
        public Database this[string name]
        {
            get { return this.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// Each enumeration queries sys.databases again and builds new Database objects, and the
        /// name indexer runs one such query per lookup, unlike SMO, which fills the collection once
        /// and keeps it until refreshed.
        /// </summary>
        public IEnumerator<Database> GetEnumerator()
        {
            List<Database> databases = new List<Database>();
            using (SqlConnection connection = new SqlConnection(_server.ConnectionContext.SqlConnectionObject.ConnectionString))
            using (SqlCommand command = new SqlCommand("SELECT name FROM sys.databases", connection))
            {
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        databases.Add(new Database(_server, reader.GetString(0)));
                }
            }
            return databases.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Database
    {
        internal Database(Server server, string name)
        {
            Parent = server;
            Name = name;
            Tables = new TableCollection(this);
        }

        internal Server Parent { get; }

        public string Name { get; }

        public TableCollection Tables { get; }
    }

    /// <summary>
    /// The database's base tables, in name order, read from INFORMATION_SCHEMA.TABLES on every
    /// enumeration.
    /// </summary>
    public class TableCollection : IEnumerable<Table>
    {
        private readonly Database _database;

        internal TableCollection(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// Tables are read again on every enumeration, unlike SMO, which keeps a table collection
        /// once it is filled.
        /// </summary>
        public IEnumerator<Table> GetEnumerator()
        {
            List<Table> tables = new List<Table>();
            using (SqlConnection connection = new SqlConnection(_database.Parent.ConnectionStringFor(_database.Name)))
            using (SqlCommand command = new SqlCommand("SELECT TABLE_SCHEMA, TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'", connection))
            {
                connection.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        tables.Add(new Table(_database, reader.GetString(1), reader.GetString(0)));
                }
            }
            return tables.OrderBy(t => t.Schema, StringComparer.OrdinalIgnoreCase).ThenBy(t => t.Name, StringComparer.OrdinalIgnoreCase).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Table
    {
        internal Table(Database database, string name, string schema)
        {
            Parent = database;
            Name = name;
            Schema = schema;
        }

        internal Database Parent { get; }

        public string Name { get; }

        public string Schema { get; }

        public Urn Urn
        {
            get
            {
                return new Urn($"Server[@Name='{Quote(Parent.Parent.Name)}']/Database[@Name='{Quote(Parent.Name)}']/Table[@Name='{Quote(Name)}' and @Schema='{Quote(Schema)}']");
            }
        }

        private static string Quote(string value)
        {
            return value.Replace("'", "''");
        }
    }

    /// <summary>
    /// The options the callers set; the others of SMO are not kept.
    /// </summary>
    public class ScriptingOptions
    {
        public string FileName { get; set; }
        public bool EnforceScriptingOptions { get; set; }
        /// <summary>
        /// WithDependencies, ScriptDrops, Indexes and EnforceScriptingOptions are only stored:
        /// nothing in Scripter reads them. No dependent objects, DROP statements or indexes are
        /// scripted, unlike SMO, which acts on each of these options.
        /// </summary>
        public bool WithDependencies { get; set; }
        public bool IncludeHeaders { get; set; }
        public bool ScriptDrops { get; set; }
        public bool AppendToFile { get; set; }
        public bool ScriptSchema { get; set; } = true;
        public bool ScriptData { get; set; }
        public bool Indexes { get; set; }
    }

    /// <summary>
    /// Scripts tables as CREATE TABLE (ScriptSchema) and their rows as INSERT statements
    /// (ScriptData), reading the columns and rows with SELECT * over the server's connection.
    /// </summary>
    public class Scripter
    {
        private readonly Server _server;

        public Scripter(Server server)
        {
            _server = server;
            Options = new ScriptingOptions();
        }

        public ScriptingOptions Options { get; set; }

        /// <summary>
        /// One string per statement; with a FileName each is also written there, one a line,
        /// appended when AppendToFile is set, else the file is started anew.
        /// </summary>
        public IEnumerable<string> EnumScript(Urn[] urns)
        {
            List<string> script = new List<string>();
            foreach (Urn urn in urns)
                script.AddRange(ScriptTable(urn.GetAttribute("Name", "Database"), urn.GetAttribute("Schema", "Table") ?? "dbo", urn.GetAttribute("Name", "Table")));

            if (!string.IsNullOrEmpty(Options.FileName))
            {
                string text = string.Concat(script.Select(s => s + Environment.NewLine));
                if (Options.AppendToFile)
                    File.AppendAllText(Options.FileName, text);
                else
                    File.WriteAllText(Options.FileName, text);
            }
            return script;
        }

        private List<string> ScriptTable(string database, string schema, string table)
        {
            List<string> script = new List<string>();
            string name = Bracket(schema) + "." + Bracket(table);
            using (SqlConnection connection = new SqlConnection(_server.ConnectionStringFor(database)))
            {
                connection.Open();

                // Nullability and identity come from the catalog, as the result's column flags
                // need not carry them.
                Dictionary<string, Tuple<bool, bool>> catalog = new Dictionary<string, Tuple<bool, bool>>(StringComparer.OrdinalIgnoreCase);
                using (SqlCommand command = new SqlCommand("SELECT c.name, c.is_nullable, c.is_identity FROM sys.columns c JOIN sys.tables t ON t.object_id = c.object_id " +
                                                           "JOIN sys.schemas s ON s.schema_id = t.schema_id WHERE t.name = @table AND s.name = @schema", connection))
                {
                    command.Parameters.AddWithValue("@table", table);
                    command.Parameters.AddWithValue("@schema", schema);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            catalog[reader.GetString(0)] = Tuple.Create(Convert.ToBoolean(reader.GetValue(1)), Convert.ToBoolean(reader.GetValue(2)));
                    }
                }

                using (SqlCommand command = new SqlCommand("SELECT * FROM " + name, connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    List<Column> columns = reader.GetSchemaTable().Rows.Cast<DataRow>().Select(row => new Column(row, catalog)).ToList();
                    bool identity = columns.Any(c => c.Identity);

                    if (Options.ScriptSchema)
                    {
                        if (Options.IncludeHeaders)
                            script.Add($"/****** Object:  Table {name}    Script Date: {DateTime.Now.ToString(CultureInfo.CurrentCulture)} ******/");
                        script.Add("CREATE TABLE " + name + "(" + Environment.NewLine
                            + string.Join("," + Environment.NewLine, columns.Select(c => c.Definition)) + Environment.NewLine + ")");
                    }

                    if (Options.ScriptData)
                    {
                        string columnList = string.Join(", ", columns.Select(c => Bracket(c.Name)));
                        List<string> inserts = new List<string>();
                        while (reader.Read())
                        {
                            object[] values = new object[reader.FieldCount];
                            reader.GetValues(values);
                            inserts.Add($"INSERT {name} ({columnList}) VALUES ({string.Join(", ", values.Select(Literal))})");
                        }
                        if (identity && inserts.Count > 0)
                            script.Add($"SET IDENTITY_INSERT {name} ON ");
                        script.AddRange(inserts);
                        if (identity && inserts.Count > 0)
                            script.Add($"SET IDENTITY_INSERT {name} OFF");
                    }
                }
            }
            return script;
        }

        /// <summary>
        /// One result column: its type from the result, NULL and IDENTITY from the catalog.
        /// </summary>
        private class Column
        {
            public Column(DataRow row, Dictionary<string, Tuple<bool, bool>> catalog)
            {
                Name = (string)row["ColumnName"];
                Tuple<bool, bool> entry;
                catalog.TryGetValue(Name, out entry);
                Identity = entry?.Item2 ?? false;
                // SQL Server never lets an identity column hold NULL.
                Nullable = (entry?.Item1 ?? true) && !Identity;

                // e.g. "\t[Name] [nvarchar](max) NULL" or "\t[ID] [int] IDENTITY(1,1) NOT NULL".
                string type = ((string)row["DataTypeName"]).ToLowerInvariant();
                Definition = "\t" + Bracket(Name) + " [" + type + "]";
                int size = row["ColumnSize"] as int? ?? 0;
                // Only these character, binary and decimal types get a length, precision or scale.
                // A datetime2(3) column comes out as bare [datetime2], unlike SMO, which writes
                // [datetime2](3).
                switch (type)
                {
                    case "nvarchar":
                    case "nchar":
                    case "varchar":
                    case "char":
                    case "varbinary":
                    case "binary":
                        Definition += size <= 0 || size > 8000 ? "(max)" : "(" + size + ")";
                        break;
                    case "decimal":
                    case "numeric":
                        Definition += $"({Convert.ToInt32(row["NumericPrecision"])}, {Convert.ToInt32(row["NumericScale"])})";
                        break;
                }
                // Every identity column is scripted as IDENTITY(1,1) whatever its real seed and
                // increment, unlike SMO, which scripts the column's own values.
                if (Identity)
                    Definition += " IDENTITY(1,1)";
                Definition += Nullable ? " NULL" : " NOT NULL";
            }

            public string Name { get; }
            public bool Nullable { get; }
            public bool Identity { get; }
            public string Definition { get; }
        }

        /// <summary>
        /// A value as T-SQL text: N'..' for text, CAST(N'..' AS DateTime) for dates, 0x.. for
        /// binary, invariant numbers, NULL.
        /// </summary>
        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case string s:
                    return "N'" + s.Replace("'", "''") + "'";
                case bool b:
                    return b ? "1" : "0";
                case DateTime d:
                    return "CAST(N'" + d.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "' AS DateTime)";
                case TimeSpan t:
                    return "CAST(N'" + t.ToString("c", CultureInfo.InvariantCulture) + "' AS Time)";
                case byte[] bytes:
                    return "0x" + string.Concat(bytes.Select(x => x.ToString("X2")));
                case Guid g:
                    return "N'" + g + "'";
                case double f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static string Bracket(string identifier)
        {
            return "[" + identifier.Replace("]", "]]") + "]";
        }
    }
}
