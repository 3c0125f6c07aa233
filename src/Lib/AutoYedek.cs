/*
 * Produces a zipped SQL Server backup of the connected database. Baslat runs the steps in a fixed
 * order: it makes a timestamped folder under C:\EPYedek, writes a .bak into it with BACKUP
 * DATABASE, zips the folder to a sibling .zip and deletes the folder. It returns the zip path, or
 * "" at the first failed step. BACKUP writes the file on the SQL Server's machine, so the zip
 * holds the .bak only when that path is the same folder seen locally.
 */
using Dapper;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace Lib
{
    public class AutoYedek
    {
        public static string Baslat(SqlConnection con)
        {
            try
            {
                Log.YazTxt("Yedek Al Başladı");
                string yol = KlasorOlustur();
                if (yol == "")
                {
                    Log.YazTxt("Yedek Yeri Boş Olduğu İçin Geri Dönüldü");
                    return "";
                }
                string sonuc = Yedekle(yol, con);
                // The step succeeds only if Yedekle returns exactly this text. Any other text it
                // returns, including its user-facing error messages, ends the run with "".
                if (sonuc != "Yedek Alındı")
                {
                    Log.YazTxt("Yedek Alınamadığı İçin Geri Dönüldü");
                    return "";
                }
                string zipYolu = Ziple(yol);
                if (zipYolu == "")
                {
                    Log.YazTxt("Ziplenen Yol Boş Olduğu İçin Geri Dönüldü");
                    return "";
                }
                // The result of EskiSil is ignored, so the zip path is returned even if the folder
                // could not be deleted.
                EskiSil(yol);
                return zipYolu;
            }
            catch (Exception exc)
            {
                Log.YazTxt("Yedekleme Başlat Hata : " + exc.Message);
                return "";
            }
        }

        /// <summary>
        /// Ensures that the root folder C:\EPYedek exists and returns its path, or "" if creating
        /// it throws.
        /// </summary>
        public static string KlasorKontrol()
        {
            try
            {
                String yol = "C:\\EPYedek";
                if (Directory.Exists(yol))
                {
                }
                else
                {
                    Directory.CreateDirectory(yol);
                }
                return yol;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string KlasorOlustur()
        {
            try
            {
                // The returned path is not used. CreateDirectory below creates missing parent
                // folders anyway.
                string yol = KlasorKontrol();

                // The name has 14 digits with one-second resolution. Two runs within the same
                // second reuse the folder, and the later zip step then throws because the .zip
                // already exists.
                String klasorAdi = DateTime.Now.ToString("yyyyMMddHHmmss");
                Directory.CreateDirectory(@"C:\EPYedek\" + klasorAdi);
                Log.YazTxt("Klasör Oluşturuldu. Klasör Adı : " + klasorAdi);
                return "C:\\EPYedek\\" + klasorAdi;
            }
            catch (Exception exc)
            {
                Log.YazTxt("Klasör Oluşturulurken Hata : " + exc.Message);
                return "";
            }

        }
        private static string Ziple(string dosyaYolu)
        {
            try
            {
                // The archive is written next to the folder as <folder>.zip.
                // ZipFile.CreateFromDirectory throws if that file already exists, which makes this
                // method return "".
                System.IO.Compression.ZipFile.CreateFromDirectory(dosyaYolu, dosyaYolu + ".zip");
                Log.YazTxt("Klasör Ziplendi");
                return dosyaYolu + ".zip";
            }
            catch (Exception exc)
            {
                Log.YazTxt("Klasör Ziplenirken Hata : " + exc.Message);
                return "";
            }
        }
        private static bool EskiSil(string dosyaYolu)
        {
            try
            {

                // The delete is recursive and removes the .bak as well, so only the zip remains.
                Directory.Delete(dosyaYolu, true);
                Log.YazTxt("Eski Klasör Silindi");
                return true;
            }
            catch (Exception exc)
            {
                Log.YazTxt("Eski Klasör Silinirken Hata : " + exc.Message);
                return false;
            }
        }

        public static string Yedekle(string yol, SqlConnection con)
        {
            try
            {
                // BACKUP accepts variables for the database name and the target, so both are
                // passed as Dapper parameters.
                String sqlComm = "BACKUP DATABASE @vt TO DISK = @disk";
                // In the verbatim format "\\" is two backslashes. For example, yol C:\EPYedek\F
                // and database Shop give C:\EPYedek\F\\Shop_<14-digit stamp>.bak.
                String disk = string.Format(@"{0}\\{1}_{2}.bak", yol, con.Database, DateTime.Now.ToString("yyyyMMddHHmmss"));
                // commandTimeout 0 means no time limit, so a large backup blocks the calling
                // thread until SQL Server finishes.
                con.Execute(sqlComm, new { vt = con.Database, disk = disk }, commandTimeout: 0);
                Log.YazTxt("Dosyaya Yedek Alındı : " + con.Database);
                return "Yedek Alındı";
            }
            catch (Exception exc)
            {
                // A "Cannot open backup device" error is recognized by its message text and gets a
                // separate prompt. Baslat treats both returned messages only as failure.
                if (exc.Message.Contains("Cannot open backup device"))
                {
                    Log.YazTxt("Hata : " + exc.Message);
                    return "Lütfen farklı bir lokasyon seçip tekrar deneyiniz!";
                }
                else
                {
                    Log.YazTxt("Hata : " + exc.Message);
                    return "Bir hata oluştu : " + exc.Message;
                }
            }
        }

    }
}
