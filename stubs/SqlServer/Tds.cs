// Stand-in for SQL Server: the TDS packets, tokens and data types that SqlClient exchanges with SQL Server.
using System.Globalization;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServer;

sealed class Tds(Stream stream)
{
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly DateTime Epoch = new(1900, 1, 1);
    public readonly BinaryWriter W = new(new MemoryStream());
    public int PacketSize = 4096;
    byte packetId;

    // One whole message (all its packets): its type and its data.
    public (int Type, byte[] Data)? Read()
    {
        var data = new MemoryStream();
        var head = new byte[8];
        int type = -1;
        do
        {
            if (!Fill(head)) return null;
            if (type < 0) type = head[0];
            var body = new byte[(head[2] << 8 | head[3]) - 8];
            if (!Fill(body)) return null;
            data.Write(body);
        } while ((head[1] & 1) == 0);
        return (type, data.ToArray());
    }

    bool Fill(byte[] b)
    {
        try { stream.ReadExactly(b); return true; }
        catch (EndOfStreamException) { return false; }
    }

    public void Send()
    {
        var output = (MemoryStream)W.BaseStream;
        var d = output.ToArray();
        output.SetLength(0);
        int p = 0;
        do
        {
            int n = Math.Min(PacketSize - 8, d.Length - p);
            stream.Write([4, (byte)(p + n == d.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, ++packetId, 0]);
            stream.Write(d, p, n);
            p += n;
        } while (p < d.Length);
        stream.Flush();
    }

    public void Token(int token, Action<BinaryWriter> body)
    {
        var m = new MemoryStream();
        body(new BinaryWriter(m));
        W.Write((byte)token);
        W.Write((ushort)m.Length);
        W.Write(m.ToArray());
    }

    public static void BVar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }

    public void Done(int token, int status, int cmd, long count)
    {
        W.Write((byte)token);
        W.Write((ushort)status);
        W.Write((ushort)cmd);
        W.Write(count);
    }

    public void Error(string message) => Token(0xAA, w =>
    {
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        BVar(w, "SqlServerStandIn");
        BVar(w, "");
        w.Write(1);
    });

    static int Scale(decimal d) => (decimal.GetBits(d)[3] >> 16) & 0xFF;

    // b bit, i int, l bigint, d decimal, t datetime, f float, s nvarchar(max)
    static char Kind(Type t) =>
        t == typeof(bool) ? 'b' : t == typeof(int) || t == typeof(short) ? 'i' : t == typeof(long) ? 'l' : t == typeof(decimal) ? 'd' :
        t == typeof(DateTime) || t == typeof(DateOnly) ? 't' : t == typeof(double) || t == typeof(float) ? 'f' : 's';

    public void Rows(NpgsqlDataReader r, List<object[]> rows)
    {
        int n = r.FieldCount;
        var kinds = new char[n];
        var scales = new int[n];
        W.Write((byte)0x81);
        W.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            // Column types follow the .NET type that the Npgsql reader reports, not a declared SQL
            // Server type. short goes out as a 4-byte int, DateOnly as datetime, and any unlisted
            // type as nvarchar(max), and every column is flagged nullable. SQL Server sends each
            // column's own type and nullability.
            kinds[i] = Kind(r.GetFieldType(i));
            // Decimal columns are declared with precision 38 and the largest scale among the rows
            // being sent, or 0 when there are no rows. SQL Server reports the column's declared
            // precision and scale.
            scales[i] = rows.Select(v => v[i] is decimal d ? Scale(d) : 0).DefaultIfEmpty().Max();
            W.Write(0);
            W.Write((ushort)1);
            W.Write(kinds[i] switch
            {
                'b' => [0x68, 1],
                'i' => [0x26, 4],
                'l' => [0x26, 8],
                'd' => [0x6A, 17, 38, (byte)scales[i]],
                't' => [0x6F, 8],
                'f' => [0x6D, 8],
                _ => [0xE7, 0xFF, 0xFF, .. Collation],
            });
            BVar(W, r.GetName(i));
        }
        foreach (var v in rows)
        {
            W.Write((byte)0xD1);
            for (int i = 0; i < n; i++) Value(kinds[i], scales[i], v[i]);
        }
    }

    void Value(char kind, int scale, object v)
    {
        if (v is DBNull)
        {
            if (kind == 's') W.Write(ulong.MaxValue);
            else W.Write((byte)0);
            return;
        }
        switch (kind)
        {
            case 'b': W.Write((byte)1); W.Write((bool)v); break;
            case 'i': W.Write((byte)4); W.Write(Convert.ToInt32(v)); break;
            case 'l': W.Write((byte)8); W.Write((long)v); break;
            case 'f': W.Write((byte)8); W.Write(Convert.ToDouble(v)); break;
            case 't':
                var t = v is DateOnly date ? date.ToDateTime(TimeOnly.MinValue) : (DateTime)v;
                long ticks = (long)Math.Round(t.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                int days = (t.Date - Epoch).Days + (ticks >= 300L * 86400 ? 1 : 0);
                W.Write((byte)8);
                W.Write(days);
                W.Write((uint)(ticks % (300L * 86400)));
                break;
            case 'd':
                var d = (decimal)v;
                var bits = decimal.GetBits(d);
                var m = ((BigInteger)(uint)bits[2] << 64 | (BigInteger)(uint)bits[1] << 32 | (uint)bits[0]) * BigInteger.Pow(10, scale - Scale(d));
                var b = new byte[16];
                m.TryWriteBytes(b, out _, isUnsigned: true);
                W.Write((byte)17);
                W.Write((byte)(d < 0 ? 0 : 1));
                W.Write(b);
                break;
            default:
                var s = Encoding.Unicode.GetBytes(v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture) ?? "");
                W.Write((ulong)s.Length);
                if (s.Length > 0) { W.Write(s.Length); W.Write(s); }
                W.Write(0);
                break;
        }
    }
}

