/*
 * Checks whether the server holds a newer program version for a firm database. It sends the same
 * request as Apim.Firma, but it returns the firm only when Aktif, VeriAl and OtoGuncelle are all
 * true and the server version is strictly greater than localVersiyon. Null means no update is
 * needed or the check failed; failures are logged.
 */
using System;

namespace Lib
{
    public class AutoGuncelle
    {
        public static frApiFirma Firma(string dataAdi,int localVersiyon)
        {
            try
            {
                string sonuc = RestCek.Veri(Ayar.ApiAdres + "api/Firma?dbAdi=" + dataAdi + "&p=posvendor");

                if (sonuc != "")
                {
                    if (!sonuc.StartsWith("Hata:"))
                    {
                        ApiResult apiRes = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResult>(sonuc);
                        if (apiRes != null)
                        {
                            if (apiRes.Status)
                            {
                                frApiFirma firma = Newtonsoft.Json.JsonConvert.DeserializeObject<frApiFirma>(apiRes.Message);
                                if (firma != null)
                                {
                                    if (firma.Aktif && firma.VeriAl && firma.OtoGuncelle)
                                    {
                                        // The version comes from the envelope,
                                        // ApiResult.SunucuVersiyon, not from the firm object.
                                        int versiyon = apiRes.SunucuVersiyon;
                                        // Strictly greater: server 12 and local 12 gives null,
                                        // while server 13 and local 12 returns the firm.
                                        if (versiyon>localVersiyon)//sunucudaki versiyon local den geçmesi demek.Güncelleme ihtiyacı vardır.
                                        {
                                            // The server version is copied onto the returned firm
                                            // so that the caller gets it without the envelope.
                                            firma.SunucuVersiyonTemp = apiRes.SunucuVersiyon;
                                            return firma;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                Log.YazTxt("AutoGuncelle firma exc : " + exc.Message);
                return null;
            }
        }

      
    }
}
