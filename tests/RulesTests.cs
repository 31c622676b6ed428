/*
 * Unit checks of helpers and model rules that need no page: email validation, HTML-to-text
 * conversion, Evento equality, and the Settings defaults and notification ids.
 */
using AllertaMeteo.control;
using AllertaMeteo.Helpers;
using AllertaMeteo.Model;
using Xunit;

namespace AllertaMeteo.Tests
{
    public class RulesTests
    {
        [Fact]
        public void EmailMustBeWellFormed()
        {
            var util = new RegexUtilities();
            Assert.True(util.IsValidEmail("mario.rossi@example.com"));
            Assert.False(util.IsValidEmail("mario.rossi@@example.com"));
            Assert.False(util.IsValidEmail(""));
        }

        [Fact]
        public void HtmlBecomesTextWithParagraphBreaksAndNoScriptOrStyle()
        {
            // Each paragraph starts with a line break and the script and style content is dropped,
            // so the result begins with \r\n and keeps only the two paragraphs.
            Assert.Equal("\r\nVento forte\r\nsulle coste", HtmlToText.ConvertHtml("<p>Vento forte</p><script>x()</script><style>p{}</style><p>sulle coste</p>"));
            Assert.Equal(string.Empty, HtmlToText.ConvertHtml(null));
        }

        [Fact]
        public void AlertsAreEqualByIdDateAndText()
        {
            var vento = new Evento { id = "/avviso/1", Data = "2026-12-18", Descrizione = "Raffiche", NomeEvento = "Vento" };
            // NomeEvento takes no part in equality: the same id, Data and Descrizione make the two
            // alerts equal although their names differ.
            Assert.True(vento.Equals(new Evento { id = "/avviso/1", Data = "2026-12-18", Descrizione = "Raffiche", NomeEvento = "Altro" }));
            Assert.False(vento.Equals(new Evento { id = "/avviso/1", Data = "2026-12-19", Descrizione = "Raffiche" }));
            Assert.False(vento.Equals(null));
        }

        [Fact]
        public void SettingsHaveDefaultsAndHandOutNotificationIdsOnce()
        {
            var settings = Settings.Instance;
            Assert.Equal(16.0, settings.FontSize);
            Assert.False(settings.Suono);
            int id = settings.GetUniqueNotificationId();
            Assert.Equal(id + 1, settings.GetUniqueNotificationId());
            // A new Settings reads the counter back from the store. After id and id+1 have been
            // handed out it holds id+2, which shows that each id is saved as it is given.
            Assert.Equal(id + 2, new Settings().NotificationId);
        }
    }
}
