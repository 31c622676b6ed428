// Stand-in for the two web servers that DataWeb calls, reached through http_proxy: the weather
// service's site, whose pages are files in a folder, and the notification sign-up service at
// notify-service.example, which keeps the signed-up addresses in memory. Listens on 127.0.0.1 only.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Web
{
    public static class Server
    {
        public static readonly HashSet<string> SignedUp = new HashSet<string>();

        // Usage: Web PORT [FOLDER]; FOLDER defaults to the sample site.
        public static void Main(string[] args)
        {
            var app = Start(args.Length > 1 ? args[1] : "stubs/Web/site", int.Parse(args[0]));
            Console.WriteLine("[web] listening on " + string.Join(" ", app.Urls));
            app.WaitForShutdown();
        }

        public static WebApplication Start(string folder, int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add($"http://127.0.0.1:{port}");
            folder = Path.GetFullPath(folder);
            app.Run(context => context.Request.Host.Host == "notify-service.example" ? Notify(context) : Page(context, folder));
            app.Start();
            return app;
        }

        static async Task Notify(HttpContext context)
        {
            if (context.Request.Path != "/AddApp.aspx" || !context.Request.HasFormContentType)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var form = await context.Request.ReadFormAsync();
            string email = form["email"];
            lock (SignedUp)
            {
                if (form["remove"] == "1" && SignedUp.Remove(email))
                {
                    Console.WriteLine("[notify] removed " + email);
                }
                else if (form.ContainsKey("NomeApp") && SignedUp.Add(email))
                {
                    Console.WriteLine($"[notify] signed up {email} for {form["NomeApp"]}");
                }
            }
        }

        static Task Page(HttpContext context, string folder)
        {
            string file = Path.Combine(folder, context.Request.Path.Value.Trim('/') + ".html");
            if (!File.Exists(file))
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            context.Response.ContentType = "text/html; charset=utf-8";
            return context.Response.SendFileAsync(file);
        }
    }
}
