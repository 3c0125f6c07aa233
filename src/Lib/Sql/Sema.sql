-- The database that the library works on: the tables it reads and writes, its stored
-- procedures, its function and its trigger. Plain T-SQL, batches split at GO.

CREATE TABLE frLog (Id int IDENTITY(1,1) PRIMARY KEY, Tarih datetime, Sinif nvarchar(100), Metod nvarchar(100), Hata nvarchar(max), Aciklama nvarchar(max));
CREATE TABLE frDil (Id int IDENTITY(1,1) PRIMARY KEY, Dil nvarchar(50), CultureCode nvarchar(10));
CREATE TABLE frKategori (Id int IDENTITY(1,1) PRIMARY KEY, Kategori nvarchar(100));
CREATE TABLE frBirim (Id int IDENTITY(1,1) PRIMARY KEY, Birim nvarchar(20));
CREATE TABLE frYazici (Id int IDENTITY(1,1) PRIMARY KEY, YaziciAdi nvarchar(100));
CREATE TABLE frKullanici (Id int IDENTITY(1,1) PRIMARY KEY, Ad nvarchar(100));
CREATE TABLE frSalon (Id int IDENTITY(1,1) PRIMARY KEY, Salon nvarchar(50));
CREATE TABLE frMasa (Id int IDENTITY(1,1) PRIMARY KEY, Masa nvarchar(50), SalonId int DEFAULT 0, SubeId int DEFAULT 1, Aktif bit DEFAULT 1,
    DurumId int DEFAULT 0, Genislik int DEFAULT 0, YaziciId int DEFAULT 0);
CREATE TABLE frUrun (Id int IDENTITY(1,1) PRIMARY KEY, UrunAdi nvarchar(200), Barkod nvarchar(50) DEFAULT '', KategoriId int DEFAULT 0,
    BirimId int DEFAULT 0, YaziciId int DEFAULT 0, SatisFiyat decimal(18,2) DEFAULT 0, OzelFiyat1 decimal(18,2) DEFAULT 0,
    Tartim bit DEFAULT 0, Aktif bit DEFAULT 1);
CREATE TABLE frReceteDetay (Id int IDENTITY(1,1) PRIMARY KEY, OrjUrunId int, OrjMiktar decimal(18,3), KullanilanUrunId int, KullanilanMiktar decimal(18,3));
CREATE TABLE frCari (Id int IDENTITY(1,1) PRIMARY KEY, Ad nvarchar(200) DEFAULT '', Unvan nvarchar(200) DEFAULT '', Adres nvarchar(500) DEFAULT '',
    Gsm1 nvarchar(20), Gsm2 nvarchar(20), Gsm3 nvarchar(20), Tel1 nvarchar(20), Tel2 nvarchar(20), Tel3 nvarchar(20),
    Tip int DEFAULT 2, Aktif bit DEFAULT 1, MasterSube bit DEFAULT 0);
CREATE TABLE ListCari (CariId int PRIMARY KEY, Bakiye decimal(18,2));
CREATE TABLE frCariFiyat (Id int IDENTITY(1,1) PRIMARY KEY, CariId int, UrunId int, Fiyat decimal(18,2) DEFAULT 0, KdvDahil bit DEFAULT 1);
CREATE TABLE frFis (Id int IDENTITY(1,1) PRIMARY KEY, FisNo int, SubeId int DEFAULT 1, MasaId int DEFAULT 0, CariId int DEFAULT 0,
    UrunId int, KullaniciId int DEFAULT 0, KasiyerId int DEFAULT 0, Miktar decimal(18,5), SatisFiyat decimal(18,2),
    Aciklama nvarchar(200) DEFAULT '', Seri nvarchar(20) DEFAULT '', Sira nvarchar(20) DEFAULT '', Iptal bit DEFAULT 0,
    Ikram bit DEFAULT 0, Alindi bit DEFAULT 0, Yazdirildi bit DEFAULT 0, Tarih datetime DEFAULT GETDATE());
