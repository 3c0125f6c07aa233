/*
 * Plain classes with public settable properties and no logic, each the shape of one result row or
 * reply message that callers fill. Fields that look derived, such as ratios, flags and versions,
 * are stored values and are never computed here.
 */
using System;

namespace Lib
{
    // Report rows and the vendor service's messages.
    public class ApiResult
    {
        public bool Status { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// SunucuVersiyon is a bare int; nothing here compares it with
        /// frApiFirma.SunucuVersiyonTemp.
        /// </summary>
        public int SunucuVersiyon { get; set; }
    }
    public class frApiFirma
    {
        public bool Aktif { get; set; }
        public bool VeriAl { get; set; }
        public bool OtoGuncelle { get; set; }
        public int SunucuVersiyonTemp { get; set; }
    }
    public class MobilRaporJsonModel { }
    /// <summary>
    /// TutarOran and MiktarOran are set by whoever fills the row. No code here derives them from
    /// Tutar and Miktar, so their scale, whether fraction or percent, follows that source.
    /// </summary>
    public class KategorizeOranlar
    {
        public string Kategori { get; set; }
        public int UrunId { get; set; }
        public decimal Miktar { get; set; }
        public decimal Tutar { get; set; }
        public decimal OzelFiyat1 { get; set; }
        public decimal Maliyet { get; set; }
        public decimal TutarOran { get; set; }
        public decimal MiktarOran { get; set; }
    }
    /// <summary>
    /// There is no balance field. A running stock level, if wanted, is summed by the reader from
    /// Giris minus Cikis in Tarih order.
    /// </summary>
    public class StokEkstreModel
    {
        public DateTime Tarih { get; set; }
        public string Islem { get; set; }
        public decimal Giris { get; set; }
        public decimal Cikis { get; set; }
    }
    public class MasrafEkstre
    {
        public DateTime Tarih { get; set; }
        public decimal Tutar { get; set; }
        public string Aciklama { get; set; }
        public string Tip { get; set; }
    }
    /// <summary>
    /// CikisTarihi is nullable, so a serial number with no exit can hold null there, while
    /// GirisTarihi always holds a date.
    /// </summary>
    public class SeriNoTakibiModel
    {
        public string SeriNo { get; set; }
        public string UrunAdi { get; set; }
        public DateTime GirisTarihi { get; set; }
        public DateTime? CikisTarihi { get; set; }
    }
    public class KasaModel
    {
        public int Id { get; set; }
        public string Aciklama { get; set; }
        public int FisTipiId { get; set; }
        public bool IsGiris { get; set; }
        public int OdemeTipiId { get; set; }
        public int KasaHareketId { get; set; }
        public decimal Tutar { get; set; }
        public decimal SafDeger { get; set; }
        public int KaynakId { get; set; }
        public string Hedef { get; set; }
        public string Cari { get; set; }
        public DateTime Tarih { get; set; }
        public string GelirGider { get; set; }
        public string Tip { get; set; }
        public int KaynakCariTip { get; set; }
        public int HedefCariTip { get; set; }
        public string IslemTuru { get; set; }
    }
    /// <summary>
    /// FarkliYazici is a stored flag, not computed by comparing YaziciId with MasaYaziciId.
    /// </summary>
    public class MutfakFisModel
    {
        public int FisId { get; set; }
        public int FisNo { get; set; }
        public string UrunAdi { get; set; }
        public string Birim { get; set; }
        public decimal Miktar { get; set; }
        public string Aciklama { get; set; }
        public string Garson { get; set; }
        public string Masa { get; set; }
        public string Salon { get; set; }
        public string SalonMasa { get; set; }
        public bool Iptal { get; set; }
        public string Yazici { get; set; }
        public int YaziciId { get; set; }
        public bool FarkliYazici { get; set; }
        public string MasaYaziciAdi { get; set; }
        public int MasaYaziciId { get; set; }
    }
}
