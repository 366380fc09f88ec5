// Part of a stand-in for Microsoft SQL Server, for running this project here (no SQL Server runs on
// these machines). This file reads the project's T-SQL, translates what SQLite spells differently,
// and runs every statement through SQLite (Microsoft.Data.Sqlite). It keeps stored procedures.
//
// ---------------------------------------------------------------------------------------------
// The T-SQL subset it runs (batches, sp_executesql texts, script files and procedure bodies alike)
// ---------------------------------------------------------------------------------------------
// Scripts: db/<catalog>.sql; a line holding only GO ends a batch.
// Statements: end each one with ';' (a statement may also end right before ELSE or END).
//   Comments -- and /* */ are allowed anywhere.
// Passed to SQLite after translation: SELECT, INSERT, UPDATE, DELETE, WITH ... (CTEs), CREATE TABLE,
//   CREATE INDEX, DROP TABLE. Translated on the way:
//   [name] and "name" quoting (kept), dbo. / [dbo]. prefixes (dropped), N'..' (-> '..'),
//   0x0102.. binary literals (-> X'0102..'), SELECT [DISTINCT] TOP n / TOP (n) (-> LIMIT n at the end of
//   that SELECT), SCOPE_IDENTITY() and @@IDENTITY (-> last_insert_rowid()), @@ROWCOUNT (rows of the
//   previous statement), ISNULL(a,b) (-> ifnull), GETDATE(), GETUTCDATE() (local/UTC time as
//   'yyyy-MM-dd HH:mm:ss.fff' text), NEWID() (GUID text, upper case), LEN(s), CHARINDEX(find, s[, start]),
//   LEFT(s, n), RIGHT(s, n). Functions SQLite already has work as they are: SUBSTRING, UPPER, LOWER,
//   LTRIM, RTRIM, REPLACE, ABS, ROUND, COALESCE, NULLIF, IIF, CONCAT, COUNT, SUM, MIN, MAX, AVG.
//   Not translated: '+' between strings (write CONCAT(a, b)), CAST/CONVERT to datetime, DATEADD/DATEDIFF,
//   MERGE, OUTPUT clauses, UPDATE/DELETE TOP, SELECT ... INTO, temp tables (#t), EXEC inside a body.
// CREATE TABLE: column types are kept as declared (they decide the TDS type of result columns);
//   `int IDENTITY(1,1) PRIMARY KEY` -> INTEGER PRIMARY KEY AUTOINCREMENT (an IDENTITY column must be
//   the PRIMARY KEY); (max) sizes are dropped; CLUSTERED/NONCLUSTERED are dropped; character and
//   uniqueidentifier columns get COLLATE NOCASE (SQL Server's default collation ignores case).
// Stored procedures (CREATE PROCEDURE / CREATE PROC / ALTER PROCEDURE must be the whole batch):
//   CREATE PROCEDURE name @p type [= literal default] [OUTPUT], ... AS [BEGIN] statements [END]
//   (parentheses around the parameter list are allowed). DROP PROCEDURE name. Inside a body, besides
//   the statements above:
//     DECLARE @x type [= expr] [, @y type [= expr]];
//     SET @x = expr;                          (SET NOCOUNT ON|OFF is honoured; other SET options ignored)
//     SELECT @x = expr [, @y = expr] [FROM ... WHERE ...];   (takes the last row; no row: unchanged)
//     IF cond statement-or-BEGIN...END [ELSE statement-or-BEGIN...END]   (cond: any SQLite boolean
//        expression with T-SQL spelling as above, e.g. EXISTS (SELECT ...), @x IS NULL, @a > 0 AND ...)
//     WHILE cond statement-or-BEGIN...END   (no BREAK/CONTINUE)
//     RETURN [expr];   PRINT ...; (ignored)
//   Expressions are evaluated by SQLite as `SELECT expr` with the current variables bound.
//   Variables and parameters keep their declared type (int, bit, float, datetime, nvarchar, ...).
//   Result columns take the TDS type of the declared column type; expressions (no declared type) are
//   typed by their values: integer -> int (bigint if too large), real -> float, text -> nvarchar
//   (text of the form 'yyyy-MM-dd HH:mm:ss.fff' -> datetime), blob -> varbinary; an expression
//   column that is NULL in every row goes out as int. So select table columns directly where the
//   C# casts them ((int), (double), (DateTime), (bool), (byte[])); aggregates lose the declared type.
//   Each INSERT/UPDATE/DELETE reports its own row count (so ExecuteNonQuery sums them); every SELECT
//   that is not an assignment is a result set, also when it has no rows (so NextResult() order holds).
//   BEGIN TRAN / COMMIT are ignored (ROLLBACK is not supported). Every RPC (procedure or sp_executesql) runs in one SQLite transaction,
//   rolled back on error. Parameters sent as DEFAULT take the declared default, else NULL; a parameter
//   not sent at all takes the declared default, else it is error 201 as on SQL Server.
// Values: int/bit as SQLite integers, float as real, datetime as 'yyyy-MM-dd HH:mm:ss.fff' text,
//   uniqueidentifier as GUID text, strings as text, binary as blob.
// ---------------------------------------------------------------------------------------------
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

