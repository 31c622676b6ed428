/*
 * Backs the main warnings screen. It downloads the current warning and three forecasts through
 * DataWeb, caches them as JSON and HTML strings in Settings, and can reload them from that cache
 * without network. It also holds the region and interval picker choices and turns notifications on
 * or off by registering the e-mail and starting or stopping the platform service. IsBusy guards
 * DownloadAvvisi, LoadAvvisi, SaveSetting and LoadDettail, so a call made while another is running
 * just returns. Errors go out as a MessagingCenterAlert under "errore" and notices under
 * "message".
 */
using AllertaMeteo.control;
using AllertaMeteo.Helpers;
using AllertaMeteo.Model;
using AllertaMeteo.Pages;
using AllertaMeteo.Service;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.Messaging;
using Plugin.Messaging.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace AllertaMeteo.ViewModel
{
    public class AllertaViewModel : BaseViewModel
    {
        /// <summary>
        /// No backing field: the value lives in Settings, and the UI learns of a change only
        /// through the explicit notification in DownloadAvvisi.
        /// </summary>
        public string UltimoAggiornamento
        {
            get
            {
                return Impostazioni.UltimoAggiornamento;
            }
        }
        /// <summary>
        /// Picks an icon by prefix of the lowercased warning name, first match wins: "Temporali
        /// forti" gives temporali.png, and an unknown name gives icon.png. Because the value is
        /// computed, code that sets Avviso raises ImageSource by hand.
        /// </summary>
        public string ImageSource
        {
            get
            {
                if (this.Avviso == null)
                {
                    return string.Empty;

                }
                else
                {
                    if (this.Avviso.NomeEvento.ToLower().StartsWith("vento"))
                    {
                        return "vento.png";
                    }

                    if (this.Avviso.NomeEvento.ToLower().StartsWith("caldo"))
                    {
                        return "caldo.png";
                    }

                    if (this.Avviso.NomeEvento.ToLower().StartsWith("neve"))
                    {
                        return "neve.png";
                    }

                    if (this.Avviso.NomeEvento.ToLower().StartsWith("precipitazioni"))
                    {
                        return "precipitazioni.png";
                    }

                    if (this.Avviso.NomeEvento.ToLower().StartsWith("temporali"))
                    {
                        return "temporali.png";
                    }

                    if (this.Avviso.NomeEvento.ToLower().StartsWith("emergenza"))
                    {
                        return "emergenza.png";
                    }

                    return "icon.png";
                }
            }

            // Assignments are ignored; the value is always derived from Avviso.
            set
            {
            }
        }
        /// <summary>
        /// True when no warnings are loaded; set at the end of DownloadAvvisi and LoadAvvisi to
        /// show the empty state.
        /// </summary>
        private bool isVisibile;
        public bool IsVisibile
        {
            get { return isVisibile; }
            set { SetProperty(ref isVisibile, value); }
        }

        Evento _Avviso;
        public Evento Avviso
        {
            get { return _Avviso; }
            set { SetProperty(ref _Avviso, value); }
        }

        Previsione _PrevisioniOggi;
        public Previsione PrevisioniOggi
        {
            get { return _PrevisioniOggi; }
            set { SetProperty(ref _PrevisioniOggi, value); }
        }

        Previsione _PrevisioniDomani;
        public Previsione PrevisioniDomani
        {
            get { return _PrevisioniDomani; }
            set { SetProperty(ref _PrevisioniDomani, value); }
        }

        Previsione _PrevisioniCinque;
        public Previsione PrevisioniCinque
        {
            get { return _PrevisioniCinque; }
            set { SetProperty(ref _PrevisioniCinque, value); }
        }
        /// <summary>
        /// Stored in Settings, so the setter raises the change itself instead of using SetProperty.
        /// </summary>
        public double FontSize
        {
            get
            {

                return Impostazioni.FontSize;
            }

            set
            {
                Impostazioni.FontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        /// <summary>
        /// Assigned only in the constructor; the load methods clear and refill it in place, so a
        /// bound list stays attached.
        /// </summary>
        public ObservableCollection<Evento> Avvisi { get; set; }

        public Settings Impostazioni { get; set; }

        /// <summary>
        /// RegioniSelectedIndex points into this list, and the saved Regione is matched back by
        /// exact name.
        /// </summary>
        List<string> regioni = new List<string>() { "Italia","Valle d'Aosta","Piemonte", "Liguria", "Lombardia",
            "Trentino Alto Adige","Veneto","Friuli Venezia Giulia", "Emilia Romagna", "Toscana", "Marche","Umbria",
            "Lazio","Abruzzo","Molise","Campania","Basilicata","Puglia","Calabria","Sicilia","Sardegna" };
        public List<string> Regioni
        {
            get
            {
                return regioni;
            }
        }

        /// <summary>
        /// The index, not the text, is saved as Settings.Intervallo, so reordering would change
        /// what saved values mean.
        /// </summary>
        List<string> intervalli = new List<string>() { "ogni 2 ore", "ogni 4 ore", "ogni 6 ore", "ogni 8 ore", "ogni 10 ore", "Alle 7:00 - 14:00 - 19:00 " };
        public List<string> Intervalli
        {
            get
            {
                return intervalli;
            }
        }
        public ICommand SaveSettingCommand { get; }

        public ICommand ContattaCommand { get; }

        public ICommand ShowAlertCommand { get; }
        public AllertaViewModel() : base()
        {
            Avvisi = new ObservableCollection<Evento>();
            Impostazioni = Settings.Instance;

            // Restores the picker from the saved region name; an unknown or empty name keeps index
            // 0, "Italia".
            for (int i = 0; i < regioni.Count; i++)
            {
                if (regioni[i] == Impostazioni.Regione)
                {
                    regioniSelectedIndex = i;
                }
            }
            intervalliSelectedIndex = Impostazioni.Intervallo;
            ContattaCommand = new Command(()=>Contatta());
            // The parameter is unboxed to bool, so the binding must pass true to enable or false
            // to disable.
            SaveSettingCommand = new Command((object parameter) => SaveSetting((bool)parameter));
            Title = "Allerta Meteo";
            // Created up front because LoadAvvisi writes into their DescrizioneHTML without null
            // checks.
            PrevisioniOggi = new Previsione();
            PrevisioniDomani = new Previsione();
            PrevisioniCinque = new Previsione();
            ShowAlertCommand = new Command((object parameter) =>Speech(parameter));
        }

        /// <summary>
        /// Reads the given HTML aloud when text-to-speech is enabled; null or empty input, or input
        /// that converts to empty text, is ignored.
        /// </summary>
        public void Speech(object parameter)
        {
            if (!Settings.Instance.AbilitaTextToSpeech)
            {
                return;
            }
            if (parameter==null)
            {
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(parameter.ToString()))
                {
                    return;
                }
                string payload = HtmlToText.ConvertHtml(parameter.ToString());
                if (string.IsNullOrEmpty(payload))
                {
                    return;
                }
                // Windows line breaks from the converter are flattened to spaces before speaking.
                string text = payload.Replace("\r\n"," ");
                // The toast appears only when nothing is being read; Speak is called either way.
                if (!DependencyService.Get<ITextToSpeech>().IsSpeaking())
                {
                    DependencyService.Get<IToast>().SendToast("Lettura avviata");
                }
                DependencyService.Get<ITextToSpeech>().Speak(text);
                    
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                {
                    Title = "Ops Allerta Meteo",
                    Message = "Errore nel Text To Speech",
                    MessageError = $"{ex.Message + ex.StackTrace}",
                    Cancel = "OK"
                }, "errore");
            }

        }
        public void Contatta()
        {
            MailManager.SendMail();
        }
        /// <summary>
        /// true enables notifications and false disables them; both paths copy the picker choices
        /// into Settings.
        /// </summary>
        public void SaveSetting(bool IsSave)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (IsSave)
                {
                    // An empty and a malformed address give the same message, and both stop before
                    // anything is saved.
                    if (string.IsNullOrEmpty(Impostazioni.Email))
                    {
                        IsBusy = false;
                        MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                        {
                            Title = "Allerta Meteo",
                            Message = $"Inserisci una mail valida per attivare le notifiche.",
                            Cancel = "OK"
                        }, "message");
                        return;
                    }

                    RegexUtilities util = new RegexUtilities();
                    if (!util.IsValidEmail(Impostazioni.Email))
                    {
                        IsBusy = false;
                        MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                        {
                            Title = "Allerta Meteo",
                            Message = $"Inserisci una mail valida per attivare le notifiche.",
                            Cancel = "OK"
                        }, "message");
                        return;
                    }


                    // Picker choices are saved only after the e-mail passes.
                    Impostazioni.Intervallo = intervalliSelectedIndex;
                    Impostazioni.Regione = Regioni[regioniSelectedIndex];
                    // UpdateData is async void, so the service starts and the success message
                    // appears before the server answers; a POST failure arrives later as a
                    // separate "errore" alert.
                    DataWeb.UpdateData();

                    DependencyService.Get<IServiceTask>().StartService();

                    Impostazioni.AttivaAvvisi = true;

                    MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                    {
                        Title = "Allerta Meteo",
                        Message = $"Notifiche attive.",
                        Cancel = "OK"
                    }, "message");
                }
                else
                {
                    Impostazioni.Intervallo = intervalliSelectedIndex;
                    Impostazioni.Regione = Regioni[regioniSelectedIndex];
                    // Disabling does no e-mail check; an empty address is sent as an empty value.
                    DataWeb.RemoveData();
                    DependencyService.Get<IServiceTask>().StopService();

                    Impostazioni.AttivaAvvisi = false;

                    MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                    {
                        Title = "Allerta Meteo",
                        Message = $"Notifiche disattivate.",
                        Cancel = "OK"
                    }, "message");
                }

            }
            catch (Exception ex)
            {
                MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                {
                    Title = "Ops Allerta Meteo",
                    Message = "Errore in SaveSetting",
                    MessageError = $"{ex.Message + ex.StackTrace}",
                    Cancel = "OK"
                }, "errore");
            }
            finally
            {

                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches the latest warning and three forecasts, caches them in Settings and refreshes
        /// the bound properties.
        /// </summary>
        public async void DownloadAvvisi()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // GetNews returns at most one warning; if its request fails, the catch runs before
                // Clear, so the old list stays shown.
                List<Evento> avvisi = await DataWeb.GetNews();

                Avvisi.Clear();

                // The cache is written even for an empty list, so an empty result also wipes the
                // warnings LoadAvvisi would restore.
                var jsonData = JsonConvert.SerializeObject(avvisi);

                Settings.Instance.AvvisiMeteo = jsonData;

                foreach (var a in avvisi)
                {
                    Avvisi.Add(a);
                }

                if (Avvisi.Count > 0)
                {
                    Avviso = Avvisi[0];
                    // ImageSource is computed from Avviso, so its change is raised by hand.
                    OnPropertyChanged("ImageSource");
                }
                else
                {
                    Avviso = null;
                    OnPropertyChanged("ImageSource");
                }

                // The three pages are fetched one after another; a failed page gives an empty
                // Previsione, whose null HTML is then cached.
                PrevisioniOggi = await DataWeb.Previsioni(TipoPrevisione.Oggi);
                PrevisioniDomani = await DataWeb.Previsioni(TipoPrevisione.Domani);
                PrevisioniCinque = await DataWeb.Previsioni(TipoPrevisione.CinqueGiorni);

                Impostazioni.PrevisioniOggi = PrevisioniOggi.DescrizioneHTML;
                Impostazioni.PrevisioniDomani = PrevisioniDomani.DescrizioneHTML;
                Impostazioni.PrevisioniCinque = PrevisioniCinque.DescrizioneHTML;
                // Local time, formatted with the current culture's month names.
                Impostazioni.UltimoAggiornamento = DateTime.Now.ToString("dd MMMM yyyy HH:mm:ss");
                OnPropertyChanged("UltimoAggiornamento");
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                {
                    Title = "Ops Allerta Meteo",
                    Message = "Errore in DownloadAvvisi",
                    MessageError = $"{ex.Message + ex.StackTrace}",
                    Cancel = "OK"
                }, "errore");
            }

            finally
            {

                // Runs after success or failure, so the empty-state flag always matches whatever
                // Avvisi holds.
                IsBusy = false;
                if (Avvisi.Count > 0)
                {
                    IsVisibile = false;
                }
                else
                {
                    IsVisibile = true;
                }
            }
        }

        /// <summary>
        /// Restores the last download from Settings without any network call.
        /// </summary>
        public void LoadAvvisi()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Avvisi.Clear();

                string data = AllertaMeteo.Helpers.Settings.Instance.AvvisiMeteo;
                if (!string.IsNullOrEmpty(data))
                {
                    // The JSON is the list DownloadAvvisi wrote; a malformed string throws and
                    // goes to the catch.
                    List<Evento> avvisi = JsonConvert.DeserializeObject<List<Evento>>(data);
                    foreach (var a in avvisi)
                    {
                        Avvisi.Add(a);
                    }
                }

                // Unlike DownloadAvvisi, an empty cache leaves the previous Avviso in place.
                if (Avvisi.Count > 0)
                {
                    Avviso = Avvisi[0];
                    OnPropertyChanged("Avviso");
                    OnPropertyChanged("ImageSource");
                }

                // Only the HTML is restored, into the existing objects, so their changes are
                // raised by hand.
                PrevisioniOggi.DescrizioneHTML = Impostazioni.PrevisioniOggi;
                PrevisioniDomani.DescrizioneHTML = Impostazioni.PrevisioniDomani;
                PrevisioniCinque.DescrizioneHTML = Impostazioni.PrevisioniCinque;

                OnPropertyChanged("PrevisioniOggi");
                OnPropertyChanged("PrevisioniDomani");
                OnPropertyChanged("PrevisioniCinque");
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                {
                    Title = "Ops Allerta Meteo",
                    Message = "Errore in LoadAvvisi",
                    MessageError = $"{ex.Message + ex.StackTrace}",
                    Cancel = "OK"
                }, "errore");

            }

            finally
            {

            
                IsBusy = false;
                if (Avvisi.Count > 0)
                {
                    IsVisibile = false;
                }
                else
                {
                    IsVisibile = true;
                }
            }
        }

        /// <summary>
        /// Index into regioni; copied to Settings only when SaveSetting runs.
        /// </summary>
        int regioniSelectedIndex = 0;

        public int RegioniSelectedIndex
        {
            get
            {
                return regioniSelectedIndex;
            }
            set
            {
                if (regioniSelectedIndex != value)
                {
                    regioniSelectedIndex = value;
                    OnPropertyChanged("RegioniSelectedIndex");
                }
            }
        }

        /// <summary>
        /// Index into intervalli, saved to Settings as an integer.
        /// </summary>
        int intervalliSelectedIndex = 0;

        public int IntervalliSelectedIndex
        {
            get
            {
                return intervalliSelectedIndex;
            }
            set
            {
                if (intervalliSelectedIndex != value)
                {
                    intervalliSelectedIndex = value;
                    OnPropertyChanged("IntervalliSelectedIndex");
                }
            }
        }

        /// <summary>
        /// Downloads one warning by its relative id and opens it in a modal Dettaglio page marked
        /// busy until the push completes. GetAvviso doesn't throw on a failed download, so an empty
        /// or partly filled warning is shown.
        /// </summary>
        public async void LoadDettail(string idEvento)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            Dettaglio modalPage = null;
            try
            {
                Evento avviso = await DataWeb.GetAvviso(idEvento);
                modalPage = new Dettaglio(avviso);
                modalPage.IsBusy = true;
                await Application.Current.MainPage.Navigation.PushModalAsync(modalPage);
            }
            catch (Exception ex)
            {
                MessagingCenter.Send<MessagingCenterAlert>(new MessagingCenterAlert
                {
                    Title = "Ops Allerta Meteo",
                    Message = "Errore in LoadDettail",
                    MessageError = $"{ex.Message + ex.StackTrace}",
                    Cancel = "OK"
                }, "errore");
            }

            finally
            {
                IsBusy = false;
                if (modalPage != null)
                    modalPage.IsBusy = false;
            }
        }
        /// <summary>
        /// Any failure reading the app version gives an empty string.
        /// </summary>
        public string GetVersion
        {
            get
            {
                try
                {
                    return "Versione " + CrossDeviceInfo.Current.AppVersion;
                }
                catch (Exception)
                {

                }

                return "";
            }
        }
    }

}
