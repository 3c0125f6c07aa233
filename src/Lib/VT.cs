/*
 * Static query helpers run Dapper against an open SqlConnection to build report lists: category
 * shares of sales, purchases and production cost, stock and expense statements, serial-number
 * tracking, cheque payments shaped as cash-register rows, and a cheque list. Small execute and
 * scalar wrappers and lookups of customers, prices, discounts and payments come with them. Most
 * methods catch any exception, log it through Log.Yzdb with the class and method name, and return
 * an empty list, null, 0 or false, so a caller cannot tell a failure from an empty result.
 * ListKategorizeOranlar is the largest: it gathers rows from several queries, prices produced
 * items through ListReceteDetay, folds the rows by category, computes percentage shares and pads
 * the result with every category from ListKateg. Settings in Ayar and Modul decide which parts
 * run.
 */
using Dapper;
using Lib.Connection;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Data;

namespace Lib
{
    public partial class VT
    {
        /// <summary>
        /// Returns one row per category with amount, quantity and their percentage shares. When
        /// giris is true, it reads frFis lines from other branches whose CariId equals subeId, type
        /// 1 invoice lines of this branch and, if cost calculation is on, production and tray
        /// quantities priced at cost. When giris is false, it reads this branch's own frFis lines,
        /// type 2 invoice lines and, if cost calculation is on, quantities of recipe ingredients.
        /// On any error it returns an empty list, without the category padding.
        /// </summary>
        public static List<KategorizeOranlar> ListKategorizeOranlar(SqlConnection con, DateTime bas, DateTime bit, int subeId, bool giris)
        {
            try
            {
                // Raw rows from all sources go here, so a category can appear once per source, and
                // more often for cost rows. They are merged into one row per category only at the
                // fold further down.
                var liste = new List<KategorizeOranlar>();
                if (giris)
                {
                    // The inner select works out each line's amount as price times quantity, and
                    // the outer select sums those amounts per category. Dates carry seconds, and
                    // between includes both ends. Only lines that are not cancelled, not Ikram,
                    // with a positive price and quantity and a positive KasiyerId are counted.
                    var query = string.Format(@"select 
                                    T.Kategori,
                                    sum(T.Tutar) as Tutar,
                                    sum(T.Miktar) as Miktar
                                    from (
                                    select 
                                    k.Kategori,
                                    (f.SatisFiyat * f.Miktar) as Tutar,
                                    f.Miktar as Miktar
                                    from frFis f
                                    inner join frUrun u on u.Id = f.UrunId
                                    inner join frKategori k on k.Id = u.KategoriId
                                    where f.SubeId != {0} and f.CariId = {1} and f.Iptal = 0 and f.Ikram =0
                                    and f.SatisFiyat > 0 and f.Miktar > 0
                                    and f.KasiyerId > 0
                                    and f.Tarih between '{2}' and '{3}'
                                    ) as T group by T.Kategori", subeId, subeId, bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"));

                    // The arguments are no parameter object, no transaction and buffered reading.
                    // Every value is already formatted into the SQL text.
                    var fisKateg = con.Query<KategorizeOranlar>(query, (object)null, null, true).ToList();

                    liste.AddRange(fisKateg);

                    // Same grouping as the receipt query, over invoice lines of this branch whose
                    // invoice has Tip 1.
                    var query2 = string.Format(@"select 
                                        T.Kategori,
                                        sum(T.Tutar) as Tutar,
                                        sum(T.Miktar) as Miktar
                                        from (
                                        select 
                                        k.Kategori,
                                        (fd.Fiyat * fd.Miktar) as Tutar,
                                        fd.Miktar as Miktar
                                        from frFaturaDetay fd
                                        inner join frFatura f on f.Id = fd.FaturaId
                                        inner join frUrun u on u.Id = fd.UrunId
                                        inner join frKategori k on k.Id = u.KategoriId
                                        where f.SubeId = {0} and f.Tip = 1
                                        and fd.Fiyat > 0 and fd.Miktar > 0
                                        and f.Tarih between '{1}' and '{2}'
                                        ) as T group by T.Kategori", subeId, bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"));

                    var digerKateg = con.Query<KategorizeOranlar>(query2, (object)null, null, true).ToList();

                    liste.AddRange(digerKateg);

                    // Cost rows come from SQL with Tutar 0. They get their amount only in the
                    // pricing loop below, so every row added in this block must pass through that
                    // loop.
                    if (Ayar.MaliyetHesapla)
                    {
                        var uretimKateg = new List<KategorizeOranlar>();

                        // This query does not group, so each frUretim record is its own row. A
                        // product made three times in the range gives three rows, each priced
                        // separately.
                        var qUretim = string.Format(@"select 
                                            ur.UrunId,
                                            ur.Miktar,
                                            u.OzelFiyat1,
                                            0 as Tutar,
                                            ktg.Kategori
                                            from frUretim ur
                                            inner join frUrun u on u.Id = ur.UrunId
                                            inner join frKategori ktg on ktg.Id = u.KategoriId
                                            where ur.SubeId = {0} and ur.Miktar > 0
                                            and ur.Tarih between '{1}' and '{2}'", subeId, bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"));

                        var kategU = con.Query<KategorizeOranlar>(qUretim, (object)null, null, true).ToList();

                        uretimKateg.AddRange(kategU);
                        // Tray quantities are added only for the master branch. Other branches
                        // price production records alone.
                        if (Ayar.Subem.MasterSube)
                        {
                            // The inner select also groups by t.Miktar, so tray rows of one
                            // product that have the same quantity are summed together. The outer
                            // select then adds these partial sums per product. For example, tray
                            // rows of 2, 2 and 5 give inner rows of 4 and 5, and an outer Miktar
                            // of 9.
                            var tepsiQuery = string.Format(@"select Sum(E.Miktar) as Miktar, E.OzelFiyat1, 0 as Tutar, E.Kategori, E.UrunId from (
                                            select 
                                            t.UrunId,
                                            sum(t.Miktar) as Miktar,
                                            u.OzelFiyat1,
                                            0 as Tutar,
                                            ktg.Kategori
                                            from frTepsi t
                                            inner join frUrun u on u.Id = t.UrunId
                                            inner join frKategori ktg on ktg.Id = u.KategoriId
                                            where t.SubeId = {0} and t.Miktar > 0
                                            and t.Tarih between '{1}' and '{2}'
                                            group by t.Miktar, t.UrunId, u.OzelFiyat1, ktg.Kategori
											)as E group by E.OzelFiyat1, E.Kategori, E.UrunId
											order by E.UrunId", subeId, bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"));


