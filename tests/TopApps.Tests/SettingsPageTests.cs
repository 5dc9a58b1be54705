/*
 * Drives the settings page with tap, type and back, and checks each change twice. App.Settings is
 * updated as soon as a control changes, and the page or the main page shows the change after going
 * back. Location, language and local mode switch the data source and reload the lists; clearing
 * the cache and restoring the defaults also reset what the page shows.
 */
using System;
using System.Linq;
using Xunit;

namespace TopApps.Tests
{
    /// <summary>
    /// The settings page: its controls edit the settings, and local mode, location and language
    /// take effect at once.
    /// </summary>
    public class SettingsPageTests
    {
        [Fact]
        public void LocalModeLoadsTheBundledFeedAndIcons()
        {
            var phone = Device.New();
            Device.Loaded(phone);
            phone.Run("tap buttonStart");
            phone.Run("tap buttonSettings");

            // Local mode replaces the web lists with three bundled apps in each list, all six
            // drawn with 62x62 icons, yet the bundled icons are not written into the store.
            phone.Run("tap checkBoxLocalMode");
            phone.Run("back");

            Assert.True(App.Settings.LocalMode);
            Assert.Equal(new[] { "Pocket Calendar", "Train Ticket Helper", "City Guide" }, Device.Names(App.ViewModel.PopularApps));
            Assert.Equal(new[] { "Word Puzzle", "Weather Watch", "News Reader" }, Device.Names(App.ViewModel.RecommendedApps));
            string shown = phone.Show();
            Assert.Equal(6, shown.Split('\n').Count(l => l.Contains("Image imageIcon image 62x62")));
            Assert.False(Device.Stored("offline_pocketcalendar.png"));
        }

        [Fact]
        public void EditedSettingsReachTheSettings()
        {
            var phone = Device.New();
            phone.Run("tap buttonSettings");

            // Typed text reaches App.Settings at once, before the page is left; RefreshDays takes
            // "3" as the number 3.
            phone.Run("type textBoxRefreshDays 3");
            phone.Run("type textBoxUserAgentHeader TopAppsTest");
            phone.Run("tap checkBoxDebugRefreshButton");

            Assert.Equal(3, App.Settings.RefreshDays);
            Assert.Equal("TopAppsTest", App.Settings.UserAgentHeader);
            Assert.True(App.Settings.DebugRefreshButton);
            // With DebugRefreshButton on, the main page shows the refresh text.
            phone.Run("back");
            Assert.Contains("TextBlock textBlockRefresh \"Aktualisieren\"", phone.Show());
        }

        [Fact]
        public void LocationAndLanguageSwitchTheTextsAndReload()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.Loaded(phone);
                phone.Run("tap buttonSettings");

                // AT and en select the English file for AT, whose data source is the Austrian
                // feed. A new load fetches it, the main page switches to English texts and the
                // popular list switches to the Austrian catalogue.
                phone.Run("type textBoxLocation AT");
                phone.Run("type textBoxLanguage en");
                Device.Loaded(phone);

                Assert.Contains("TextBox textBoxResourceLanguage [English (AT)]", phone.Show());
                Assert.Equal(new Uri("http://www.appguide-at.example/go/topapps_windows"), App.Settings.DataSource);
                Assert.StartsWith("GET http://www.appguide-at.example/go/topapps_windows ", web.Requests.Last(r => r.Contains("/go/")));
                phone.Run("back");
                Assert.Contains("TextBlock \"Popular\"", phone.Show());
                Assert.Equal("Almhuetten Guide", App.ViewModel.PopularApps[0].AppName);
            }
        }

        [Fact]
        public void ClearCacheDropsTheSavedFeedIconsAndCookies()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.IconsStored(phone);
                // Deactivation writes cache.xml, so the clear has something to remove.
                phone.Run("deactivate");
                Assert.True(Device.Stored("cache.xml"));
                phone.Run("tap buttonSettings");

                // Clearing removes the saved feed, the stored icons and the first cookie, and
                // empties the cookie box on the page as well.
                phone.Run("tap buttonClearCache");

                Assert.False(Device.Stored("cache.xml"));
                Assert.False(Device.Stored("de_wolkenblick.png"));
                Assert.Null(App.Settings.WnWCookie1);
                Assert.Contains("TextBox textBoxWnWCookie1 []", phone.Show());
            }
        }

        [Fact]
        public void RestoreDefaultsResetsTheSettingsAndThePage()
        {
            var phone = Device.New();
            phone.Run("tap buttonSettings");
            phone.Run("type textBoxRefreshDays 5");
            phone.Run("tap checkBoxWelcomeMessageAlwaysOn");

            // Restore sets RefreshDays back to 1 and unchecks AlwaysOn, and the controls show the
            // defaults without the page being reopened.
            phone.Run("tap buttonRestoreDefaults");

            Assert.Equal(1, App.Settings.RefreshDays);
            Assert.False(App.Settings.WelcomeMessageAlwaysOn);
            string shown = phone.Show();
            Assert.Contains("TextBox textBoxRefreshDays [1]", shown);
            Assert.Contains("CheckBox checkBoxWelcomeMessageAlwaysOn [ ]", shown);
        }

        [Fact]
        public void AddAndDeleteButtonsChangeBothLists()
        {
            var phone = Device.New();
            phone.Run("tap buttonSettings");

            // Popular gets 2 added and 1 deleted, which leaves the single "popular app";
            // recommended gets one entry.
            phone.Run("tap buttonAddPopularApp");
            phone.Run("tap buttonAddPopularApp");
            phone.Run("tap buttonAddRecommendedApp");
            phone.Run("tap buttonDeletePopularApp");
            Assert.Equal(new[] { "popular app" }, Device.Names(App.ViewModel.PopularApps));
            Assert.Equal(new[] { "recommended application one" }, Device.Names(App.ViewModel.RecommendedApps));

            // The second delete runs on an already empty list and leaves it empty without failing.
            phone.Run("tap buttonDeleteRecommendedApp");
            phone.Run("tap buttonDeleteRecommendedApp");
            Assert.Empty(App.ViewModel.RecommendedApps);
            phone.Run("back");
            Assert.Contains("TextBlock \"popular app\"", phone.Show());
        }
    }
}