CREATE TABLE frIlave (Id int IDENTITY(1,1) PRIMARY KEY, UrunId int, IlaveAdi nvarchar(100), Fiyat decimal(18,2) DEFAULT 0,
    Arti bit DEFAULT 0, Eksi bit DEFAULT 0, YaziciId int DEFAULT 0, IlaveUrunId int DEFAULT 0);
CREATE TABLE frFisIlave (Id int IDENTITY(1,1) PRIMARY KEY, FisId int, UrunId int, IlaveId int, SubeId int DEFAULT 1);
CREATE TABLE frBesinOgeTablosu (Id int IDENTITY(1,1) PRIMARY KEY, UrunId int, BesinOgesi nvarchar(100), Miktar nvarchar(50));
CREATE TABLE frFisIskonto (Id int IDENTITY(1,1) PRIMARY KEY, FisNo int, SubeId int DEFAULT 1, Tutar decimal(18,2), Yuzde bit DEFAULT 0);
CREATE TABLE frOdeme (Id int IDENTITY(1,1) PRIMARY KEY, FisNo int, SubeId int DEFAULT 1, CariId int DEFAULT 0, Tutar decimal(18,2),
    Tarih datetime DEFAULT GETDATE());
CREATE TABLE frRezervasyon (Id int IDENTITY(1,1) PRIMARY KEY, MasaId int, Tarih datetime, AdSoyad nvarchar(100), Telefon nvarchar(20),
    Aciklama nvarchar(500), KullaniciId int, OlusturmaTarihi datetime, Aktif bit);
CREATE TABLE frQRSiparis (Id int IDENTITY(1,1) PRIMARY KEY, MasaId int, UrunId int, Miktar int, Aciklama nvarchar(500), Tarih datetime,
    Onaylandi bit DEFAULT 0, Vazgecildi bit DEFAULT 0);
CREATE TABLE frFatura (Id int IDENTITY(1,1) PRIMARY KEY, SubeId int DEFAULT 1, Tip int, CariId int DEFAULT 0, Tarih datetime);
CREATE TABLE frFaturaDetay (Id int IDENTITY(1,1) PRIMARY KEY, FaturaId int, UrunId int, Miktar decimal(18,3), Fiyat decimal(18,2));
CREATE TABLE frUretim (Id int IDENTITY(1,1) PRIMARY KEY, SubeId int DEFAULT 1, UrunId int, Miktar decimal(18,3), Tarih datetime);
CREATE TABLE frTepsi (Id int IDENTITY(1,1) PRIMARY KEY, SubeId int DEFAULT 1, UrunId int, Miktar decimal(18,3), Tarih datetime);
CREATE TABLE frKasaHareket (Id int IDENTITY(1,1) PRIMARY KEY, SubeId int DEFAULT 1, IsGiris bit DEFAULT 0, FisTipiId int, KaynakId int,
    Tutar decimal(18,2), Aciklama nvarchar(500) DEFAULT '', Tarih datetime);
CREATE TABLE frBankaHareket (Id int IDENTITY(1,1) PRIMARY KEY, SubeId int DEFAULT 1, Masraf bit DEFAULT 0, HedefId int,
    Tutar decimal(18,2), Aciklama nvarchar(500) DEFAULT '', Tarih datetime);
CREATE TABLE frCek (Id int IDENTITY(1,1) PRIMARY KEY, SubeId int DEFAULT 1, Numara nvarchar(50), TipId int, DurumId int DEFAULT 1,
    CariId int DEFAULT 0, CiroCariId int DEFAULT 0, BankaId int DEFAULT 0, Tutar decimal(18,2), VadeTarih datetime, AlinanTarih datetime);
CREATE TABLE frCekOdeme (Id int IDENTITY(1,1) PRIMARY KEY, CekId int, Tutar decimal(18,2), Tarih datetime);
CREATE TABLE frSeriNo (Id int IDENTITY(1,1) PRIMARY KEY, UrunId int, SeriNo nvarchar(50), GirisTarihi datetime, CikisTarihi datetime NULL);
GO

