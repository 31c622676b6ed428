/*
 * Builds a read-only page for one Evento, with NomeEvento as the title and bold heading, then
 * DataIta and Descrizione. Descrizione's size is read once from Settings.Instance.FontSize, so an
 * open page keeps its size when the setting changes.
 */
using AllertaMeteo.Helpers;
using AllertaMeteo.Model;
using Xamarin.Forms;

namespace AllertaMeteo.Pages
{
    public class Dettaglio : ContentPage
    {
        public Dettaglio(Evento avviso)
        {
            Title = avviso.NomeEvento;
            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label { Text = avviso.NomeEvento, FontAttributes = FontAttributes.Bold },
                        new Label { Text = avviso.DataIta },
                        new Label { Text = avviso.Descrizione, FontSize = Settings.Instance.FontSize }
                    }
                }
            };
        }
    }
}