/// <summary>The TDS column types the stand-in sends back.</summary>
enum TdsType { Int1, Int2, Int4, Int8, Bit, Flt4, Flt8, DateTime, Guid, NVarChar, VarBinary }

record Column(string Name, TdsType Type);

/// <summary>A SQL Server style error: the client turns it into a SqlException.</summary>
sealed class SqlError(int number, string message) : Exception(message) { public int Number = number; }

/// <summary>Where the executor sends its results (the TDS token writer, or nothing for scripts).</summary>
interface IResults
{
    void ResultSet(Column[] cols, List<object[]> rows);
    void Done(ushort curCmd, long count, bool hasCount);
}

sealed class NoResults : IResults
{
    public void ResultSet(Column[] cols, List<object[]> rows) { }
    public void Done(ushort curCmd, long count, bool hasCount) { }
}

/// <summary>One parameter value as it came in an RPC request.</summary>
sealed class RpcParam
{
    public string Name = "";
    public bool ByRef, Default;
    public object Value = DBNull.Value;   // DBNull, long, double, string, byte[]
    public TdsType Type;                  // the TDS type it came as (used for output values of undeclared type)
}

/// <summary>A parameter of a procedure or of an sp_executesql @params list.</summary>
/// <summary>An output parameter's value to send back (RETURNVALUE).</summary>
record OutValue(int Ordinal, string Name, TdsType Type, object Value);

record ParamDecl(string Name, string Type, List<Tok> Default, bool Output);

sealed class Proc { public string Name = ""; public List<ParamDecl> Params = new(); public List<Stmt> Body = new(); }

/// <summary>A served database: one SQLite connection, its procedures, and a lock that serialises access.</summary>
sealed class Catalog
{
    public string Name = "";
    public SqliteConnection Db = null!;
    public readonly Dictionary<string, Proc> Procs = new(StringComparer.OrdinalIgnoreCase);
    public readonly object Lock = new();

    public static Catalog Open(string name)
    {
        var c = new Catalog { Name = name, Db = new SqliteConnection("Data Source=:memory:") };
        c.Db.Open();
        RegisterFunctions(c.Db);
        return c;
    }

    static void RegisterFunctions(SqliteConnection db)
    {
        db.CreateFunction("getdate", () => DateTime.Now.ToString(TSql.DateFormat, CultureInfo.InvariantCulture));
        db.CreateFunction("getutcdate", () => DateTime.UtcNow.ToString(TSql.DateFormat, CultureInfo.InvariantCulture));
        db.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
        db.CreateFunction("len", (object s) => IsNull(s) ? null : (object)(long)Convert.ToString(s, CultureInfo.InvariantCulture)!.TrimEnd(' ').Length, true);
        db.CreateFunction("charindex", (object f, object s) => CharIndex(f, s, 1L), true);
        db.CreateFunction("charindex", (object f, object s, object start) => CharIndex(f, s, start), true);
        db.CreateFunction("tsql_left", (object s, object n) => Cut(s, n, true), true);
        db.CreateFunction("tsql_right", (object s, object n) => Cut(s, n, false), true);
    }

    static bool IsNull(object o) => o is null || o is DBNull;

    static object CharIndex(object find, object s, object start)
    {
        if (IsNull(find) || IsNull(s) || IsNull(start)) return null;
        string f = Convert.ToString(find, CultureInfo.InvariantCulture)!, t = Convert.ToString(s, CultureInfo.InvariantCulture)!;
        int from = Math.Max(0, (int)Convert.ToInt64(start) - 1);
        if (from > t.Length) return 0L;
        return (long)(t.IndexOf(f, from, StringComparison.OrdinalIgnoreCase) + 1);
    }

    static object Cut(object s, object n, bool left)
    {
        if (IsNull(s) || IsNull(n)) return null;
        string t = Convert.ToString(s, CultureInfo.InvariantCulture)!;
        int k = (int)Math.Clamp(Convert.ToInt64(n), 0, t.Length);
        return left ? t.Substring(0, k) : t.Substring(t.Length - k);
    }
}

// ------------------------------------------------------------------ tokens and statements

enum TK { Word, Var, Quoted, Str, Num, Hex, Punct }

sealed record Tok(TK Kind, string Text)
{
    public bool Is(string word) => Kind == TK.Word && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
    public bool IsP(string p) => Kind == TK.Punct && Text == p;
    public override string ToString() => Text;
}

abstract class Stmt { }
sealed class SimpleStmt(List<Tok> t) : Stmt { public List<Tok> T = t; }
sealed class BlockStmt(List<Stmt> body) : Stmt { public List<Stmt> Body = body; }
sealed class IfStmt(List<Tok> cond, Stmt then, Stmt els) : Stmt { public List<Tok> Cond = cond; public Stmt Then = then, Else = els; }
sealed class WhileStmt(List<Tok> cond, Stmt body) : Stmt { public List<Tok> Cond = cond; public Stmt Body = body; }

static class TSql
{
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

