/*
 * Builds a two-location table and checks how LocalizationManager picks a ResourceFile from a
 * desired language and location: DE holds a German and an English file, AT holds one file.
 * Choosing a file also puts its resource class into the app's LocalizedStrings resource and its
 * Uri into App.Settings.DataSource. The first test therefore loads a page first, so that resource
 * exists.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using TopApps.Localization;
using TopApps.Resources;
using Xunit;

namespace TopApps.Tests
{
    /// <summary>
    /// Which resource file the localization manager applies, and what it refuses.
    /// </summary>
    public class LocalizationTests
    {
        /// <summary>
        /// The Uri passed last becomes DataSource once the file is chosen; the three distinct hosts
        /// show which file won.
        /// </summary>
        private static readonly ResourceFile germanDE = new ResourceFile("de", "DE", "de-DE", new AppResources(), new Uri("http://de.example/"));
        private static readonly ResourceFile englishDE = new ResourceFile("en", "DE", "de-DE", new AppResources_en_DE(), new Uri("http://en.example/"));
        private static readonly ResourceFile germanAT = new ResourceFile("de", "AT", "de-AT", new AppResources_en_AT(), new Uri("http://at.example/"));

        /// <summary>
        /// A new collection is built on each call, so each manager gets its own list. Order
        /// matters, because the first location and its first file are the fallback.
        /// </summary>
        private static ReadOnlyCollection<Location> Locations()
        {
            return new ReadOnlyCollection<Location>(new[]
            {
                new Location("DE", new Collection<ResourceFile> { germanDE, englishDE }),
                new Location("AT", new Collection<ResourceFile> { germanAT })
            });
        }

        [Fact]
        public void DesiredLocationAndLanguageAreAppliedElseTheFirstOfEach()
        {
            Device.Loaded(Device.New());
            var strings = (LocalizedStrings)Application.Current.Resources["LocalizedStrings"];

            var manager = new LocalizationManager("en", "DE", Locations());
            Assert.Same(englishDE, manager.ResourceFile);
            Assert.Same(englishDE.ResourceClass, strings.LocalizedResources);
            Assert.Equal(new Uri("http://en.example/"), App.Settings.DataSource);

            // AT has only germanAT, so that file is applied even though the desired language stays
            // "en"; the desire is kept, not rewritten.
            manager.DesiredLocation = "AT";
            Assert.Same(germanAT, manager.ResourceFile);
            Assert.Equal("en", manager.DesiredLanguage);

            // Neither NL nor fr exists, so the first location, DE, and its first file, germanDE,
            // are used, and SelectedLocation reports DE.
            manager.DesiredLocation = "NL";
            manager.DesiredLanguage = "fr";
            Assert.Same(germanDE, manager.ResourceFile);
            Assert.Equal("DE", manager.SelectedLocation);
        }

        [Fact]
        public void LanguageAndLocationMustBeTwoLettersInTheirCase()
        {
            // Language must be two lower-case letters and location two upper-case letters. A null
            // location list and a Location with no files are rejected as well.
            Assert.Throws<ArgumentOutOfRangeException>(() => new LocalizationManager("EN", "DE", Locations()));
            Assert.Throws<ArgumentOutOfRangeException>(() => new LocalizationManager("eng", "DE", Locations()));
            Assert.Throws<ArgumentOutOfRangeException>(() => new LocalizationManager("en", "de", Locations()));
            Assert.Throws<ArgumentNullException>(() => new LocalizationManager("en", "DE", null));
            Assert.Throws<ArgumentOutOfRangeException>(() => new Location("DE", new Collection<ResourceFile>()));
        }
    }
}
