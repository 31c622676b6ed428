/*
 * Runs the app's view model and pages against the local web server that TestPhone serves pages
 * from. It checks downloading and caching of alerts and forecasts, the detail page, and
 * notification sign-up and removal. One test starts the phone program as two processes that share
 * a data folder, the second with the site unreachable. It reads their printed screens to check
 * that the cache and settings survive and that each network action shows its error alert.
 */
using AllertaMeteo.Helpers;
using AllertaMeteo.Model;
using AllertaMeteo.Pages;
using AllertaMeteo.ViewModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Web;
using Xamarin.Forms;
using Xunit;

namespace AllertaMeteo.Tests
{
    public class SiteTests
    {
        /// <summary>
        /// A timestamp with offset used as the alerts' date; the detail test computes its expected
        /// text with Evento's own DataIta.
        /// </summary>
        const string Date = "2026-12-18T09:00:00+01:00";

        /// <summary>
        /// Each forecast sits inside the section with id block-system-main, and the tests expect
        /// exactly that inner markup back.
        /// </summary>
        static void Forecasts()
        {
            TestPhone.Page("bollettini/previt", "<section id=\"block-system-main\"><p>Sereno</p></section>");
            TestPhone.Page("bollettini/mediotermine/1", "<section id=\"block-system-main\"><p>Piogge</p></section>");
            TestPhone.Page("bollettini/mediotermine/5", "<section id=\"block-system-main\"><p>Freddo</p></section>");
        }

        /// <summary>
        /// Results are read only after IsBusy clears.
        /// </summary>
        static void Download(AllertaViewModel viewModel)
        {
            viewModel.DownloadAvvisi();
            TestPhone.WaitFor(() => !viewModel.IsBusy);
        }

        [Fact]
        public void DownloadsAlertAndForecastsIntoTheCache()
        {
            var viewModel = TestPhone.ViewModel;
            TestPhone.Page("avviso_meteorologico_nazionale", TestPhone.Alert("Temporali forti", Date, "/avviso/temporali", "Rovesci"));
            Forecasts();
            // Clearing the timestamp lets the NotEmpty check below show that this download set it.
            Settings.Instance.UltimoAggiornamento = string.Empty;
            Download(viewModel);

            // One served alert gives one list entry, and Avviso is that same object. In both tests
            // the image name is the last part of the id plus .png, so /avviso/temporali gives
            // temporali.png.
            Assert.Same(Assert.Single(viewModel.Avvisi), viewModel.Avviso);
            Assert.Equal("Temporali forti", viewModel.Avviso.NomeEvento);
            Assert.Equal("temporali.png", viewModel.ImageSource);
            Assert.False(viewModel.IsVisibile);
            Assert.Equal(new[] { "<p>Sereno</p>", "<p>Piogge</p>", "<p>Freddo</p>" },
                new[] { viewModel.PrevisioniOggi, viewModel.PrevisioniDomani, viewModel.PrevisioniCinque }.Select(p => p.DescrizioneHTML));
            Assert.Equal("<p>Freddo</p>", Settings.Instance.PrevisioniCinque);
            Assert.Contains("Temporali forti", Settings.Instance.AvvisiMeteo);
            Assert.NotEmpty(viewModel.UltimoAggiornamento);

            // A page with no alert empties the list, clears Avviso and the image name, and shows
            // the empty-list label.
            TestPhone.Page("avviso_meteorologico_nazionale", "<div></div>");
            Download(viewModel);
            Assert.Empty(viewModel.Avvisi);
            Assert.Null(viewModel.Avviso);
            Assert.Equal(string.Empty, viewModel.ImageSource);
            Assert.True(viewModel.IsVisibile);
        }

        // Types each input, then reads what the phone prints up to a line holding the awaited text.
        static string RunPhone(string dataHome, string proxy, params (string input, string awaited)[] steps)
        {
            // The host runs as its own process so that settings are read from the file at start.
            // On Linux XDG_DATA_HOME moves LocalApplicationData into the temp folder, and
            // http_proxy routes the app's web requests.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Phone.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["XDG_DATA_HOME"] = dataHome;
            start.Environment["http_proxy"] = proxy;
            using (var phone = Process.Start(start))
            {
                var printed = new StringBuilder();
                foreach (var (input, awaited) in steps)
                {
                    phone.StandardInput.Write(input);
                    // Each line is appended after it is read, including the one holding the
                    // awaited text. An empty awaited text reads no line at all, because every
                    // string contains the empty string. End of output throws with what was printed
                    // so far.
                    for (string line = string.Empty; !line.Contains(awaited); printed.AppendLine(line))
                    {
                        line = phone.StandardOutput.ReadLine() ?? throw new EndOfStreamException(printed.ToString());
                    }
                }
                // The rest of the output is read to the end before waiting for exit, so a full
                // output pipe cannot stall the child.
                phone.StandardInput.Write("quit\n");
                printed.Append(phone.StandardOutput.ReadToEnd());
                phone.WaitForExit();
                return printed.ToString();
            }
        }

