// Stand-in for SQL Server: one client connection speaking TDS (PRELOGIN, LOGIN7, SQL batch, RPC, attention).
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServer;

sealed class Session(TcpClient client)
{
    readonly Tds tds = new(client.GetStream());
    NpgsqlConnection? pg;
    Runner? runner;

    public void Run()
    {
        try
        {
            while (tds.Read() is { } m)
            {
                switch (m.Type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(m.Data); break;
                    case 0x01: Respond(false, () => Batch(m.Data)); break;
                    case 0x03: Respond(true, () => Rpc(m.Data)); break;
                    case 0x06: tds.Done(0xFD, 0x20, 0, 0); tds.Send(); break;
                    default: Respond(false, () => throw new NotSupportedException($"The SQL Server stand-in does not take TDS messages of type {m.Type}.")); break;
                }
            }
        }
        catch (Exception e) { Console.WriteLine($"Connection ended: {e.Message}"); }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    // VERSION, ENCRYPTION = not supported (so no TLS follows), INSTOPT, MARS off.
    void PreLogin()
    {
        tds.W.Write([0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2, 0, 0]);
        tds.Send();
    }

    void Login(byte[] d)
    {
        string Text(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        string database = Text(68) is "" ? "master" : Text(68);
        int size = BitConverter.ToInt32(d, 8) is >= 512 and <= 32767 and var s ? s : 4096;
        try
        {
            var procs = Program.Open(database.ToLowerInvariant());
            pg = Program.Connect(database.ToLowerInvariant());
            runner = new Runner(pg, procs, tds, () => Program.ClientDir(((IPEndPoint)client.Client.RemoteEndPoint!).Port));
        }
        catch (Exception e)
        {
            tds.Error(e.Message);
            tds.Done(0xFD, 2, 0, 0);
            tds.Send();
            return;
        }
        tds.Token(0xE3, w => { w.Write((byte)1); Tds.BVar(w, database); Tds.BVar(w, "master"); });
        tds.Token(0xE3, w => { w.Write((byte)7); w.Write((byte)5); w.Write(Tds.Collation); w.Write((byte)0); });
        tds.Token(0xAD, w => { w.Write((byte)1); w.Write([0x74, 0, 0, 4]); Tds.BVar(w, "Microsoft SQL Server"); w.Write([16, 0, 0, 0]); });
        tds.Token(0xE3, w => { w.Write((byte)4); Tds.BVar(w, size.ToString()); Tds.BVar(w, "4096"); });
        tds.Done(0xFD, 0, 0, 0);
        tds.Send();
        tds.PacketSize = size;
    }

    void Batch(byte[] d)
    {
        int headers = BitConverter.ToInt32(d);
        runner!.Batch(Encoding.Unicode.GetString(d, headers, d.Length - headers), [], false);
    }

    // One RPC: sp_executesql (statement, declarations, values) or a stored procedure by name.
    void Rpc(byte[] d)
    {
        var r = new Reader(d, BitConverter.ToInt32(d));
        int length = r.U16();
        // Procedure ids other than 10 (sp_executesql) give an empty name here, whereas SQL Server
        // also runs its other special procedures by id.
        string name = length == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "") : r.Ucs(length);
        r.U16();
        var ps = new List<NpgsqlParameter>();
        for (int n; r.More && (n = r.U8()) < 0x80;)
        {
            string pname = r.Ucs(n).TrimStart('@').ToLowerInvariant();
            r.U8();
            ps.Add(r.Param(pname));
        }
        bool sql = name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
        var args = ps.Skip(sql ? 2 : 0).ToDictionary(p => p.ParameterName);
        if (sql) runner!.Batch((string)ps[0].Value!, args, true);
        else runner!.Call(name, args);
    }

    // Ends a response; an error goes back as ERROR tokens and a DONE with the error flag.
    void Respond(bool rpc, Action action)
    {
        int status = 0;
        try { action(); }
        catch (Exception e)
        {
            foreach (var message in (e as SqlError)?.Messages ?? [(e as PostgresException)?.MessageText ?? e.Message]) tds.Error(message);
            status = 2;
        }
        if (rpc)
        {
            // The return status is always 0 here, whereas SQL Server sends back the procedure's
            // own return value.
            tds.W.Write((byte)0x79);
            tds.W.Write(0);
        }
        tds.Done(rpc ? 0xFE : 0xFD, status, 0, 0);
        tds.Send();
    }
}
