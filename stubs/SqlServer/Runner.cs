// Stand-in for SQL Server: runs translated T-SQL batches, stored procedures and backups on one PostgreSQL connection.
using System.Diagnostics;
using Npgsql;

namespace SqlServer;

// An error that SQL Server reports as several messages.
sealed class SqlError(params string[] messages) : Exception(messages[0])
{
    public readonly string[] Messages = messages;
}

// Results go to tds (none while a schema is applied); clientDir finds the client's working folder.
sealed class Runner(NpgsqlConnection pg, Dictionary<string, Proc> procs, Tds? tds, Func<string?>? clientDir)
{
    public void Batch(string text, Dictionary<string, NpgsqlParameter> args, bool inProc, bool defineOnly = false)
    {
        string sql = TSql.Translate(text);
        var m = TSql.ProcRx.Match(sql);
        if (m.Success) procs[m.Groups[1].Value.ToLowerInvariant()] = TSql.Proc(m);
        else if (defineOnly) return;
        else if ((m = TSql.BackupRx.Match(sql)).Success) Backup(Arg(m.Groups[1].Value, args), Arg(m.Groups[2].Value, args));
        else if ((m = TSql.ExecRx.Match(sql)).Success) Call(m.Groups[1].Value, TSql.ExecArgs(m.Groups[2].Value));
        else
        {
            var statements = (m = TSql.FuncRx.Match(sql)).Success ? TSql.Function(m) : (m = TSql.TrigRx.Match(sql)).Success ? TSql.Trigger(m) : TSql.Statements(sql);
            foreach (var s in statements) Run(s, args.Values, inProc);
        }
    }

    // Runs a procedure's statements with the call's values; parameters not given are NULL.
    public void Call(string name, Dictionary<string, NpgsqlParameter> args)
    {
        name = TSql.Translate(name);
        if (!procs.TryGetValue(name.ToLowerInvariant(), out var proc)) throw new Exception($"Could not find stored procedure '{name}'.");
        // A parameter the call leaves out is sent as NULL even when the procedure declares a
        // default, while SQL Server would use that default or raise an error if there is none.
        var ps = proc.Params.Select(p => args.TryGetValue(p, out var a) ? a : new NpgsqlParameter(p, DBNull.Value)).ToList();
        foreach (var s in proc.Body) Run(s, ps, true);
    }

    void Run(string sql, IEnumerable<NpgsqlParameter> ps, bool inProc)
    {
        using var cmd = new NpgsqlCommand(sql, pg);
        foreach (var p in ps) cmd.Parameters.Add(p.Clone());
        using var r = cmd.ExecuteReader();
        var rows = new List<object[]>();
        while (r.Read())
        {
            var v = new object[r.FieldCount];
            r.GetValues(v);
            rows.Add(v);
        }
        int token = inProc ? 0xFF : 0xFD;
        if (r.FieldCount > 0)
        {
            tds?.Rows(r, rows);
            tds?.Done(token, 0x11, 0xC1, rows.Count);
        }
        else if (r.RecordsAffected >= 0) tds?.Done(token, 0x11, 0xC3, r.RecordsAffected);
    }

    static string Arg(string text, Dictionary<string, NpgsqlParameter> args) =>
        text.StartsWith('@') ? args[text[1..].ToLowerInvariant()].Value as string ?? "" : text.Trim('\'').Replace("''", "'");

    static bool IsName(string s) => s is not ("" or "." or "..") && !s.Contains('/');

    // The disk path is a Windows path; its folder is one folder of that name in the client's working folder.
    void Backup(string db, string disk)
    {
        int i = disk.LastIndexOf('\\'), j = i;
        while (j > 0 && disk[j - 1] == '\\') j--;
        string folder = i < 0 ? "" : disk[..j], file = disk[(i + 1)..], end = "BACKUP DATABASE is terminating abnormally.";
        string? dir = IsName(folder) && IsName(file) && clientDir?.Invoke() is { } cwd ? Path.Combine(cwd, folder) : null;
        if (dir == null || !Directory.Exists(dir))
            throw new SqlError($"Cannot open backup device '{disk}'. Operating system error 3(The system cannot find the path specified.).", end);
        var pgcs = new NpgsqlConnectionStringBuilder(Program.PgCs);
        // This writes a pg_dump custom-format archive of the PostgreSQL database, not a SQL Server
        // backup file that RESTORE DATABASE could read.
        var dump = Process.Start(new ProcessStartInfo(Program.PgDump,
            ["-Fc", "-h", pgcs.Host!, "-p", pgcs.Port.ToString(), "-U", pgcs.Username!, "-d", db.ToLowerInvariant(), "-f", Path.Combine(dir, file)])
            { RedirectStandardError = true })!;
        string error = dump.StandardError.ReadToEnd();
        dump.WaitForExit();
        if (dump.ExitCode != 0) throw new SqlError($"Cannot open backup device '{disk}'. {error.Trim()}", end);
    }
}
