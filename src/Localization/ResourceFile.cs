/*
 * Describes one localized resource set, its language, location, culture name, resource object and
 * data source, and applies it to the running app. The constructor validates the formats; Apply
 * then switches the thread's UI culture, hands the resource object to the shared LocalizedStrings
 * instance and stores the data source in the app settings.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace TopApps.Localization
{
    public class ResourceFile
    {
        public ResourceFile(
            string language,
            string location,
            string culture,
            object resourceClass,
            Uri dataSource
        )
        {
            // check language format
            if (language.Length != 2 || language != language.ToLower())
            {
                throw new ArgumentOutOfRangeException("language", "Language must be in format xx");
            }

            // check location format
            if (location.Length != 2 || location != location.ToUpper())
            {
                throw new ArgumentOutOfRangeException("location", "Location must be in format XX");
            }

            // check culture format
            if (culture.Length < 5 || culture.Length > 6)
            {
                // Only the length is checked, so any five or six character name such as de-DE
                // passes, whatever its content.
                throw new ArgumentOutOfRangeException("culture", "Culture must be in format xx-XX");
            }

            // check resource class
            if (resourceClass == null)
            {
                throw new ArgumentNullException("resources");
            }

            Language = language;
            Location = location;
            Culture = culture;
            ResourceClass = resourceClass;
            // dataSource is not checked, so a null value is kept and passed on by Apply unchanged.
            DataSource = dataSource;
        }

        public string Language { get; private set; }
        public string Location { get; private set; }
        public string Culture { get; private set; }
        public object ResourceClass { get; private set; }
        public Uri DataSource { get; private set; }

        public bool Apply()
        {
            try
            {
                // The steps run in this order with no rollback: if a later step throws, the UI
                // culture set here stays in place and false is returned.
                CultureInfo culture = new CultureInfo(Culture);
                Thread.CurrentThread.CurrentUICulture = culture;

                LocalizedStrings localizedStrings = (LocalizedStrings)Application.Current.Resources["LocalizedStrings"];

                localizedStrings.LocalizedResources = ResourceClass;

                // Goes through Settings.SetKey, so it marks settings unsaved and raises
                // PropertyChanged but does not save them.
                App.Settings.DataSource = DataSource;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
