/*
 * Holds an alert's title, message, cancel text, error text and completion callback as settable
 * properties; nothing here displays an alert.
 */
using Plugin.DeviceInfo;
using System;
using System.Net.Http;

namespace AllertaMeteo.Helpers
{
    public class MessagingCenterAlert
    {
        public static void Init()
        {
            DateTime copyright = DateTime.UtcNow;
        }
        public string Title { set; get; }
        public string Message { set; get; }
        public string Cancel { set; get; }
        /// <summary>
        /// Stays null until a caller assigns it, since this class never sets or invokes it.
        /// </summary>
        public System.Action OnCompleted { set; get; }

        public string MessageError { set; get; }
    }

}