-- Keeps each customer's balance in ListCari current when receipt lines change: what was sold to
-- the customer less what it paid.
CREATE TRIGGER trg_ListCari_frFis_Update ON frFis AFTER UPDATE AS
delete from ListCari where CariId in (select CariId from inserted);
insert into ListCari (CariId, Bakiye) select c.Id,
    (select isnull(sum(f.Miktar * f.SatisFiyat), 0) from frFis f where f.CariId = c.Id and f.Iptal = 0 and f.Ikram = 0)
    - (select isnull(sum(o.Tutar), 0) from frOdeme o where o.CariId = c.Id)
    from frCari c where c.Id in (select CariId from inserted);
GO

-- The receipt's lines for the sales screen, after putting the receipt on the customer.
CREATE PROCEDURE SP_SatisBilgi @FisNo int, @SubeId int, @CariId int, @TepsiKoli int, @TriggerKapat int AS
update frFis set CariId = @CariId where FisNo = @FisNo and SubeId = @SubeId and @CariId > 0;
select f.Id, f.UrunId, u.UrunAdi, f.Miktar, f.SatisFiyat,
    case when f.Ikram = 1 then 0 else f.Miktar * f.SatisFiyat end as Tutar, f.Ikram, f.Alindi,
    (select isnull(sum(o.Tutar), 0) from frOdeme o where o.FisNo = f.FisNo and o.SubeId = f.SubeId) as Odenen
    from frFis f inner join frUrun u on u.Id = f.UrunId
    where f.FisNo = @FisNo and f.SubeId = @SubeId and f.Iptal = 0 order by f.Id;
GO

-- The kitchen-slip row of one receipt line, with the product's printer and the printer set on its
-- table (none for a package order).
CREATE PROCEDURE sp_FisEklenenModel @Id int, @Paket bit AS
select f.Id as FisId, f.FisNo, u.UrunAdi, isnull(b.Birim, '') as Birim, f.Miktar, f.Aciklama, isnull(k.Ad, '') as Garson,
    isnull(m.Masa, '') as Masa, isnull(s.Salon, '') as Salon, isnull(s.Salon, '') + ' ' + isnull(m.Masa, '') as SalonMasa,
    isnull(y.YaziciAdi, '') as Yazici, u.YaziciId,
    case when @Paket = 1 then 0 else isnull(m.YaziciId, 0) end as MasaYaziciId, isnull(my.YaziciAdi, '') as MasaYaziciAdi
    from frFis f inner join frUrun u on u.Id = f.UrunId
    left join frBirim b on b.Id = u.BirimId
    left join frKullanici k on k.Id = f.KullaniciId
    left join frMasa m on m.Id = f.MasaId
    left join frSalon s on s.Id = m.SalonId
    left join frYazici y on y.Id = u.YaziciId
    left join frYazici my on my.Id = m.YaziciId
    where f.Id = @Id;
GO

CREATE PROCEDURE SP_UrunBul @Keyword nvarchar(100) AS
select * from frUrun where Aktif = 1 and (UrunAdi like '%' + @Keyword + '%' or Barkod = @Keyword) order by UrunAdi;
GO

-- Tip 'Arti' adds the quantity to the line, 'Eksi' takes it off, anything else sets it.
CREATE PROCEDURE SP_FisMiktar @FisId int, @Tip nvarchar(10), @GelenMiktar decimal(18,3), @SubeId int AS
update frFis set Miktar = case when @Tip = 'Arti' then Miktar + @GelenMiktar when @Tip = 'Eksi' then Miktar - @GelenMiktar else @GelenMiktar end
    where Id = @FisId and SubeId = @SubeId;
GO

