/*
 * Reads one frMasa or frYazici row by id with Dapper and returns the first match. Both methods
 * follow one pattern: any exception is written to frLog by Log.Yzdb through the same connection,
 * and null is returned. A null result therefore means either that no row has the id or that the
 * query failed.
 */
using Dapper;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Lib
{
    public class Bilgi
    {
        public static frMasa Masa(SqlConnection con, int masaId)
        {
            try
            {
                return con.Query<frMasa>("select * from frMasa where Id = @Id", new { Id = masaId }).FirstOrDefault();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return null;
            }
        }
        public static frYazici Yazici(SqlConnection con, int yaziciId)
        {
            try
            {
                return con.Query<frYazici>("select * from frYazici where Id = @Id", new { Id = yaziciId }).FirstOrDefault();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return null;
            }
        }
    }
}
