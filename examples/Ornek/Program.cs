using Lib;
using Lib.Connection;
using System;
using System.IO;

namespace Ornek
{
    /// <summary>
    /// Calls a few of the library's methods against the stand-ins that stubs/start runs, and prints
    /// what they return. Arguments: database, customer keyword, receipt number, and optionally a
    /// SQL file whose rows are put in first.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Ayar.ApiAdres = "http://127.0.0.1:5080/";
            Ayar.QrAdres = "http://127.0.0.1:5080/";
            var con = Baglanti.Olustur("127.0.0.1,1433", args[0], "sa", "sa");
            if (args.Length > 3)
                Console.WriteLine("Satırlar eklendi: " + VT.Exec(con, File.ReadAllText(args[3])));

            foreach (frCari c in VT.CariAra(con, args[1], 2, true))
                Console.WriteLine("Cari: " + c.Ad + ", bakiye " + c.Bakiye);
            foreach (frFis f in VT.SatisBilgi(con, int.Parse(args[2]), 0, 1, false))
                Console.WriteLine("Fiş " + args[2] + ": " + f.UrunAdi + " " + f.MiktarStr + " x " + f.SatisFiyat + " = " + f.Tutar);
            Console.WriteLine("Firma: " + (Apim.FirmaEkle(args[0], "", "08:00") != null ? "eklendi" : "eklenmedi")
                + ", sorgu: " + (Apim.Firma(args[0]) != null ? "kayıtlı ve aktif" : "yok"));
        }
    }
}
