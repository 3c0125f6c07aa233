/*
 * Plain classes with public settable properties and no logic. Dapper fills them from query results
 * by matching column names to property names, and takes their properties as @parameters when one
 * is passed to a statement, as Bilgi.Masa, Bilgi.Yazici, DB.EkleCariFiyat and Ekle.QRSiparis do. A
 * column with no property of the same name is skipped when reading, so these classes decide which
 * columns reach the library. Any rule on their values lives in the SQL and in the callers that
 * fill them.
 */
using System;

namespace Lib
{
    // Table rows: one class per table, with the columns that the library reads and writes.
    public class frMenu { }
    public class frDepo { }
    public class VatanSmsAyar { }
    public class frDil
    {
        public string CultureCode { get; set; }
    }
    /// <summary>
    /// Bilgi.Yazici's result; only Id and YaziciAdi are kept from its select *.
    /// </summary>
    public class frYazici
    {
        public int Id { get; set; }
        public string YaziciAdi { get; set; }
    }
    /// <summary>
    /// Bilgi.Masa reads this with select *, so only Id, DurumId and Genislik survive from the row.
    /// </summary>
    public class frMasa
    {
        public int Id { get; set; }
        public int DurumId { get; set; }
        public int Genislik { get; set; }
    }
    public class frKategori
    {
        public string Kategori { get; set; }
    }
    public class frUrun
    {
        public int Id { get; set; }
        public string UrunAdi { get; set; }
    }
    public class frReceteDetay
    {
        public int KullanilanUrunId { get; set; }
        public decimal KullanilanMiktar { get; set; }
        public decimal BirimMaliyet { get; set; }
    }
    public class frCari
    {
        public int Id { get; set; }
        public string Ad { get; set; }
        public string Unvan { get; set; }
        public string Adres { get; set; }
        public decimal Bakiye { get; set; }
        public bool MasterSube { get; set; }
    }
    /// <summary>
    /// DB.EkleCariFiyat inserts only CariId, UrunId, Fiyat and KdvDahil from this. Id, Ad and Unvan
    /// are never written there and only carry what a query selects into them.
    /// </summary>
    public class frCariFiyat
    {
        public int Id { get; set; }
        public int CariId { get; set; }
        public int UrunId { get; set; }
        public decimal Fiyat { get; set; }
        public string Ad { get; set; }
        public string Unvan { get; set; }
        public bool KdvDahil { get; set; }
    }
    /// <summary>
    /// Miktar and MiktarStr are independent properties with nothing keeping them in step. The
    /// example program prints MiktarStr, and Genel.MusteriEkraniList holds a list of these.
    /// </summary>
    public class frFis
    {
        public int Id { get; set; }
        public int UrunId { get; set; }
        public string UrunAdi { get; set; }
        public decimal Miktar { get; set; }
        public string MiktarStr { get; set; }
        public decimal SatisFiyat { get; set; }
        public decimal Tutar { get; set; }
        public decimal Odenen { get; set; }
        public bool Ikram { get; set; }
        public bool Alindi { get; set; }
        public bool Tartim { get; set; }
    }
    public class frFisIlave
    {
        public int UrunId { get; set; }
        public int IlaveId { get; set; }
    }
    public class frIlave
    {
        public int Id { get; set; }
        public string IlaveAdi { get; set; }
        public decimal Fiyat { get; set; }
        public bool Arti { get; set; }
        public bool Eksi { get; set; }
        public int YaziciId { get; set; }
        public string YaziciAdi { get; set; }
        public string IlaveUrun { get; set; }
    }
    public class frBesinOgeTablosu
    {
        public string BesinOgesi { get; set; }
        public string Miktar { get; set; }
    }
    public class frFisIskonto
    {
        public decimal Tutar { get; set; }
    }
    public class frOdeme
    {
        public decimal Tutar { get; set; }
    }
    public class frRezervasyon
    {
        public int MasaId { get; set; }
        public DateTime Tarih { get; set; }
        public string AdSoyad { get; set; }
        public string Telefon { get; set; }
        public string Aciklama { get; set; }
    }
    /// <summary>
    /// Its seven properties are exactly the columns Ekle.QRSiparis inserts. There is no Id, because
    /// that method returns the new id instead.
    /// </summary>
    public class frQRSiparis
    {
        public int MasaId { get; set; }
        public int UrunId { get; set; }
        public int Miktar { get; set; }
        public string Aciklama { get; set; }
        public DateTime Tarih { get; set; }
        public bool Onaylandi { get; set; }
        public bool Vazgecildi { get; set; }
    }
    /// <summary>
    /// KalanGun and Odenen are stored as given; nothing here derives them from VadeTarih or Tutar.
    /// </summary>
    public class frCek
    {
        public int Id { get; set; }
        public string Numara { get; set; }
        public decimal Tutar { get; set; }
        public DateTime VadeTarih { get; set; }
        public DateTime AlinanTarih { get; set; }
        public int KalanGun { get; set; }
        public string CariAdi { get; set; }
        public string Banka { get; set; }
        public string CiroEdilen { get; set; }
        public string Durum { get; set; }
        public decimal Odenen { get; set; }
    }
    public class frCekOdeme
    {
        public int Id { get; set; }
        public string Numara { get; set; }
        public decimal Tutar { get; set; }
        public DateTime Tarih { get; set; }
        public int BankaId { get; set; }
    }
}
