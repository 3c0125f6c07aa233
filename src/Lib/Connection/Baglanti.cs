using System.Data.SqlClient;

namespace Lib.Connection
{
    public class Baglanti
    {
        /// <summary>
        /// A closed connection to the database on the server with SQL Server authentication.
        /// </summary>
        public static SqlConnection Olustur(string sunucu, string veritabani, string kullanici, string parola)
        {
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.DataSource = sunucu;
            sb.InitialCatalog = veritabani;
            sb.UserID = kullanici;
            sb.Password = parola;
            return new SqlConnection(sb.ConnectionString);
        }
    }
}