    public static List<Tok> Tokenize(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = e < 0 ? n : e + 2; continue;
            }
            int st = i;
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; st = i; }
            if (c == '\'')
            {
                i++;
                while (i < n && !(s[i] == '\'' && (i + 1 >= n || s[i + 1] != '\''))) i += s[i] == '\'' ? 2 : 1;
                if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string.");
                i++; r.Add(new Tok(TK.Str, s[st..i])); continue;
            }
            if (c == '[' || c == '"' || c == '`')
            {
                char close = c == '[' ? ']' : c;
                i++;
                while (i < n && !(s[i] == close && (i + 1 >= n || s[i + 1] != close))) i += s[i] == close ? 2 : 1;
                i = Math.Min(n, i + 1); r.Add(new Tok(TK.Quoted, s[st..i])); continue;
            }
            if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                r.Add(new Tok(TK.Hex, "X'" + s[(st + 2)..i] + "'")); continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                r.Add(new Tok(TK.Num, s[st..i])); continue;
            }
            if (c == '@' || c == '#' || c == '_' || char.IsLetter(c))
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                r.Add(new Tok(c == '@' ? TK.Var : TK.Word, s[st..i])); continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=" or "||" or "==" or "!<" or "!>") { r.Add(new Tok(TK.Punct, two)); i += 2; continue; }
            r.Add(new Tok(TK.Punct, c.ToString())); i++;
        }
        return r;
    }

    /// <summary>Splits a script into batches at lines that hold only GO.</summary>
    public static List<string> SplitGo(string script)
    {
        var batches = new List<string>(); var cur = new StringBuilder();
        foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
        {
            if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) { batches.Add(cur.ToString()); cur.Clear(); }
            else cur.Append(line).Append('\n');
        }
        batches.Add(cur.ToString());
        return batches.Where(b => b.Trim().Length > 0).ToList();
    }

    // ---------------------------------------------------------------- parsing

    static readonly HashSet<string> StmtStart = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "DECLARE", "IF", "WHILE", "BEGIN", "RETURN", "PRINT", "WITH", "CREATE", "DROP", "EXEC", "EXECUTE" };

    sealed class Parser(List<Tok> t)
    {
        public int Pos;
        bool AtEnd => Pos >= t.Count;
        Tok Cur => t[Pos];

        public List<Stmt> List(bool untilEnd)
        {
            var list = new List<Stmt>();
            while (true)
            {
                while (!AtEnd && Cur.IsP(";")) Pos++;
                if (AtEnd)
                {
                    if (untilEnd) throw new SqlError(102, "Incorrect syntax: BEGIN without END.");
                    return list;
                }
                if (untilEnd && Cur.Is("END")) { Pos++; return list; }
                list.Add(Statement());
            }
        }

        Stmt Statement()
        {
            if (Cur.Is("BEGIN") && !(Pos + 1 < t.Count && (t[Pos + 1].Is("TRAN") || t[Pos + 1].Is("TRANSACTION"))))
            { Pos++; return new BlockStmt(List(true)); }
            if (Cur.Is("IF") || Cur.Is("WHILE"))
            {
                bool isIf = Cur.Is("IF"); Pos++;
                var cond = new List<Tok>(); int depth = 0;
                while (!AtEnd && !(depth == 0 && cond.Count > 0 && Cur.Kind == TK.Word && StmtStart.Contains(Cur.Text)))
                {
                    if (Cur.IsP("(")) depth++; else if (Cur.IsP(")")) depth--;
                    cond.Add(t[Pos++]);
                }
                if (cond.Count == 0 || AtEnd) throw new SqlError(102, "Incorrect syntax near IF/WHILE.");
                var body = Statement();
                if (!isIf) return new WhileStmt(cond, body);
                int save = Pos;
                while (!AtEnd && Cur.IsP(";")) Pos++;
                if (!AtEnd && Cur.Is("ELSE")) { Pos++; return new IfStmt(cond, body, Statement()); }
                Pos = save;
                return new IfStmt(cond, body, null);
            }
            var toks = new List<Tok>(); int d = 0, cases = 0;
            while (!AtEnd)
            {
                var c = Cur;
                if (d == 0 && c.IsP(";")) break;
                if (d == 0 && cases == 0 && toks.Count > 0 && (c.Is("ELSE") || c.Is("END"))) break;
                if (c.IsP("(")) d++; else if (c.IsP(")")) d--;
                else if (c.Is("CASE")) cases++; else if (c.Is("END") && cases > 0) cases--;
                toks.Add(c); Pos++;
            }
            if (toks.Count == 0) { Pos++; return new BlockStmt(new()); }
            return new SimpleStmt(toks);
        }
    }

    public static List<Stmt> Parse(List<Tok> t) => new Parser(t).List(false);

    /// <summary>Reads "@a int, @b nvarchar(50) = N'x' OUTPUT, ..." starting at pos; stops at AS or the end.</summary>
    public static List<ParamDecl> ParseParamDecls(List<Tok> t, ref int pos)
    {
        var list = new List<ParamDecl>();
        bool paren = pos < t.Count && t[pos].IsP("(");
        if (paren) pos++;
        while (pos < t.Count && t[pos].Kind == TK.Var)
        {
            string name = t[pos++].Text;
            if (pos < t.Count && t[pos].Is("AS")) pos++;
            var type = new StringBuilder();
            if (pos < t.Count) type.Append(t[pos++].Text);
            if (pos < t.Count && t[pos].IsP("("))
                while (pos < t.Count) { type.Append(t[pos].Text); if (t[pos++].IsP(")")) break; }
            List<Tok> def = null; bool output = false;
            if (pos < t.Count && t[pos].IsP("="))
            {
                pos++; def = new List<Tok>();
                if (pos < t.Count && (t[pos].IsP("-") || t[pos].IsP("+"))) def.Add(t[pos++]);
                if (pos < t.Count) def.Add(t[pos++]);
            }
            while (pos < t.Count && (t[pos].Is("OUT") || t[pos].Is("OUTPUT") || t[pos].Is("READONLY")))
                output |= !t[pos++].Is("READONLY");
            list.Add(new ParamDecl(name, type.ToString(), def, output));
            if (pos < t.Count && t[pos].IsP(",")) pos++; else break;
        }
        if (paren && pos < t.Count && t[pos].IsP(")")) pos++;
        return list;
    }

    // ---------------------------------------------------------------- translation to SQLite

    static string Unquote(Tok t) => t.Kind == TK.Quoted ? t.Text[1..^1] : t.Text;

    /// <summary>Turns a T-SQL statement (tokens) into SQLite text.</summary>
    public static string Translate(List<Tok> src)
    {
        var t = new List<Tok>(src);
        if (t.Count > 1 && t[0].Is("CREATE") && t[1].Is("TABLE")) t = CreateTable(t);
        var sb = new StringBuilder();
        var limits = new Dictionary<int, string>();
        int depth = 0;
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            // dbo.name -> name
            if ((k.Is("dbo") || (k.Kind == TK.Quoted && Unquote(k).Equals("dbo", StringComparison.OrdinalIgnoreCase)))
                && i + 1 < t.Count && t[i + 1].IsP(".")) { i++; continue; }
            if (k.IsP("(")) depth++;
            if (k.IsP(")"))
            {
                if (limits.Remove(depth, out var lim)) sb.Append(" LIMIT ").Append(lim);
                depth--;
            }
            bool call = i + 1 < t.Count && t[i + 1].IsP("(");
            string text = k.Text;
            switch (k.Kind)
            {
                case TK.Var:
                    text = k.Text.ToUpperInvariant() switch
                    {
                        "@@ROWCOUNT" => "@__rowcount",
                        "@@IDENTITY" => "last_insert_rowid()",
                        "@@ERROR" => "0",
                        _ => k.Text.ToLowerInvariant()
                    };
                    break;
                case TK.Word when k.Is("SCOPE_IDENTITY") && call: text = "last_insert_rowid"; break;
                case TK.Word when k.Is("ISNULL") && call: text = "ifnull"; break;
                case TK.Word when k.Is("LEFT") && call: text = "tsql_left"; break;
                case TK.Word when k.Is("RIGHT") && call: text = "tsql_right"; break;
                case TK.Word when k.Is("CLUSTERED") || k.Is("NONCLUSTERED"): continue;
                case TK.Word when k.Is("SELECT"):
                    sb.Append(" SELECT");
                    int j = i + 1;
                    if (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) { sb.Append(' ').Append(t[j].Text); j++; }
                    if (j < t.Count && t[j].Is("TOP"))
                    {
                        j++;
                        string n;
                        if (j < t.Count && t[j].IsP("("))
                        {
                            int e = j, d2 = 0;
                            do { if (t[e].IsP("(")) d2++; else if (t[e].IsP(")")) d2--; e++; } while (e < t.Count && d2 > 0);
                            n = Translate(t.GetRange(j, e - j)); j = e;
                        }
                        else n = t[j++].Text;
                        limits[depth] = n;
                    }
                    i = j - 1;
                    continue;
            }
            sb.Append(' ').Append(text);
        }
        if (limits.Remove(0, out var last)) sb.Append(" LIMIT ").Append(last);
        return sb.ToString().Trim();
    }

    static readonly string[] TextTypes = { "char", "varchar", "nchar", "nvarchar", "text", "ntext", "uniqueidentifier", "sysname" };

    /// <summary>CREATE TABLE: IDENTITY primary keys, (max) sizes, case-insensitive text columns.</summary>
    static List<Tok> CreateTable(List<Tok> t)
    {
        int open = t.FindIndex(x => x.IsP("("));
        if (open < 0) return t;
        var r = t.GetRange(0, open + 1);
        int i = open + 1;
        while (i < t.Count)
        {
            // one column definition or table constraint, up to a comma or the closing parenthesis at depth 1
            var el = new List<Tok>(); int d = 0;
            while (i < t.Count && !(d == 0 && (t[i].IsP(",") || t[i].IsP(")"))))
            {
                if (t[i].IsP("(")) d++; else if (t[i].IsP(")")) d--;
                el.Add(t[i++]);
            }
            r.AddRange(Column(el));
            if (i < t.Count) r.Add(t[i]);
            if (i < t.Count && t[i].IsP(")")) { i++; break; }
            i++;
        }
        return r; // anything after the closing parenthesis (ON [PRIMARY] ...) is dropped
    }

    static List<Tok> Column(List<Tok> el)
    {
        if (el.Count < 2 || el[0].Is("CONSTRAINT") || el[0].Is("PRIMARY") || el[0].Is("UNIQUE") || el[0].Is("FOREIGN") || el[0].Is("CHECK"))
            return el;
        var r = new List<Tok> { el[0] };
        string type = Unquote(el[1]).ToLowerInvariant();
        int i = 2;
        var typeToks = new List<Tok> { el[1] };
        if (i < el.Count && el[i].IsP("("))
        {
            var grp = new List<Tok>();
            while (i < el.Count) { grp.Add(el[i]); if (el[i++].IsP(")")) break; }
            if (!grp.Any(x => x.Is("MAX"))) typeToks.AddRange(grp);
        }
        var rest = el.GetRange(i, el.Count - i);
        int id = rest.FindIndex(x => x.Is("IDENTITY"));
        if (id >= 0)
        {
            int e = id + 1;
            if (e < rest.Count && rest[e].IsP("(")) { while (e < rest.Count && !rest[e].IsP(")")) e++; e++; }
            rest.RemoveRange(id, e - id);
            int pk = rest.FindIndex(x => x.Is("PRIMARY"));
            if (pk < 0 || pk + 1 >= rest.Count || !rest[pk + 1].Is("KEY"))
                throw new SqlError(50000, $"stand-in: IDENTITY column {el[0].Text} must be declared PRIMARY KEY");
            rest.Insert(pk + 2, new Tok(TK.Word, "AUTOINCREMENT"));
            typeToks = new List<Tok> { new(TK.Word, "INTEGER") };
        }
        r.AddRange(typeToks);
        int col = rest.FindIndex(x => x.Is("COLLATE"));
        if (col >= 0 && col + 1 < rest.Count)
            rest[col + 1] = new Tok(TK.Word, rest[col + 1].Text.Contains("_CS", StringComparison.OrdinalIgnoreCase) ? "BINARY" : "NOCASE");
        else if (TextTypes.Contains(type))
            rest.AddRange(new[] { new Tok(TK.Word, "COLLATE"), new Tok(TK.Word, "NOCASE") });
        r.AddRange(rest);
        return r;
    }

    // ---------------------------------------------------------------- types and values

    /// <summary>The TDS type for a declared (T-SQL) type name, or null when not known.</summary>
    public static TdsType? MapType(string decl)
    {
        if (string.IsNullOrEmpty(decl)) return null;
        string d = decl.ToLowerInvariant();
        int p = d.IndexOf('(');
        if (p >= 0) d = d[..p];
        d = d.Trim().Trim('[', ']');
        switch (d)
        {
            case "int": case "integer": return TdsType.Int4;
            case "tinyint": return TdsType.Int1;
            case "smallint": return TdsType.Int2;
            case "bigint": return TdsType.Int8;
            case "bit": return TdsType.Bit;
            case "float": case "double": case "decimal": case "numeric": case "money": case "smallmoney": return TdsType.Flt8;
            case "real": return TdsType.Flt4;
            case "datetime": case "smalldatetime": case "datetime2": case "date": return TdsType.DateTime;
            case "uniqueidentifier": return TdsType.Guid;
            case "binary": case "varbinary": case "image": case "blob": return TdsType.VarBinary;
        }
        if (d.Contains("char") || d.Contains("text") || d == "sysname" || d == "xml") return TdsType.NVarChar;
        return null;
    }

    /// <summary>Converts a value to what a variable of the declared type holds (SQLite-ready).</summary>
    public static object Coerce(string type, object v)
    {
        if (v is null || v is DBNull) return DBNull.Value;
        var inv = CultureInfo.InvariantCulture;
        switch (MapType(type))
        {
            case TdsType.Int1: case TdsType.Int2: case TdsType.Int4: case TdsType.Int8:
                return v switch { long l => l, double x => (long)x, bool b => b ? 1L : 0L, byte[] => throw Conv(type), _ => long.Parse(Convert.ToString(v, inv)!.Trim(), inv) };
            case TdsType.Bit:
                return v switch { long l => l != 0 ? 1L : 0L, double x => x != 0 ? 1L : 0L, bool b => b ? 1L : 0L,
                    string s when s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) => 1L,
                    string s when s.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) => 0L,
                    string s => long.Parse(s.Trim(), inv) != 0 ? 1L : 0L, _ => throw Conv(type) };
            case TdsType.Flt4: case TdsType.Flt8:
                return v switch { long l => (double)l, double x => x, byte[] => throw Conv(type), _ => double.Parse(Convert.ToString(v, inv)!.Trim(), inv) };
            case TdsType.DateTime:
                return v switch { DateTime dt => dt.ToString(DateFormat, inv), string s => ParseDate(s).ToString(DateFormat, inv), _ => throw Conv(type) };
            case TdsType.Guid:
                return v switch { Guid g => g.ToString(), string s => Guid.Parse(s).ToString(), byte[] b when b.Length == 16 => new Guid(b).ToString(), _ => throw Conv(type) };
            case TdsType.NVarChar:
                return v switch { string s => s, byte[] => throw Conv(type), double x => x.ToString("R", inv), _ => Convert.ToString(v, inv)! };
            case TdsType.VarBinary:
                return v is byte[] ? v : throw Conv(type);
            default: return v;
        }
    }

    static SqlError Conv(string type) => new(257, $"Implicit conversion to {type} is not allowed.");

    public static DateTime ParseDate(string s) =>
        DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
}