                            var tepsiKateg = con.Query<KategorizeOranlar>(tepsiQuery, (object)null, null, true).ToList();
                            uretimKateg.AddRange(tepsiKateg);
                        }
                        // Unit cost is the sum of BirimMaliyet over the product's recipe lines. A
                        // product without a recipe falls back to OzelFiyat1. For example, lines
                        // worth 1.5 and 0.5 give Maliyet 2, and with Miktar 10 that makes Tutar
                        // 20. Each row runs its own ListReceteDetay query.
                        foreach (var item in uretimKateg)
                        {
                            // Purchase prices are looked up as of today, not as of the report
                            // range.
                            var recete = ListReceteDetay(con, subeId, item.UrunId, DateTime.Today);
                            if (recete.Count > 0)
                            {
                                item.Maliyet = recete.Sum(u => u.BirimMaliyet);
                            }
                            else
                            {
                                item.Maliyet = item.OzelFiyat1;
                            }
                            item.Tutar = item.Maliyet * item.Miktar;
                        }
                        liste.AddRange(uretimKateg);
                    }
                }
                else
                {
                    // Only this branch's receipt lines count here, and only those whose Seri and
                    // Sira are both empty strings. Otherwise the filters match the giris query.
                    var query = string.Format(@"select 
                                    T.Kategori,
                                    sum(T.Tutar) as Tutar,
                                    sum(T.Miktar) as Miktar
                                    from (
                                    select 
                                    k.Kategori,
                                    (f.SatisFiyat * f.Miktar) as Tutar,
                                    f.Miktar as Miktar
                                    from frFis f
                                    inner join frUrun u on u.Id = f.UrunId
                                    inner join frKategori k on k.Id = u.KategoriId
                                    where f.SubeId = {0} and f.Iptal = 0 and f.Ikram =0
                                    and f.SatisFiyat > 0 and f.Miktar > 0
                                    and f.Seri = '' and f.Sira = '' and f.KasiyerId > 0
                                    and f.Tarih between '{1}' and '{2}'
                                    ) as T group by T.Kategori", subeId, bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"));

                    var fisKateg = con.Query<KategorizeOranlar>(query, (object)null, null, true).ToList();

                    liste.AddRange(fisKateg);

                    // Same grouping as above, over invoices of this branch with Tip 2.
                    var query2 = string.Format(@"select 
                                        T.Kategori,
                                        sum(T.Tutar) as Tutar,
                                        sum(T.Miktar) as Miktar
                                        from (
                                        select 
                                        k.Kategori,
                                        (fd.Fiyat * fd.Miktar) as Tutar,
                                        fd.Miktar as Miktar
                                        from frFaturaDetay fd
                                        inner join frFatura f on f.Id = fd.FaturaId
                                        inner join frUrun u on u.Id = fd.UrunId
                                        inner join frKategori k on k.Id = u.KategoriId
                                        where f.SubeId = {0} and f.Tip = 2
                                        and fd.Fiyat > 0 and fd.Miktar > 0
                                        and f.Tarih between '{1}' and '{2}'
                                        ) as T group by T.Kategori", subeId, bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"));

                    var digerKateg = con.Query<KategorizeOranlar>(query2, (object)null, null, true).ToList();

                    liste.AddRange(digerKateg);
                    if (Ayar.MaliyetHesapla)
                    {
                        var uretimKateg = new List<KategorizeOranlar>();

                        // The query starts from recipe lines whose original product is measured in
                        // 'Kg' and was produced or put on trays in this branch within the range.
                        // For each used ingredient, Uretilen adds that ingredient's own production
                        // and tray totals to the line's KullanilanMiktar. The share OrjMiktar ×
                        // Uretilen / KullanilanMiktar is summed per ingredient. The final Miktar,
                        // however, comes from dbo.getKullanilan(bas, bit, subeId, UrunId, 1), so
                        // the inner sum only decides which ingredient rows exist. The 15 format
                        // slots repeat the dates and subeId in the order they appear in the text.
                        var qUretim = string.Format(@"select 
                                                (select dbo.getKullanilan('{0}', '{1}', {2}, G.UrunId, 1)) as Miktar,
                                                G.OzelFiyat1, G.Kategori, G.Tutar, G.UrunId 
                                                from (
                                                select sum(B.Miktar) as Miktar, B.OzelFiyat1, B.Kategori, 0 as Tutar, B.UrunId from (
                                                select
                                                Y.KullanilanUrunId as UrunId,
                                                (Y.OrjMiktar * Y.Uretilen) / nullif(Y.KullanilanMiktar, 0) as Miktar,
                                                Y.OzelFiyat1,
                                                Y.Kategori
                                                from (
                                                select (E.UretimMiktar + E.TepsiMiktar + E.KullanilanMiktar) as Uretilen, E.OzelFiyat1, E.Kategori, E.KullanilanUrunId,
                                                E.KullanilanMiktar, E.OrjMiktar, E.OrjUrunId from (
                                                select
                                                (select isnull((sum(Miktar)),0) from frUretim where UrunId = T.KullanilanUrunId
                                                and Tarih between '{3}' and '{4}' and SubeId = {5}) as UretimMiktar,
                                                (select isnull((sum(Miktar)),0) from frTepsi where UrunId = T.KullanilanUrunId
                                                and Tarih between '{6}' and '{7}' and SubeId = {8}) as TepsiMiktar,
                                                T.Kategori,
                                                T.KullanilanUrunId,
                                                T.KullanilanMiktar,
                                                T.OrjMiktar,
                                                T.OrjUrunId,
                                                T.OzelFiyat1
                                                from (
                                                select
                                                ktg.Kategori,
                                                u.Id as UrunId,
                                                u.OzelFiyat1,
                                                rd.KullanilanMiktar,
                                                rd.OrjMiktar,
                                                rd.OrjUrunId,
                                                rd.KullanilanUrunId
                                                from frReceteDetay rd
                                                inner join frUrun u on u.Id = rd.KullanilanUrunId
                                                inner join frUrun orj on orj.Id = rd.OrjUrunId
                                                inner join frKategori ktg on ktg.Id = u.KategoriId
                                                inner join frBirim b on b.Id = orj.BirimId
                                                where b.Birim = 'Kg' and rd.OrjUrunId in (
						                                                select ur.UrunId from frUretim ur where ur.SubeId = {9} and ur.Miktar > 0 
						                                                and ur.UrunId in (select OrjUrunId from frReceteDetay)
						                                                and ur.Tarih between '{10}' and '{11}'
						                                                union
						                                                select t.UrunId from frTepsi t where t.SubeId = {12} and t.Miktar > 0 
						                                                and t.UrunId in (select OrjUrunId from frReceteDetay)
						                                                and t.Tarih between '{13}' and '{14}'
					                                                    )
					                                                ) as T
		                                                ) as E where (E.UretimMiktar + E.TepsiMiktar + E.KullanilanMiktar) > 0
		                                                )as Y
		                                                ) as B
		                                                group by B.OzelFiyat1, B.Kategori, B.UrunId ) as G ", bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"), subeId, bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"), subeId, bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"), subeId, subeId, bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"), subeId, bas.ToString("yyyy-MM-dd HH:mm:ss"), bit.ToString("yyyy-MM-dd HH:mm:ss"));

                        // Rows whose Uretilen total is 0 are filtered out in SQL. KullanilanMiktar
                        // comes straight from the recipe line; a zero there gives a null share
                        // instead of a division by zero.
                        var kategU = con.Query<KategorizeOranlar>(qUretim, (object)null, null, true).ToList();

                        uretimKateg.AddRange(kategU);
                        // Priced the same way as in the giris block: recipe cost as of today,
                        // otherwise OzelFiyat1, times Miktar.
                        foreach (var item in uretimKateg)
                        {
                            var recete = ListReceteDetay(con, subeId, item.UrunId, DateTime.Today);
                            if (recete.Count > 0)
                            {
                                item.Maliyet = recete.Sum(u => u.BirimMaliyet);
                            }
                            else
                            {
                                item.Maliyet = item.OzelFiyat1;
                            }
                            item.Tutar = item.Maliyet * item.Miktar;
                        }
                        liste.AddRange(uretimKateg);
                    }
                }

                // The first row seen for a category becomes that category's accumulator, and later
                // rows add their Miktar and Tutar into it. For example, 100 from receipts and 50
                // from invoices for one category give a single row with 150. The accumulator is
                // the original object from liste, which this loop changes. Categories are matched
                // by exact string equality.
                List<KategorizeOranlar> tempList = new List<KategorizeOranlar>();
                foreach (var item in liste)
                {
                    var tp = tempList.Where(u => u.Kategori == item.Kategori).FirstOrDefault();
                    if (tp == null)
                    {
                        tempList.Add(item);
                    }
                    else
                    {
                        tp.Miktar += item.Miktar;
                        tp.Tutar += item.Tutar;
                    }
                }
                // Each share is a percentage of the total amount. For example, a category with
                // Tutar 250 out of a total of 1000 gets TutarOran 25.
                decimal toplamTutar = tempList.Sum(u => u.Tutar);
                // Quantities of every category are added together regardless of unit, so
                // MiktarOran is a share of this mixed total.
                decimal adet = tempList.Sum(u => u.Miktar);

                // When the total amount is zero or negative, no shares are computed and TutarOran
                // is left as the class sets it. This check also keeps the division from dividing
                // by zero.
                if (toplamTutar > 0)
                {
                    foreach (var item in tempList)
                    {
                        decimal oran = item.Tutar / toplamTutar;
                        oran = oran * 100;
                        item.TutarOran = oran;
                    }
                }

                if (adet > 0)
                {
                    foreach (var item in tempList)
                    {
                        // For example, a category with Miktar 30 out of a total of 120 gets
                        // MiktarOran 25.
                        decimal oran = item.Miktar / adet;
                        oran = oran * 100;

                        item.MiktarOran = oran;
                    }
                }

                // Categories with no data get an empty row holding only the name, so the report
                // lists every category. These rows go after the data rows without re-sorting. If
                // ListKateg fails, it returns an empty list and nothing is padded.
                var kategoriler = ListKateg(con);

                foreach (var item in kategoriler)
                {
                    var tp = tempList.Where(u => u.Kategori == item.Kategori).FirstOrDefault();
                    if (tp == null)
                    {
                        var temp = new KategorizeOranlar();
                        temp.Kategori = item.Kategori;
                        tempList.Add(temp);
                    }
                }
                return tempList;
            }
            catch (Exception ex)
            {
                // The error is logged with the class and method name, and the caller receives an
                // empty list.
                Log.Yzdb(con, ex, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<KategorizeOranlar>();
            }
        }

        /// <summary>
        /// Two stored procedures are called with the same parameters, and their results are joined:
        /// movements from sp_StokHareket first, then used quantities from
        /// sp_getKullanilanForStokEkstre. The combined list is not sorted. If either call fails,
        /// the whole result is empty.
        /// </summary>
        public static List<StokEkstreModel> ListStokEkstre(SqlConnection con, DateTime bas, DateTime bit, int urunId, int subeId)
        {
            try
            {
                var proc = new { Bas = bas, Bit = bit, SubeId = subeId, UrunId = urunId };
                // The positional arguments are parameters, no transaction, buffered reading, a
                // command timeout of int.MaxValue seconds and the stored procedure command type.
                var liste = con.Query<StokEkstreModel>("sp_StokHareket", proc, null, true, int.MaxValue, CommandType.StoredProcedure).ToList();
                var kullanilan = con.Query<StokEkstreModel>("sp_getKullanilanForStokEkstre", proc, null, true, int.MaxValue, CommandType.StoredProcedure).ToList();

                liste.AddRange(kullanilan);
                return liste;
            }
            catch (Exception ex)
            {
                // The log text carries urunId and subeId so a failed statement can be traced to
                // its inputs.
                Log.Yzdb(con, ex, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "urunId : " + urunId + " subeId: " + subeId);
                return new List<StokEkstreModel>();
            }
        }

        /// <summary>
        /// Lists a cost item's expenses: cash-register outflows with FisTipiId 1 whose KaynakId is
        /// Id, and bank movements flagged Masraf whose HedefId is Id. Each row is labelled with its
        /// source in Tip.
        /// </summary>
        public static List<MasrafEkstre> ListMasrafEkstre(SqlConnection con, DateTime bas, DateTime bit, int Id, int subeId)
        {
            try
            {
                // The start uses only the date, which means midnight, and the end is pushed to the
                // end of its day, so both boundary days are included in full. UNION ALL keeps
                // payments that are identical in date, amount, text and type.
                var qr = string.Format(@"
                        select Tarih, Tutar, Aciklama, 'Nakit' as Tip from frKasaHareket where IsGiris = 0 and SubeId = {0} and FisTipiId = 1 and KaynakId = {1}
                        and Tarih between '{2}' and '{3}'
                        union all
                        select Tarih, Tutar, Aciklama, 'Banka' as Tip from frBankaHareket where Masraf = 1 and SubeId = {4} and HedefId = {5} 
                        and Tarih between '{6}' and '{7}'", subeId, Id, bas.ToString("yyyy-MM-dd"), Tarih.GunSonu(bit).ToString("yyyy-MM-dd HH:mm:ss"), subeId, Id, bas.ToString("yyyy-MM-dd"), Tarih.GunSonu(bit).ToString("yyyy-MM-dd HH:mm:ss"));


                // The union is sorted by Tarih in memory. LINQ OrderBy is stable, so rows with
                // equal dates keep the order the server returned them in.
                var liste = con.Query<MasrafEkstre>(qr).OrderBy(u=> u.Tarih).ToList();

                return liste;

            }
            catch (Exception ex)
            {
                Log.Yzdb(con, ex, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<MasrafEkstre>();
            }
        }

        /// <summary>
        /// The range is widened to whole days through Tarih.GunBasi and Tarih.GunSonu. tarihTipi
        /// goes to the procedure unchanged.
        /// </summary>
        public static List<SeriNoTakibiModel> RprSeriNoTakip(SqlConnection con, DateTime bas, DateTime bit, int tarihTipi)
        {
            try
            {
                var proc = new { Bas = Tarih.GunBasi(bas), Bit = Tarih.GunSonu(bit), TarihTipi = tarihTipi };
                var liste = con.Query<SeriNoTakibiModel>("sp_SeriNoTakip", proc, null, true, int.MaxValue, CommandType.StoredProcedure).ToList();

                return liste;
            }
            catch (Exception ex)
            {
                Log.Yzdb(con, ex, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<SeriNoTakibiModel>();
            }
        }

        /// <summary>
        /// Turns cheque payments in the range into cash-register rows for cheques with TipId 2 and
        /// DurumId 4. When the CekSenet module is off, it returns an empty list before any query
        /// runs. Payments whose bank customer is not found are skipped.
        /// </summary>
        public static List<KasaModel> CekOdemelerForKasa(SqlConnection con, DateTime bas, DateTime bit)
        {
            try
            {
                List<KasaModel> pList = new List<KasaModel>();

                if (!Modul.CekSenet)
                {
                    return pList;
                }

                // This query has no branch filter, so it reads payments of every branch.
                string query = string.Format(@"SELECT co.*, c.Numara, c.BankaId FROM frCekOdeme co
                                inner join frCek c on c.Id = co.CekId
                                where co.Tarih between '{0}' and '{1}'
                                and c.TipId = 2 and c.DurumId = 4", Tarih.GunBasi(bas).ToString("yyyy-MM-dd HH:mm:ss"), Tarih.GunSonu(bit).ToString("yyyy-MM-dd HH:mm:ss"));

                var cekList = con.Query<frCekOdeme>(query).ToList();

                foreach (var item in cekList)
                {
                    // Each payment runs its own customer lookup. CariBilgi returns null both for a
                    // missing customer and on error, and either way the payment is dropped.
                    var cari = CariBilgi(con, item.BankaId);
                    if (cari != null)
                    {
                        var kasa = new KasaModel();
                        kasa.Aciklama = item.Numara + " numaralı çek ödemesi";
                        // The codes set here and below are written as they stand. Tutar goes into
                        // both Tutar and SafDeger.
                        kasa.FisTipiId = 99;
                        kasa.IsGiris = false;
                        kasa.OdemeTipiId = 0;
                        kasa.KasaHareketId = 0;
                        kasa.Tutar = item.Tutar;
                        kasa.KaynakId = item.BankaId;
                        kasa.Hedef = item.Numara + " ÇEK";
                        kasa.Cari = cari.Ad;
                        kasa.Tarih = item.Tarih;
                        kasa.GelirGider = "Gider";
                        kasa.SafDeger = item.Tutar;
                        kasa.Tip = "Çek";
                        kasa.Id = item.Id;
                        kasa.KaynakCariTip = 5;
                        kasa.HedefCariTip = 90;
                        kasa.IslemTuru = "Çıktı";
                        pList.Add(kasa);
                    }
                }

                // Only the master branch gets the rows. Other branches still run the queries above
                // but receive an empty list.
                if (Ayar.Subem.MasterSube)
                {
                    return pList;
                }
                else
                {
                    return new List<KasaModel>();
                }
            }
            catch (Exception ex)
            {
                Log.Yzdb(con, ex, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<KasaModel>();
            }
        }

        /// <summary>
        /// Cheques of one branch with the customer, bank and endorsee names, a Durum text and the
        /// paid total in Odenen. Any DurumId other than 1, 2 or 3 shows as 'Tahsil'. Odenen is 0
        /// when there are no payments.
        /// </summary>
        public static List<frCek> ListCek(SqlConnection con, int durumId, int tipId, int cariId, int bankaId, int subeId)
        {
            try
            {
                var qr = string.Format(@"select
                                cek.*,
                                isnull((c.Ad),'') as CariAdi,
                                isnull((b.Ad),'') as Banka,
                                isnull((cr.Ad),'') as CiroEdilen,
                                (CASE
                                    WHEN cek.DurumId = 1 THEN 'Portföy'
                                    WHEN cek.DurumId = 2 THEN 'Ciro'
                                    WHEN cek.DurumId = 3 THEN 'İptal'
                                    ELSE 'Tahsil'
                                END) as Durum,
								isnull(((select sum(Tutar) from frCekOdeme where CekId = cek.Id)),0) as Odenen
                                from frCek cek
                                left join frCari c on c.Id = cek.CariId
                                left join frCari cr on cr.Id = cek.CiroCariId
                                left join frCari b on b.Id = cek.BankaId 
                                where cek.Id > 0 and cek.SubeId = {0} ", subeId);

                // Each filter is appended only for a positive value, so 0 or a negative number
                // means no filter on that column.
                if (durumId > 0)
                    qr += string.Format(" and cek.DurumId = {0} ", durumId);

                if (tipId > 0)
                    qr += string.Format(" and cek.TipId = {0} ", tipId);

                if (cariId > 0)
                    qr += string.Format(" and cek.CariId = {0} ", cariId);

                if (bankaId > 0)
                    qr += string.Format(" and cek.BankaId = {0} ", bankaId);


                // Sorted by Numara in memory after the query.
                var list = con.Query<frCek>(qr).ToList().OrderBy(u=> u.Numara).ToList();

                foreach (var item in list)
                {
                    // Days left to maturity from today, counted on the due date's day, so a time
                    // part of VadeTarih does not make TotalDays fractional.
                    TimeSpan ts = item.VadeTarih.Date - DateTime.Today;
                    int diff = 0;
                    // The difference of two midnights is a whole number of days, so TotalDays
                    // prints as an integer such as "12" or "-3" and parses. If parsing fails, diff
                    // stays 0.
                    int.TryParse(ts.TotalDays.ToString(), out diff);
                    item.KalanGun = diff;

                    // A due date more than a hundred years before today gives 0 days left.
                    if (item.VadeTarih < DateTime.Today.AddYears(-100))
                    {
                        item.KalanGun = 0;
                    }

                    // For tipId 2, AlinanTarih on every row is overwritten with the start of the
                    // year from Tarih.YilBasi.
                    if (tipId == 2)
                        item.AlinanTarih = Tarih.YilBasi();

                    // Overdue cheques show 0 rather than a negative count. For example, a cheque
                    // due yesterday gives -1, which becomes 0.
                    if (item.KalanGun < 0)
                    {
                        item.KalanGun = 0;
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Yzdb(con, ex, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frCek>();
            }
        }

        /// <summary>
        /// Runs a statement and returns true on success. On any error it logs the SQL text and
        /// returns false.
        /// </summary>
        public static bool Exec(SqlConnection con, string sql)
        {
            try
            {
                con.Execute(sql);
                return true;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, sql);
                return false;
            }
        }

        /// <summary>
        /// The first column of the first row as an int; 0 when there is none or on failure.
        /// </summary>
        public static int ExecInt(SqlConnection con, string sql)
        {
            try
            {
                // A NULL value in the first column also becomes 0 through int?.
                return con.ExecuteScalar<int?>(sql) ?? 0;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, sql);
                return 0;
            }
        }

        /// <summary>
        /// Runs a count query.
        /// </summary>
        public static int Say(SqlConnection con, string sql)
        {
            // Errors come back as 0, the same value as an empty count.
            return ExecInt(con, sql);
        }

        /// <summary>
        /// Runs a stored procedure with prm as its parameters and a timeout of int.MaxValue
        /// seconds. It returns false on error and logs only the procedure name, not the parameter
        /// values.
        /// </summary>
        public static bool ExecProc(SqlConnection con, string proc, object prm)
        {
            try
            {
                con.Execute(proc, prm, null, int.MaxValue, CommandType.StoredProcedure);
                return true;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, proc);
                return false;
            }
        }

        /// <summary>
        /// The language record, or null when there is none. An error is left to the caller.
        /// </summary>
        public static frDil DilSec(SqlConnection con, int dilId)
        {
            return con.Query<frDil>("select * from frDil where Id = @Id", new { Id = dilId }).FirstOrDefault();
        }

        /// <summary>
        /// The recipe lines of a product. BirimMaliyet is what the line adds to the cost of one
        /// unit: the used quantity per unit made, times the ingredient's last purchase price in
        /// the branch up to the date, or its OzelFiyat1 when it has none.
        /// </summary>
        public static List<frReceteDetay> ListReceteDetay(SqlConnection con, int subeId, int urunId, DateTime tarih)
        {
            try
            {
                // Only recipe lines with a positive OrjMiktar are read, which keeps the division
                // valid. The price used is from the invoice line with the highest Id among type 1
                // invoices of the branch dated on or before tarih, so "last" follows Id order. For
                // example, KullanilanMiktar 0.2 per OrjMiktar 1 at a price of 50 gives a
                // BirimMaliyet of 10.
                return con.Query<frReceteDetay>(@"select rd.*,
                    rd.KullanilanMiktar / rd.OrjMiktar * isnull((select fd.Fiyat from frFaturaDetay fd where fd.Id = (
                        select max(d.Id) from frFaturaDetay d inner join frFatura f on f.Id = d.FaturaId
                        where d.UrunId = rd.KullanilanUrunId and f.Tip = 1 and f.SubeId = @SubeId and f.Tarih <= @Tarih)), u.OzelFiyat1) as BirimMaliyet
                    from frReceteDetay rd inner join frUrun u on u.Id = rd.KullanilanUrunId
                    where rd.OrjUrunId = @UrunId and rd.OrjMiktar > 0", new { SubeId = subeId, UrunId = urunId, Tarih = tarih }).ToList();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frReceteDetay>();
            }
        }

        public static List<frKategori> ListKateg(SqlConnection con)
        {
            try
            {
                // Sorted by name. ListKategorizeOranlar uses this list to pad categories that have
                // no data.
                return con.Query<frKategori>("select * from frKategori order by Kategori").ToList();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frKategori>();
            }
        }

        public static frCari CariBilgi(SqlConnection con, int cariId)
        {
            try
            {
                // Returns null both when no customer has the id and when the query fails.
                return con.Query<frCari>("select * from frCari where Id = @Id", new { Id = cariId }).FirstOrDefault();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return null;
            }
        }

        /// <summary>
        /// The customer with Bakiye: what was sold to it in the range, less what it paid.
        /// </summary>
        public static frCari CariBilgiBakiyeli(SqlConnection con, int cariId, DateTime bas, DateTime bit)
        {
            try
            {
                // For example, sales of 500 and payments of 200 in the range give a Bakiye of 300.
                // Cancelled and Ikram receipt lines are not counted, and both date bounds are
                // inclusive.
                return con.Query<frCari>(@"select c.*,
                    (select isnull(sum(f.Miktar * f.SatisFiyat), 0) from frFis f where f.CariId = c.Id and f.Iptal = 0 and f.Ikram = 0 and f.Tarih between @Bas and @Bit)
                    - (select isnull(sum(o.Tutar), 0) from frOdeme o where o.CariId = c.Id and o.Tarih between @Bas and @Bit) as Bakiye
                    from frCari c where c.Id = @Id", new { Id = cariId, Bas = bas, Bit = bit }).FirstOrDefault();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return null;
            }
        }

        /// <summary>
        /// Writes one customer's balance into the customer list, as the trigger on frFis does.
        /// </summary>
        public static bool CariListYenileTek(SqlConnection con, int cariId)
        {
            try
            {
                // The delete and the insert are sent as one batch. Unlike CariBilgiBakiyeli, this
                // balance covers all dates. If the customer does not exist, its ListCari row is
                // removed and nothing is inserted.
                con.Execute(@"delete from ListCari where CariId = @CariId;
                    insert into ListCari (CariId, Bakiye) select c.Id,
                    (select isnull(sum(f.Miktar * f.SatisFiyat), 0) from frFis f where f.CariId = c.Id and f.Iptal = 0 and f.Ikram = 0)
                    - (select isnull(sum(o.Tutar), 0) from frOdeme o where o.CariId = c.Id)
                    from frCari c where c.Id = @CariId", new { CariId = cariId });
                return true;
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return false;
            }
        }

        /// <summary>
        /// Customers of a type and active state; bakiyeli adds each balance from the customer
        /// list.
        /// </summary>
        public static List<frCari> ListCari(SqlConnection con, int tip, int aktif, bool bakiyeli)
        {
            try
            {
                // The left join always runs, but Bakiye is selected only when bakiyeli is true. A
                // customer with no ListCari row then gets 0.
                string yazi = "select c.*" + (bakiyeli ? ", isnull(l.Bakiye, 0) as Bakiye" : "")
                    + " from frCari c left join ListCari l on l.CariId = c.Id where c.Tip = @Tip and c.Aktif = @Aktif order by c.Ad";
                return con.Query<frCari>(yazi, new { Tip = tip, Aktif = aktif }).ToList();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frCari>();
            }
        }

        /// <summary>
        /// Customer prices of a product with the customers' names. A cariId of 0 takes every
        /// customer; fiyatli keeps only priced rows and kdvDahil only VAT-included ones.
        /// </summary>
        public static List<frCariFiyat> CariFiyatlari(SqlConnection con, int urunId, int cariId, bool fiyatli, bool kdvDahil)
        {
            try
            {
                string yazi = "select cf.*, c.Ad, c.Unvan from frCariFiyat cf inner join frCari c on c.Id = cf.CariId where cf.UrunId = @UrunId";
                if (cariId > 0)
                    yazi += " and cf.CariId = @CariId";
                if (fiyatli)
                    yazi += " and cf.Fiyat > 0";
                if (kdvDahil)
                    yazi += " and cf.KdvDahil = 1";
                // When cariId is 0, the text does not reference @CariId, so the customer filter
                // does not apply even though the value is passed.
                return con.Query<frCariFiyat>(yazi, new { UrunId = urunId, CariId = cariId }).ToList();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frCariFiyat>();
            }
        }

        /// <summary>
        /// The receipt's discount of one kind: a percentage when yuzde is true, else an amount.
        /// </summary>
        public static frFisIskonto FisIskontoBilgi(SqlConnection con, int fisNo, bool yuzde, int subeId)
        {
            try
            {
                // If several rows match, the first one returned is used. The method returns null
                // when none match or on error.
                return con.Query<frFisIskonto>("select * from frFisIskonto where FisNo = @FisNo and SubeId = @SubeId and Yuzde = @Yuzde",
                    new { FisNo = fisNo, SubeId = subeId, Yuzde = yuzde }).FirstOrDefault();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return null;
            }
        }

        public static List<frOdeme> OdenenBilgi(SqlConnection con, int fisNo, int subeId)
        {
            try
            {
                // A receipt paid in several parts gives several rows. The list is empty when there
                // are none or on error.
                return con.Query<frOdeme>("select * from frOdeme where FisNo = @FisNo and SubeId = @SubeId", new { FisNo = fisNo, SubeId = subeId }).ToList();
            }
            catch (Exception hata)
            {
                Log.Yzdb(con, hata, MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name, "");
                return new List<frOdeme>();
            }
        }
    }
}
