// Stand-in for Microsoft SQL Server: runs translated statements on SQLite, one file per database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    /// <summary>
    /// Column types as sent to the client.
    /// </summary>
    enum Kind { TinyInt, SmallInt, Int, BigInt, Bit, Real, Float, DateTime, NVarChar, NVarCharMax, VarBinary }

    /// <summary>
    /// An error reported to the client as an ERROR token with its SQL Server number.
    /// </summary>
    class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    /// <summary>
    /// Outcome of one statement: a result set (Names set), a row count (-1 for none), or a new database.
    /// </summary>
    class StmtResult
    {
        public string[] Names;
        public Kind[] Kinds;
        public List<object[]> Rows;
        public long Count = -1;
        public string NewCatalog;
    }

    /// <summary>
    /// The databases of one client connection: the current one and an open SQLite handle per database used.
    /// </summary>
    class Engine : IDisposable
    {
        static readonly object CreateLock = new();
        readonly string dir;
        readonly Dictionary<string, SqliteConnection> open = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The current database (Initial Catalog, then USE).
        /// </summary>
        public string Catalog;

        public Engine(string dir, string catalog)
        {
            this.dir = dir;
            Handle(catalog);
            Catalog = catalog;
        }

        /// <summary>
        /// The file of a database, matched without regard to case, or null.
        /// </summary>
        string FindDb(string name)
        {
            return Directory.GetFiles(dir, "*.db").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The SQLite handle of a database, opened on first use (WAL, 30 s busy timeout).
        /// </summary>
        sqlite3 Handle(string catalog)
        {
            if (!open.TryGetValue(catalog, out var c))
            {
                string path = FindDb(catalog);
                if (path == null && !catalog.Equals("master", StringComparison.OrdinalIgnoreCase))
                {
                    throw new SqlError(911, $"Database '{catalog}' does not exist. Make sure that the name is entered correctly.");
                }
                c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path ?? Path.Combine(dir, "master.db"), Pooling = false }.ToString());
                c.Open();
                raw.sqlite3_busy_timeout(c.Handle, 30000);
                Query(c.Handle, "PRAGMA journal_mode=WAL", null);
                open[catalog] = c;
            }
            return c.Handle;
        }

        /// <summary>
        /// Back to the login database with no open transaction, as on a pooled connection's reset.
        /// </summary>
        public void Reset(string catalog)
        {
            Catalog = catalog;
            foreach (var c in open.Values.Where(c => raw.sqlite3_get_autocommit(c.Handle) == 0))
            {
                Query(c.Handle, "ROLLBACK", null);
            }
        }

        /// <summary>
        /// Runs every statement of a batch, handing each outcome on; stops at the first error.
        /// </summary>
        public void Execute(string batch, Dictionary<string, object> pars, Action<StmtResult> emit)
        {
            foreach (var st in Translator.Split(batch))
            {
                emit(Run(st, pars));
            }
        }

        /// <summary>
        /// Runs one statement.
        /// </summary>
        public StmtResult Run(List<Tok> tokens, Dictionary<string, object> pars)
        {
            var st = Translator.Translate(tokens);
            switch (st.Op)
            {
                case Op.Use:
                    Handle(st.Text);
                    Catalog = st.Text;
                    return new StmtResult { NewCatalog = st.Text };
                case Op.CreateDb:
                    lock (CreateLock)
                    {
                        if (FindDb(st.Text) != null || !System.Text.RegularExpressions.Regex.IsMatch(st.Text, @"^\w+$"))
                        {
                            throw new SqlError(1801, $"Database '{st.Text}' already exists or is not a valid name.");
                        }
                        File.WriteAllBytes(Path.Combine(dir, st.Text + ".db"), []);
                    }
                    return new StmtResult();
                case Op.Nop:
                    return new StmtResult();
            }
            var db = Handle(Catalog);
            var r = Query(db, st.Text, pars);
            if (r.Names == null && st.Dml)
            {
                r.Count = raw.sqlite3_changes(db);
            }
            return r;
        }

        /// <summary>
        /// Prepares, binds (parameter names without regard to case) and steps SQLite statements; the last result is returned.
        /// </summary>
        static StmtResult Query(sqlite3 db, string sql, Dictionary<string, object> pars)
        {
            var res = new StmtResult();
            while (!string.IsNullOrWhiteSpace(sql))
            {
                if (raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt st, out string tail) != raw.SQLITE_OK)
                {
                    throw Fail(db);
                }
                sql = tail;
                if (st == null || st.IsInvalid)
                {
                    continue;
                }
                using (st)
                {
                    for (int i = 1; i <= raw.sqlite3_bind_parameter_count(st); i++)
                    {
                        string name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string() ?? "?";
                        if (pars == null || !pars.TryGetValue(name.Substring(1), out object v))
                        {
                            throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
                        }
                        _ = v switch
                        {
                            long l => raw.sqlite3_bind_int64(st, i, l),
                            double d => raw.sqlite3_bind_double(st, i, d),
                            string s => raw.sqlite3_bind_text(st, i, s),
                            byte[] b => raw.sqlite3_bind_blob(st, i, b),
                            _ => raw.sqlite3_bind_null(st, i),
                        };
                    }
                    int n = raw.sqlite3_column_count(st), rc;
                    var rows = new List<object[]>();
                    while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
                    {
                        var row = new object[n];
                        for (int i = 0; i < n; i++)
                        {
                            row[i] = raw.sqlite3_column_type(st, i) switch
                            {
                                raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
                                raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
                                raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
                                raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
                                _ => null,
                            };
                        }
                        rows.Add(row);
                    }
                    if (rc != raw.SQLITE_DONE)
                    {
                        throw Fail(db);
                    }
                    if (n > 0)
                    {
                        res = new StmtResult { Names = new string[n], Kinds = new Kind[n], Rows = rows, Count = rows.Count };
                        for (int i = 0; i < n; i++)
                        {
                            res.Names[i] = raw.sqlite3_column_name(st, i).utf8_to_string();
                            res.Kinds[i] = KindOf(raw.sqlite3_column_decltype(st, i).utf8_to_string(), rows, i);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// The client type of a column: from its declared type, else from the values (int when they fit).
        /// </summary>
        static Kind KindOf(string decl, List<object[]> rows, int i)
        {
            string d = decl?.ToLowerInvariant() ?? "";
            bool max = d.Contains("-1") || d.Contains("max");
            switch (d.Split('(')[0].Trim())
            {
                case "int" or "integer": return Kind.Int;
                case "bigint": return Kind.BigInt;
                case "smallint": return Kind.SmallInt;
                case "tinyint": return Kind.TinyInt;
                case "bit": return Kind.Bit;
                case "real": return Kind.Real;
                case "float" or "double" or "decimal" or "numeric" or "money": return Kind.Float;
                case "datetime" or "datetime2" or "date" or "smalldatetime": return Kind.DateTime;
                case "nvarchar" or "varchar" or "nchar" or "char" or "uniqueidentifier": return max ? Kind.NVarCharMax : Kind.NVarChar;
                case "ntext" or "text": return Kind.NVarCharMax;
                case "varbinary" or "binary" or "image" or "blob": return Kind.VarBinary;
            }
            var vals = rows.Select(r => r[i]).ToList();
            return vals.Any(v => v is string) ? Kind.NVarChar : vals.Any(v => v is double) ? Kind.Float : vals.Any(v => v is byte[]) ? Kind.VarBinary
                : vals.Any(v => v is long l && (l < int.MinValue || l > int.MaxValue)) ? Kind.BigInt : Kind.Int;
        }

        /// <summary>
        /// SQLite's error as a SQL Server error with a fitting number.
        /// </summary>
        static SqlError Fail(sqlite3 db)
        {
            string m = raw.sqlite3_errmsg(db).utf8_to_string();
            return new SqlError(m.StartsWith("no such table") ? 208 : m.StartsWith("no such column") ? 207 : m.Contains("already exists") ? 2714 : m.Contains("syntax error") ? 102 : 50000, m);
        }

        public void Dispose()
        {
            foreach (var c in open.Values)
            {
                c.Dispose();
            }
            open.Clear();
        }
    }
}