/// <summary>A variable or parameter while a batch or procedure runs.</summary>
sealed class Var(string type, object value)
{
    public string Type = type;
    public object Value = value;
}

/// <summary>Runs parsed statements of one request (a batch, an sp_executesql call, a procedure call).</summary>
sealed class Executor(Catalog cat, IResults res)
{
    public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
    public readonly Dictionary<string, Var> Vars = new(StringComparer.OrdinalIgnoreCase);
    public SqliteTransaction Tx;
    public int ReturnStatus;
    long rowcount;
    bool nocount;

    sealed class ReturnSignal : Exception { }

    // ---------------------------------------------------------------- entry points

    /// <summary>A client SQL batch or one batch of a script (autocommit, as SQL Server does).</summary>
    public void RunBatch(string text)
    {
        var t = TSql.Tokenize(text);
        if (t.Count > 1 && (t[0].Is("CREATE") || t[0].Is("ALTER")) && (t[1].Is("PROC") || t[1].Is("PROCEDURE")))
        { DefineProc(t); return; }
        Run(TSql.Parse(t));
    }

    /// <summary>Runs statements in one transaction; rolls back on error.</summary>
    public void RunInTransaction(List<Stmt> body)
    {
        Tx = cat.Db.BeginTransaction();
        try { Run(body); Tx.Commit(); }
        catch { Tx.Rollback(); throw; }
        finally { Tx.Dispose(); Tx = null; }
    }

