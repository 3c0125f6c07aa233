using Dapper;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Lib
{
    public class DB
    {
        /// <summary>
        /// Saves a customer's price for a product and returns its new id, or 0 on failure.
        /// </summary>
        public static int EkleCariFiyat(SqlConnection con, frCariFiyat cf)
        {
            try
            {
                return con.Query<int>(@"insert into frCariFiyat (CariId, UrunId, Fiyat, KdvDahil)
                    values (@CariId, @UrunId, @Fiyat, @KdvDahil) select @@identity", cf).FirstOrDefault();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return 0;
            }
        }
    }
}
