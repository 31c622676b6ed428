// Stand-in for the app's background service on the phone: while started it checks the alert page at
// start and then at the chosen interval, and posts a notification for an alert it has not seen. The
// phone's notification area is a line on standard output.
using AllertaMeteo.Helpers;
using AllertaMeteo.Model;
using AllertaMeteo.Service;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Phone
{
    class ServiceTask : IServiceTask
    {
        // Each start numbers its run of checks; a pending check of an earlier run ends there.
        static int started;
        int running;

        public void StartService()
        {
            if (running == 0)
            {
                running = ++started;
                Check(running);
            }
        }

        public void StopService()
        {
            running = 0;
        }

        async void Check(int run)
        {
            try
            {
                List<Evento> avvisi = await DataWeb.GetNews();
                string cached = Settings.Instance.AvvisiMeteo;
                Evento ultimo = string.IsNullOrEmpty(cached) ? null : JsonConvert.DeserializeObject<List<Evento>>(cached).FirstOrDefault();
                if (avvisi.Count > 0 && !avvisi[0].Equals(ultimo))
                {
                    Settings.Instance.AvvisiMeteo = JsonConvert.SerializeObject(avvisi);
                    Console.WriteLine($"[notifica {Settings.Instance.GetUniqueNotificationId()}] {avvisi[0].NomeEvento} - {avvisi[0].DataIta}" + (Settings.Instance.Suono ? " [suono]" : ""));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[servizio] " + ex.Message);
            }
            Device.StartTimer(NextCheck(DateTime.Now), () =>
            {
                if (run == running)
                {
                    Check(run);
                }
                return false;
            });
        }

        // Settings.Intervallo indexes AllertaViewModel.Intervalli: every 2, 4, 6, 8 or 10 hours, else at 7:00, 14:00 and 19:00.
        static TimeSpan NextCheck(DateTime now)
        {
            int intervallo = Settings.Instance.Intervallo;
            if (intervallo < 5)
            {
                return TimeSpan.FromHours(2 * (intervallo + 1));
            }
            return new[] { 7, 14, 19, 31 }.Select(hour => now.Date.AddHours(hour)).First(time => time > now) - now;
        }
    }
}