    public void Run(List<Stmt> body)
    {
        try { foreach (var s in body) Exec(s); }
        catch (ReturnSignal) { }
    }

    void DefineProc(List<Tok> t)
    {
        int pos = 2;
        string name = ProcName(t, ref pos);
        var p = new Proc { Name = name, Params = TSql.ParseParamDecls(t, ref pos) };
        if (pos < t.Count && t[pos].Is("WITH")) while (pos < t.Count && !t[pos].Is("AS")) pos++;
        if (pos >= t.Count || !t[pos].Is("AS")) throw new SqlError(156, $"Incorrect syntax in CREATE PROCEDURE {name}: AS expected.");
        p.Body = TSql.Parse(t.GetRange(pos + 1, t.Count - pos - 1));
        cat.Procs[name] = p;
    }

    static string ProcName(List<Tok> t, ref int pos)
    {
        string name = "";
        while (pos < t.Count && (t[pos].Kind is TK.Word or TK.Quoted))
        {
            name = t[pos].Kind == TK.Quoted ? t[pos].Text[1..^1] : t[pos].Text;
            pos++;
            if (pos < t.Count && t[pos].IsP(".")) pos++; else break;
        }
        return name;
    }

    /// <summary>An RPC call by name: a stored procedure, or sp_executesql.</summary>
    public List<OutValue> CallProc(string name, List<RpcParam> ps)
    {
        string n = name.Split('.')[^1].Trim('[', ']');
        if (n.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) return ExecuteSql(ps);
        if (!cat.Procs.TryGetValue(n, out var p)) throw new SqlError(2812, $"Could not find stored procedure '{n}'.");
        return Call(p.Params, ps, 0, p.Body, $"Procedure or function '{n}'");
    }