        [Fact]
        public void RestartWithTheSiteDownKeepsCacheAndSettingsAndShowsSignUpErrors()
        {
            TestPhone.Page("avviso_meteorologico_nazionale", TestPhone.Alert("Neve in collina", Date, "/avviso/neve", "Nevicate"));
            Forecasts();
            string dataHome = Directory.CreateTempSubdirectory().FullName;
            // First run: fills the email entry (15), toggles the first switch (19) and sets the
            // slider (23) to 22. Nothing is awaited, so quit follows right after these lines,
            // which the host handles in order.
            RunPhone(dataHome, TestPhone.SiteUrl, ("text 15 mario.rossi@example.com\ntoggle 19\nset 23 22\n", string.Empty));

            // Starting and stopping a listener on port 0 yields a loopback port with nothing
            // listening, which is used as a proxy that refuses connections.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closed.Stop();
            const string ErrorShown = "[alert] 1 = Invia errore";
            // Second run: waits for the download error at start and answers 2 so nothing is
            // mailed. It then taps buttons 24 and 25, the two notification buttons, and dismisses
            // the error each one raises.
            string restarted = RunPhone(dataHome, "http://" + closed.LocalEndpoint, (string.Empty, ErrorShown), ("2\ntap 24\n", ErrorShown), ("2\ntap 25\n", ErrorShown));
            Assert.Contains("[alert] Ops Allerta Meteo: Errore in DownloadAvvisi", restarted);
            // The screen still shows the cached alert, its image, the five-day forecast and the
            // saved email, switch and slider, all read without the site.
            Assert.Contains("1. > Neve in collina", restarted);
            Assert.Contains("2. image neve.png", restarted);
            Assert.Contains("14. Freddo", restarted);
            Assert.Contains("15. Email: mario.rossi@example.com", restarted);
            Assert.Contains("19. (on)", restarted);
            Assert.Contains("23. <22>", restarted);
            Assert.Contains("[alert] Ops Allerta Meteo: Errore in UpdateData", restarted);
            Assert.Contains("[alert] Ops Allerta Meteo: Errore in RemoveData", restarted);
        }

        [Fact]
        public async Task TappedAlertOpensItsDetailUntilBack()
        {
            // The detail page keeps its data in attributes: the title in dc:title, the date in
            // dc:date and the text under content:encoded.
            TestPhone.Page("avviso/caldo", "<span property=\"dc:title\" content=\"Caldo intenso\"></span><div typeof=\"sioc:Item foaf:Document\">" +
                $"<span property=\"dc:date dc:created\" content=\"{Date}\"></span><div property=\"content:encoded\"><p>Temperature sopra la media</p></div></div>");
            var viewModel = TestPhone.ViewModel;
            viewModel.LoadDettail("/avviso/caldo");
            TestPhone.WaitFor(() => !viewModel.IsBusy);

            INavigation navigation = TestPhone.App.MainPage.Navigation;
            // LoadDettail shows a Dettaglio as a modal page, so it is the last entry of the modal
            // stack.
            var page = Assert.IsType<Dettaglio>(navigation.ModalStack.Last());
            var labels = ((StackLayout)((ScrollView)page.Content).Content).Children.Cast<Label>().Select(label => label.Text);
            Assert.Equal(new[] { "Caldo intenso", new Evento { Data = Date }.DataIta, "Temperature sopra la media" }, labels);
            Assert.False(page.IsBusy);

            // Popping the modal page returns to MainPage and leaves the modal stack empty.
            await navigation.PopModalAsync();
            Assert.Empty(navigation.ModalStack);
        }

        [Fact]
        public void NotificationsOnSignUpAndStartTheService()
        {
            TestPhone.Page("avviso_meteorologico_nazionale", TestPhone.Alert("Vento forte", "2026-12-18T10:00:00+01:00", "/avviso/vento", "Raffiche"));
            // With no cached alerts the service finds no previous alert, treats the served one as
            // new and prints a notification.
            Settings.Instance.AvvisiMeteo = string.Empty;
            TestPhone.ClearPrinted();
            var viewModel = TestPhone.ViewModel;
            viewModel.Impostazioni.Email = "mario.rossi@example.com";
            viewModel.SaveSettingCommand.Execute(true);

            // Waits for both effects: the server holds the address, and the service printed its
            // notification line "] Vento forte - " followed by the date.
            TestPhone.WaitFor(() => Server.SignedUp.Contains("mario.rossi@example.com") && TestPhone.Printed.Contains("] Vento forte - "));
            Assert.Contains("[alert] Allerta Meteo: Notifiche attive.", TestPhone.Printed);
            Assert.True(Settings.Instance.AttivaAvvisi);
        }

        [Fact]
        public void NotificationsNeedAValidEmail()
        {
            var viewModel = TestPhone.ViewModel;
            foreach (string email in new[] { string.Empty, "mario.rossi@@example.com" })
            {
                TestPhone.ClearPrinted();
                viewModel.Impostazioni.Email = email;
                // Both the empty and the malformed address must give only the warning alert and
                // nothing else.
                viewModel.SaveSetting(true);
                Assert.Equal("[alert] Allerta Meteo: Inserisci una mail valida per attivare le notifiche.\n", TestPhone.Printed);
            }
        }

        [Fact]
        public void NotificationsOffRemoveTheSignUp()
        {
            var viewModel = TestPhone.ViewModel;
            viewModel.Impostazioni.Email = "anna.bianchi@example.com";
            // The set is locked as the server locks it, since requests run on other threads.
            lock (Server.SignedUp)
            {
                Server.SignedUp.Add("anna.bianchi@example.com");
            }
            TestPhone.ClearPrinted();
            viewModel.SaveSetting(false);

            // The address disappears once the server has handled the removal request.
            TestPhone.WaitFor(() => !Server.SignedUp.Contains("anna.bianchi@example.com"));
            Assert.Contains("[alert] Allerta Meteo: Notifiche disattivate.", TestPhone.Printed);
            Assert.False(Settings.Instance.AttivaAvvisi);
        }
    }
}
