/*
 * Inserts one QR order row with Dapper and returns its new id. On any exception it logs to frLog
 * through Log.Yzdb and returns 0, so 0 is the failure value callers check.
 */
using Dapper;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Lib
{
    public class Ekle
    {
        /// <summary>
        /// Saves one QR order line and returns its new id, or 0 on failure.
        /// </summary>
        public static int QRSiparis(SqlConnection con, frQRSiparis k)
        {
            try
            {
                // Dapper binds each @name to k's property of that name, and the trailing select
                // returns the new identity as the one value read.
                return con.Query<int>(@"insert into frQRSiparis (MasaId, UrunId, Miktar, Aciklama, Tarih, Onaylandi, Vazgecildi)
                    values (@MasaId, @UrunId, @Miktar, @Aciklama, @Tarih, @Onaylandi, @Vazgecildi) select @@identity", k).FirstOrDefault();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return 0;
            }
        }
    }
}