    /// <summary>sp_executesql: @stmt, @params (declarations), then the values.</summary>
    public List<OutValue> ExecuteSql(List<RpcParam> ps)
    {
        if (ps.Count == 0 || ps[0].Value is not string stmt) throw new SqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
        var decls = new List<ParamDecl>();
        int first = 1;
        if (ps.Count > 1 && (ps[1].Name == "" || ps[1].Name.Equals("@params", StringComparison.OrdinalIgnoreCase)))
        {
            int pos = 0;
            decls = TSql.ParseParamDecls(TSql.Tokenize(ps[1].Value as string ?? ""), ref pos);
            first = 2;
        }
        return Call(decls, ps, first, TSql.Parse(TSql.Tokenize(stmt)), "The parameterized query");
    }

    List<OutValue> Call(List<ParamDecl> decls, List<RpcParam> ps, int first, List<Stmt> body, string what)
    {
        var sent = new Dictionary<ParamDecl, int>();
        for (int i = first; i < ps.Count; i++)
        {
            var sp = ps[i];
            var d = sp.Name == "" ? (i - first < decls.Count ? decls[i - first] : null)
                                  : decls.FirstOrDefault(x => x.Name.Equals(sp.Name, StringComparison.OrdinalIgnoreCase));
            if (d == null) throw new SqlError(8145, $"{sp.Name} is not a parameter for {what}.");
            if (sp.ByRef && !d.Output) throw new SqlError(8162, $"The formal parameter \"{d.Name}\" was not declared as an OUTPUT parameter, but the actual parameter passed in requested output.");
            sent[d] = i;
        }
        foreach (var d in decls)
        {
            object v;
            bool isSent = sent.TryGetValue(d, out int i);
            if (isSent && !ps[i].Default) v = ps[i].Value;
            else if (d.Default != null) v = Eval(d.Default);
            else if (isSent || d.Output) v = DBNull.Value;
            else throw new SqlError(201, $"{what} expects parameter '{d.Name}', which was not supplied.");
            Vars[d.Name] = new Var(d.Type, TSql.Coerce(d.Type, v));
        }
        RunInTransaction(body);
        return sent.Where(x => ps[x.Value].ByRef)
            .Select(x => new OutValue(x.Value, ps[x.Value].Name, TSql.MapType(x.Key.Type) ?? ps[x.Value].Type, Vars[x.Key.Name].Value))
            .OrderBy(o => o.Ordinal).ToList();
    }

