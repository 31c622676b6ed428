using Plugin.Messaging;

namespace AllertaMeteo.Helpers
{
    public class MailManager
    {

        public static void SendMail()
        {
            var email = CrossMessaging.Current.EmailMessenger;
            if (email.CanSendEmail)
            {
                // Send simple e-mail to single receiver without attachments, bcc, cc etc.
                email.SendEmail("contatto@notify-service.example", "App Allerta Meteo Android", $"Ciao Team Allerta Meteo! ti contatto per ");
            }
        }
        public static void SendMailError(string message)
        {
            var email = CrossMessaging.Current.EmailMessenger;
            if (email.CanSendEmail)
            {
                // Send simple e-mail to single receiver without attachments, bcc, cc etc.
                email.SendEmail("contatto@notify-service.example", "App Allerta Meteo", $"Ciao Team Allerta Meteo! ti contatto per un errore: {message}");
            }
        }



    }

}
