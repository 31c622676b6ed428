/*
 * Holds one scraped weather warning and one forecast text, each in plain and HTML form; DataIta
 * reformats the stored date string for display.
 */
using System;

namespace AllertaMeteo.Model
{
    public class Evento : IEquatable<Evento>
    {

        public string NomeEvento { get; set; }

        public string Descrizione { get; set; }

        public string Data { get; set; }

        public string DescrizioneHTML { get; set; }

        public string id { get; set; }

        public string DataIta
        {
            get
            {

                try
                {
                    // Parsing and formatting use the current culture, so day and month names
                    // follow the device language.
                    DateTime d = Convert.ToDateTime(Data);
                    // e.g. Giovedì 17 Maggio 2018 23:05
                   return d.ToString("dddd dd MMMM yyyy HH:mm");
                }
                catch (Exception)
                {

                }

                // A null or unparsable date is shown as the raw string.
                return Data;
            }
        }

        public bool Equals(Evento other)
        {
            if (other == null)
                return false;

            // Two warnings are equal on id, date and plain text only; name and HTML are not
            // compared.
            return (this.id == other.id && this.Data == other.Data && this.Descrizione == other.Descrizione);
        }
    }

    public class Previsione
    {
        public string Descrizione { get; set; }

        public string DescrizioneHTML { get; set; }

    }
}
