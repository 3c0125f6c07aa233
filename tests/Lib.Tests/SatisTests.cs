/*
 * Runs the receipt and sales-screen queries of VT against a fresh database for each test, built by
 * Db from the shared Temel rows plus the test's own. Db first resets the static Ayar and Modul
 * switches these calls read, so one test's settings do not carry into the next; tests that need
 * other values change them after Db. Text that depends on number format goes through Tr, and
 * Dapper reads tables directly to check stored values.
 */
using Dapper;
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace Lib.Tests
{
    // The receipt and sales-screen calls of VT.
    public class SatisTests
    {
        // Printers 1 Mutfak, 2 Bar, 3 Salon; table 1 prints on Salon; products 1 Kola (5, printer Mutfak, weighed), 2 Su (10).
        const string Temel = @"insert into frYazici (YaziciAdi) values ('Mutfak'),('Bar'),('Salon');
insert into frMasa (Masa, YaziciId) values ('M1', 3);
insert into frUrun (UrunAdi, Barkod, YaziciId, SatisFiyat, Tartim) values ('Kola','111',1,5,1),('Su','222',0,10,0);";

        static SqlConnection Db(string sql, string ad = "T")
        {
            Ayar.SubeId = 1; Ayar.TepsiKoli = false; Ayar.CariTriggerKullanma = false; Ayar.SatistaUretimEkrani = false; Modul.Paket = false;
            return TestDb.Yeni(Temel + sql, ad);
        }

        // Runs f in tr-TR, the comma-decimal culture that SatisBilgi's texts are written for.
        static T Tr<T>(Func<T> f)
        {
            var eski = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try { return f(); } finally { Thread.CurrentThread.CurrentCulture = eski; }
        }

        static decimal Miktar(SqlConnection con, int id) => con.ExecuteScalar<decimal>("select Miktar from frFis where Id = " + id);

        [Fact]
        public void SatisBilgi_FisinSatirlariTutarVeOdenenle()
        {
            var con = Db(@"insert into frFis (FisNo, UrunId, Miktar, SatisFiyat, Iptal) values (7,1,2,5,0),(7,2,1.25,10,0),(7,2,1,10,1),(8,1,1,5,0);
insert into frOdeme (FisNo, Tutar) values (7, 3);");
            // Receipt 7 gives Kola 2 x 5 = 10 and Su 1.25 x 10 = 12.5; the cancelled row and
            // receipt 8 are left out. Whole quantities print as 2 and fractions as 1,250 under
            // tr-TR. Every row carries the receipt's whole payment of 3.
            var r = Tr(() => VT.SatisBilgi(con, 7, 0, 1, false));
            Assert.Equal(new[] { "Kola", "Su" }, r.Select(u => u.UrunAdi));
            Assert.Equal(new[] { 10m, 12.5m }, r.Select(u => u.Tutar));
            Assert.Equal(new[] { "2", "1,250" }, r.Select(u => u.MiktarStr));
            Assert.All(r, u => Assert.Equal(3m, u.Odenen));
        }

        [Fact]
        public void FisIlaveleri_UrununIlaveleriYaziciVeBagliUrunAdiyla()
        {
            var con = Db("insert into frIlave (UrunId, IlaveAdi, YaziciId, IlaveUrunId) values (1,'Buz',2,2),(1,'Limon',0,0),(2,'Sicak',0,0);");
            // Only product 1's extras come back. Buz gives its printer Bar and its linked product
            // Su, while Limon's 0 ids give null names rather than a missing row.
            var r = VT.FisIlaveleri(con, 1).OrderBy(i => i.Id).ToList();
            Assert.Equal(new[] { "Buz", "Limon" }, r.Select(i => i.IlaveAdi));
            Assert.Equal(new[] { "Bar", null }, r.Select(i => i.YaziciAdi));
            Assert.Equal(new[] { "Su", null }, r.Select(i => i.IlaveUrun));
        }

        [Fact]
        public void BesinOgeleri_UrununTablosu()
        {
            var con = Db("insert into frBesinOgeTablosu (UrunId, BesinOgesi, Miktar) values (1,'Seker','10 g'),(2,'Tuz','1 g');");
            var b = Assert.Single(VT.BesinOgeleri(con, 1));
            Assert.Equal(("Seker", "10 g"), (b.BesinOgesi, b.Miktar));
        }

        const string Cariler = @"insert into frCari (Ad, Tip) values ('Ali',2),('Veli',4),('Toptan',1);
insert into frCariFiyat (CariId, UrunId, Fiyat, KdvDahil) values (1,1,7.5,0);";

        [Fact]
        public void CariFiyatlariGetir_HerPerakendeVeWebCarisineBirFiyat()
        {
            var r = VT.CariFiyatlariGetir(Db(Cariler), new frUrun { Id = 1 });
            // Each party of Tip 2 or 4 gets one price and Toptan is left out; Veli, with no stored
            // row, gets 0 and KdvDahil true.
            Assert.Equal(new[] { "Ali", "Veli" }, r.Select(f => f.Ad));
            Assert.Equal(new[] { 7.5m, 0m }, r.Select(f => f.Fiyat));
            Assert.Equal(new[] { false, true }, r.Select(f => f.KdvDahil));
        }

        [Fact]
        public void CariFiyatlariGetir_EksikSatiriBirKezEkler()
        {
            var con = Db(Cariler);
            // The first call inserts Veli's missing row as Id 2; the second call finds it, so the
            // table keeps two rows.
            var yeni = VT.CariFiyatlariGetir(con, new frUrun { Id = 1 })[1];
            Assert.Equal(2, yeni.Id);
            Assert.Equal((2, 1, 0m, true), con.QuerySingle<(int, int, decimal, bool)>("select CariId, UrunId, Fiyat, KdvDahil from frCariFiyat where Id = 2"));
            Assert.Equal(new[] { 1, 2 }, VT.CariFiyatlariGetir(con, new frUrun { Id = 1 }).Select(f => f.Id));
            Assert.Equal(2, con.ExecuteScalar<int>("select count(*) from frCariFiyat"));
        }

        [Fact]
        public void IlaveBilgi_IdIleIlave()
        {
            var con = Db("insert into frIlave (UrunId, IlaveAdi, Fiyat, Arti) values (1,'Sos',0,0),(1,'Peynir',5,1);");
            var i = VT.IlaveBilgi(con, 2);
            Assert.Equal(("Peynir", 5m, true, false), (i.IlaveAdi, i.Fiyat, i.Arti, i.Eksi));
            Assert.Null(VT.IlaveBilgi(con, 9));
        }

        [Fact]
        public void FisIlaveBilgi_SatirinBuSubedekiIlaveleri()
        {
            var con = Db("insert into frFisIlave (FisId, UrunId, IlaveId, SubeId) values (1,1,3,1),(1,1,2,1),(1,1,4,2),(2,1,1,1);");
            // Row 1 has extras 3 and 2 in branch 1 and extra 4 in branch 2. With Ayar.SubeId 1,
            // only 2 and 3 come back, in that order.
            Assert.Equal(new[] { 2, 3 }, VT.FisIlaveBilgi(con, 1).Select(i => i.IlaveId));
        }

        [Fact]
        public void EkleRezervasyon_YeniIdVeKayit()
        {
            var con = Db("insert into frRezervasyon (MasaId, AdSoyad, Aktif) values (1, 'Eski', 0);");
            Login.KullaniciId = 4;
            int id = VT.EkleRezervasyon(con, new frRezervasyon { MasaId = 1, Tarih = new DateTime(2024, 5, 6, 19, 30, 0), AdSoyad = "Ayşe", Telefon = "555" });
            // One reservation already exists, so the new one gets Id 2. KullaniciId comes from
            // Login.KullaniciId, an unset Aciklama is stored as an empty string, and the row is
            // active.
            Assert.Equal(2, id);
            Assert.Equal(("Ayşe", "555", "", 4, true, new DateTime(2024, 5, 6, 19, 30, 0)), con.QuerySingle<(string, string, string, int, bool, DateTime)>(
                "select AdSoyad, Telefon, Aciklama, KullaniciId, Aktif, Tarih from frRezervasyon where Id = 2"));
        }

        [Fact]
        public void UrunAra_AdParcasiVeBarkodla()
        {
            var con = Db("insert into frUrun (UrunAdi, Aktif) values ('Kolay Tost',1),('Kola Light',0);");
            // 'kol' matches Kola and Kolay Tost by part of the name, whatever the case, and the
            // inactive Kola Light is left out. '222' finds Su by its barcode.
            Assert.Equal(new[] { "Kola", "Kolay Tost" }, VT.UrunAra(con, "kol").Select(u => u.UrunAdi));
            Assert.Equal(new[] { "Su" }, VT.UrunAra(con, "222").Select(u => u.UrunAdi));
        }

        [Fact]
        public void CariAra_AktifVeTipindekiEslesenler()
        {
            var con = Db("insert into frCari (Ad, Gsm1, Tip, Aktif) values ('Ali','5551',2,1),('Veli','5552',2,1),('Ayse','5551',4,1),('Eski','5551',2,0);");
            // SubeId 9 matches no party Id here. '5551' in Tip 2 finds only Ali, because Ayse is
            // Tip 4 and Eski is inactive; 'vel' matches Veli by name.
            Ayar.SubeId = 9;
            Assert.Equal(new[] { "Ali" }, VT.CariAra(con, "5551", 2, false).Select(c => c.Ad));
            Assert.Equal(new[] { "Veli" }, VT.CariAra(con, "vel", 2, false).Select(c => c.Ad));
        }

        [Fact]
        public void CariAra_SubeKaydiniAtarBakiyeVePaketteAdres()
        {
            var con = Db(@"insert into frCari (Ad, Adres, Tip) values ('Merkez','',2),('Ali','',2),('','Cami Sok',2);
insert into frFis (FisNo, CariId, UrunId, Miktar, SatisFiyat, Iptal) values (1,2,1,4,5,0),(1,2,1,2,5,1),(2,3,2,1,10,0);
insert into frOdeme (FisNo, CariId, Tutar) values (1,2,8);");
            Modul.Paket = true;
            // Merkez, whose Id 1 equals Ayar.SubeId, is expected to be left out. Ali owes 4 x 5 =
            // 20 from the uncancelled row less 8 paid, so 12, and party 3 owes 10. With
            // Modul.Paket on, the nameless party shows its address.
            var r = VT.CariAra(con, "", 2, true).OrderBy(c => c.Id).ToList();
            Assert.Equal(new[] { "Ali", "Cami Sok" }, r.Select(c => c.Ad));
            Assert.Equal(new[] { 12m, 10m }, r.Select(c => c.Bakiye));
        }

        [Fact]
        public void IskontoSor_YuzdeIskonto()
        {
            var con = Db("insert into frFisIskonto (FisNo, Tutar, Yuzde) values (5,10,1),(6,30,0);");
            Assert.Equal(10m, VT.IskontoSor(con, 5, 1));
        }

        [Fact]
        public void IskontoSor_TutarYuzdedenOnceYoksaSifir()
        {
            var con = Db("insert into frFisIskonto (FisNo, SubeId, Tutar, Yuzde) values (5,1,10,1),(5,1,25,0),(6,2,30,0);");
            // Receipt 5 has a 10 percent row and a 25 amount row, and the amount wins. Receipt 6's
            // discount is in branch 2 only, so branch 1 gets 0.
            Assert.Equal(25m, VT.IskontoSor(con, 5, 1));
            Assert.Equal(0m, VT.IskontoSor(con, 6, 1));
        }

        [Fact]
        public void FisUrunBilgi_SatirVeTartim()
        {
            var con = Db("insert into frFis (FisNo, SubeId, UrunId, Miktar, SatisFiyat) values (1,1,1,2,5),(1,1,2,1,10),(1,2,1,1,5);");
            var f = VT.FisUrunBilgi(con, 1);
            // Row 1 is weighed because Kola's Tartim is 1. Row 2 (Su) is not weighed, and row 3,
            // in branch 2, gives null.
            Assert.Equal((1, 2m, true), (f.UrunId, f.Miktar, f.Tartim));
            Assert.False(VT.FisUrunBilgi(con, 2).Tartim);
            Assert.Null(VT.FisUrunBilgi(con, 3));
        }

        const string Mutfak = @"insert into frIlave (UrunId, IlaveAdi, YaziciId) values (1,'Buz',2),(1,'Limon',0);
insert into frFisIlave (FisId, UrunId, IlaveId) values (1,1,1),(1,1,2),(2,1,2);";

        [Fact]
        public void FisUrunEkle_AnaSatirUrununYazicisinda()
        {
            var con = Db(Mutfak + "insert into frFis (FisNo, UrunId, MasaId, Miktar, SatisFiyat) values (4,1,0,1,5),(4,1,0,1,5);");
            // Row 2 has no table. Limon, with no printer, joins the main line as 'Kola - Limon' on
            // Kola's printer Mutfak, with the quantity passed in, 3. Unknown row 9 gives an empty
            // list.
            var s = Assert.Single(VT.FisUrunEkle(con, 2, 3, false));
            Assert.Equal((4, "Kola - Limon", "Mutfak", 1, 3m, false), (s.FisNo, s.UrunAdi, s.Yazici, s.YaziciId, s.Miktar, s.Iptal));
            Assert.Empty(VT.FisUrunEkle(con, 9, 1, false));
        }

        [Fact]
        public void FisUrunEkle_MasaYazicisiAnaSatiriAlirIlaveKendiYazicisinda()
        {
            var con = Db(Mutfak + "insert into frFis (FisNo, UrunId, MasaId, Miktar, SatisFiyat) values (4,1,1,1,5);");
            // Row 1 is at table M1, whose printer is Salon, so the main line goes there instead of
            // to Mutfak. Buz gets its own line on Bar, flagged FarkliYazici. With true passed,
            // every line is Iptal with quantity 2.
            var r = VT.FisUrunEkle(con, 1, 2, true);
            Assert.Equal(new[] { "Buz", "Kola - Limon" }, r.Select(s => s.UrunAdi));
            Assert.Equal(new[] { "Bar", "Salon" }, r.Select(s => s.Yazici));
            Assert.Equal(new[] { 2, 3 }, r.Select(s => s.YaziciId));
            Assert.Equal(new[] { true, false }, r.Select(s => s.FarkliYazici));
            Assert.All(r, s => Assert.True(s.Iptal && s.Miktar == 2 && s.Masa == "M1"));
        }

        [Fact]
        public void FazlaParaKontrol_KalanTutaraKadarGecer()
        {
            var con = Db("insert into frFis (FisNo, UrunId, Miktar, SatisFiyat) values (3,2,10,10); insert into frOdeme (FisNo, Tutar) values (3,60);");
            // Receipt 3 totals 10 x 10 = 100 with 60 paid, leaving 40. A payment of 40 passes, 41
            // does not, and receipt 0 is refused.
            Assert.True(VT.FazlaParaKontrol(con, 3, 40, 0, 1));
            Assert.False(VT.FazlaParaKontrol(con, 3, 41, 0, 1));
            Assert.False(VT.FazlaParaKontrol(con, 0, 0, 0, 1));
        }

        [Fact]
        public void YazdirildiMi_SatirVeFisBuSubede()
        {
            var con = Db("insert into frFis (FisNo, SubeId, UrunId, Yazdirildi) values (1,1,1,1),(1,1,2,0),(2,1,1,0),(3,2,1,1);");
            // By row Id: row 1 is printed, row 2 is not, and row 4, in branch 2, counts as not
            // printed. By receipt number, receipt 1 counts as printed even though only one of its
            // two rows is printed.
            Assert.Equal(new[] { true, false, false }, new[] { 1, 2, 4 }.Select(i => VT.YazdirildiMi(con, i)));
            Assert.Equal(new[] { true, false, false }, new[] { 1, 2, 3 }.Select(i => VT.YazdirildiMiFis(con, i)));
            Assert.Equal(new[] { true, false, false }, new[] { 1, 2, 4 }.Select(i => VT.YazdirildiMiFisId(con, i)));
        }

        [Fact]
        public void YazdirilmisUrunleri_BirKez()
        {
            var con = Db("insert into frFis (FisNo, UrunId, Yazdirildi) values (1,1,1),(1,1,1),(1,2,0),(2,2,1);");
            Assert.Equal(new[] { "Kola" }, VT.YazdirilmisUrunleri(con, 1));
        }

        [Fact]
        public void FisMiktar_ArtiEksiVeAtama()
        {
            var con = Db("insert into frFis (FisNo, SubeId, UrunId, Miktar) values (1,1,1,2),(1,2,1,2);");
            // 'Arti' adds (2 + 1.5 = 3.5), 'Eksi' subtracts (3.5 - 0.5 = 3), and any other text
            // sets the quantity, here 7. Row 2, in branch 2, keeps 2.
            Assert.True(VT.FisMiktar(con, 1, "Arti", 1.5m));
            Assert.Equal(3.5m, Miktar(con, 1));
            VT.FisMiktar(con, 1, "Eksi", 0.5m);
            Assert.Equal(3m, Miktar(con, 1));
            VT.FisMiktar(con, 1, "", 7m);
            VT.FisMiktar(con, 2, "", 7m);
            Assert.Equal((7m, 2m), (Miktar(con, 1), Miktar(con, 2)));
        }

        [Fact]
        public void SatisBilgi_IlavelerArtiEksiUcretsizIkramVeTepsiKoli()
        {
            var con = Db(@"insert into frIlave (UrunId, IlaveAdi, Fiyat, Arti, Eksi) values (1,'Peynir',5,1,0),(1,'Sekersiz',1,0,1),(1,'Buzsuz',2,0,1),(1,'Limon',0,0,0),(2,'Sirop',4,1,0),(1,'Sutsuz',8,0,1);
insert into frFis (FisNo, UrunId, Miktar, SatisFiyat, Ikram) values (1,1,3,5,0),(1,1,1,5,1);
insert into frFisIlave (FisId, UrunId, IlaveId) values (1,1,1),(1,1,2),(1,1,3),(1,1,4),(1,2,5),(2,1,1),(1,1,6);
insert into frOdeme (FisNo, Tutar) values (1,4);");
            var r = Tr(() => VT.SatisBilgi(con, 1, 0, 1, false));
            // Row 1 comes to 3 x 5 + 5 x 3 - 1 x 3 - 2 x 3 = 21. Limon has no price and is named
            // without an amount. Sirop, recorded under product 2, is not named. The Ikram row
            // comes to 0.
            Assert.Equal(new[] { "Kola.Peynir(15 TL).Sekersiz(-3 TL).Buzsuz(-6 TL).Limon", "Kola" }, r.Select(u => u.UrunAdi));
            Assert.Equal(new[] { 21m, 0m }, r.Select(u => u.Tutar));
            Ayar.TepsiKoli = true; Ayar.SatistaUretimEkrani = true;
            r = Tr(() => VT.SatisBilgi(con, 1, 0, 1, false));
            // With TepsiKoli and SatistaUretimEkrani on, row 1 is expected as plain Kola at 15
            // with nothing paid.
            Assert.Equal((15m, "Kola", "3", 0m), (r[0].Tutar, r[0].UrunAdi, r[0].MiktarStr, r[0].Odenen));
        }

        [Fact]
        public void SatisBilgi_GruplamaVeMusteriEkrani()
        {
            var con = Db(@"insert into frFis (FisNo, UrunId, Miktar, SatisFiyat, Alindi) values (1,1,1,5,0),(1,1,2,5,0),(1,1,1,5,0),(1,1,1,5,1),(1,1,1,6,0);
insert into frIlave (UrunId, IlaveAdi) values (1,'Limon'); insert into frFisIlave (FisId, UrunId, IlaveId) values (3,1,1);");
            var r = Tr(() => VT.SatisBilgi(con, 1, 0, 1, true));
            Assert.Same(r, Genel.MusteriEkraniList);
            // On the customer screen, rows 1 and 2 merge into one line of 3 = 15. Row 3 stays
            // apart for its extra, row 4 for Alindi, and row 5 for its price of 6.
            Assert.Equal(new[] { "3", "1", "1", "1" }, r.Select(u => u.MiktarStr));
            Assert.Equal(new[] { 15m, 5m, 5m, 6m }, r.Select(u => u.Tutar));
            Assert.Equal("Kola.Limon", r[1].UrunAdi);
            var d = Tr(() => VT.SatisBilgi(con, 1, 0, 1, false));
            Assert.Same(d, Genel.MusteriEkraniList);
            // Without grouping, all 5 rows come back and again replace Genel.MusteriEkraniList.
            Assert.Equal(5, d.Count);
        }

        [Fact]
        public void SatisBilgi_BelviriaMiktariUcOndaligaYuvarlar()
        {
            const string sql = "insert into frFis (FisNo, UrunId, Miktar, SatisFiyat) values (1,1,1.23456,5),(1,1,1234.56789,5),(1,2,1.5,10);";
            var con = Db(sql, "BELVIRIA");
            // On BELVIRIA, quantities are rounded to three decimals both in the result and in the
            // stored frFis rows, so 1.23456 becomes 1.235; database T keeps 1.23456.
            Assert.Equal(new[] { 1.235m, 1234.568m, 1.5m }, Tr(() => VT.SatisBilgi(con, 1, 0, 1, false)).Select(u => u.Miktar));
            Assert.Equal(new[] { 1.235m, 1234.568m, 1.5m }, new[] { 1, 2, 3 }.Select(i => Miktar(con, i)));
            var baska = Db(sql);
            Tr(() => VT.SatisBilgi(baska, 1, 0, 1, false));
            Assert.Equal(1.23456m, Miktar(baska, 1));
        }

        [Fact]
        public void Trigger_FisGuncellemesiCariBakiyesiniYeniler()
        {
            var con = Db(@"insert into frCari (Ad, Tip) values ('Ali',2);
insert into frFis (FisNo, CariId, UrunId, Miktar, SatisFiyat) values (1,1,1,2,5); insert into frOdeme (FisNo, CariId, Tutar) values (1,1,3);");
            VT.SatisBilgi(con, 1, 1, 1, false);
            // The balance is sales less payments: 2 x 5 - 3 = 7. A plain SQL update of the
            // quantity to 4, with no VT call in between, must move it to 4 x 5 - 3 = 17.
            Assert.Equal(7m, VT.ListCari(con, 2, 1, true)[0].Bakiye);
            con.Execute("update frFis set Miktar = 4 where Id = 1");
            Assert.Equal(17m, VT.ListCari(con, 2, 1, true)[0].Bakiye);
        }

        [Fact]
        public void HataliSorgu_BosSonucVeLogTablosu()
        {
            var con = Db("drop table frIlave;");
            // With frIlave dropped, the query fails. FisIlaveleri is expected to return an empty
            // list rather than throw, and to log the class, method and error text to frLog, with
            // the table name in lower case.
            Assert.Empty(VT.FisIlaveleri(con, 1));
            var log = con.QuerySingle<(string, string, string)>("select Sinif, Metod, Hata from frLog");
            Assert.Equal(("VT", "FisIlaveleri"), (log.Item1, log.Item2));
            Assert.Contains("frilave", log.Item3);
        }
    }
}
