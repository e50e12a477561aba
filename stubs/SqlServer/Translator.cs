// Stand-in for Microsoft SQL Server: splits T-SQL batches into statements and turns each into SQLite SQL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// One lexical token: K is w (space), c (comment), s (string), q (quoted name), i (word), p (punctuation).
    /// </summary>
    record struct Tok(char K, string T);

    /// <summary>
    /// What a statement does: plain SQL for SQLite, a change of database, a new database, or nothing.
    /// </summary>
    enum Op { Sql, Use, CreateDb, Nop }

    /// <summary>
    /// A translated statement; Dml marks statements whose changed-row count is reported.
    /// </summary>
    record Stmt(Op Op, string Text, bool Dml);

    /// <summary>
    /// The T-SQL to SQLite translation: only the forms the inspection core and its schema use.
    /// </summary>
    static class Translator
    {
        const RegexOptions Ci = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly Regex Lexer = new Regex(@"\G(?:(?<w>\s+)|(?<c>--[^\n]*|/\*.*?\*/)|(?<s>'(?:[^']|'')*')|(?<q>\[[^\]]*\]|""[^""]*"")|(?<i>[@#$\w][\w@#$]*)|(?<p>.))", RegexOptions.Singleline | RegexOptions.Compiled);
        static readonly Regex IfObject = new Regex(@"^IF\s+OBJECT_ID\s*\(\s*(?<n>@\w+|'(?:[^']|'')*')\s*(?:,\s*'\w+'\s*)?\)\s+IS\s+(?<not>NOT\s+)?NULL\s+SELECT\s+(?<a>.+?)\s+ELSE\s+SELECT\s+(?<b>.+?)\s*$", Ci);
        static readonly Regex Top = new Regex(@"^SELECT\s+(?<d>DISTINCT\s+)?TOP\s*\(?\s*(?<n>\d+)\s*\)?", Ci);
        static readonly Regex DistinctParen = new Regex(@"^SELECT\s+DISTINCT\s*\(\s*(?<c>[\w"".]+)\s*\)", Ci);
        static readonly Regex DeleteJoin = new Regex(@"^DELETE\s+(?!FROM\b)(?<a>[\w""]+)\s+FROM\s+(?<r>.*)$", Ci);
        static readonly Regex Identity = new Regex(@"\b(?:big|small|tiny)?int\s+(?:PRIMARY\s+KEY\s+)?IDENTITY\s*(?:\([^)]*\))?(?:\s+NOT\s+NULL)?(?:\s+PRIMARY\s+KEY)?", Ci);
        static readonly string[] Starters = { "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "ALTER", "USE", "TRUNCATE", "DECLARE", "EXEC", "EXECUTE", "IF", "BEGIN", "COMMIT", "ROLLBACK" };

        /// <summary>
        /// Splits a batch into statements at semicolons and where a new statement plainly begins.
        /// </summary>
        public static List<List<Tok>> Split(string sql)
        {
            var res = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            string first = null, prev = null;
            bool values = false;
            void Flush()
            {
                if (cur.Count > 0)
                {
                    res.Add(cur);
                }
                cur = new List<Tok>();
                first = prev = null;
                values = false;
                depth = 0;
            }
            foreach (Match m in Lexer.Matches(sql))
            {
                char k = "wcsqi".FirstOrDefault(c => m.Groups[c.ToString()].Success, 'p');
                var t = new Tok(k, m.Value);
                string u = k == 'i' ? m.Value.ToUpperInvariant() : null;
                if (k == 'p' && t.T == ";" && depth == 0)
                {
                    Flush();
                    continue;
                }
                if (u != null && depth == 0 && first != null && StartsNew(first, u, values, prev))
                {
                    Flush();
                }
                if (first == null)
                {
                    if (k == 'w' || k == 'c')
                    {
                        continue;
                    }
                    first = u ?? "";
                }
                cur.Add(t);
                depth += t.T == "(" ? 1 : t.T == ")" && depth > 0 ? -1 : 0;
                values |= u == "VALUES" && depth == 0;
                if (k != 'w' && k != 'c')
                {
                    prev = u ?? t.T;
                }
            }
            Flush();
            return res;
        }

        /// <summary>
        /// Whether word u at nesting depth 0 begins a new statement after one that began with first.
        /// </summary>
        static bool StartsNew(string first, string u, bool values, string prev)
        {
            // A statement that begins with IF is split only at a semicolon, so statements that
            // follow it in the batch are joined to it, unlike SQL Server, where IF governs only
            // the statement after its condition and the one after ELSE.
            if (first == "IF")
            {
                return false;
            }
            if (u == "SET")
            {
                return first != "UPDATE";
            }
            if (u == "SELECT")
            {
                return first == "INSERT" ? values : first != "SELECT" || !(prev is "UNION" or "ALL" or "EXCEPT" or "INTERSECT");
            }
            return Array.IndexOf(Starters, u) >= 0;
        }

        /// <summary>
        /// Translates one statement's tokens.
        /// </summary>
        public static Stmt Translate(List<Tok> st)
        {
            var t = new List<Tok>();
            for (int i = 0; i < st.Count; i++)
            {
                var k = st[i];
                if (k.K == 'c')
                {
                    continue;
                }
                if (k.K == 'q' && k.T[0] == '[')
                {
                    k = new Tok('q', "\"" + k.T[1..^1].Replace("\"", "\"\"") + "\"");
                }
                string u = k.T.Trim('"').ToUpperInvariant();
                if (k.K == 'i' && u == "KEY" && !(t.Where(x => x.K != 'w').Select(x => x.T.ToUpperInvariant()).LastOrDefault() is "PRIMARY" or "FOREIGN"))
                {
                    // KEY is reserved in T-SQL: as a name it must be bracketed.
                    throw new SqlError(156, "Incorrect syntax near the keyword 'Key'.");
                }
                if ((k.K == 'i' || k.K == 'q') && u == "DBO" && i + 1 < st.Count && st[i + 1].T == ".")
                {
                    i++;
                    continue;
                }
                if (k.K == 'i' && u == "MAX" && t.Count > 0 && t[^1].T == "(" && i + 1 < st.Count && st[i + 1].T == ")")
                {
                    k = new Tok('p', "-1");
                }
                t.Add(k.K == 'i' && u == "SCOPE_IDENTITY" ? new Tok('i', "last_insert_rowid") : k);
            }
            var words = t.Where(x => x.K != 'w').Select(x => x.T.Trim('"').ToUpperInvariant()).ToList();
            string w0 = words.Count > 0 ? words[0] : "", w1 = words.Count > 1 ? words[1] : "";
            string s = string.Concat(t.Select(x => x.T)).Trim();
            s = w0 == "CREATE" && w1 == "TABLE" ? Identity.Replace(s, "INTEGER PRIMARY KEY AUTOINCREMENT") : s;
            switch (w0)
            {
                case "USE":
                    return new Stmt(Op.Use, Name(t, 1), false);
                case "CREATE" when w1 == "DATABASE":
                    return new Stmt(Op.CreateDb, Name(t, 2), false);
                // Every statement starting with SET does nothing here, unlike SQL Server, which
                // applies the session option or variable assignment.
                case "SET" or "":
                    return new Stmt(Op.Nop, null, false);
                case "BEGIN" or "COMMIT" or "ROLLBACK":
                    return new Stmt(Op.Sql, w0, false);
                case "IF":
                    var m = IfObject.Match(s);
                    // Any other IF form fails with error 102 here, while SQL Server accepts IF
                    // with any condition and any statements.
                    if (!m.Success)
                    {
                        throw new SqlError(102, "Only IF OBJECT_ID(...) IS [NOT] NULL SELECT ... ELSE SELECT ... is supported here.");
                    }
                    string n = m.Groups["n"].Value;
                    return new Stmt(Op.Sql, $"SELECT CASE WHEN {(m.Groups["not"].Success ? "" : "NOT ")}EXISTS (SELECT 1 FROM sqlite_master WHERE type IN ('table','view') AND name = replace(replace(replace(lower({n}),'[',''),']',''),'dbo.','') COLLATE NOCASE) THEN {m.Groups["a"].Value} ELSE {m.Groups["b"].Value} END AS \"\"", false);
                case "SELECT":
                    var top = Top.Match(s);
                    if (top.Success)
                    {
                        s = "SELECT " + top.Groups["d"].Value + s[top.Length..] + " LIMIT " + top.Groups["n"].Value;
                    }
                    return new Stmt(Op.Sql, DistinctParen.Replace(s, "SELECT DISTINCT ${c}"), false);
                case "DELETE":
                    var dj = DeleteJoin.Match(s);
                    if (dj.Success)
                    {
                        string a = dj.Groups["a"].Value, r = dj.Groups["r"].Value;
                        var tm = Regex.Match(r, @"(?:^\s*|\bJOIN\s+|,\s*)(?<t>[\w""]+)(?:\s+AS)?\s+" + Regex.Escape(a) + @"(?![\w""])", Ci);
                        string table = tm.Success ? tm.Groups["t"].Value : a;
                        s = $"DELETE FROM {table} WHERE rowid IN (SELECT {a}.rowid FROM {r})";
                    }
                    return new Stmt(Op.Sql, s, true);
                case "INSERT" or "UPDATE":
                    return new Stmt(Op.Sql, s, true);
                default:
                    return new Stmt(Op.Sql, s, false);
            }
        }

        /// <summary>
        /// The name in the n-th significant token, without quotes.
        /// </summary>
        static string Name(List<Tok> t, int n)
        {
            var x = t.Where(k => k.K != 'w').ElementAtOrDefault(n);
            return x.T?.Trim('"') ?? "";
        }
    }
}
