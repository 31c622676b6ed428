/*
 * Keeps the app's preferences and cached forecast text in the platform key-value store through
 * Plugin.Settings. Each property reads its value with a fallback default and writes it back with
 * AddOrUpdateValue. The key is spelled the same as the property, and nothing is cached in the
 * object, so every access goes to the store. Callers reach it through the single shared Instance.
 * GetUniqueNotificationId builds on the stored NotificationId to hand out increasing ids.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace AllertaMeteo.Helpers
{
    public class Settings
    {
        
        /// <summary>
        /// One shared object for the whole app; since all state lives in the store, any other
        /// instance would see the same values.
        /// </summary>
        public static Settings Instance { get; } = new Settings();               
        public static object System;

        /// <summary>
        /// Resolved again on every access; gives null where CrossSettings reports the platform as
        /// unsupported.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.IsSupported ? CrossSettings.Current : null;
            }
        }               


        public int Intervallo
        {
            // Returns 6 until a value has been saved under this key.
            get { return AppSettings.GetValueOrDefault("Intervallo", 6); }
            set {AppSettings.AddOrUpdateValue("Intervallo", value);    }
        }

        public string Email
        {
            get { return AppSettings.GetValueOrDefault("Email", string.Empty); }
            set { AppSettings.AddOrUpdateValue("Email", value); }
        }
        public string Regione
        {
            get { return AppSettings.GetValueOrDefault("Regione", "Italia"); }
            set { AppSettings.AddOrUpdateValue("Regione", value); }
        }
      
      
        public double FontSize
        {
            get { return AppSettings.GetValueOrDefault("FontSize", 16.0); }
            set { AppSettings.AddOrUpdateValue("FontSize", value);  }
        }

        public bool AttivaAvvisi
        {
            get { return AppSettings.GetValueOrDefault("AttivaAvvisi", false); }
            set { AppSettings.AddOrUpdateValue("AttivaAvvisi", value); }
        }

        /// <summary>
        ///   Previsioni da monitorare
        /// </summary>
        public string AvvisiMeteo
        {
            // Held as a single string, empty when nothing has been saved yet.
            get { return AppSettings.GetValueOrDefault("AvvisiMeteo", string.Empty); }
            set { AppSettings.AddOrUpdateValue("AvvisiMeteo", value); }
        }

        public bool Suono
        {
            get { return AppSettings.GetValueOrDefault("Suono", false); }
            set { AppSettings.AddOrUpdateValue("Suono", value); }
        }
        public bool AbilitaTextToSpeech
        {
            get { return AppSettings.GetValueOrDefault("AbilitaTextToSpeech", false); }
            set { AppSettings.AddOrUpdateValue("AbilitaTextToSpeech", value); }
        }

        public string PrevisioniOggi
        {
            // Forecast properties hold plain strings, each empty until a forecast has been stored
            // under its key.
            get { return AppSettings.GetValueOrDefault("PrevisioniOggi", string.Empty); }
            set { AppSettings.AddOrUpdateValue("PrevisioniOggi", value); }
        }

        public string PrevisioniDomani
        {
            get { return AppSettings.GetValueOrDefault("PrevisioniDomani", string.Empty); }
            set { AppSettings.AddOrUpdateValue("PrevisioniDomani", value); }
        }

        public string PrevisioniCinque
        {
            get { return AppSettings.GetValueOrDefault("PrevisioniCinque", string.Empty); }
            set { AppSettings.AddOrUpdateValue("PrevisioniCinque", value); }
        }

        public string UltimoAggiornamento
        {
            get { return AppSettings.GetValueOrDefault("UltimoAggiornamento", string.Empty); }
            set { AppSettings.AddOrUpdateValue("UltimoAggiornamento", value); }
        }

        public int NotificationId
        {
            get { return AppSettings.GetValueOrDefault("NotificationId", 0); }
            set { AppSettings.AddOrUpdateValue("NotificationId", value); }
         
        }
        /// <summary>
        /// Post-increment reads the stored id, saves id plus one, and returns the old value. With 0
        /// stored, the first call returns 0 and leaves 1, and the next call returns 1.
        /// </summary>
        public int GetUniqueNotificationId()
        {
           return NotificationId++;
        }
    }
}