-- A product's stock movements in the period, by date.
CREATE PROCEDURE sp_StokHareket @Bas datetime, @Bit datetime, @SubeId int, @UrunId int AS
select T.Tarih, T.Islem, T.Giris, T.Cikis from (
    select f.Tarih, 'Alış Faturası' as Islem, fd.Miktar as Giris, 0 as Cikis from frFaturaDetay fd inner join frFatura f on f.Id = fd.FaturaId
        where fd.UrunId = @UrunId and f.SubeId = @SubeId and f.Tip = 1 and f.Tarih between @Bas and @Bit
    union all
    select f.Tarih, 'Satış Faturası', 0, fd.Miktar from frFaturaDetay fd inner join frFatura f on f.Id = fd.FaturaId
        where fd.UrunId = @UrunId and f.SubeId = @SubeId and f.Tip = 2 and f.Tarih between @Bas and @Bit
    union all
    select Tarih, 'Satış', 0, Miktar from frFis where UrunId = @UrunId and SubeId = @SubeId and Iptal = 0 and Tarih between @Bas and @Bit
    union all
    select Tarih, 'Üretim', Miktar, 0 from frUretim where UrunId = @UrunId and SubeId = @SubeId and Tarih between @Bas and @Bit
    union all
    select Tarih, 'Tepsi', Miktar, 0 from frTepsi where UrunId = @UrunId and SubeId = @SubeId and Tarih between @Bas and @Bit
    ) as T order by T.Tarih;
GO

-- A product's use as an ingredient of what was produced or put on trays in the period.
CREATE PROCEDURE sp_getKullanilanForStokEkstre @Bas datetime, @Bit datetime, @SubeId int, @UrunId int AS
select T.Tarih, T.Islem, T.Giris, T.Cikis from (
    select ur.Tarih, 'Üretimde Kullanılan' as Islem, 0 as Giris, ur.Miktar * rd.KullanilanMiktar / rd.OrjMiktar as Cikis
        from frUretim ur inner join frReceteDetay rd on rd.OrjUrunId = ur.UrunId
        where rd.KullanilanUrunId = @UrunId and ur.SubeId = @SubeId and ur.Tarih between @Bas and @Bit
    union all
    select t.Tarih, 'Tepside Kullanılan', 0, t.Miktar * rd.KullanilanMiktar / rd.OrjMiktar
        from frTepsi t inner join frReceteDetay rd on rd.OrjUrunId = t.UrunId
        where rd.KullanilanUrunId = @UrunId and t.SubeId = @SubeId and t.Tarih between @Bas and @Bit
    ) as T order by T.Tarih;
GO

-- Serial numbers with their entry and exit; @TarihTipi 1 applies the period to the entry date,
-- 2 to the exit date.
CREATE PROCEDURE sp_SeriNoTakip @Bas datetime, @Bit datetime, @TarihTipi int AS
select s.SeriNo, u.UrunAdi, s.GirisTarihi, s.CikisTarihi from frSeriNo s inner join frUrun u on u.Id = s.UrunId
    where (@TarihTipi = 1 and s.GirisTarihi between @Bas and @Bit) or (@TarihTipi = 2 and s.CikisTarihi between @Bas and @Bit)
    order by s.SeriNo;
GO

-- The quantity of a product used up as an ingredient in the period: by production, and with
-- @Tip 1 by trays too.
CREATE FUNCTION dbo.getKullanilan(@Bas datetime, @Bit datetime, @SubeId int, @UrunId int, @Tip int) RETURNS decimal(18,3) AS
BEGIN
RETURN (select isnull(sum(T.Miktar), 0) from (
    select ur.Miktar * rd.KullanilanMiktar / rd.OrjMiktar as Miktar from frUretim ur inner join frReceteDetay rd on rd.OrjUrunId = ur.UrunId
        where rd.KullanilanUrunId = @UrunId and ur.SubeId = @SubeId and ur.Tarih between @Bas and @Bit
    union all
    select t.Miktar * rd.KullanilanMiktar / rd.OrjMiktar from frTepsi t inner join frReceteDetay rd on rd.OrjUrunId = t.UrunId
        where @Tip = 1 and rd.KullanilanUrunId = @UrunId and t.SubeId = @SubeId and t.Tarih between @Bas and @Bit
    ) as T)
END
GO
