/*
 * Polls a remote QR menu service for the configured firm and applies the replies to the local
 * database. QrSiparisSor turns pending basket items into frQRSiparis rows, grouped by table, and
 * QrSor turns bill and waiter requests into frMasa status changes. Both fetch JSON with
 * RestCek.Veri and skip empty or "Hata:"-prefixed replies. They then act on each item and send its
 * ids to the matching Update endpoint, so the service stops returning it. A successful status
 * update is followed by SesCal, which plays a named .wav from the folder passed in as yol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Dapper;
using System.Media;
using System.Threading;
namespace Lib
{
    // gelen müşterinin siparişini kafe komponentleri için aldık
    public class QR
    {

        // masaları doldur
        // siparişlere yaz
        public static bool QrSiparisSor(SqlConnection con, string yol)
        {
            // Every path returns false, so the result does not show whether orders were saved; the
            // effect is seen only in the database, the service acknowledgements and the sound.
            try
            {
                string gelen = RestCek.Veri(Ayar.QrAdres + "Bey/CekSepet?FirmaId=" + Ayar.MenuFirmaId);
                // An empty reply ends the poll, and a reply starting with "Hata:" is skipped by
                // the next check; both leave the service items untouched for a later call.
                if (gelen == "") return false;

                if (!gelen.StartsWith("Hata:"))
                {
                    // TEKE TEKE CIKAR
                    List<CekSepet> donenBilgiler = JsonConvert.DeserializeObject<List<CekSepet>>(gelen);
                    if (donenBilgiler != null)
                    {
                        if (donenBilgiler.Count > 0)
                        {
                            // Grouping by EpMasaId means each table is looked up once and
                            // acknowledged with one UpdateSepet call. For example, items 5 and 9
                            // for table 4 and item 12 for table 7 give two groups.
                            var listMasalar = donenBilgiler.GroupBy(x => x.EpMasaId).ToList();
                            foreach (var masa in listMasalar)
                            {
                                if (masa != null)
                                {
                                    if (masa.Count() > 0)
                                    {
                                        var ilkSatir = masa.FirstOrDefault();
                                        if (ilkSatir != null)
                                        {
                                            // A null result means the table id from the service
                                            // has no local frMasa row, so its items cannot become
                                            // orders.
                                            frMasa fisMasa = Bilgi.Masa(con, ilkSatir.EpMasaId);
                                            if (fisMasa == null) // masa kayıtlı değilse sil
                                            {
                                                List<CekSepet> silinecekList = masa.ToList();
                                                // Ids are joined with commas and the trailing comma
                                                // is trimmed, so ids 5, 9 and 12 become "5,9,12" for
                                                // the Id query parameter.
                                                string hazirlananID = "";
                                                foreach (CekSepet satir in silinecekList)
                                                    hazirlananID += satir.Id + ",";
                                                if (hazirlananID.EndsWith(","))
                                                    hazirlananID = hazirlananID.Substring(0, hazirlananID.Length - 1);
                                                RestCek.Veri(Ayar.QrAdres + "Bey/UpdateSepet?FirmaId=" + Ayar.MenuFirmaId + "&Id=" + hazirlananID);
                                            }
                                            else if (fisMasa != null) // masa kayıtlı ise
                                            {
                                                List<CekSepet> hazirlananList = masa.ToList();
                                                int siparisEklenenSayisi = 0;
                                                List<frQRSiparis> masaSiparisList = new List<frQRSiparis>();
                                                foreach (CekSepet satir in hazirlananList)
                                                {
                                                    // Each item becomes an unconfirmed, not cancelled
                                                    // order row; the service's EpUrunId, not its UrunId,
                                                    // is stored as the product id.
                                                    frQRSiparis k = new frQRSiparis
                                                    {
                                                        Aciklama = satir.Aciklama,
                                                        MasaId = satir.EpMasaId,
                                                        Miktar = satir.Miktar,
                                                        Onaylandi = false,
                                                        Tarih = satir.Tarih,
                                                        UrunId = satir.EpUrunId,
                                                        Vazgecildi = false,
                                                    };
                                                    // Only a positive return counts as saved; any other
                                                    // value leaves the counter unchanged, and the loop
                                                    // carries on with the remaining items.
                                                    int kresult = Ekle.QRSiparis(con, k);
                                                    if (kresult > 0)
                                                        siparisEklenenSayisi++;
                                                }
                                                // Items are marked handled once at least one row
                                                // was saved, so saved rows never arrive again; the
                                                // sound plays only when the table status changed.
                                                // With no row saved they stay at the service and
                                                // arrive again on the next poll.
                                                if (siparisEklenenSayisi > 0)
                                                {
                                                    // DurumId 3 is written for the first item's table,
                                                    // and every item in the group shares that EpMasaId.
                                                    bool duyKaydi = VT.Exec(con, string.Format("update frMasa set DurumId = 3 where Id = {0}", ilkSatir.EpMasaId));
                                                    string hazirlananID = "";
                                                    // The id list covers the whole group, including
                                                    // items whose insert did not return a positive
                                                    // value, so those are acknowledged as well.
                                                    foreach (CekSepet satir in hazirlananList)
                                                        hazirlananID += satir.Id + ",";
                                                    if (hazirlananID.EndsWith(","))
                                                        hazirlananID = hazirlananID.Substring(0, hazirlananID.Length - 1);
                                                    RestCek.Veri(Ayar.QrAdres + "Bey/UpdateSepet?FirmaId=" + Ayar.MenuFirmaId + "&Id=" + hazirlananID);

                                                    if (duyKaydi)
                                                        SesCal(yol, "siparis");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Log.YazTxt("QrSiparisSor : " + e.Message); 
                return false;
            }
        }

        //hesap istendi mi ?
        public static bool QrSor(SqlConnection con, string yol)
        {
            // Every path returns false. Each request gets its own status update and its own
            // UpdateIste call, in the order the service lists them.
            try
            {
                string gelen = RestCek.Veri(Ayar.QrAdres + "Bey/CekIste?FirmaId=" + Ayar.MenuFirmaId);
                if (gelen == "") return false;

                if (!gelen.StartsWith("Hata:"))
                {
                    // TEKE TEKE CIKAR
                    List<CekIste> donenBilgiler = JsonConvert.DeserializeObject<List<CekIste>>(gelen);
                    if (donenBilgiler != null)
                    {
                        if (donenBilgiler.Count > 0)
                        {
                            foreach (CekIste satir in donenBilgiler)
                            {
                                if (satir.Hesap) // hesap ise
                                {
                                    // The inner query totals each receipt of the table as the sum
                                    // of Miktar times SatisFiyat, with frFisIskonto discounts and
                                    // frOdeme payments looked up by FisNo. The outer count keeps
                                    // only receipts still owing. For example, two items at 50 and
                                    // one at 30 give 130; with 10 discount and 100 paid, 20
                                    // remains and the receipt counts, while 120 paid leaves 0 and
                                    // it does not. Only branch 1, active tables, uncancelled
                                    // receipts and positive FisNo are included.
                                    string sql = string.Format(@"select count(E.Id) from (
                                                        select T.Id, T.Masa,  T.FisNo, T.MasaId, T.Tutar, T.Odenen from (
                                                        select m.Id, m.Masa,
	                                                        f.FisNo, f.MasaId,
	                                                        sum(f.Miktar * f.SatisFiyat) as Tutar,
	                                                        isnull(((select isnull((SUM(Tutar)),0) from frFisIskonto where FisNo = f.FisNo)),0) as Isk,
	                                                        isnull(((select isnull((sum(Tutar)),0) from frOdeme where FisNo = f.FisNo)),0) as Odenen
	                                                         from frFis f
		                                                        inner join frMasa m on m.Id = f.MasaId
		                                                         where m.Aktif = 1 and f.Iptal = 0 and f.SubeId = 1 and m.SubeId = 1  and f.MasaId = {0}
		                                                         and f.FisNo > 0
		                                                         group by f.MasaId, f.FisNo, m.Id, m.Masa, m.SalonId
		                                                         ) as T where ((T.Tutar - T.Isk) - T.Odenen) > 0
		                                                         ) as E", satir.EpMasaId);
                                    int masahesabivarmi = VT.ExecInt(con, sql);
                                    // A bill request for a table with nothing left to pay goes to
                                    // the else branch, where it is acknowledged with no status
                                    // change and no sound.
                                    if (masahesabivarmi > 0)
                                    {
                                        // An OdemeTipi of 0 or 1 keeps Genislik 1, and 2 or more
                                        // switches it to Genislik 2; DurumId is 2 either way.
                                        string durumSql = string.Format("update frMasa set DurumId = 2, Genislik = 1 where Id = {0}", satir.EpMasaId);
                                        if (satir.OdemeTipi > 1) // yerinde ödeme seçilmiş
                                            durumSql = string.Format("update frMasa set DurumId = 2, Genislik = 2 where Id = {0}", satir.EpMasaId);
                                        bool duyKaydi = VT.Exec(con, durumSql);
                                        // If the update fails, the request is not acknowledged, so
                                        // the service offers it again on the next poll.
                                        if (duyKaydi)
                                        {
                                            int hazirlananID = satir.Id;
                                            RestCek.Veri(Ayar.QrAdres + "Bey/UpdateIste?FirmaId=" + Ayar.MenuFirmaId + "&Id=" + hazirlananID);
                                            SesCal(yol, "hesap");
                                        }
                                    }
                                    else
                                    {
                                        int hazirlananID = satir.Id;
                                        RestCek.Veri(Ayar.QrAdres + "Bey/UpdateIste?FirmaId=" + Ayar.MenuFirmaId + "&Id=" + hazirlananID);
                                    }

                                }
                                else
                                {
                                    // A request without Hesap sets DurumId 1. Unlike the bill
                                    // branch, it is acknowledged even when the update fails, and
                                    // only the sound depends on success.
                                    bool duyKaydi = VT.Exec(con, string.Format("update frMasa set DurumId = 1 where Id = {0}", satir.EpMasaId));
                                    int hazirlananID = satir.Id;
                                    RestCek.Veri(Ayar.QrAdres + "Bey/UpdateIste?FirmaId=" + Ayar.MenuFirmaId + "&Id=" + hazirlananID);
                                    if (duyKaydi)
                                        SesCal(yol, "garson");
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Log.YazTxt("QrSor : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds the path as yol, a backslash, ses and ".wav", so folder "Sesler" and ses "hesap"
        /// give Sesler\hesap.wav. A QrUyariSayisi of 1 plays the sound once, and above 1 it repeats
        /// it. At 0 or below nothing plays, yet true is still returned. Any exception is logged and
        /// gives false.
        /// </summary>
        private static bool SesCal(string yol, string ses)
        {
            try
            {
                using (SoundPlayer s = new SoundPlayer())
                {
                    string yolsound = yol + "\\" + ses + ".wav";
                    s.SoundLocation = yolsound;
                    if (Ayar.QrUyariSayisi == 1)
                        s.Play();
                    else if (Ayar.QrUyariSayisi > 1)
                    {
                        // The pause follows every play, including the last, so the calling poll is
                        // held for count times interval seconds; 3 plays at 2 seconds hold it for
                        // 6 seconds. With an interval of 0, the plays are started back to back.
                        for (int i = 0; i < Ayar.QrUyariSayisi; i++)
                        {
                            s.Play();
                            if (Ayar.QrUyariAralikSaniye > 0)
                                Thread.Sleep(Ayar.QrUyariAralikSaniye * 1000);
                        }
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.YazTxt("Qr SesCal : " + e.Message);
                Log.YazTxt(e.Message);
                return false;
            }
        }

    }
    /// <summary>
    /// One basket item of the CekSepet reply, filled by Json.NET by property name. EpMasaId is the
    /// grouping key, and Id is what UpdateSepet receives back.
    /// </summary>
    public class CekSepet
    {
        public DateTime Tarih { get; set; }
        public int EpMasaId { get; set; }
        public int EpUrunId { get; set; }
        public string Aciklama { get; set; }
        public bool Alindi { get; set; }
        public int UrunId { get; set; }
        public int Miktar { get; set; }
        public int Id { get; set; }
        public int FirmaId { get; set; }
    }
    /// <summary>
    /// One request of the CekIste reply. Hesap picks the bill branch over the waiter call,
    /// OdemeTipi picks Genislik, and Id is sent back to UpdateIste.
    /// </summary>
    public class CekIste
    {
        public DateTime Tarih { get; set; }
        public int EpMasaId { get; set; }
        public bool Alindi { get; set; }
        public bool Hesap { get; set; }
        public int OdemeTipi { get; set; }
        public int Id { get; set; }
        public int FirmaId { get; set; }
    }
}
