/*
 * Starts one shared app for all tests: the module initializer points XDG_DATA_HOME at a fresh
 * temporary folder, then the static constructor captures console output, starts the web server
 * over Site, aims HttpClient's default proxy at it and starts the app. Tests write pages with Page
 * and Alert, read Printed and poll with WaitFor.
 */
using AllertaMeteo.ViewModel;
using Phone;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AllertaMeteo.Tests
{
    // The app started once, as stubs/Phone starts it, with stubs/Web on a free loopback port serving Site.
    static class TestPhone
    {
        public static readonly string Site = Directory.CreateTempSubdirectory().FullName;
        static readonly StringWriter output = new StringWriter();
        public static readonly App App;

        [ModuleInitializer]
        internal static void KeepSettingsApart()
        {
            // Runs before other code in the assembly, so the app's data lands in a throwaway
            // folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        }

        static TestPhone()
        {
            // Redirected first, so anything the server or app prints is captured.
            Console.SetOut(output);
            SiteUrl = Server.Start(Site, 0).Urls.First();
            // Set before Host.Start, so requests using the default proxy reach the local server.
            HttpClient.DefaultProxy = new WebProxy(SiteUrl);
            App = Host.Start();
        }

        public static string SiteUrl { get; }
        public static AllertaViewModel ViewModel => (AllertaViewModel)App.MainPage.BindingContext;
        public static string Printed => output.ToString();

        /// <summary>
        /// Afterwards Printed holds only later output.
        /// </summary>
        public static void ClearPrinted() => output.GetStringBuilder().Clear();

        public static void Page(string path, string html)
        {
            // For example, "news/today" becomes Site/news/today.html.
            string file = Path.Combine(Site, path + ".html");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, html);
        }

        public static string Alert(string name, string date, string path, string text) =>
            $"<div typeof=\"sioc:Item foaf:Document\" about=\"{path}\"><span content=\"{name}\"></span>" +
            $"<span property=\"dc:date dc:created\" content=\"{date}\"></span><div class=\"field-item even\"><p>{text}</p></div></div>";

        public static void WaitFor(Func<bool> done)
        {
            // At most 200 checks 50 ms apart, about ten seconds.
            for (int i = 0; i < 200 && !done(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(done());
        }
    }
}