    // ---------------------------------------------------------------- statements

    void Exec(Stmt s)
    {
        switch (s)
        {
            case BlockStmt b: foreach (var x in b.Body) Exec(x); break;
            case IfStmt i:
                if (Cond(i.Cond)) Exec(i.Then); else if (i.Else != null) Exec(i.Else);
                break;
            case WhileStmt w:
                for (int n = 0; Cond(w.Cond); n++)
                {
                    if (n > 1_000_000) throw new SqlError(50000, "stand-in: WHILE ran over 1,000,000 times");
                    Exec(w.Body);
                }
                break;
            case SimpleStmt x: Simple(x.T); break;
        }
    }

    void Simple(List<Tok> t)
    {
        var k = t[0];
        if (k.Is("DECLARE")) { Declare(t); return; }
        if (k.Is("SET"))
        {
            if (t.Count > 1 && t[1].Kind == TK.Var)
            {
                if (t.Count < 4 || !t[2].IsP("=")) throw new SqlError(102, "Incorrect syntax near SET: only SET @x = expr is supported.");
                Assign(t[1].Text, Eval(t.GetRange(3, t.Count - 3)));
                rowcount = 1;
            }
            else if (t.Count > 2 && t[1].Is("NOCOUNT")) nocount = t[2].Is("ON");
            return; // other SET options have no meaning here
        }
        if (k.Is("SELECT") && IsAssignment(t)) { SelectAssign(t); return; }
        if (k.Is("RETURN"))
        {
            ReturnStatus = t.Count > 1 ? (int)Convert.ToInt64(TSql.Coerce("int", Eval(t.GetRange(1, t.Count - 1)))) : 0;
            throw new ReturnSignal();
        }
        if (k.Is("PRINT")) return;
        if (k.Is("BEGIN") || k.Is("COMMIT")) return; // BEGIN TRAN / COMMIT: each RPC is one transaction already
        if (k.Is("ROLLBACK")) throw new SqlError(50000, "stand-in: ROLLBACK is not supported (an RPC that fails is rolled back as a whole)");
        if ((k.Is("DROP")) && t.Count > 2 && (t[1].Is("PROC") || t[1].Is("PROCEDURE")))
        {
            int pos = 2; string name = ProcName(t, ref pos);
            if (!cat.Procs.Remove(name)) throw new SqlError(3701, $"Cannot drop the procedure '{name}', because it does not exist or you do not have permission.");
            return;
        }
        if ((k.Is("CREATE") || k.Is("ALTER")) && t.Count > 1 && (t[1].Is("PROC") || t[1].Is("PROCEDURE")))
            throw new SqlError(111, "'CREATE/ALTER PROCEDURE' must be the first statement in a query batch.");
        if (k.Is("EXEC") || k.Is("EXECUTE")) throw new SqlError(50000, "stand-in: EXEC inside a batch is not supported; call the procedure as an RPC (CommandType.StoredProcedure).");
        RunSql(t);
    }

    void Declare(List<Tok> t)
    {
        int i = 1;
        while (i < t.Count)
        {
            if (t[i].Kind != TK.Var) throw new SqlError(102, "Incorrect syntax near DECLARE.");
            string name = t[i++].Text;
            if (i < t.Count && t[i].Is("AS")) i++;
            var type = new StringBuilder();
            int d = 0;
            while (i < t.Count && !(d == 0 && (t[i].IsP("=") || t[i].IsP(","))))
            {
                if (t[i].IsP("(")) d++; else if (t[i].IsP(")")) d--;
                type.Append(t[i++].Text);
            }
            Vars[name] = new Var(type.ToString(), DBNull.Value);
            if (i < t.Count && t[i].IsP("="))
            {
                int st = ++i; d = 0;
                while (i < t.Count && !(d == 0 && t[i].IsP(","))) { if (t[i].IsP("(")) d++; else if (t[i].IsP(")")) d--; i++; }
                Assign(name, Eval(t.GetRange(st, i - st)));
            }
            if (i < t.Count && t[i].IsP(",")) i++;
        }
    }

