// Stand-in for the phone that runs the app: it sets up the Xamarin.Forms platform stand-in, creates App,
// prints the shown page as numbered lines, one per visible control, and takes touches as typed commands.
using AllertaMeteo;
using AllertaMeteo.control;
using AllertaMeteo.Service;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class Host
    {
        static readonly Platform platform = new Platform();
        static readonly ConcurrentQueue<AlertArguments> alerts = new ConcurrentQueue<AlertArguments>();
        static List<Element> controls = new List<Element>();
        static App app;

        static Page Shown => app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;

        public static void Main()
        {
            Start();
            Show();
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                Input(line);
            }
        }

        public static App Start()
        {
            // The culture is fixed to it-IT here, whereas a phone takes it from its own settings.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("it-IT"); // the phone's language
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            DependencyService.RegisterSingleton<IToast>(platform);
            DependencyService.RegisterSingleton<ITextToSpeech>(platform);
            DependencyService.RegisterSingleton<IServiceTask>(new ServiceTask());
            MessagingCenter.Subscribe<Page, AlertArguments>(platform, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[alert] {alert.Title}: {alert.Message}");
                // An alert with only a cancel button resolves to false at once here; on a device
                // its task completes only when the user closes the dialog.
                if (alert.Accept == null)
                {
                    alert.SetResult(false);
                    return;
                }
                alerts.Enqueue(alert);
                Console.WriteLine($"[alert] 1 = {alert.Accept}, 2 = {alert.Cancel}");
            });

            app = new App();
            app.SendStart();
            // Set by hand here; on a device the platform marks a page enabled when it renders it.
            app.MainPage.IsPlatformEnabled = true;
            app.MainPage.SendAppearing();
            WaitWhileBusy();
            return app;
        }

        // A line answers the oldest open alert, else it is a command; then the shown page is printed again.
        public static void Input(string line)
        {
            if (alerts.TryDequeue(out AlertArguments alert))
            {
                alert.SetResult(line.Trim() == "1");
            }
            else
            {
                try
                {
                    Command(line.Split(new[] { ' ' }, 3));
                }
                catch (Exception)
                {
                    Console.WriteLine("? tap N | text N VALUE | pick N INDEX | toggle N | set N VALUE | back | show | quit");
                }
            }
            WaitWhileBusy();
            Show();
        }

        static void Command(string[] words)
        {
            Element control = words.Length > 1 ? controls[int.Parse(words[1]) - 1] : null;
            switch (words[0])
            {
                case "tap":
                    if (control is Cell cell)
                    {
                        var list = (ListView)cell.Parent;
                        list.NotifyRowTapped(list.TemplatedItems.IndexOf(cell), cell);
                    }
                    else
                    {
                        ((Button)control).SendClicked();
                    }
                    break;
                case "text": ((Entry)control).Text = words.Length > 2 ? words[2] : string.Empty; break;
                case "pick": ((Picker)control).SelectedIndex = int.Parse(words[2]); break;
                case "toggle": ((Switch)control).IsToggled = !((Switch)control).IsToggled; break;
                case "set": ((Slider)control).Value = double.Parse(words[2], CultureInfo.InvariantCulture); break;
                case "back": app.MainPage.Navigation.PopModalAsync(); break;
                case "show": break;
                default: throw new ArgumentException(words[0]);
            }
        }

        static void WaitWhileBusy()
        {
            while (Shown.IsBusy)
            {
                Thread.Sleep(50);
            }
        }

        static void Show()
        {
            Page page = Shown;
            page.IsPlatformEnabled = true;
            controls = new List<Element>();
            Collect(page, controls);
            Console.WriteLine($"== {page.Title}");
            for (int i = 0; i < controls.Count; i++)
            {
                Console.WriteLine($"{i + 1}. {Describe(controls[i])}");
            }
        }

        static void Collect(Element element, List<Element> found)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is Page || element is Layout)
            {
                foreach (Element child in ((IElementController)element).LogicalChildren)
                {
                    Collect(child, found);
                }
            }
            else if (element is ListView list)
            {
                found.AddRange(list.TemplatedItems);
            }
            else
            {
                found.Add(element);
            }
        }

        static string Describe(Element control)
        {
            switch (control)
            {
                case Label label: return label.TextType == TextType.Html ? HtmlToText.ConvertHtml(label.Text).Replace("\r\n", " ").Trim() : label.Text;
                case Button button: return $"[{button.Text}]";
                case Entry entry: return $"{entry.Placeholder}: {entry.Text}";
                case Picker picker: return $"{picker.Title}: {picker.SelectedItem}";
                case Switch toggle: return toggle.IsToggled ? "(on)" : "(off)";
                case Slider slider: return $"<{slider.Value}>";
                case Image image: return "image " + (image.Source as FileImageSource)?.File;
                case TextCell cell: return $"> {cell.Text} - {cell.Detail}";
                default: return control.GetType().Name;
            }
        }
    }
}
