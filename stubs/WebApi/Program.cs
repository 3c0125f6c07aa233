// Stand-in for the vendor's web service (api/Firma, api/FirmaEkle, Api/ZPost) and the QR-menu service (Bey/...).
// All state is in memory and is set through the calls below; stub/... routes set it for tests and tries.
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
});
var app = builder.Build();

var kilit = new object();
var firmalar = new Dictionary<string, Firma>();
var raporlar = new List<string>();
var sepetler = new List<Sepet>();
var istekler = new List<Iste>();
int versiyon = 0, sepetNo = 0, isteNo = 0;

Zarf FirmaZarf(Firma f) => new(true, JsonSerializer.Serialize(f), versiyon);
Zarf Red(string mesaj) => new(false, mesaj, versiyon);

// The vendor service.
app.MapGet("api/Firma", (string? dbAdi) =>
{
    lock (kilit)
        return dbAdi != null && firmalar.TryGetValue(dbAdi, out var f) ? FirmaZarf(f) : Red("Firma bulunamadı: " + dbAdi);
});

app.MapGet("api/FirmaEkle", (string? dbAdi, string? sqlParola, string? acilisSaati) =>
{
    lock (kilit)
    {
        if (string.IsNullOrEmpty(dbAdi)) return Red("dbAdi boş olamaz");
        if (firmalar.ContainsKey(dbAdi)) return Red("Firma zaten kayıtlı: " + dbAdi);
        var f = new Firma(dbAdi, sqlParola ?? "", acilisSaati ?? "", true, false, false);
        firmalar[dbAdi] = f;
        return FirmaZarf(f);
    }
});

app.MapPost("Api/ZPost", async (HttpRequest istek) =>
{
    var govde = await new StreamReader(istek.Body).ReadToEndAsync();
    try { JsonDocument.Parse(govde).Dispose(); }
    catch (JsonException) { return Results.BadRequest(Red("Gövde JSON değil")); }
    lock (kilit)
    {
        raporlar.Add(govde);
        return Results.Ok(new Zarf(true, "Rapor alındı", versiyon));
    }
});

// State control for tests and tries.
app.MapPost("stub/firma", (Firma f) =>
{
    if (string.IsNullOrEmpty(f.DbAdi)) return Results.BadRequest(Red("DbAdi boş olamaz"));
    lock (kilit) firmalar[f.DbAdi] = f;
    return Results.Ok(f);
});

app.MapPost("stub/versiyon", (int v) =>
{
    lock (kilit) versiyon = v;
    return v;
});

app.MapGet("stub/raporlar", () =>
{
    lock (kilit) return Results.Content("[" + string.Join(",", raporlar) + "]", "application/json");
});

// The QR-menu service.
app.MapPost("Bey/Sepet", (Sepet s) =>
{
    lock (kilit)
    {
        s = s with { Id = ++sepetNo, Alindi = false };
        sepetler.Add(s);
        return s;
    }
});

app.MapPost("Bey/Iste", (Iste i) =>
{
    lock (kilit)
    {
        i = i with { Id = ++isteNo, Alindi = false };
        istekler.Add(i);
        return i;
    }
});

app.MapGet("Bey/CekSepet", (int firmaId) =>
{
    lock (kilit) return sepetler.Where(s => s.FirmaId == firmaId && !s.Alindi).ToList();
});

app.MapGet("Bey/UpdateSepet", (int firmaId, string? id) =>
{
    var idler = (id ?? "").Split(',').Select(x => int.TryParse(x, out var n) ? n : -1).ToHashSet();
    lock (kilit)
    {
        int sayi = 0;
        for (int k = 0; k < sepetler.Count; k++)
            if (sepetler[k].FirmaId == firmaId && idler.Contains(sepetler[k].Id) && !sepetler[k].Alindi)
            {
                sepetler[k] = sepetler[k] with { Alindi = true };
                sayi++;
            }
        return sayi;
    }
});

app.MapGet("Bey/CekIste", (int firmaId) =>
{
    lock (kilit) return istekler.Where(i => i.FirmaId == firmaId && !i.Alindi).ToList();
});

app.MapGet("Bey/UpdateIste", (int firmaId, int id) =>
{
    lock (kilit)
    {
        int k = istekler.FindIndex(i => i.FirmaId == firmaId && i.Id == id && !i.Alindi);
        if (k < 0) return 0;
        istekler[k] = istekler[k] with { Alindi = true };
        return 1;
    }
});

app.Run();

record Zarf(bool Status, string Message, int SunucuVersiyon);
record Firma(string DbAdi, string SqlParola, string AcilisSaati, bool Aktif, bool VeriAl, bool OtoGuncelle);
record Sepet(int Id, int FirmaId, int EpMasaId, int EpUrunId, int UrunId, int Miktar, string? Aciklama, DateTime Tarih, bool Alindi);
record Iste(int Id, int FirmaId, int EpMasaId, bool Hesap, int OdemeTipi, DateTime Tarih, bool Alindi);
