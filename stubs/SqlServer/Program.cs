// Stand-in for SQL Server: listens on 127.0.0.1,1433 and serves each TDS client from PostgreSQL.
// Arguments: PostgreSQL connection string, folder of the schema scripts, PostgreSQL's bin folder.
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace SqlServer;

static class Program
{
    public static string PgCs = "", SchemaDir = "", PgDump = "";
    static readonly Dictionary<string, Dictionary<string, Proc>> Databases = [];

    // T-SQL's habit of comparing and assigning bit columns with 0 and 1, on PostgreSQL's booleans.
    const string Setup = """
        update pg_cast set castcontext = 'a' where castsource = 'int4'::regtype and casttarget = 'bool'::regtype;
        create function bool_eq_int(boolean, int) returns boolean immutable language sql as 'select $1 = ($2 <> 0)';
        create function int_eq_bool(int, boolean) returns boolean immutable language sql as 'select ($1 <> 0) = $2';
        create function bool_ne_int(boolean, int) returns boolean immutable language sql as 'select $1 <> ($2 <> 0)';
        create function int_ne_bool(int, boolean) returns boolean immutable language sql as 'select ($1 <> 0) <> $2';
        create operator = (leftarg = boolean, rightarg = int, function = bool_eq_int, commutator = =, negator = <>);
        create operator = (leftarg = int, rightarg = boolean, function = int_eq_bool, commutator = =, negator = <>);
        create operator <> (leftarg = boolean, rightarg = int, function = bool_ne_int, commutator = <>, negator = =);
        create operator <> (leftarg = int, rightarg = boolean, function = int_ne_bool, commutator = <>, negator = =);
        """;

    static void Main(string[] args)
    {
        (PgCs, SchemaDir, PgDump) = (args[0], args[1], Path.Combine(args[2], "pg_dump"));
        var listener = new TcpListener(IPAddress.Loopback, 1433);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1,1433");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            Task.Run(new Session(client).Run);
        }
    }

    // Unpooled: each TDS session holds one PostgreSQL connection and frees it when it ends, so the many
    // throw-away databases leave no idle connections behind to use up max_connections.
    public static NpgsqlConnection Connect(string db)
    {
        var c = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(PgCs) { Database = db, Pooling = false }.ConnectionString);
        c.Open();
        return c;
    }

    // The procedures of a database; one met for the first time is created and given the schema scripts.
    public static Dictionary<string, Proc> Open(string db)
    {
        lock (Databases)
        {
            if (Databases.TryGetValue(db, out var procs)) return procs;
            bool exists;
            using (var c = Connect("postgres"))
            {
                exists = new NpgsqlCommand("select count(*) from pg_database where datname = @n", c) { Parameters = { new("n", db) } }.ExecuteScalar() is > 0L;
                if (!exists) new NpgsqlCommand($"create database \"{db.Replace("\"", "\"\"")}\"", c).ExecuteNonQuery();
            }
            procs = [];
            using (var c = Connect(db))
            {
                if (!exists) new NpgsqlCommand(Setup, c).ExecuteNonQuery();
                var runner = new Runner(c, procs, null, null);
                var files = Directory.Exists(SchemaDir) ? Directory.GetFiles(SchemaDir, "*.sql") : [];
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var file in files)
                    foreach (var batch in TSql.Batches(File.ReadAllText(file)))
                    {
                        try { runner.Batch(batch, [], false, exists); }
                        catch (Exception e) { Console.WriteLine($"{Path.GetFileName(file)}: {e.Message}\n{batch.Trim()}\n"); }
                    }
            }
            return Databases[db] = procs;
        }
    }

    // The working folder of the client process whose end of a connection to 1433 has this port.
    public static string? ClientDir(int port)
    {
        var inode = new[] { "/proc/net/tcp", "/proc/net/tcp6" }.SelectMany(File.ReadLines)
            .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .FirstOrDefault(c => c[1].EndsWith($":{port:X4}") && c[2].EndsWith(":0599"))?[9];
        if (inode == null) return null;
        foreach (var proc in Directory.GetDirectories("/proc").Where(d => char.IsDigit(Path.GetFileName(d)[0])))
        {
            try
            {
                if (Directory.EnumerateFileSystemEntries(proc + "/fd").Any(f => new FileInfo(f).LinkTarget == $"socket:[{inode}]"))
                    return new DirectoryInfo(proc + "/cwd").LinkTarget;
            }
            catch (Exception) { } // a process that ended or may not be read
        }
        return null;
    }
}
