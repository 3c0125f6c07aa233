using Dapper;
using Lib.Connection;
using System;
using System.Data.SqlClient;
using Xunit;

// The tests share Ayar's process-wide settings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lib.Tests
{
    /// <summary>
    /// A new database of the SQL Server stand-in (started by stubs/start) for each call, with the
    /// rows that the test puts in.
    /// </summary>
    public static class TestDb
    {
        public static SqlConnection Yeni(string sql = null, string ad = "T")
        {
            SqlConnection con = Baglanti.Olustur("127.0.0.1,1433", ad + Guid.NewGuid().ToString("N").Substring(0, 12), "sa", "sa");
            if (sql != null)
                con.Execute(sql);
            return con;
        }
    }
}