// Reads the data of a request: strings, numbers and parameter values with their TYPE_INFO.
sealed class Reader(byte[] d, int pos = 0)
{
    static readonly DateTime Epoch = new(1900, 1, 1);
    public int Pos = pos;
    public bool More => Pos < d.Length;
    public byte[] Bytes(int n) { var b = d[Pos..(Pos + n)]; Pos += n; return b; }
    public int U8() => d[Pos++];
    public int U16() => BitConverter.ToUInt16(Bytes(2));
    public int I32() => BitConverter.ToInt32(Bytes(4));
    public string Ucs(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    public NpgsqlParameter Param(string name)
    {
        int type = U8();
        switch (type)
        {
            case 0x26 or 0x68 or 0x6D or 0x6F:
            {
                int max = U8(), n = U8();
                var b = Bytes(n);
                return (type, n) switch
                {
                    (_, 0) => new(name, type switch { 0x68 => NpgsqlDbType.Boolean, 0x6D => NpgsqlDbType.Double, 0x6F => NpgsqlDbType.Timestamp, _ => max == 8 ? NpgsqlDbType.Bigint : NpgsqlDbType.Integer }) { Value = DBNull.Value },
                    (0x68, _) => new(name, b[0] != 0),
                    (0x6D, 4) => new(name, BitConverter.ToSingle(b)),
                    (0x6D, _) => new(name, BitConverter.ToDouble(b)),
                    (0x6F, 4) => new(name, Epoch.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))),
                    (0x6F, _) => new(name, Epoch.AddDays(BitConverter.ToInt32(b)).AddTicks((long)Math.Round(BitConverter.ToUInt32(b, 4) * 100000.0 / 3))),
                    (_, 1) => new(name, (short)b[0]),
                    (_, 2) => new(name, BitConverter.ToInt16(b)),
                    (_, 4) => new(name, BitConverter.ToInt32(b)),
                    _ => new(name, BitConverter.ToInt64(b)),
                };
            }
            case 0x6A or 0x6C:
            {
                U8(); U8();
                int scale = U8(), n = U8();
                if (n == 0) return new(name, NpgsqlDbType.Numeric) { Value = DBNull.Value };
                var b = Bytes(n);
                var m = new byte[16];
                Array.Copy(b, 1, m, 0, n - 1);
                return new(name, new decimal(BitConverter.ToInt32(m), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), b[0] == 0, (byte)scale));
            }
            case 0x28 or 0x2A:
            {
                int scale = type == 0x2A ? U8() : 0, n = U8();
                if (n == 0) return new(name, NpgsqlDbType.Timestamp) { Value = DBNull.Value };
                var b = Bytes(n);
                long time = 0;
                for (int i = n - 4; i >= 0; i--) time = time << 8 | b[i];
                var date = DateTime.MinValue.AddDays(b[n - 3] | b[n - 2] << 8 | b[n - 1] << 16);
                return new(name, date.AddTicks(time * (long)Math.Pow(10, 7 - scale)));
            }
            case 0xE7 or 0xEF or 0xA7 or 0xAF:
            {
                int max = U16();
                Bytes(5);
                var b = max == 0xFFFF ? Plp() : U16() is var n && n == 0xFFFF ? null : Bytes(n);
                return new(name, NpgsqlDbType.Text) { Value = b == null ? DBNull.Value : (type is 0xE7 or 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(b) };
            }
            default:
                throw new NotSupportedException($"The SQL Server stand-in does not take parameters of TDS type 0x{type:X2}.");
        }
    }

    byte[]? Plp()
    {
        if (BitConverter.ToUInt64(Bytes(8)) == ulong.MaxValue) return null;
        var m = new MemoryStream();
        for (int n; (n = I32()) != 0;) m.Write(Bytes(n));
        return m.ToArray();
    }
}
