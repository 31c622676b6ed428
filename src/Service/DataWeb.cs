/*
 * Talks to two web sources. It registers or unregisters the user's e-mail with a notification
 * service by form POST. It scrapes warnings and forecasts from HTML pages with HtmlAgilityPack,
 * finding content through RDFa attributes (typeof, property) and element ids, so a layout change
 * gives empty results rather than errors. The scraping methods swallow parse failures and return
 * the partly filled object, but GetNews lets a failed request propagate. The registration methods
 * report failures as an "errore" MessagingCenterAlert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using AllertaMeteo.Helpers;
using AllertaMeteo.Model;
using HtmlAgilityPack;
using Xamarin.Forms;

namespace AllertaMeteo.Service
{
    public class DataWeb
    {
        /// <summary>
        /// Listing page read by GetNews; the registration methods use their own local url instead.
        /// </summary>
        static string url = "http://www.meteoam.it/avviso_meteorologico_nazionale";

        /// <summary>
        /// Sent as User-Agent on every scraping request; the registration POSTs don't set it.
        /// </summary>
        static string UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.2; WOW64; Trident/6.0)";
        /// <summary>
        /// async void: callers can't await or observe completion, and errors surface only through
        /// the "errore" message.
        /// </summary>
        public static async void UpdateData()
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                // The form body is built by hand; escaping the e-mail keeps characters like & or +
                // from splitting or altering fields, and a null e-mail is sent as an empty value.
                HttpContent content = new StringContent("NomeApp=Allerta Meteo&email=" + Uri.EscapeDataString(Settings.Instance.Email ?? string.Empty), Encoding.UTF8);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                var url = "http://notify-service.example/AddApp.aspx";
                HttpResponseMessage response = await httpClient.PostAsync(url, content);
                // The reply is read and discarded and the status code isn't checked, so an error
                // response from the server raises no alert.
                await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                {
                    Title = "Ops Allerta Meteo",
                    Message = "Errore in UpdateData",
                    MessageError = $"{ex.Message + ex.StackTrace}",
                    Cancel = "OK"
                }, "errore");
            }
        }

        /// <summary>
        /// Same endpoint and error handling as UpdateData; only the first field differs, remove=1
        /// instead of NomeApp.
        /// </summary>
        public static async void RemoveData()
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                HttpContent content = new StringContent("remove=1&email=" + Uri.EscapeDataString(Settings.Instance.Email ?? string.Empty), Encoding.UTF8);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                var url = "http://notify-service.example/AddApp.aspx";
                HttpResponseMessage response = await httpClient.PostAsync(url, content);
                await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                {
                    Title = "Ops Allerta Meteo",
                    Message = "Errore in RemoveData",
                    MessageError = $"{ex.Message + ex.StackTrace}",
                    Cancel = "OK"
                }, "errore");
            }
        }

        public static async Task<Evento> GetAvviso(string id)
        {
            Evento avviso = new Evento();
            // "0" returns an empty Evento without any request.
            if (id == "0")
            {
                return avviso;
            }
            try
            {

                using HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Add("User-Agent", UserAgent);

                // id is a site-relative path, as GetNews stores it from the about attribute,
                // appended to the host.
                var response = await client.GetAsync(new Uri("http://www.meteoam.it" + id));

                var dataHtml = await response.Content.ReadAsStringAsync();

                var doc = new HtmlDocument();
                doc.LoadHtml(dataHtml);

                // The warning body is the first div carrying this RDFa typeof; without it the
                // empty Evento is returned.
                var content = doc.DocumentNode.Descendants("div")
                               .FirstOrDefault(node => node.GetAttributeValue("typeof", "") == "sioc:Item foaf:Document");

                if (content == null)
                {
                    return avviso;
                }

                // The title is searched in the whole page, and a missing span or content attribute
                // just leaves NomeEvento null.
                try
                {
                    var title = doc.DocumentNode.Descendants("span")
                                 .FirstOrDefault(node => node.GetAttributeValue("property", "") == "dc:title");

                    avviso.NomeEvento = title.Attributes["content"].Value;
                }
                catch (Exception)
                {

                }

                // Unlike the title, a missing date or body node throws here, and the outer catch
                // returns the Evento with at most NomeEvento set.
                avviso.Data = content.Descendants("span").FirstOrDefault(node => node.GetAttributeValue("property", "") == "dc:date dc:created").Attributes["content"].Value;

                avviso.Descrizione = content.Descendants("div").FirstOrDefault(node => node.GetAttributeValue("property", "") == "content:encoded").InnerText.Trim();

                avviso.DescrizioneHTML = content.Descendants("div").FirstOrDefault(node => node.GetAttributeValue("property", "") == "content:encoded").InnerHtml.Trim();

                // id is set last, so it stays null in any Evento returned after a parse failure.
                avviso.id = id;
                return avviso;
            }
            catch (Exception ex)
            {
                return avviso;
            }
        }



        /// <summary>
        /// Scrapes the national warnings page into Evento objects using the same RDFa markers as
        /// GetAvviso.
        /// </summary>
        public static async Task<List<Evento>> GetNews()
        {

            List<Evento> avvisi = new List<Evento>();
            using HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("User-Agent", UserAgent);

            // The request sits outside the try, so a network failure reaches the caller;
            // DownloadAvvisi catches it.
            var response = await client.GetAsync(new Uri(url));
            try
            {
                var dataHtml = await response.Content.ReadAsStringAsync();

                var doc = new HtmlDocument();
                doc.LoadHtml(dataHtml);
                var items = doc.DocumentNode.Descendants("div")
                                   .Where(node => node.GetAttributeValue("typeof", "") == "sioc:Item foaf:Document");

                if (items == null)
                    return avvisi;

                foreach (var item in items)
                {
                    // NomeEvento comes from the item's first span whatever its property, and both
                    // descriptions come from the first div with class "field-item even".
                    avvisi.Add(
                       new Evento
                       {
                           NomeEvento = item.Descendants("span").FirstOrDefault().GetAttributeValue("content", "").Trim(),

                           Data = item.Descendants("span").FirstOrDefault(node => node.GetAttributeValue("property", "") == "dc:date dc:created").Attributes["content"].Value,
                           
                           Descrizione = item.Descendants("div").FirstOrDefault(node => node.GetAttributeValue("class", "") == "field-item even").InnerText.Trim(), //field-item even
                           
                           DescrizioneHTML = item.Descendants("div").FirstOrDefault(node => node.GetAttributeValue("class", "") == "field-item even").InnerHtml.Trim(), //field-item even
                           
                           id = item.Attributes["about"].Value


                       });
                    // Only the first item is taken, so the list holds at most one warning.
                    break;
                }

                return avvisi;
            }
            catch (Exception ex)
            {
                // A parse failure on that item returns the empty list.
                return avvisi;
            }

        }

        /// <summary>
        /// Maps the forecast type to one of three bulletin pages; any other value falls back to
        /// today's page.
        /// </summary>
        public static async Task<Previsione> Previsioni(TipoPrevisione tipoPrevisione)
        {
            string urlOggi = "http://www.meteoam.it/bollettini/previt";
            string urlDomani = "http://www.meteoam.it/bollettini/mediotermine/1";
            string urlCinque = "http://www.meteoam.it/bollettini/mediotermine/5";

            Previsione prev = new Previsione();
            string url = string.Empty;

            try
            {
                switch (tipoPrevisione)
                {
                    case TipoPrevisione.Oggi:
                        url = urlOggi;
                        break;
                    case TipoPrevisione.Domani:
                        url = urlDomani;
                        break;
                    case TipoPrevisione.CinqueGiorni:
                        url = urlCinque;
                        break;
                    default:
                        url = urlOggi;
                        break;
                }



                using HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Add("User-Agent", UserAgent);

                var response = await client.GetAsync(new Uri(url));

                var dataHtml = await response.Content.ReadAsStringAsync();

                var doc = new HtmlDocument();
                doc.LoadHtml(dataHtml);

                // The forecast is the section with id block-system-main, stored whole as text and
                // as markup.
                var sections = doc.DocumentNode.Descendants("section").Where(node => node.Id == "block-system-main");


                var content = sections.FirstOrDefault();
                if (content == null)
                {
                    return prev;
                }

                prev.Descrizione = content.InnerText.Trim();

                prev.DescrizioneHTML = content.InnerHtml.Trim();

            }
            catch (Exception ex)
            {

            }

            // After any failure prev comes back with whatever fields were set, usually both null.
            return prev;
        }
    }
}
