/*
 * Builds the single scrolling main page in code and binds it to an AllertaViewModel, which is also
 * kept in a field for direct calls. Bindings carry the alert list, the current alert, the
 * forecasts and the settings from the view model to the controls. The entry, pickers, switches and
 * slider write back through two-way bindings. Buttons either call the view model directly or run
 * its commands with a fixed or bound parameter. Each time the page appears it calls LoadAvvisi and
 * then DownloadAvvisi.
 */
using AllertaMeteo.Model;
using AllertaMeteo.ViewModel;
using Xamarin.Forms;

namespace AllertaMeteo.Pages
{
    public class MainPage : ContentPage
    {
        readonly AllertaViewModel viewModel;

        public MainPage()
        {
            // BindingContext is set first, so every binding below, including the page's own Title
            // and IsBusy, resolves against this view model; the typed field serves the event
            // handlers.
            BindingContext = viewModel = new AllertaViewModel();
            this.SetBinding(TitleProperty, "Title");
            this.SetBinding(IsBusyProperty, "IsBusy");

            // Each row is a TextCell made from the template; cells take their list item as binding
            // context, so NomeEvento and DataIta are read from each Evento, not from the view
            // model.
            var avvisi = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };
            avvisi.ItemTemplate.SetBinding(TextCell.TextProperty, "NomeEvento");
            avvisi.ItemTemplate.SetBinding(TextCell.DetailProperty, "DataIta");
            avvisi.SetBinding(ListView.ItemsSourceProperty, "Avvisi");
            // Only the tapped item's id reaches LoadDettail, and the cast assumes Avvisi holds
            // Evento items.
            avvisi.ItemTapped += (sender, e) => viewModel.LoadDettail(((Evento)e.Item).id);

            var nessunAvviso = new Label { Text = "Nessun avviso in corso" };
            // The view model decides through IsVisibile when the empty-list text shows.
            nessunAvviso.SetBinding(IsVisibleProperty, "IsVisibile");

            var icona = new Image();
            icona.SetBinding(Image.SourceProperty, "ImageSource");

            var aggiorna = new Button { Text = "Aggiorna" };
            // This button calls DownloadAvvisi directly instead of running a command.
            aggiorna.Clicked += (sender, e) => viewModel.DownloadAvvisi();

            var email = new Entry { Placeholder = "Email", Keyboard = Keyboard.Email };
            // Entry.Text binds two-way by default, so typed text goes into the view model's
            // Impostazioni.Email.
            email.SetBinding(Entry.TextProperty, "Impostazioni.Email");

            var suono = new Switch();
            suono.SetBinding(Switch.IsToggledProperty, "Impostazioni.Suono");
            var textToSpeech = new Switch();
            textToSpeech.SetBinding(Switch.IsToggledProperty, "Impostazioni.AbilitaTextToSpeech");

            // The range is 10 to 40 and 16 is only the starting value: once the slider joins the
            // page, the binding replaces 16 with FontSize and moving the slider writes back.
            var fontSize = new Slider(10, 40, 16);
            fontSize.SetBinding(Slider.ValueProperty, "FontSize");

            // Children are listed in on-screen order. "Leggi avviso" sends the current alert's
            // DescrizioneHTML as its command parameter, and the two notification buttons send true
            // and false to the same SaveSettingCommand.
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        avvisi,
                        icona,
                        Text("Avviso.NomeEvento"),
                        Text("Avviso.DataIta"),
                        Text("Avviso.Descrizione"),
                        nessunAvviso,
                        Button("Leggi avviso", "ShowAlertCommand", "Avviso.DescrizioneHTML"),
                        Text("UltimoAggiornamento"),
                        aggiorna,
                        new Label { Text = "Previsioni oggi" },
                        Text("PrevisioniOggi.DescrizioneHTML", TextType.Html),
                        new Label { Text = "Previsioni domani" },
                        Text("PrevisioniDomani.DescrizioneHTML", TextType.Html),
                        new Label { Text = "Previsioni cinque giorni" },
                        Text("PrevisioniCinque.DescrizioneHTML", TextType.Html),
                        email,
                        Picker("Regione", viewModel.Regioni, "RegioniSelectedIndex"),
                        Picker("Notifiche", viewModel.Intervalli, "IntervalliSelectedIndex"),
                        new Label { Text = "Suono" },
                        suono,
                        new Label { Text = "Text to speech" },
                        textToSpeech,
                        new Label { Text = "Dimensione testo" },
                        fontSize,
                        Button("Attiva notifiche", "SaveSettingCommand", parameter: true),
                        Button("Disattiva notifiche", "SaveSettingCommand", parameter: false),
                        Button("Contattaci", "ContattaCommand"),
                        Text("GetVersion")
                    }
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The two loads run in this order on every appearance.
            viewModel.LoadAvvisi();
            viewModel.DownloadAvvisi();
        }

        /// <summary>
        /// The label's font size is bound to FontSize, so the slider resizes every label made here;
        /// TextType.Html makes the label render the bound markup.
        /// </summary>
        static Label Text(string path, TextType type = TextType.Text)
        {
            var label = new Label { TextType = type };
            label.SetBinding(Label.TextProperty, path);
            label.SetBinding(Label.FontSizeProperty, "FontSize");
            return label;
        }

        /// <summary>
        /// A fixed parameter is set first, and a given parameterPath then replaces it with a
        /// binding, so callers pass one or the other: "Leggi avviso" binds a path, while "Attiva
        /// notifiche" fixes true.
        /// </summary>
        static Button Button(string text, string command, string parameterPath = null, object parameter = null)
        {
            var button = new Button { Text = text, CommandParameter = parameter };
            // Inside this class the simple name Button in an expression means this helper method,
            // so the type is spelled out in full.
            button.SetBinding(Xamarin.Forms.Button.CommandProperty, command);
            if (parameterPath != null)
            {
                button.SetBinding(Xamarin.Forms.Button.CommandParameterProperty, parameterPath);
            }
            return button;
        }

        /// <summary>
        /// The items list is handed over as it is, and the selected index binds two-way by default;
        /// the full type name below avoids this method's own name, as in Button.
        /// </summary>
        static Picker Picker(string title, System.Collections.IList items, string selectedIndex)
        {
            var picker = new Picker { Title = title, ItemsSource = items };
            picker.SetBinding(Xamarin.Forms.Picker.SelectedIndexProperty, selectedIndex);
            return picker;
        }
    }
}
