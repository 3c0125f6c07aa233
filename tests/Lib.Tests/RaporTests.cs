/*
 * Checks report, cheque, backup and language calls against a fresh database from TestDb.Yeni for
 * each test, seeded by insert scripts such as Stok and Cekler; each expected string can be traced
 * by hand from those inserts. Some calls read static settings (Ayar.MaliyetHesapla, Ayar.Subem,
 * Modul.CekSenet), which the tests that rely on them set first. The language tests put the
 * thread's cultures back afterwards.
 */
using Lib.Connection;
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

namespace Lib.Tests
{
    /// <summary>
    /// The report, cheque, backup and language calls on databases of the SQL Server stand-in.
    /// </summary>
    public class RaporTests
    {
        /// <summary>
        /// Covers the whole of March up to its last second; the fixtures also put rows in February,
        /// April and 2099, so the range limits show in the results.
        /// </summary>
        static readonly DateTime Bas = new DateTime(2024, 3, 1), Bit = new DateTime(2024, 3, 31, 23, 59, 59);

        // Branch 1: 2 bread (Kg) take 1 flour; flour bought at 3, then at 4 (in March), then at 100 in 2099;
        // sales of bread 3 x 10 and baklava 1 x 20, a sales invoice of 2 baklava x 10, bread 4 x 5 sold by
        // branch 2 to branch 1 (CariId 1), production of 10 bread and 2 baklava, a tray of 5 bread.
        const string Stok = @"insert into frKategori (Kategori) values ('Ekmek'),('Hammadde'),('Tatli'),('Bos');
insert into frBirim (Birim) values ('Kg'),('Adet');
insert into frUrun (UrunAdi, KategoriId, BirimId, OzelFiyat1) values ('Ekmek',1,1,9),('Un',2,1,5),('Baklava',3,2,3);
insert into frReceteDetay (OrjUrunId, OrjMiktar, KullanilanUrunId, KullanilanMiktar) values (1,2,2,1);
insert into frFatura (Tip, Tarih) values (1,'2024-02-01 10:00:00'),(1,'2024-03-10 10:00:00'),(2,'2024-03-10 10:00:00'),(1,'2099-01-01 10:00:00');
insert into frFaturaDetay (FaturaId, UrunId, Miktar, Fiyat) values (1,2,10,3),(2,2,20,4),(3,3,2,10),(4,2,10,100);
insert into frFis (FisNo, SubeId, CariId, UrunId, KasiyerId, Miktar, SatisFiyat, Tarih) values
 (1,1,0,1,1,3,10,'2024-03-05 12:00:00'),(1,1,0,3,1,1,20,'2024-03-05 12:00:00'),(2,2,1,1,1,4,5,'2024-03-06 12:00:00');
insert into frUretim (UrunId, Miktar, Tarih) values (1,10,'2024-03-05 08:00:00'),(3,2,'2024-03-05 08:00:00');
insert into frTepsi (UrunId, Miktar, Tarih) values (1,5,'2024-03-06 08:00:00')";

        /// <summary>
        /// Midnight today plus g days, as SQL text, so the cheques' remaining days stay 10, 3 and 0
        /// whenever the tests run.
        /// </summary>
        static string Gun(int g) => DateTime.Today.AddDays(g).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " 00:00:00";

        // Parties 1 Ali, 2 Banka A, 3 Veli, 4 Banka B; cheques 10 (given, cashed, 10 days left), 9 (portfolio,
        // overdue), 11 (endorsed to Ali), 12 (another branch, given, cashed); payments of 10 (a part), 12, 9 and one in April.
        static string Cekler() => @"insert into frCari (Ad) values ('Ali'),('Banka A'),('Veli'),('Banka B');
insert into frCek (SubeId, Numara, TipId, DurumId, CariId, CiroCariId, BankaId, Tutar, VadeTarih, AlinanTarih) values
 (1,'10',2,4,1,0,2,500,'" + Gun(10) + "','2024-01-05 00:00:00'),(1,'9',1,1,1,0,4,300,'" + Gun(-5) + @"','2024-01-06 00:00:00'),
 (1,'11',1,2,3,1,2,200,'" + Gun(3) + "','2024-01-07 00:00:00'),(2,'12',2,4,1,0,4,700,'" + Gun(1) + @"','2024-01-08 00:00:00');
insert into frCekOdeme (CekId, Tutar, Tarih) values (1,200,'2024-03-15 10:00:00'),(4,700,'2024-03-31 22:00:00'),(2,300,'2024-03-15 10:00:00'),(1,9,'2024-04-01 10:00:00')";

        static string S(KategorizeOranlar k) => FormattableString.Invariant($"{k.Kategori}:{k.Tutar:0.##}:{k.Miktar:0.##}:{k.TutarOran:0.##}:{k.MiktarOran:0.##}");

