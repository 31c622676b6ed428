using AllertaMeteo.Helpers;
using Phone;
using Xamarin.Forms;
using Xunit;

namespace AllertaMeteo.Tests
{
    public class AppTests
    {
        [Fact]
        public void MessageIsShownAsAlertThenCompletes()
        {
            TestPhone.ClearPrinted();
            bool completed = false;
            MessagingCenter.Send(new MessagingCenterAlert { Title = "Allerta Meteo", Message = "Prova", Cancel = "OK", OnCompleted = () => completed = true }, "message");
            // The alert handler awaits DisplayAlert before running OnCompleted, so the test waits
            // for the flag instead of asserting at once.
            TestPhone.WaitFor(() => completed);
            Assert.Contains("[alert] Allerta Meteo: Prova", TestPhone.Printed);
        }

        [Fact]
        public void ErrorIsMailedOnlyWhenTheUserChoosesTo()
        {
            TestPhone.ClearPrinted();
            MessagingCenter.Send(new MessagingCenterAlert { Title = "Ops Allerta Meteo", Message = "Errore in prova", MessageError = "traccia uno", Cancel = "OK" }, "errore");
            // "2" picks the second button, Cancel, so the first trace must never be mailed; "1"
            // then accepts the second alert's "Invia errore".
            Host.Input("2");
            MessagingCenter.Send(new MessagingCenterAlert { Title = "Ops Allerta Meteo", Message = "Errore in prova", MessageError = "traccia due", Cancel = "OK" }, "errore");
            Host.Input("1");
            TestPhone.WaitFor(() => TestPhone.Printed.Contains("ti contatto per un errore: traccia due"));
            Assert.DoesNotContain("traccia uno", TestPhone.Printed);
        }

        [Fact]
        public void ReadsAloudOnlyWhenOnAndThereIsText()
        {
            var viewModel = TestPhone.ViewModel;
            TestPhone.ClearPrinted();
            Settings.Instance.AbilitaTextToSpeech = false;
            viewModel.ShowAlertCommand.Execute("<p>Vento forte</p>");
            Settings.Instance.AbilitaTextToSpeech = true;
            viewModel.ShowAlertCommand.Execute("<div> </div>");
            // Nothing at all may be printed, neither while speech is off nor for markup that holds
            // only whitespace.
            Assert.Equal(string.Empty, TestPhone.Printed);

            viewModel.ShowAlertCommand.Execute("<p>Vento forte</p><p>sulle coste</p>");
            // The doubled space after [voce] belongs to the expected output, whose spoken text
            // starts with a space.
            Assert.Equal("[toast] Lettura avviata\n[voce]  Vento forte sulle coste\n", TestPhone.Printed);
        }

        [Fact]
        public void ContactOpensTheMailComposer()
        {
            TestPhone.ClearPrinted();
            TestPhone.ViewModel.ContattaCommand.Execute(null);
            Assert.Contains("[mail] to: contatto@notify-service.example", TestPhone.Printed);
        }

        [Fact]
        public void ShowsTheVersion()
        {
            // Accepts "Versione" followed by any dotted version of two or more numbers, such as
            // the four-part version of the entry assembly.
            Assert.Matches(@"^Versione \d+(\.\d+)+$", TestPhone.ViewModel.GetVersion);
        }
    }
}
