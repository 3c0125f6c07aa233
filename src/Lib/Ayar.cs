/*
 * Holds the program's settings in static properties and sets the calling thread's culture from a
 * stored language record. ApiAdres and QrAdres are prefixes to which other code appends relative
 * paths. DilAyarla looks up a language by id through VT.DilSec and applies its culture code, or
 * tr-TR if none is found. It returns false only when something throws.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;

namespace Lib
{
    /// <summary>
    /// Process-wide settings held in static properties, so every window and thread reads and
    /// changes the same values. Nothing here loads them: until assigned, bools are false, ints are
    /// 0, and strings, lists and objects are null, except the two service addresses, which hold
    /// the production addresses until a caller sets others.
    /// </summary>
    public class Ayar
    {
        /// <summary>
        /// Base address of the vendor web service, ending in "/".
        /// </summary>
        public static string ApiAdres { get; set; } = "https://api.posvendor.example/";
        /// <summary>
        /// Base address of the QR-menu service, ending in "/".
        /// </summary>
        public static string QrAdres { get; set; } = "https://api.qrmenu.example/";
        /// <summary>
        /// DateTime defaults to DateTime.MinValue until assigned, so before loading, every real
        /// date compares as later than this value.
        /// </summary>
        public static DateTime IlkFis { get; set; }
        /// <summary>
        /// Stays false until assigned, so any check gated on it denies by default.
        /// </summary>
        public static bool Admin { get; set; }
        /// <summary>
        /// Null until assigned. Assigning replaces the whole list reference, so readers that kept
        /// the old list keep its old contents.
        /// </summary>
        public static List<frMenu> Menuler { get; set; }
        /// <summary>
        /// Null until assigned; readers must check for null before using its members.
        /// </summary>
        public static VatanSmsAyar VatanSmsAyarim { get; set; }
        public static int CagriSayisi { get; set; }
        /// <summary>
        /// Versiyon is an int and VersiyonBilgi a separate string; nothing here keeps the two in
        /// step.
        /// </summary>
        public static int Versiyon { get; set; }
        public static string VersiyonBilgi { get; set; }
        public static string RaporTel { get; set; }
        /// <summary>
        /// Like every bool in this class, these flags read false until assigned, so each behaviour
        /// they gate is off by default.
        /// </summary>
        public static bool OdemeTipiResimli { get; set; }
        public static bool UrunResimli { get; set; }
        public static string GirisArkaplan { get; set; }
        public static string MusteriEkraniResim { get; set; }
        public static bool MusteriEkraniSlayt { get; set; }
        public static string RaporLogo { get; set; }
        public static string LoginLogo { get; set; }
        /// <summary>
        /// Port and model values are kept as plain strings and are neither parsed nor checked here.
        /// Null means not yet assigned.
        /// </summary>
        public static string TeraziPort { get; set; }
        public static string CekmecePort { get; set; }
        public static string TeraziModel { get; set; }
        public static string SatirLedPort { get; set; }
        public static string GirisEkraniRaporu { get; set; }
        public static string BarkodTipi { get; set; }
        public static bool TabletMutfakFisServis { get; set; }
        public static bool CallerId { get; set; }
        public static bool CallerIdServis { get; set; }
        public static bool FaturadaVarsayilanKdvDahil { get; set; }
        public static bool TartimTutarPenceresi { get; set; }
        public static bool GarsonSor { get; set; }
        public static bool MaliyetHesapla { get; set; }
        /// <summary>
        /// Ints read 0 until assigned, and nothing here distinguishes "not loaded" from a real 0.
        /// </summary>
        public static int SubeId { get; set; }
        public static bool SatistaMusteriSec { get; set; }
        public static bool CokluFirma { get; set; }
        public static bool Ozet { get; set; }
        public static bool AdisyondaMiktarGrupla { get; set; }
        public static bool AdisyondaKdvGrubu { get; set; }
        public static bool MutfakServisFisi { get; set; }
        public static bool BekletOtomatikYazdir { get; set; }
        public static bool MutfakFisindeUrunGruplama { get; set; }
        public static bool Dokunmatik { get; set; }
        public static bool Klavyesiz { get; set; }
        public static bool OtomatikYedek { get; set; }
        public static bool Hugin { get; set; }
        public static bool Pavo { get; set; }
        public static bool PavoKapaliBasla { get; set; }
        public static bool Maxijett { get; set; }
        public static bool MaxijettTest { get; set; }
        public static bool OtoCekmece { get; set; }
        public static bool ParaUstu { get; set; }
        public static bool ZRaporundaTarihSor { get; set; }
        public static bool IptaldeAciklamaSor { get; set; }
        public static bool MutfakFisiBasma { get; set; }
        public static bool BekletButonuGorunur { get; set; }
        public static bool SatisOtomatikYazdir { get; set; }
        public static bool TepsiKoliGoster { get; set; }
        public static bool GuncellemeYap { get; set; }
        public static bool SubeyeAitCariler { get; set; }
        public static bool SatistaUretimEkrani { get; set; }
        public static bool AdisyonOnizleme { get; set; }
        public static bool DebugTest { get; set; }
        public static string Tema { get; set; }
        public static bool PerakendeSatisaIzinVerme { get; set; }
        public static bool TransferFisiOtomatik { get; set; }
        public static bool TransferFisiCiftYazdir { get; set; }
        public static bool KritikSeviyeUyarisi { get; set; }
        public static bool FisIcerikGrupla { get; set; }
        public static bool UrunSatisMiktarlari { get; set; }
        public static bool VeresiyeDetaylari { get; set; }
        public static bool AcikHesapDetaylari { get; set; }
        public static bool MasrafDetaylari { get; set; }
        public static bool CariDetaylari { get; set; }
        public static bool ZStoklar { get; set; }
        public static bool ZStokIslemleri { get; set; }
        public static bool CariBazliToplamlar { get; set; }
        public static bool IkramDetaylari { get; set; }
        public static bool IptalDetaylari { get; set; }
        /// <summary>
        /// Text settings such as this one are null, not "", until assigned, so concatenating them
        /// yields an empty piece while calling methods on them throws.
        /// </summary>
        public static string SertifikaMetni { get; set; }
        public static string Adres1 { get; set; }
        public static string Adres2 { get; set; }
        public static string Telefon { get; set; }
        public static string CekSenetTipi { get; set; }
        public static bool MasaKapanistaTezgah { get; set; }
        public static bool SiparisOnaydaMusteriyeSms { get; set; }
        public static bool SatisEkranindaSaat { get; set; }
        public static bool RaporSifreSor { get; set; }
        public static bool RaporV2 { get; set; }
        public static bool CariTriggerKullanma { get; set; }
        public static bool AlisFiyatiKdvli { get; set; }
        public static bool UrunKoduZorunlu { get; set; }
        public static bool YonTuslariYerineIskontoVeKK { get; set; }
        public static bool KategoriOtomatikSecilmesin { get; set; }
        public static bool BeklettePlasiyerSec { get; set; }
        public static bool MasadaUstuneEkleme { get; set; }
        public static bool OdemeTipindeOnayAl { get; set; }
        public static bool AlmanModu { get; set; }
        public static bool PaketlerListeSeklinde { get; set; }
        public static bool YazdirmaServisi { get; set; }
        public static bool MasaNot { get; set; }
        public static bool StokDegeriSatisFiyatindan { get; set; }
        public static bool BarkodBulunamadigindaKayit { get; set; }
        public static bool SatistaMustahsilSor { get; set; }
        public static bool BktsAktif { get; set; }
        /// <summary>
        /// Bool setting; false until assigned.
        /// </summary>
        public static bool CZSTSFSSLMS { get; set; }
        
        public static string OzelBarkodBaslangic { get; set; }
        public static string UrunButtonRenk { get; set; }
        public static string LoginKonum { get; set; }
        public static string LoginSeffaflik { get; set; }
        public static bool TepsiKoli { get; set; }
        public static bool BarkodSes { get; set; }
        public static bool StokSayimdaDevir { get; set; }
        public static bool AlsGramUyari { get; set; }
        public static bool KGTeraziSatislariGrupla { get; set; }
        public static bool OzelBarkodKullanimi { get; set; }
        public static bool OtomatikDara { get; set; }
        public static bool TeraziEksiyeDusmesin { get; set; }
        /// <summary>
        /// Held as a string, not a number, so a caller that uses it numerically must parse it and
        /// handle null or non-numeric text itself.
        /// </summary>
        public static string AcDelay { get; set; }
        public static bool SmsVatan { get; set; }
        public static bool smsNetGsmFisSilSonrasi { get; set; }
        public static bool smsNetGsmSatisSonrasi { get; set; }
        public static bool smsNetGsm { get; set; }
        /// <summary>
        /// The SMS account values are separate strings with no grouping or validation here; each is
        /// null until assigned.
        /// </summary>
        public static string SmsVatanMusteriNo { get; set; }
        public static string SmsVatanKullaniciAdi { get; set; }
        public static string SmsVatanSifre { get; set; }
        public static string SmsVatanOrjinator { get; set; }
        public static string SmsNetGsmBaslik { get; set; }
        public static string SmsNetGsmKullanici { get; set; }
        public static string SmsNetGsmParola { get; set; }
        public static string SmsNetGsmTelefonlar { get; set; }
        public static string SmsFaturaSablon { get; set; }
        public static string SmsFaturaSablonIskontolu { get; set; }
        public static string smsKasaSablon { get; set; }
        public static string smsBilgilendirmeSablon { get; set; }
        public static string smsYasalUyari { get; set; }
        public static bool FaturadaKantarFisi { get; set; }
        public static bool TezgahFiyatKullan { get; set; }
        public static bool eFaturaTicari1 { get; set; }
        /// <summary>
        /// These key and id values are plain static strings that live for the whole process once
        /// set.
        /// </summary>
        public static string Ticari1ApiKey { get; set; }
        public static string Ticari1SecretKey { get; set; }
        public static string Ticari1MusteriId { get; set; }
        public static string Ticari1OkcNo { get; set; }
        public static bool eFatura { get; set; }
        public static bool eMustahsil { get; set; }
        public static bool EFTest { get; set; }
        public static bool EMTest { get; set; }
        public static bool ESTest { get; set; }
        public static string EFSeri { get; set; }
        public static string EMSeri { get; set; }
        /// <summary>
        /// EFSira and EMSira are ints kept beside the string series EFSeri and EMSeri. Nothing in
        /// this class advances them.
        /// </summary>
        public static int EFSira { get; set; }
        public static int EMSira { get; set; }
        public static string EFPK { get; set; }
        public static string EMPK { get; set; }
        public static string eFaturaFirmaKodu { get; set; }
        public static string eFaturaKullaniciAdi { get; set; }
        public static string eFaturaParola { get; set; }
        public static string HuginIpNumarasi { get; set; }
        public static string HuginSeriNo { get; set; }
        public static string HuginTcpPort { get; set; }
        public static string PavoIpNumarasi { get; set; }
        public static string PavoSeriNo { get; set; }
        public static string MaxijettKullaniciAdi { get; set; }
        public static string MaxijettParola { get; set; }
        public static string MaxijettStoreId { get; set; }
        public static string BktsKullaniciAdi { get; set; }
        public static string BktsParola { get; set; }
        public static string BktsUrl { get; set; }
        public static string BktsToken { get; set; }
        public static string BktsFirmaAdi { get; set; }
        public static string BktsKey { get; set; }
        public static string BktsGln { get; set; }
        /// <summary>
        /// Int; 0 until assigned.
        /// </summary>
        public static int MenuFirmaId { get; set; }
        /// <summary>
        /// The size values are ints that read 0 until assigned, so code that lays out or prints
        /// with them before loading gets zero sizes.
        /// </summary>
        public static int PaketFisYukseklik { get; set; }
        public static int PaketFisGenislik { get; set; }
        /// <summary>
        /// These three values are independent ints with no range check here; each is 0 until
        /// assigned.
        /// </summary>
        public static int QrUyariMilisaniye { get; set; }
        public static int QrUyariSayisi { get; set; }
        public static int QrUyariAralikSaniye { get; set; }
        public static int PaketSalonFisYukseklik { get; set; }
        public static int UrunButonYukseklik { get; set; }
        public static int UrunButonGenislik { get; set; }
        public static int OdemeTipiYukseklik { get; set; }
        public static int KategoriYukseklik { get; set; }
        /// <summary>
        /// Limit values read 0 until assigned. Nothing here checks that they are positive.
        /// </summary>
        public static int PavoFaturaLimit { get; set; }
        public static int VadeHatirlatGunSayisi { get; set; }
        public static int RaporYuzde { get; set; }
        public static int SlaytSn { get; set; }
        public static int IskontoLimiti { get; set; }
        public static int MerkezSubeId { get; set; }
        /// <summary>
        /// The central server values are strings held separately from any SqlConnection. Changing
        /// them affects only connections built after the change.
        /// </summary>
        public static string MerkezSqlSunucu { get; set; }
        public static string MerkezSqlKullanici { get; set; }
        public static string MerkezSqlParola { get; set; }
        public static string Firma { get; set; }
        public static bool GarsonIptalEdebilsin { get; set; }
        public static bool IkramAciklamaSor { get; set; }
        public static bool OzelAcilisSaatiKullan { get; set; }
        public static string AcilisSaati { get; set; }
        public static bool UrundeFiyatGoster { get; set; }
        public static bool MasadaGarsonGoster { get; set; }
        public static bool MasadaTutarGoster { get; set; }
        public static bool MasadaGecenSureGoster { get; set; }
        /// <summary>
        /// Int; 0 until assigned.
        /// </summary>
        public static int Doviz { get; set; }
        /// <summary>
        /// This is a plain static property, so reading and then writing it are separate steps with
        /// no lock here. A caller that increments it from more than one thread must order those
        /// calls itself.
        /// </summary>
        public static int SonFisNo { get; set; }
        public static int PavoIslemNo { get; set; }

        /// <summary>
        /// Null until assigned, not an empty list, so enumerating it before loading throws.
        /// </summary>
        public static List<frYazici> Yazicilar { get; set; }
        public static int MasaMesgulDakika { get; set; }
        /// <summary>
        /// Object settings such as AnaDepo and Subem are null until assigned and are shared by
        /// reference across the process.
        /// </summary>
        public static frDepo AnaDepo { get; set; }
        public static string IrsaliyeSeri { get; set; }
        public static int IrsaliyeSira { get; set; }
        public static string FaturaSeri { get; set; }
        public static int FaturaSira { get; set; }
        public static frCari Subem { get; set; }
        /// <summary>
        /// Held separately from FaturaSira; nothing here relates the two values.
        /// </summary>
        public static int FaturaSiraIlk { get; set; }
        public static bool SadeMutfakFisi { get; set; }
        public static bool SadeAdisyon { get; set; }
        public static bool CiftMutfakFisi { get; set; }
        public static bool MutfakFisindeLokasyon { get; set; }
        public static bool UrunBazliMutfakFisi { get; set; }
        public static bool KisiSayisiSor { get; set; }
        public static bool MusteriEkrani { get; set; }
        public static bool MusteriEkraniAktif { get; set; }
        /// <summary>
        /// Printer names are stored as strings only; nothing here checks that such a printer
        /// exists.
        /// </summary>
        public static string MutfakYazici { get; set; }
        public static string PosYazici { get; set; }
        public static string FaturaYazici { get; set; }
        public static string BarkodYazici { get; set; }
        /// <summary>
        /// Each Dizayn value is an independent string, null until assigned.
        /// </summary>
        public static string DizaynSevkFatura { get; set; }
        public static string DizaynSevkIrsaliye { get; set; }
        public static string DizaynCariFatura { get; set; }
        public static string OzelBarkodDizayn { get; set; }
        public static string RafEtiketiDizayn { get; set; }
        public static string DizaynEF { get; set; }
        public static string DizaynEA { get; set; }
        public static string DizaynEM { get; set; }
        /// <summary>
        /// These ids start at 0 and change only when some caller assigns them.
        /// </summary>
        public static int SonKategId { get; set; }
        public static int SonAltKategId { get; set; }
        /// <summary>
        /// Sets the culture only on the calling thread. Other threads, such as timers or the thread
        /// pool, keep their own culture.
        /// </summary>
        public static bool DilAyarla(SqlConnection con, int dilId)
        {
            try
            {
                // The language record is read through the given connection. A database error
                // throws into the catch and gives false.
                frDil dil = VT.DilSec(con, dilId);
                if (dil != null)
                {
                    // Both lines use the same code, so if the code is not a known culture the
                    // first constructor throws CultureNotFoundException before anything changes,
                    // and the method returns false.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(dil.CultureCode);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(dil.CultureCode);
                }
                else
                {
                    // With tr-TR, number and date formatting on this thread follows Turkish rules;
                    // for example 1.5 is formatted as "1,5".
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("tr-TR");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("tr-TR");
                }
                
                // True is returned in the fallback case as well, so it does not mean that the
                // requested language was found.
                return true;
            }
            catch (Exception)
            {
                // False means an exception occurred, either in the lookup or in building the
                // culture. The thread's culture may then be unchanged.
                return false;
            }
        }
    }
}