        static string[] Kateg(SqlConnection con, bool giris) =>
            VT.ListKategorizeOranlar(con, Bas, Bit, 1, giris).Select(S).OrderBy(x => x).ToArray();

        /// <summary>
        /// DilAyarla changes the thread's cultures; restoring both in finally keeps them out of
        /// later tests on the same thread, even when an assertion throws.
        /// </summary>
        static void KulturKoru(Action a)
        {
            CultureInfo c = Thread.CurrentThread.CurrentCulture, ui = Thread.CurrentThread.CurrentUICulture;
            try { a(); }
            finally { Thread.CurrentThread.CurrentCulture = c; Thread.CurrentThread.CurrentUICulture = ui; }
        }

        /// <summary>
        /// A working backup is expected as a zip with a 14-digit name in C:\EPYedek, holding one
        /// non-empty .bak named after the database, with the folder of the same name removed.
        /// </summary>
        [Fact]
        public void Baslat_YedegiZipeKoyarKlasoruSiler()
        {
            var con = TestDb.Yeni("insert into frKategori (Kategori) values ('x')");
            string zip = "";
            try
            {
                // A backup that fails gives no zip.
                Assert.Equal("", AutoYedek.Baslat(new SqlConnection(Baglanti.Olustur("127.0.0.1,1", con.Database, "sa", "sa").ConnectionString + ";Connect Timeout=2")));
                zip = AutoYedek.Baslat(con);
                Assert.Matches(@"^C:\\EPYedek\\\d{14}\.zip$", zip);
                Assert.False(Directory.Exists(zip.Substring(0, zip.Length - 4)));
                using (var z = ZipFile.OpenRead(zip))
                {
                    var e = Assert.Single(z.Entries);
                    Assert.Matches("^" + con.Database + @"_\d{14}\.bak$", e.Name);
                    Assert.True(e.Length > 0);
                }
            }
            finally
            {
                if (File.Exists(zip)) File.Delete(zip);
                if (Directory.Exists(@"C:\EPYedek")) Directory.Delete(@"C:\EPYedek", true);
            }
        }

        /// <summary>
        /// A folder that does not exist is expected to give the text asking for another location.
        /// </summary>
        [Fact]
        public void Yedekle_YazilamayanKlasorIcinBaskaLokasyonIster()
        {
            Assert.Equal("Lütfen farklı bir lokasyon seçip tekrar deneyiniz!", AutoYedek.Yedekle(@"C:\YokBoyleKlasor", TestDb.Yeni()));
        }

        [Fact]
        public void DilAyarla_DilTablosundakiKulturuKurar() => KulturKoru(() =>
        {
            Assert.True(Ayar.DilAyarla(TestDb.Yeni("insert into frDil (Dil, CultureCode) values ('English','en-US'),('Deutsch','de-DE')"), 2));
            Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
        });

