using Dapper;
using System;
using System.Data.SqlClient;
using System.IO;

namespace Lib
{
    public class Log
    {
        /// <summary>
        /// Appends a dated line to Log.txt beside the program. Never throws.
        /// </summary>
        public static void YazTxt(string yazi)
        {
            try
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " : " + yazi + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the error with its class, method and note into frLog through the same
        /// connection; when that fails, both errors go to the text log.
        /// </summary>
        public static void Yzdb(SqlConnection con, Exception hata, string sinif, string metod, string aciklama)
        {
            try
            {
                con.Execute("insert into frLog (Tarih, Sinif, Metod, Hata, Aciklama) values (GETDATE(), @Sinif, @Metod, @Hata, @Aciklama)",
                    new { Sinif = sinif, Metod = metod, Hata = hata.Message, Aciklama = aciklama ?? "" });
            }
            catch (Exception exc)
            {
                YazTxt(sinif + "." + metod + " : " + hata.Message + " " + aciklama);
                YazTxt("Log.Yzdb : " + exc.Message);
            }
        }
    }
}