    void Assign(string name, object value)
    {
        if (!Vars.TryGetValue(name, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
        v.Value = TSql.Coerce(v.Type, value);
    }

    /// <summary>SELECT @a = x, @b = y ...: the select list items that start with "@var =" at depth 0.</summary>
    static bool IsAssignment(List<Tok> t) => t.Count > 3 && t[1].Kind == TK.Var && t[2].IsP("=");

    void SelectAssign(List<Tok> t)
    {
        var targets = new List<string>();
        var q = new List<Tok> { t[0] };
        int d = 0; bool inList = true, itemStart = true;
        for (int i = 1; i < t.Count; i++)
        {
            var k = t[i];
            if (inList && d == 0 && itemStart && k.Kind == TK.Var && i + 1 < t.Count && t[i + 1].IsP("="))
            { targets.Add(k.Text); i++; itemStart = false; continue; }
            itemStart = false;
            if (k.IsP("(")) d++; else if (k.IsP(")")) d--;
            else if (d == 0 && k.IsP(",")) itemStart = true;
            else if (d == 0 && (k.Is("FROM") || k.Is("WHERE") || k.Is("GROUP") || k.Is("ORDER"))) inList = false;
            q.Add(k);
        }
        var rows = Query(TSql.Translate(q), out _);
        if (rows.Count > 0)
        {
            var last = rows[^1];
            for (int i = 0; i < targets.Count && i < last.Length; i++) Assign(targets[i], last[i]);
        }
        rowcount = rows.Count;
    }

    object Eval(List<Tok> expr)
    {
        var rows = Query("SELECT " + TSql.Translate(expr), out _);
        return rows.Count > 0 ? rows[0][0] : DBNull.Value;
    }

    bool Cond(List<Tok> cond)
    {
        var v = Eval(new List<Tok> { new(TK.Word, "CASE"), new(TK.Word, "WHEN") }
            .Concat(cond).Concat(new Tok[] { new(TK.Word, "THEN"), new(TK.Num, "1"), new(TK.Word, "ELSE"), new(TK.Num, "0"), new(TK.Word, "END") }).ToList());
        return v is long l && l != 0;
    }

    static ushort CurCmd(List<Tok> t)
    {
        var k = t[0];
        if (k.Is("WITH"))
        {
            int d = 0;
            foreach (var x in t)
            {
                if (x.IsP("(")) d++; else if (x.IsP(")")) d--;
                else if (d == 0 && (x.Is("INSERT") || x.Is("UPDATE") || x.Is("DELETE") || x.Is("SELECT"))) { k = x; break; }
            }
        }
        return k.Is("INSERT") ? CmdInsert : k.Is("UPDATE") ? CmdUpdate : k.Is("DELETE") ? CmdDelete : k.Is("SELECT") ? CmdSelect : (ushort)0;
    }

    void RunSql(List<Tok> t)
    {
        ushort cmd = CurCmd(t);
        string sql = TSql.Translate(t);
        var rows = Query(sql, out var cols, out long affected);
        if (cols != null)
        {
            res.ResultSet(cols, rows);
            if (cmd == CmdSelect) { rowcount = rows.Count; res.Done(CmdSelect, rows.Count, !nocount); return; }
        }
        if (cmd is CmdInsert or CmdUpdate or CmdDelete)
        {
            rowcount = Math.Max(0, affected);
            res.Done(cmd, rowcount, !nocount);
        }
        else res.Done(cmd, 0, false);
    }

    List<object[]> Query(string sql, out Column[] cols) => Query(sql, out cols, out _);

    /// <summary>Runs one SQLite statement with every variable bound; returns its rows (cols null when it returns none).</summary>
    List<object[]> Query(string sql, out Column[] cols, out long affected)
    {
        var rows = new List<object[]>();
        cols = null;
        try
        {
            using var cmd = cat.Db.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = Tx;
            foreach (var (name, v) in Vars) cmd.Parameters.AddWithValue(name.ToLowerInvariant(), v.Value ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@__rowcount", rowcount);
            using var r = cmd.ExecuteReader();
            if (r.FieldCount > 0)
            {
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    r.GetValues(row);
                    rows.Add(row);
                }
                cols = Columns(sql, r, rows);
            }
            while (r.NextResult()) { }
            affected = r.RecordsAffected;
        }
        catch (SqliteException e)
        {
            int n = e.SqliteExtendedErrorCode switch { 1555 or 2067 => 2627, 1299 => 515, 787 => 547, _ => 50000 };
            throw new SqlError(n, "SQLite: " + e.Message.Replace("SQLite Error " + e.SqliteErrorCode + ": ", ""));
        }
        catch (InvalidOperationException e) when (e.Message.Contains("parameters"))
        {
            throw new SqlError(137, "Must declare the scalar variable: " + e.Message);
        }
        return rows;
    }

    static readonly System.Text.RegularExpressions.Regex DateText = new(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$");

    /// <summary>Column types: the declared type of a table column, else the type of the values
    /// (text in the stored datetime form 'yyyy-MM-dd HH:mm:ss.fff' counts as datetime, so that
    /// GETDATE() and MAX(a datetime column) come back as datetime).</summary>
    Column[] Columns(string sql, SqliteDataReader r, List<object[]> rows)
    {
        var decl = new string[r.FieldCount];
        if (raw.sqlite3_prepare_v2(cat.Db.Handle, sql, out sqlite3_stmt st) == raw.SQLITE_OK)
            using (st)
                for (int i = 0; i < decl.Length && i < raw.sqlite3_column_count(st); i++)
                    decl[i] = raw.sqlite3_column_decltype(st, i).utf8_to_string();
        var cols = new Column[r.FieldCount];
        for (int i = 0; i < cols.Length; i++)
        {
            var type = TSql.MapType(decl[i]);
            if (type == null)
            {
                var vals = rows.Select(x => x[i]).Where(v => v is not DBNull && v != null).ToList();
                type = vals.Any(v => v is byte[]) ? TdsType.VarBinary
                     : vals.Count > 0 && vals.All(v => v is string s && DateText.IsMatch(s)) ? TdsType.DateTime
                     : vals.Any(v => v is string) ? TdsType.NVarChar
                     : vals.Any(v => v is double) ? TdsType.Flt8
                     : vals.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? TdsType.Int4 : TdsType.Int8;
            }
            cols[i] = new Column(r.GetName(i), type.Value);
        }
        return cols;
    }
}
