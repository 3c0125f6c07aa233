/*
 * Reads and prepares sales-screen data, built around receipt rows (frFis). SatisBilgi is the main
 * path: it may first rewrite over-precise quantities and then loads the receipt's lines through a
 * stored procedure. It then folds priced extras (frFisIlave joined to frIlave) into each line's
 * total and name, can merge identical lines, and publishes the result to Genel.MusteriEkraniList.
 * The other methods handle extras, nutrition rows, customer prices, reservations, product and
 * customer search, discounts, printed flags, kitchen-ticket rows and quantity changes. Several
 * queries take the branch from Ayar.SubeId rather than a parameter. Every method catches its
 * exceptions, logs them through Log.Yzdb and returns an empty list, null, 0 or false, so callers
 * cannot tell a failure from an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Dapper;
using System.Data;
using static Lib.Enumlar;
using System.Security.Cryptography;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;
using System.Web.Services.Description;
using System.Drawing.Printing;
using System.Web;
using System.Xml.Serialization;
using System.Reflection;

namespace Lib
{
    public partial class VT
    {
        /// <summary>
        /// Returns the lines of receipt fisNo in branch subeId, with side effects. It may rewrite
        /// quantities, toggles the customer-list trigger, refreshes customer cariId through
        /// CariListYenileTek and replaces Genel.MusteriEkraniList. On an exception it returns an
        /// empty list and leaves the customer screen list as it was.
        /// </summary>
        public static List<frFis> SatisBilgi(SqlConnection con, int fisNo, int cariId, int subeId, bool grupla) // satış ekranındaki listelemede kullanılıyor
        {
            try
            {
                // Rounding pass run only for databases whose name starts with this prefix; any
                // quantity whose fourth or fifth decimal place is set is cut back to three decimals
                // before the receipt is read.
                if (con.Database.StartsWith("BELVIRIA"))
                {
                    string yazi = String.Format("select * from frFis where FisNo = {0} and SubeId = {1}", fisNo, subeId);
                    List<frFis> liste1 = con.Query<frFis>(yazi).ToList();
                    foreach (var item in liste1)
                    {
                        // "n5" shows five decimals; if the last two are not both zero the stored
                        // quantity has more than three decimals. Example: 1.23456 prints as
                        // 1.23456 and is rewritten as 1.235, while 1.50000 and 1.00500 are left alone.
                        if (!item.Miktar.ToString("n5").EndsWith("00"))
                        {
                            // The quantity is rounded by formatting it to three decimals and
                            // parsing that text back, so Format.StringToDecimal must accept the
                            // separators the current culture writes.
                            string mik = item.Miktar.ToString("n3");
                            decimal m = Format.StringToDecimal(mik);
                            // The trigger is switched off only around the single-row update, so
                            // rewriting the quantity does not fire the customer-list update
                            // trigger for that row.
                            Exec(con, "ALTER TABLE frFis DISABLE TRIGGER trg_ListCari_frFis_Update");
                            // The update is keyed by Id together with FisNo and SubeId, so it
                            // touches only the row just read; Format.Dec writes the rounded value
                            // into the SQL text.
                            Exec(con, String.Format("update frFis set Miktar = {0} where Id = {1} and FisNo = {2} and SubeId = {3}", Format.Dec(m), item.Id, fisNo, subeId));
                            Exec(con, "ALTER TABLE frFis ENABLE TRIGGER trg_ListCari_frFis_Update");
                        }
                    }
                }
                // A second database-name prefix gets exactly the same quantity-rounding pass.
                if (con.Database.StartsWith("WELRIVIK"))
                {
                    string yazi = String.Format("select * from frFis where FisNo = {0} and SubeId = {1}", fisNo, subeId);
                    List<frFis> liste2 = con.Query<frFis>(yazi).ToList();
                    foreach (var item in liste2)
                    {
                        if (!item.Miktar.ToString("n5").EndsWith("00"))
                        {
                            string mik = item.Miktar.ToString("n3");
                            decimal m = Format.StringToDecimal(mik);
                            Exec(con, "ALTER TABLE frFis DISABLE TRIGGER trg_ListCari_frFis_Update");
                            Exec(con, String.Format("update frFis set Miktar = {0} where Id = {1} and FisNo = {2} and SubeId = {3}", Format.Dec(m), item.Id, fisNo, subeId));
                            Exec(con, "ALTER TABLE frFis ENABLE TRIGGER trg_ListCari_frFis_Update");
                        }
                    }
                }

                // The two Ayar flags are sent to the procedure as 1 or 0. A command timeout of
                // int.MaxValue means the call is in practice never cut off by timeout.
                var prm = new
                {
                    FisNo = fisNo,
                    SubeId = subeId,
                    CariId = cariId,
                    TepsiKoli = Ayar.TepsiKoli ? 1 : 0,
                    TriggerKapat = Ayar.CariTriggerKullanma ? 1 : 0
                };
                // The stored procedure runs with the customer-list trigger disabled and re-enabled
                // right after, also when the procedure throws.
                Exec(con, "ALTER TABLE frFis DISABLE TRIGGER trg_ListCari_frFis_Update");
                List<frFis> liste;
                try
                {
                    liste = con.Query<frFis>("SP_SatisBilgi", prm, commandType: CommandType.StoredProcedure, commandTimeout: int.MaxValue).ToList();
                }
                finally
                {
                    Exec(con, "ALTER TABLE frFis ENABLE TRIGGER trg_ListCari_frFis_Update");
                }
                // Runs on every load, even when nothing was rewritten, and after the trigger is
                // re-enabled. It refreshes the list data of the single customer cariId.
                CariListYenileTek(con, cariId);

                // Extras are merged into lines only when the tray/box setting is off. With it on,
                // lines keep the procedure's totals, and if the production screen is used on
                // sales, Odenen is zeroed on every line.
                if (!Ayar.TepsiKoli)
                {
                    foreach (var item in liste)
                    {
                        // Shows three decimals and strips a ",000" tail, which assumes a comma
                        // decimal separator. For example, 2 shows as "2" and 2.5 as "2,500".
                        item.MiktarStr = item.Miktar.ToString("n3").Replace(",000", "");
                        // Complimentary (Ikram) lines get no extras, so their total and name stay
                        // exactly as the procedure returned them.
                        if (item.Ikram == false)
                        {
                            // Extras are looked up by the line's Id in the branch Ayar.SubeId, not
                            // the subeId argument, and only those for the same product are kept.
                            // The query orders them by IlaveId, so the name suffixes come out in a
                            // stable order.
                            List<frFisIlave> ekleme = FisIlaveBilgi(con, item.Id).Where(u => u.UrunId == item.UrunId).ToList();
                            foreach (var u in ekleme)
                            {
                                frIlave ilave = IlaveBilgi(con, u.IlaveId);
                                if (ilave != null)
                                {
                                    // An extra priced zero or less only has its name appended. A
                                    // priced extra that is neither Arti nor Eksi changes neither
                                    // the total nor the name.
                                    if (ilave.Fiyat > 0)
                                    {
                                        // The Arti and Eksi flags are checked independently.
                                        // Example: price 5 and quantity 2 add 10 to Tutar and
                                        // append ".Name(10 TL)", with a ",00" tail trimmed from
                                        // the amount.
                                        if (ilave.Arti == true)
                                        {
                                            item.Tutar += ilave.Fiyat * item.Miktar;
                                            item.UrunAdi = item.UrunAdi + "." + ilave.IlaveAdi + "(" + (ilave.Fiyat * item.Miktar).ToString("n2").Replace(",00", "") + " TL)";
                                        }
                                        if (ilave.Eksi == true)
                                        {
                                            // A "minus" extra is skipped entirely when its total
                                            // would exceed the line total, so a removal never
                                            // takes the line below zero through one extra.
                                            // Example: line total 10, extra 4, quantity 3 gives
                                            // 12, so the extra is not deducted and not shown.
                                            if (item.Tutar < ilave.Fiyat * item.Miktar)
                                            {
                                                // Skips only this extra; the loop moves on to the
                                                // next extra of the same line.
                                                continue;
                                            }
                                            item.Tutar -= ilave.Fiyat * item.Miktar;
                                            item.UrunAdi = item.UrunAdi + "." + ilave.IlaveAdi + "(-" + (ilave.Fiyat * item.Miktar).ToString("n2").Replace(",00", "") + " TL)";
                                        }
                                    }
                                    else
                                    {
                                        item.UrunAdi = item.UrunAdi + "." + ilave.IlaveAdi;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in liste)
                    {
                        item.MiktarStr = item.Miktar.ToString("n3").Replace(",000", "");
                        if (Ayar.SatistaUretimEkrani)
                        {
                            item.Odenen = 0;
                        }
                    }
                }

                // Merges lines that match on displayed name, which already includes the extras
                // suffixes, on unit price and on the Alindi flag. The first matching row is kept
                // and changed in place, so its Id and other fields come from that row. Example:
                // two lines of quantity 1 at 10 become one line with Miktar 2 and Tutar 20.
                if (grupla)
                {
                    List<frFis> satir = new List<frFis>();
                    foreach (var item in liste)
                    {
                        var s = satir.Where(u => u.UrunAdi == item.UrunAdi && u.SatisFiyat == item.SatisFiyat && u.Alindi == item.Alindi).FirstOrDefault();
                        if (s == null)
                        {
                            satir.Add(item);
                        }
                        else
                        {
                            s.Miktar += item.Miktar;
                            s.Tutar += item.Tutar;
                            s.MiktarStr = s.Miktar.ToString("n3").Replace(",000", "");
                        }
                    }
                    // The customer display gets the same list instance that is returned, whether
                    // grouped or not.
                    Genel.MusteriEkraniList = satir;
                    return satir;
                }
                else
                {
                    Genel.MusteriEkraniList = liste;
                    return liste;
                }
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frFis>();
            }
        }
        /// <summary>
        /// Returns every extra defined for a product, with its printer name and linked product
        /// name. Both joins are left joins, so an extra with no printer or no linked product still
        /// appears, with those columns null.
        /// </summary>
        public static List<frIlave> FisIlaveleri(SqlConnection con, int urunId)
        {
            try
            {
                string yazi = String.Format(@"select i.*, y.YaziciAdi, ilaveUrun.UrunAdi as IlaveUrun from frIlave i
                                left join frYazici y on y.Id = i.YaziciId
								left join frUrun ilaveUrun on ilaveUrun.Id = i.IlaveUrunId
                                where i.UrunId = {0}", urunId);
                List<frIlave> liste = con.Query<frIlave>(yazi).ToList();
                return liste;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frIlave>();
            }
        }
        /// <summary>
        /// Returns the nutrition rows of one product, or an empty list if there are none or on
        /// error.
        /// </summary>
        public static List<frBesinOgeTablosu> BesinOgeleri(SqlConnection con, int urunId)
        {
            try
            {
                string yazi = String.Format("select * from frBesinOgeTablosu where UrunId = {0}", urunId);
                List<frBesinOgeTablosu> liste = con.Query<frBesinOgeTablosu>(yazi).ToList();
                return liste;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frBesinOgeTablosu>();
            }
        }
        /// <summary>
        /// Makes sure each customer returned by the type-2 and type-4 listings has a price row for
        /// this product. Missing rows are inserted with price 0 and VAT included, so this read also
        /// writes to the database.
        /// </summary>
        public static List<frCariFiyat> CariFiyatlariGetir(SqlConnection con, frUrun urn)
        {
            try
            {
                List<frCariFiyat> liste = new List<frCariFiyat>();
                List<frCari> cariler = ListCari(con, 2, 1, false); //Perakende
                cariler.AddRange(ListCari(con, 4, 1, false)); //Web
                // Existing price rows for customers outside these two listings are fetched but
                // never returned, because the result follows the customer list order.
                var cariFiyatlar = CariFiyatlari(con, urn.Id, 0, false, false);
                foreach (var item in cariler)
                {
                    var mevcut = cariFiyatlar.Where(u => u.CariId == item.Id).FirstOrDefault();
                    if (mevcut == null)
                    {
                        frCariFiyat prm = new frCariFiyat();
                        prm.CariId = item.Id;
                        prm.UrunId = urn.Id;
                        prm.Fiyat = 0;
                        prm.Ad = item.Ad;
                        prm.Unvan = item.Unvan;
                        prm.KdvDahil = true;
                        // The new row's Id comes from the insert. If a later step throws, the rows
                        // already inserted stay, but the caller receives an empty list.
                        prm.Id = DB.EkleCariFiyat(con, prm);
                        liste.Add(prm);
                    }
                    else
                    {
                        liste.Add(mevcut);
                    }
                }
                return liste;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frCariFiyat>();
            }
        }
        /// <summary>
        /// Returns null both when no extra has this Id and when the query fails.
        /// </summary>
        public static frIlave IlaveBilgi(SqlConnection con, int ilaveId)
        {
            try
            {
                string yazi = String.Format("select * from frIlave where Id = {0}", ilaveId);
                frIlave ilave = con.Query<frIlave>(yazi).FirstOrDefault();
                return ilave;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return null;
            }
        }
        /// <summary>
        /// The fisId argument is a receipt line's Id (frFis.Id), as SatisBilgi and FisUrunEkle pass
        /// it. The branch always comes from Ayar.SubeId.
        /// </summary>
        public static List<frFisIlave> FisIlaveBilgi(SqlConnection con, int fisId)
        {
            try
            {
                string yazi = String.Format("select * from frFisIlave where FisId = {0} and SubeId = {1} order by IlaveId", fisId, Ayar.SubeId);
                List<frFisIlave> liste = con.Query<frFisIlave>(yazi).ToList();
                return liste;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frFisIlave>();
            }
        }
        /// <summary>
        /// Inserts an active reservation and returns its new identity, or 0 on error.
        /// </summary>
        public static int EkleRezervasyon(SqlConnection con, frRezervasyon f)
        {
            try
            {
                // MasaId, the date and the current user id are written into the SQL text, while
                // the three free-text fields go in as parameters. The date is formatted to the
                // minute, so 14:30:45 is stored as 14:30. The trailing select @@identity yields
                // the id that Query<int> reads.
                string yazi = String.Format(@"INSERT INTO [dbo].[frRezervasyon]
                                           ([MasaId]
                                           ,[Tarih]
                                           ,[AdSoyad]
                                           ,[Telefon]
                                           ,[Aciklama]
                                           ,[KullaniciId]
                                           ,[OlusturmaTarihi]
                                           ,[Aktif])
                                     VALUES
                                           ({0}
                                           ,'{1}'
                                           ,@AdSoyad
                                           ,@Telefon
                                           ,@Aciklama
                                           ,{2}
                                           ,GETDATE()
                                           ,1
                                            ) select @@identity", f.MasaId, f.Tarih.ToString("yyyy-MM-dd HH:mm"), Login.KullaniciId);
                // Null text fields become empty strings, so the inserted columns are never null.
                var prm = new
                {
                    AdSoyad = f.AdSoyad ?? "",
                    Telefon = f.Telefon ?? "",
                    Aciklama = f.Aciklama ?? ""
                };
                int id = con.Query<int>(yazi, prm).FirstOrDefault();
                return id;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return 0;
            }
        }
        /// <summary>
        /// Search is done entirely by SP_UrunBul; this method only passes the keyword through.
        /// </summary>
        public static List<frUrun> UrunAra(SqlConnection con, string keyword)
        {
            try
            {
                var parm = new
                {
                    Keyword = keyword
                };
                List<frUrun> liste = con.Query<frUrun>("SP_UrunBul", parm, commandType: CommandType.StoredProcedure, commandTimeout: int.MaxValue).ToList();
                return liste;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frUrun>();
            }
        }
        /// <summary>
        /// Finds active customers of type tip whose name, address or any of the six phone fields
        /// contains the keyword. A null keyword becomes an empty string, and '%%' then matches
        /// every row that has at least one of those columns non-null.
        /// </summary>
        public static List<frCari> CariAra(SqlConnection con, string keyword, int tip, bool bakiyeli)
        {
            try
            {
                string yazi = String.Format(@"select c.*
                    from frCari c where c.Aktif = 1 and c.Tip = {0} 
                    and (
                    c.Ad like '%' + @Keyword + '%' 
                    or c.Adres like '%' + @Keyword + '%' 
                    or c.Gsm1 like '%' + @Keyword + '%'
                    or c.Gsm2 like '%' + @Keyword + '%'
                    or c.Gsm3 like '%' + @Keyword + '%'
                    or c.Tel1 like '%' + @Keyword + '%'
                    or c.Tel2 like '%' + @Keyword + '%'
                    or c.Tel3 like '%' + @Keyword + '%'
                    )", tip);
                List<frCari> liste = con.Query<frCari>(yazi, new { Keyword = keyword ?? "" }).ToList();
                // With the package module on, customers whose name is exactly empty show their
                // address as their name; null names are left as they are.
                if (Modul.Paket)
                {
                    foreach (var item in liste.Where(u => u.Ad == ""))
                    {
                        item.Ad = item.Adres;
                    }
                }
                if (bakiyeli)
                {
                    foreach (var item in liste)
                    {
                        // Each balance costs its own query. It covers the range from Tarih.Ezel()
                        // to eleven days ahead, so entries dated a few days in the future are
                        // included.
                        frCari c = CariBilgiBakiyeli(con, item.Id, Tarih.Ezel(), DateTime.Now.AddDays(11));
                        if (c != null)
                        {
                            item.Bakiye = c.Bakiye;
                        }
                    }
                }

                // Drops the customer whose Id equals the current branch id from the result.
                return liste.Where(u => u.Id != Ayar.SubeId).ToList();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frCari>();
            }
        }
        /// <summary>
        /// Tries the amount-type discount first and the percentage-type second, returning Tutar
        /// from whichever is found, else 0. The caller cannot tell which kind the returned number
        /// is.
        /// </summary>
        public static decimal IskontoSor(SqlConnection con, int fisNo, int subeId)
        {
            try
            {
                var fi = FisIskontoBilgi(con, fisNo, false, subeId);
                if (fi != null)
                {
                    return fi.Tutar; //Tutar
                }
                else
                {
                    var fi2 = FisIskontoBilgi(con, fisNo, true, subeId);
                    if (fi2 != null)
                    {
                        return fi2.Tutar; // Yüzde
                    }
                    else
                    {
                        return 0;
                    }
                }

            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return 0;
            }
        }
        /// <summary>
        /// Returns one receipt line together with its product's Tartim flag. The inner join means a
        /// line whose product row is missing comes back as null.
        /// </summary>
        public static frFis FisUrunBilgi(SqlConnection con, int fisId)
        {
            try
            {
                string yazi = String.Format("select f.*, u.Tartim from frFis f inner join frUrun u on u.Id = f.UrunId where f.Id = {0} and f.SubeId = {1}", fisId, Ayar.SubeId);
                frFis fi = con.Query<frFis>(yazi).FirstOrDefault();
                return fi;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return null;
            }
        }
        /// <summary>
        /// Builds kitchen-ticket rows for one receipt line, with the quantity taken from mik rather
        /// than from the database. Extras that have no printer are appended to the product name.
        /// Extras that have a printer become their own rows for that printer, marked FarkliYazici.
        /// Those extra rows come first in the result and the main product row comes last. An
        /// unknown procedure result gives an empty list.
        /// </summary>
        public static List<MutfakFisModel> FisUrunEkle(SqlConnection con, int secilenId, decimal mik, bool iptal)
        {
            try
            {
                List<MutfakFisModel> siparisListe = new List<MutfakFisModel>();
                List<MutfakFisModel> liste = new List<MutfakFisModel>();
                List<MutfakFisModel> liste2 = new List<MutfakFisModel>();
                var prm1 = new
                {
                    Id = secilenId,
                    Paket = false,
                };
                MutfakFisModel siparis = con.Query<MutfakFisModel>("sp_FisEklenenModel", prm1, commandType: CommandType.StoredProcedure, commandTimeout: int.MaxValue).FirstOrDefault();
                if (siparis != null)
                {
                    List<frFisIlave> ilaveler = FisIlaveBilgi(con, secilenId);
                    foreach (var item in ilaveler)
                    {
                        frIlave i = IlaveBilgi(con, item.IlaveId);
                        if (i != null)
                        {
                            if (i.YaziciId == 0)
                            {
                                // The name is appended to siparis itself, and fisUrun2 is built
                                // after the loop from siparis.UrunAdi. That is how these names
                                // reach the main row.
                                siparis.UrunAdi = siparis.UrunAdi + " - " + i.IlaveAdi;
                            }
                            else
                            {
                                frYazici yazici = Bilgi.Yazici(con, i.YaziciId);
                                if (yazici != null)
                                {
                                    MutfakFisModel fisUrun = new MutfakFisModel
                                    {
                                        Aciklama = siparis.Aciklama,
                                        Birim = siparis.Birim,
                                        FisId = siparis.FisId,
                                        FisNo = siparis.FisNo,
                                        Garson = siparis.Garson,
                                        Masa = siparis.Masa,
                                        Miktar = mik,
                                        Salon = siparis.Salon,
                                        SalonMasa = siparis.SalonMasa,
                                        UrunAdi = i.IlaveAdi,
                                        Iptal = iptal,
                                        Yazici = yazici.YaziciAdi,
                                        YaziciId = yazici.Id,
                                        FarkliYazici = true
                                    };
                                    liste2.Add(fisUrun);
                                }
                                else
                                {
                                    // An extra whose printer can't be found is dropped from the
                                    // ticket entirely, neither printed separately nor appended to
                                    // the name.
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    MutfakFisModel fisUrun2 = new MutfakFisModel
                    {
                        Aciklama = siparis.Aciklama,
                        Birim = siparis.Birim,
                        FisId = siparis.FisId,
                        FisNo = siparis.FisNo,
                        Garson = siparis.Garson,
                        Masa = siparis.Masa,
                        Miktar = mik,
                        Salon = siparis.Salon,
                        SalonMasa = siparis.SalonMasa,
                        UrunAdi = siparis.UrunAdi,
                        Iptal = iptal,
                        Yazici = siparis.Yazici,
                        YaziciId = siparis.YaziciId,

                        MasaYaziciAdi = siparis.MasaYaziciAdi,
                        MasaYaziciId = siparis.MasaYaziciId
                    };
                    // A printer assigned to the table overrides the product's printer for the main
                    // row only; extra rows keep their own printer.
                    if (fisUrun2.MasaYaziciId > 0)
                    {
                        fisUrun2.YaziciId = fisUrun2.MasaYaziciId;
                        fisUrun2.Yazici = fisUrun2.MasaYaziciAdi;
                    }
                    liste.Add(fisUrun2);

                    siparisListe.AddRange(liste2);
                    siparisListe.AddRange(liste);
                    return siparisListe;
                }
                else
                {
                    return new List<MutfakFisModel>();
                }
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<MutfakFisModel>();
            }
        }
        /// <summary>
        /// Returns true when the amount mik fits within what is still unpaid on the receipt, i.e.
        /// mik ≤ total − paid. Example: a total of 100 with 30 paid accepts 70 and rejects 71. A
        /// fisNo of 0 or less always returns false.
        /// </summary>
        public static bool FazlaParaKontrol(SqlConnection con, int fisNo, decimal mik, int cariId, int subeId)
        {
            try
            {
                if (fisNo > 0)
                {
                    decimal odenen = 0;
                    List<frOdeme> odemeler = OdenenBilgi(con, fisNo, subeId);
                    // Calling SatisBilgi here brings all its side effects (quantity rewrites,
                    // trigger toggling, customer refresh, customer-screen list). Because that
                    // method returns an empty list on error, a failed load gives a total of 0.
                    List<frFis> liste = SatisBilgi(con, fisNo, cariId, subeId, false);
                    if (odemeler != null)
                        odenen = odemeler.Sum(u => u.Tutar);
                    if (liste != null)
                    {
                        decimal toplam = liste.Sum(u => u.Tutar);
                        if (mik <= toplam - odenen)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return false;
            }
        }
        /// <summary>
        /// True if this receipt line is marked printed in the current branch; the query is the same
        /// one YazdirildiMiFisId runs.
        /// </summary>
        public static bool YazdirildiMi(SqlConnection con, int fisId)
        {
            try
            {
                int c = Say(con, String.Format("select count(Id) from frFis where Id = {0} and Yazdirildi = 1 and SubeId = {1}", fisId, Ayar.SubeId));
                return c > 0;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return false;
            }
        }
        /// <summary>
        /// Returns each product name once for the printed lines of a receipt in the current branch.
        /// </summary>
        public static List<string> YazdirilmisUrunleri(SqlConnection con, int fisNo)
        {
            try
            {
                string yazi = String.Format(@"select u.UrunAdi from frFis f
                                inner join frUrun u on u.Id = f.UrunId
                                where f.FisNo = {0} and f.Yazdirildi = 1 and f.SubeId = {1}
                                group by u.UrunAdi", fisNo, Ayar.SubeId);
                List<string> liste = con.Query<string>(yazi).ToList();
                return liste;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<string>();
            }
        }
        /// <summary>
        /// True as soon as any single line of the receipt in the current branch is marked printed.
        /// </summary>
        public static bool YazdirildiMiFis(SqlConnection con, int fisNo)
        {
            try
            {
                int c = Say(con, String.Format("select count(Id) from frFis where FisNo = {0} and Yazdirildi = 1 and SubeId = {1}", fisNo, Ayar.SubeId));
                if (c > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return false;
            }
        }
        /// <summary>
        /// Same check as YazdirildiMi: one line by Id, current branch.
        /// </summary>
        public static bool YazdirildiMiFisId(SqlConnection con, int fisId)
        {
            try
            {
                int c = Say(con, String.Format("select count(Id) from frFis where Id = {0} and Yazdirildi = 1 and SubeId = {1}", fisId, Ayar.SubeId));
                if (c > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return false;
            }
        }
        /// <summary>
        /// Leaves the quantity change for one line to SP_FisMiktar, which receives the tip text and
        /// gelenMiktar unchanged along with the current branch. The result is whatever ExecProc
        /// reports, or false on an exception.
        /// </summary>
        public static bool FisMiktar(SqlConnection con, int fisid, string tip, decimal gelenMiktar)
        {
            try
            {
                var prm = new
                {
                    FisId = fisid,
                    Tip = tip,
                    GelenMiktar = gelenMiktar,
                    SubeId = Ayar.SubeId
                };
                return ExecProc(con, "SP_FisMiktar", prm);
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return false;
            }
        }
    }

}
