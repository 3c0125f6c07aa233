/*
 * Checks the vendor-service and QR-menu calls against a local web service. Both service addresses
 * point at that service. Gonder posts JSON to it to seed or change what it holds, and each test
 * then calls the library and checks both the result and what the service has left. Every test
 * writes Ayar's shared static settings, so the constructor resets them before each one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using Xunit;

namespace Lib.Tests
{
    /// <summary>
    /// The calls to the vendor service and the QR-menu service, with both addresses pointed
    /// at the web stand-in that stubs/start runs on 127.0.0.1:5080.
    /// </summary>
    public class WebTests
    {
        const string Adres = "http://127.0.0.1:5080/";

        /// <summary>
        /// xUnit builds a new instance for each test, so this undoes any address a previous test
        /// broke on purpose.
        /// </summary>
        public WebTests()
        {
            Ayar.ApiAdres = Adres;
            Ayar.QrAdres = Adres;
            Ayar.QrUyariSayisi = 0;
            // A random firm id keeps each test from reading carts or requests that other tests or
            // runs left under another FirmaId.
            Ayar.MenuFirmaId = new Random().Next(1, int.MaxValue);
        }

        /// <summary>
        /// With a null body, Newtonsoft serializes "null", so the post still carries a JSON body.
        /// </summary>
        static string Gonder(string yol, object govde)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                return wc.UploadString(Adres + yol, JsonConvert.SerializeObject(govde));
            }
        }

        static string YeniAd() => "F" + Guid.NewGuid().ToString("N");

        [Fact]
        public void RaporGonderReachesTheService()
        {
            // The service keeps reports from every test, so the check compares the count before
            // and after rather than an absolute number.
            int once = JArray.Parse(RestCek.Veri(Adres + "stub/raporlar")).Count;
            string sonuc = Apim.RaporGonder(new MobilRaporJsonModel());
            Assert.True(JObject.Parse(sonuc).Value<bool>("Status"));
            Assert.Equal(once + 1, JArray.Parse(RestCek.Veri(Adres + "stub/raporlar")).Count);

            // Nothing listens on this port, so RaporGonder must report the failure as a string
            // starting "Error : " rather than throwing.
            Ayar.ApiAdres = "http://127.0.0.1:1/";
            Assert.StartsWith("Error : ", Apim.RaporGonder(new MobilRaporJsonModel()));
        }

        [Fact]
        public void FirmaEkleRegistersAndFirmaFindsIt()
        {
            string ad = YeniAd();
            Assert.Null(Apim.Firma(ad));
            Assert.True(Apim.FirmaEkle(ad, "parola", "08:00").Aktif);
            Assert.NotNull(Apim.Firma(ad));
            // A second registration is refused.
            Assert.Null(Apim.FirmaEkle(ad, "parola", "08:00"));
            // An inactive firm is not returned.
            Gonder("stub/firma", new { DbAdi = ad, Aktif = false });
            Assert.Null(Apim.Firma(ad));
            // A registration that cannot reach the service gives null, the same as a refused one.
            Ayar.ApiAdres = "http://127.0.0.1:1/";
            Assert.Null(Apim.FirmaEkle(YeniAd(), "parola", "08:00"));
        }

        [Fact]
        public void AutoGuncelleOnlyForAHigherVersionWithBothFlags()
        {
            string ad = YeniAd();
            Gonder("stub/firma", new { DbAdi = ad, Aktif = true, VeriAl = true, OtoGuncelle = true });
            // With the server at 121, a client at 120 gets an update and 121 gets none; once
            // OtoGuncelle is false, 120 gets none either.
            Gonder("stub/versiyon?v=121", null);
            Assert.Equal(121, AutoGuncelle.Firma(ad, 120).SunucuVersiyonTemp);
            Assert.Null(AutoGuncelle.Firma(ad, 121));
            Gonder("stub/firma", new { DbAdi = ad, Aktif = true, VeriAl = true, OtoGuncelle = false });
            Assert.Null(AutoGuncelle.Firma(ad, 120));
        }

        [Fact]
        public void QrSiparisSorTakesOrdersIntoTheTable()
        {
            var con = TestDb.Yeni("insert into frMasa (Masa) values ('M1')");
            // Two identical items go to table 1, and one goes to table 99, which has no row in
            // frMasa.
            foreach (int masa in new[] { 1, 1, 99 })
                Gonder("Bey/Sepet", new { FirmaId = Ayar.MenuFirmaId, EpMasaId = masa, EpUrunId = 7, Miktar = 2, Aciklama = "az şekerli", Tarih = DateTime.Now });

            QR.QrSiparisSor(con, Path.GetTempPath());

            // Both table 1 items become separate unconfirmed rows rather than being merged.
            Assert.Equal(2, VT.Say(con, "select count(Id) from frQRSiparis where MasaId = 1 and UrunId = 7 and Miktar = 2 and Onaylandi = 0"));
            Assert.Equal(3, Bilgi.Masa(con, 1).DurumId);
            // Every item is marked taken, those of the table that the database doesn't hold too.
            Assert.Equal("[]", RestCek.Veri(Adres + "Bey/CekSepet?FirmaId=" + Ayar.MenuFirmaId));
        }

        [Fact]
        public void QrSorMarksBillRequestsAndWaiterCalls()
        {
            // Table 3's receipt of 100 is fully covered by a payment of 90 plus a discount of 10.
            // Table 4 has no receipt.
            var con = TestDb.Yeni(@"insert into frMasa (Masa) values ('M1'); insert into frMasa (Masa) values ('M2');
                insert into frMasa (Masa) values ('M3'); insert into frMasa (Masa) values ('M4');
                insert into frFis (FisNo, MasaId, UrunId, Miktar, SatisFiyat) values (1, 1, 1, 1, 100);
                insert into frFis (FisNo, MasaId, UrunId, Miktar, SatisFiyat) values (2, 2, 1, 1, 100);
                insert into frFis (FisNo, MasaId, UrunId, Miktar, SatisFiyat) values (3, 3, 1, 1, 100);
                insert into frOdeme (FisNo, Tutar) values (3, 90); insert into frFisIskonto (FisNo, Tutar) values (3, 10)");
            Gonder("Bey/Iste", new { FirmaId = Ayar.MenuFirmaId, EpMasaId = 1, Hesap = true, OdemeTipi = 1, Tarih = DateTime.Now });
            Gonder("Bey/Iste", new { FirmaId = Ayar.MenuFirmaId, EpMasaId = 2, Hesap = true, OdemeTipi = 2, Tarih = DateTime.Now });
            Gonder("Bey/Iste", new { FirmaId = Ayar.MenuFirmaId, EpMasaId = 3, Hesap = true, OdemeTipi = 1, Tarih = DateTime.Now });
            Gonder("Bey/Iste", new { FirmaId = Ayar.MenuFirmaId, EpMasaId = 4, Hesap = false, Tarih = DateTime.Now });

            QR.QrSor(con, Path.GetTempPath());

            // A bill request on an open receipt sets DurumId 2, and Genislik takes the requested
            // payment type, here 1.
            Assert.Equal(new[] { 2, 1 }, new[] { Bilgi.Masa(con, 1).DurumId, Bilgi.Masa(con, 1).Genislik });
            // Payment at the table.
            Assert.Equal(new[] { 2, 2 }, new[] { Bilgi.Masa(con, 2).DurumId, Bilgi.Masa(con, 2).Genislik });
            // The receipt is settled, so the bill request changes nothing.
            Assert.Equal(0, Bilgi.Masa(con, 3).DurumId);
            // A waiter call without a bill request sets DurumId 1, even with no receipt on the
            // table.
            Assert.Equal(1, Bilgi.Masa(con, 4).DurumId);
            // Every request is marked taken, including the one that changed nothing.
            Assert.Equal("[]", RestCek.Veri(Adres + "Bey/CekIste?FirmaId=" + Ayar.MenuFirmaId));
        }
    }
}
