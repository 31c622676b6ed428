// Stand-in for the Xam.Plugins.Messaging plugin, which the package registry does not serve: the phone's
// mail composer. It writes the composed mail to standard output.
using System;
using Plugin.Messaging.Abstractions;

namespace Plugin.Messaging.Abstractions
{
    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(string to, string subject, string message);
    }
}

namespace Plugin.Messaging
{
    public class CrossMessaging
    {
        public static CrossMessaging Current { get; } = new CrossMessaging();
        public IEmailTask EmailMessenger { get; } = new EmailMessenger();
    }

    class EmailMessenger : IEmailTask
    {
        public bool CanSendEmail => true;

        public void SendEmail(string to, string subject, string message)
        {
            Console.WriteLine($"[mail] to: {to}\n[mail] subject: {subject}\n[mail] {message}");
        }
    }
}
