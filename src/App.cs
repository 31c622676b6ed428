/*
 * Starts the app on MainPage and turns MessagingCenterAlert messages into dialogs on it: "message"
 * shows a one-button alert and then runs OnCompleted, and "errore" mails MessageError through
 * MailManager only when the user picks "Invia errore".
 */
using AllertaMeteo.Helpers;
using AllertaMeteo.Pages;
using Xamarin.Forms;

namespace AllertaMeteo
{
    public class App : Application
    {
        public App()
        {
            MessagingCenterAlert.Init();
            MainPage = new MainPage();

            MessagingCenter.Subscribe<MessagingCenterAlert>(this, "message", async alert =>
            {
                await MainPage.DisplayAlert(alert.Title, alert.Message, alert.Cancel);
                alert.OnCompleted?.Invoke();
            });
            MessagingCenter.Subscribe<MessagingCenterAlert>(this, "errore", async alert =>
            {
                if (await MainPage.DisplayAlert(alert.Title, alert.Message, "Invia errore", alert.Cancel))
                {
                    MailManager.SendMailError(alert.MessageError);
                }
            });
        }
    }
}
