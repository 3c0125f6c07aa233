// Stand-in for SQL Server: turns the T-SQL that this project sends (and its schema scripts) into PostgreSQL.
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServer;

// Kind: w word, s string literal, p @parameter, n number, o other character, ' ' space or comment.
sealed record Tok(char Kind, string Text)
{
    public bool Is(string word) => Kind == 'w' && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
}

// A stored procedure: its parameter names (lower case) and its translated statements.
sealed record Proc(List<string> Params, List<string> Body);

static class TSql
{
    const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    public static readonly Regex ProcRx = new(@"^create\s+proc(?:edure)?\s+(\w+)(.*?)\bas\b(.*)$", Opt);
    /// <summary>
    /// Only a scalar function whose body is a single RETURN matches here; SQL Server also takes
    /// multi-statement and table-valued functions.
    /// </summary>
    public static readonly Regex FuncRx = new(@"^create\s+function\s+(\w+)\s*\((.*?)\)\s*returns\s+(.+?)\s+as\s+begin\s+return\b(.*)\bend\s*;?$", Opt);
    public static readonly Regex TrigRx = new(@"^create\s+trigger\s+(\w+)\s+on\s+(\w+)\s+(?:after|for)\s+(\w+)\s+as\b(.*)$", Opt);
    public static readonly Regex BackupRx = new(@"^backup\s+database\s+(\S+)\s+to\s+disk\s*=\s*(.+?)\s*;?$", Opt);
    public static readonly Regex ExecRx = new(@"^exec(?:ute)?\s+(\w+)(.*?);?$", Opt);
    static readonly Regex ParamRx = new(@"@(\w+)\s+(\w+(?:\s*\([\d\s,]*\))?)", Opt);
    static readonly Regex ArgRx = new(@"@(\w+)\s*=\s*('(?:[^']|'')*'|[^,\s]+)", Opt);