        [Fact]
        public void DilAyarla_KayitYoksaTrTr_OkunamazsaFalseVeKulturDegismez() => KulturKoru(() =>
        {
            Assert.True(Ayar.DilAyarla(TestDb.Yeni(), 5));
            Assert.Equal("tr-TR", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal("tr-TR", Thread.CurrentThread.CurrentUICulture.Name);
            // Switching to en-US first makes any change visible; nothing is expected to answer at
            // port 1, so DilAyarla returns false and both cultures stay en-US.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Assert.False(Ayar.DilAyarla(new SqlConnection(Baglanti.Olustur("127.0.0.1,1", "Yok", "sa", "sa").ConnectionString + ";Connect Timeout=2"), 1));
            Assert.Equal("en-US", Thread.CurrentThread.CurrentCulture.Name);
            Assert.Equal("en-US", Thread.CurrentThread.CurrentUICulture.Name);
        });

        [Fact]
        public void ListKategorizeOranlar_SatisPaylariVeHareketsizKategoriler()
        {
            Ayar.MaliyetHesapla = false;
            // Branch 1's sales: bread 3 x 10 = 30; baklava 1 x 20 on a receipt plus 2 x 10 on the
            // invoice = 40. Of the 70 total that is 42.86% and 57.14%, and quantities 3 and 3
            // split 50/50. Branch 2's sale is not counted, and categories with no movement give
            // zeros.
            Assert.Equal(new[] { "Bos:0:0:0:0", "Ekmek:30:3:42.86:50", "Hammadde:0:0:0:0", "Tatli:40:3:57.14:50" }, Kateg(TestDb.Yeni(Stok), false));
        }

        [Fact]
        public void ListKategorizeOranlar_GirisVeMaliyet_RecetedenYaDaOzelFiyat1den()
        {
            var con = TestDb.Yeni(Stok);
            Ayar.Subem = new frCari { MasterSube = true };
            // Without cost: bread 4 x 5 = 20 bought from branch 2, and flour 20 x 4 = 80 from the
            // March invoice. By quantity, bread is 4/24 = 16.67%.
            Ayar.MaliyetHesapla = false;
            // Incoming: what branch 2 sold to branch 1 and the purchase invoice in the period.
            Assert.Equal(new[] { "Bos:0:0:0:0", "Ekmek:20:4:20:16.67", "Hammadde:80:20:80:83.33", "Tatli:0:0:0:0" }, Kateg(con, true));
            // Each bread made or put on the tray costs half a kilo of flour at 4, so 2 per bread.
            // Bread is then 20 + 15 x 2 = 50 for 19 units, and baklava 2 x 3 = 6, out of totals of
            // 136 and 41.
            Ayar.MaliyetHesapla = true;
            // Production and the tray of bread at the recipe's cost (1/2 flour at the last price up to today, 4),
            // baklava (no recipe) at its OzelFiyat1 3.
            Assert.Equal(new[] { "Bos:0:0:0:0", "Ekmek:50:19:36.76:46.34", "Hammadde:80:20:58.82:48.78", "Tatli:6:2:4.41:4.88" }, Kateg(con, true));
            // Off the master branch the tray drops out of incoming bread, leaving 20 + 10 x 2 = 40
            // for 14 units. In the outgoing list, flour's 37.5 is 34.88% of 107.5.
            Ayar.Subem = new frCari { MasterSube = false };
            Assert.Equal("Ekmek:40:14:31.75:38.89", Kateg(con, true)[1]);
            // Outgoing: the flour used up by production and trays of bread (7.5) at the flour's OzelFiyat1 5.
            Assert.Equal(new[] { "Bos:0:0:0:0", "Ekmek:30:3:27.91:22.22", "Hammadde:37.5:7.5:34.88:55.56", "Tatli:40:3:37.21:22.22" }, Kateg(con, false));
        }

        [Fact]
        public void ListStokEkstre_HareketlerVeHammaddeKullanimi()
        {
            var con = TestDb.Yeni(Stok);
            Func<int, string> ekstre = id => string.Join("|", VT.ListStokEkstre(con, Bas, Bit, id, 1)
                .Select(r => FormattableString.Invariant($"{r.Tarih:dd HH} {r.Islem} {r.Giris:0.##} {r.Cikis:0.##}")));
            // Bread: production and the tray come in, and the receipt sale goes out; branch 2's
            // sale of 4 is not listed.
            Assert.Equal("05 08 Üretim 10 0|05 12 Satış 0 3|06 08 Tepsi 5 0", ekstre(1));
            // The March flour invoice comes first although it is dated later. Then come the flour
            // used for the 10 bread made (5) and for the 5 on the tray (2.5).
            Assert.Equal("10 10 Alış Faturası 20 0|05 08 Üretimde Kullanılan 0 5|06 08 Tepside Kullanılan 0 2.5", ekstre(2));
        }

        [Fact]
        public void ListMasrafEkstre_NakitVeBanka_AralikTamGunler()
        {
            var con = TestDb.Yeni(@"insert into frKasaHareket (IsGiris, FisTipiId, KaynakId, Tutar, Aciklama, Tarih) values
 (0,1,7,100,'Kira','2024-03-31 23:30:00'),(0,1,7,100,'Kira','2024-03-31 23:30:00'),(1,1,7,1,'Giris','2024-03-10 10:00:00'),(0,1,8,2,'Baska','2024-03-10 10:00:00'),(0,1,7,3,'Nisan','2024-04-01 00:00:00');
insert into frBankaHareket (Masraf, HedefId, Tutar, Aciklama, Tarih) values (1,7,50,'Elektrik','2024-03-01 08:00:00'),(0,7,4,'Degil','2024-03-10 10:00:00')");
            // The range runs from noon on the 1st to midnight of the 31st, yet rows at 08:00 on
            // the 1st and 23:30 on the 31st are expected, so whole days count at both ends.
            // Incoming cash, source 8, April and Masraf 0 rows are left out, and both identical
            // rent rows stay.
            var l = VT.ListMasrafEkstre(con, new DateTime(2024, 3, 1, 12, 0, 0), new DateTime(2024, 3, 31), 7, 1);
            Assert.Equal(new[] { "Banka 50 Elektrik", "Nakit 100 Kira", "Nakit 100 Kira" }, l.Select(m => FormattableString.Invariant($"{m.Tip} {m.Tutar:0.##} {m.Aciklama}")));
        }

        [Fact]
        public void RprSeriNoTakip_TarihTipineGoreTamGunler()
        {
            var con = TestDb.Yeni(@"insert into frUrun (UrunAdi) values ('Tel');
insert into frSeriNo (UrunId, SeriNo, GirisTarihi, CikisTarihi) values (1,'A','2024-03-01 08:00:00','2024-04-20 10:00:00'),
 (1,'B','2024-02-01 10:00:00','2024-03-31 18:00:00'),(1,'C','2024-03-31 22:00:00',null),(1,'D','2024-02-28 23:00:00',null)");
            // Whole days again: A, entered at 08:00, passes the 15:00 start, and C, at 22:00,
            // passes the midnight end; D from February does not.
            DateTime b = new DateTime(2024, 3, 1, 15, 0, 0), e = new DateTime(2024, 3, 31);
            var giris = VT.RprSeriNoTakip(con, b, e, 1);
            Assert.Equal("A,C", string.Join(",", giris.Select(s => s.SeriNo)));
            Assert.Equal("Tel", giris[0].UrunAdi);
            Assert.Null(giris[1].CikisTarihi);
            // Type 2 looks at exit dates, and only B left in March.
            Assert.Equal("B", Assert.Single(VT.RprSeriNoTakip(con, b, e, 2)).SeriNo);
        }

        [Fact]
        public void CekOdemelerForKasa_TahsilEdilenVerilenCeklerinOdemeleri()
        {
            Modul.CekSenet = true;
            Ayar.Subem = new frCari { MasterSube = true };
            // Only payments on the given, cashed cheques 10 and 12 count: 200 on the 15th and 700
            // late on the 31st. Cheque 9's payment and the April one are left out. Cheque 12
            // belongs to branch 2 but counts on the master branch.
            var l = VT.CekOdemelerForKasa(TestDb.Yeni(Cekler()), new DateTime(2024, 3, 1, 9, 0, 0), new DateTime(2024, 3, 31));
            Assert.Equal(new[] { "10 numaralı çek ödemesi|Banka A|200|15|99|Gider|1", "12 numaralı çek ödemesi|Banka B|700|31|99|Gider|2" },
                l.OrderBy(k => k.Aciklama).Select(k => FormattableString.Invariant($"{k.Aciklama}|{k.Cari}|{k.Tutar:0.##}|{k.Tarih:dd}|{k.FisTipiId}|{k.GelirGider}|{k.Id}")));
            Assert.All(l, k => Assert.False(k.IsGiris));
        }

        [Fact]
        public void ListCek_AdlarDurumOdenenVeKalanGun()
        {
            // Only branch 1 is asked for, so cheque 12 is absent. Odenen sums all payments
            // whatever their date (200 + 9 = 209 for cheque 10). KalanGun stops at 0 for cheque 9,
            // which is 5 days overdue.
            var l = VT.ListCek(TestDb.Yeni(Cekler()), 0, 0, 0, 0, 1);
            Assert.Equal(new[] { "10|Ali|Banka A||Tahsil|209|10", "11|Veli|Banka A|Ali|Ciro|0|3", "9|Ali|Banka B||Portföy|300|0" },
                l.Select(c => FormattableString.Invariant($"{c.Numara}|{c.CariAdi}|{c.Banka}|{c.CiroEdilen}|{c.Durum}|{c.Odenen:0.##}|{c.KalanGun}")));
        }

        [Fact]
        public void Cek_ListCekFiltreleri_KasaIcinMerkezSubeVeModul()
        {
            var con = TestDb.Yeni(Cekler());
            Func<int, int, int, int, string> cek = (d, t, c, b) => string.Join(",", VT.ListCek(con, d, t, c, b, 1).Select(k => k.Numara));
            // The arguments filter on DurumId, TipId, CariId and BankaId, with 0 meaning no
            // filter. Bank 4 gives only 9, because cheque 12 is on branch 2.
            Assert.Equal("9", cek(1, 0, 0, 0));
            Assert.Equal("11,9", cek(0, 1, 0, 0));
            Assert.Equal("11", cek(0, 0, 3, 0));
            Assert.Equal("9", cek(0, 0, 0, 4));
            Assert.Equal("10", cek(4, 2, 1, 2));
            Assert.Equal(Tarih.YilBasi(), Assert.Single(VT.ListCek(con, 0, 2, 0, 0, 1)).AlinanTarih);

            // The same fixture that gives two payment rows on the master branch with the cheque
            // module on is expected to give none when either one is off.
            Modul.CekSenet = true;
            Ayar.Subem = new frCari { MasterSube = false };
            Assert.Empty(VT.CekOdemelerForKasa(con, Bas, Bit));
            Modul.CekSenet = false;
            Ayar.Subem = new frCari { MasterSube = true };
            Assert.Empty(VT.CekOdemelerForKasa(con, Bas, Bit));
        }
    }
}
