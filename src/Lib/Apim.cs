/*
 * Sends reports to the vendor web service at Ayar.ApiAdres and looks up or registers firm records
 * there. RaporGonder posts a model as JSON and returns the raw reply text, or text starting "Error
 * : " on failure, so callers must inspect the string. Firma and FirmaEkle fetch text through
 * RestCek.Veri and reject an empty reply or one starting "Hata:". Otherwise they read an ApiResult
 * envelope whose Message holds a second JSON document, an frApiFirma. They return the firm only
 * when Status and Aktif are both true, and null for every other outcome, including exceptions.
 */
using RestSharp;
using System;
using System.Threading;
using Newtonsoft.Json;
namespace Lib
{
    public class Apim
    {
        public static string RaporGonder(MobilRaporJsonModel model)
        {
            try
            {
                var os = Genel.getOS();
                // Both branches set TLS 1.2; the "7" result additionally turns on
                // Expect100Continue. ServicePointManager settings are process-wide, so they also
                // apply to every later connection made by other code.
                if (os == "7")
                {
                    System.Net.ServicePointManager.Expect100Continue = true;
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                }
                else
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                }
 
                // With ApiAdres ending in "/", the post goes to ApiAdres + "Api/ZPost".
                var client = new RestClient(Ayar.ApiAdres + "Api/");
                var request = new RestRequest("ZPost", Method.POST);
                request.RequestFormat = DataFormat.Json;
                request.AddBody(model);
                // Timeout is in milliseconds, so int.MaxValue is about 24.8 days. Execute is
                // synchronous, so the calling thread waits until the server answers or the
                // connection fails.
                request.Timeout = int.MaxValue;
                var response = client.Execute(request);
                // A transport failure is reported as a returned string rather than an exception,
                // so callers see "Error : ..." in place of content.
                if (response.ErrorMessage!=null)
                {
                    Log.YazTxt("Apim Raporgonder response.ErrorMessage : " + response.ErrorMessage);
                    return "Error : " +response.ErrorMessage;
                }
                return response.Content;
            }
            catch (Exception exc)
            {
                Log.YazTxt("Apim Raporgonder exc : " + exc.Message);
                return "Error : " + exc.Message;
            }
        }
        public static frApiFirma Firma(string dataAdi)
        {
            try
            {
                // For example, dataAdi "X" requests ApiAdres + "api/Firma?dbAdi=X&p=posvendor".
                // Values are concatenated as given.
                string sonuc =RestCek.Veri(Ayar.ApiAdres + "api/Firma?dbAdi=" + dataAdi+"&p=posvendor");

                if (sonuc != "")
                {
                    if (!sonuc.StartsWith("Hata:"))
                    {
                        // The reply is an envelope whose Status decides success; the firm data is
                        // not at the top level.
                        ApiResult apiRes = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResult>(sonuc);
                        if (apiRes != null)
                        {
                            if (apiRes.Status)
                            {
                                // Message is itself a JSON string, so it is deserialized a second
                                // time into frApiFirma.
                                frApiFirma firma = Newtonsoft.Json.JsonConvert.DeserializeObject<frApiFirma>(apiRes.Message);
                                if (firma != null)
                                {
                                    if (firma.Aktif)
                                    {
                                        return firma; //firma sunucuda kaydı var ve aktif demek.
                                    }
                                }
                            }

                        }
                    }
                }
                // Null covers an empty reply, a "Hata:" reply, Status false, an unparsable firm
                // and an inactive firm alike, so callers cannot tell these apart.
                return null;
            }
            catch (Exception)
            {

                // Exceptions here are swallowed without logging, unlike in the other two methods.
                return null;
            }
        }
        public static frApiFirma FirmaEkle(string dataAdi, string sqlParola, string acilisSaati)
        {
            try
            {
                // The same envelope check as in Firma follows. A firm that the server adds but
                // reports as inactive is returned as null.
                string sonuc = RestCek.Veri(Ayar.ApiAdres + "api/FirmaEkle?dbAdi=" + dataAdi + "&sqlParola=" + sqlParola + "&acilisSaati=" + acilisSaati + "&p=posvendor");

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
                                    if (firma.Aktif)
                                    {
                                        return firma; //firma sunucuda kaydı var ve aktif demek.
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
                Log.YazTxt("Apim FirmaEkle exc : " + exc.Message);
                return null;
            }
        }
    }
}