    public static List<string> Batches(string script) =>
        Regex.Split(script, @"^\s*go\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline).Where(b => b.Trim() != "").ToList();

    public static string Translate(string sql) => Join(Translate(Lex(sql)));

    public static List<string> Statements(string sql) => Split(Lex(sql)).Select(Join).ToList();

    public static Proc Proc(Match m)
    {
        var types = ParamRx.Matches(m.Groups[2].Value).ToDictionary(p => p.Groups[1].Value.ToLowerInvariant(), p => p.Groups[2].Value);
        var body = Split(Lex(Unwrap(m.Groups[3].Value))).Select(s => Join(s.Select(t =>
            t.Kind == 'p' && types.TryGetValue(t.Text[1..].ToLowerInvariant(), out var type) ? new Tok('p', $"@{t.Text[1..].ToLowerInvariant()}::{type}") : t)));
        return new Proc(types.Keys.ToList(), body.ToList());
    }

    // CREATE FUNCTION name(@p type, ...) RETURNS type AS BEGIN RETURN (...) END: a SQL function taking $1..$n.
    public static List<string> Function(Match m)
    {
        var ps = ParamRx.Matches(m.Groups[2].Value).ToList();
        var names = ps.Select(p => p.Groups[1].Value.ToLowerInvariant()).ToList();
        var body = Join(Lex(m.Groups[4].Value).Select(t =>
            t.Kind == 'p' && names.IndexOf(t.Text[1..].ToLowerInvariant()) is >= 0 and var i ? new Tok('p', "$" + (i + 1)) : t));
        var args = string.Join(", ", ps.Select(p => p.Groups[2].Value));
        return [$"create function {m.Groups[1].Value}({args}) returns {m.Groups[3].Value} language sql as $f$ select {body} $f$"];
    }

    // CREATE TRIGGER name ON table AFTER event AS ...: a statement trigger that sees the new rows as "inserted".
    public static List<string> Trigger(Match m)
    {
        // Only the new rows are given, as inserted; SQL Server's triggers also have a deleted
        // table of old rows.
        string name = m.Groups[1].Value, body = string.Join(";\n", Statements(Unwrap(m.Groups[4].Value)));
        return [$"create function {name}_fn() returns trigger language plpgsql as $t$ begin {body}; return null; end $t$",
            $"create trigger {name} after {m.Groups[3].Value} on {m.Groups[2].Value} referencing new table as inserted for each statement execute function {name}_fn()"];
    }

    // The arguments of "exec name @a = 1, @b = 'x'", as text for the procedure's casts.
    public static Dictionary<string, NpgsqlParameter> ExecArgs(string text) =>
        ArgRx.Matches(text).Select(a => (Name: a.Groups[1].Value.ToLowerInvariant(), Value: a.Groups[2].Value)).ToDictionary(a => a.Name, a =>
            new NpgsqlParameter(a.Name, a.Value.Equals("null", StringComparison.OrdinalIgnoreCase) ? DBNull.Value : a.Value.StartsWith('\'') ? a.Value[1..^1].Replace("''", "'") : a.Value));

    static string Unwrap(string body)
    {
        var m = Regex.Match(body.Trim(), @"^begin\b(.*)\bend\s*;?$", Opt);
        return m.Success ? m.Groups[1].Value : body;
    }

    static string Join(IEnumerable<Tok> t) => string.Concat(t.Select(x => x.Text)).Trim();

    static bool At(string s, int i, char c) => i < s.Length && s[i] == c;

    static List<Tok> Lex(string s)
    {
        var t = new List<Tok>();
        for (int i = 0, j; i < s.Length; i = j)
        {
            char c = s[i];
            j = i + 1;
            if (char.IsWhiteSpace(c) || c == '-' && At(s, j, '-') || c == '/' && At(s, j, '*'))
            {
                if (c == '-') j = s.IndexOf('\n', j) is var e && e < 0 ? s.Length : e;
                else if (c == '/') j = s.IndexOf("*/", j) is var e && e < 0 ? s.Length : e + 2;
                else while (j < s.Length && char.IsWhiteSpace(s[j])) j++;
                t.Add(new(' ', " "));
            }
            else if (c == '\'' || c is 'N' or 'n' && At(s, j, '\''))
            {
                int start = c == '\'' ? i : j++;
                while (j < s.Length && !(s[j] == '\'' && !At(s, j + 1, '\''))) j += s[j] == '\'' ? 2 : 1;
                j = Math.Min(j + 1, s.Length);
                t.Add(new('s', s[start..j]));
            }
            else if (c == '[')
            {
                j = s.IndexOf(']', j) is var e && e < 0 ? s.Length : e;
                t.Add(new('w', s[(i + 1)..j++]));
            }
            else if (c == '@' || char.IsLetter(c) || c == '_' || char.IsDigit(c))
            {
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] is '_' or '@' or '#' || s[j] == '.' && char.IsDigit(c))) j++;
                t.Add(new(c == '@' ? 'p' : char.IsDigit(c) ? 'n' : 'w', s[i..j]));
            }
            else t.Add(new('o', c.ToString()));
        }
        return t;
    }

    static int Next(List<Tok> t, int i)
    {
        do i++; while (i < t.Count && t[i].Kind == ' ');
        return i;
    }

    static string At(List<Tok> t, int i) => i < t.Count ? t[i].Text.ToLowerInvariant() : "";

    static List<Tok> Translate(List<Tok> t)
    {
        var o = new List<Tok>();
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            int n = Next(t, i);
            if (k.Is("dbo") && At(t, n) == ".") { i = n; continue; }
            // IDENTITY(seed, increment) loses both numbers, unlike SQL Server, which starts and
            // steps by them. GETDATE() becomes localtimestamp, which in PostgreSQL is the
            // transaction's start time rather than the time of the call.
            if (k.Is("isnull")) k = new('w', "coalesce");
            else if (k.Is("like")) k = new('w', "ilike");
            else if (k.Is("bit")) k = new('w', "boolean");
            else if (k.Is("datetime")) k = new('w', "timestamp");
            else if (k.Is("getdate") && At(t, n) == "(" && At(t, Next(t, n)) == ")") { k = new('w', "localtimestamp"); i = Next(t, n); }
            else if ((k.Is("nvarchar") || k.Is("varchar")) && At(t, n) == "(" && At(t, Next(t, n)) == "max") { k = new('w', "text"); i = Next(t, Next(t, n)); }
            else if (k.Is("nvarchar")) k = new('w', "varchar");
            else if (k.Is("identity") && At(t, n) == "(") { k = new('w', "generated by default as identity"); i = t.FindIndex(n, x => x.Text == ")") is >= 0 and var e ? e : i; }
            else if (k.Kind == 'p' && k.Text.Equals("@@identity", StringComparison.OrdinalIgnoreCase)) k = new('w', "lastval()");
            else if (k.Text == "+" && (o.LastOrDefault(x => x.Kind != ' ')?.Kind == 's' || n < t.Count && t[n].Kind == 's')) k = new('o', "||");
            // A + becomes || only next to a string literal. Two string columns joined with + stay
            // +, which PostgreSQL does not accept for text, unlike SQL Server.
            o.Add(k);
        }
        return o;
    }

    // Statements end at ";", and "select @@identity" starts a new one even without it.
    static List<List<Tok>> Split(List<Tok> t)
    {
        var r = new List<List<Tok>> { new() };
        for (int i = 0; i < t.Count; i++)
        {
            if (t[i].Text == ";") { r.Add([]); continue; }
            if (t[i].Is("select") && At(t, Next(t, i)) == "lastval" && r[^1].Any(x => x.Kind != ' ')) r.Add([]);
            r[^1].Add(t[i]);
        }
        return r.Where(s => s.Any(x => x.Kind != ' ')).ToList();
    }
}
