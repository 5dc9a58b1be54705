/*
 * Covers what happens from boot until the lists show. The IMSI passed to Device.New, or an
 * IMSI.txt in the store, decides the location, and the location decides which feed is requested. A
 * saved cache.xml can stand in for the web. Device.Restart and Device.Boot start the app again
 * with the earlier stored files still present. The tests therefore check what closing,
 * deactivation and a failed SIM read leave for the next start.
 */
using System;
using System.Linq;
using Xunit;

namespace TopApps.Tests
{
    /// <summary>
    /// Starting: the SIM picks the location, the catalogue comes from the web or the cache.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void GermanSimLoadsTheWebCatalogueIntoBothLists()
        {
            using (var web = new Web())
            {
                // The default phone lands in DE, so its first request is the German feed, whose
                // three popular and three recommended apps fill the lists.
                var phone = Device.New();
                Device.Loaded(phone);

                Assert.Equal("DE", App.Settings.Location);
                Assert.StartsWith("GET http://www.appguide-de.example/go/topapps_wp7 ", web.Requests[0]);
                Assert.Equal(new[] { "Wolkenblick", "Rezeptkiste", "Parkplatz Finder" }, Device.Names(App.ViewModel.PopularApps));
                Assert.Equal(new[] { "Vokabeltrainer Blau", "Sternkarte Nord", "Rechenmeister" }, Device.Names(App.ViewModel.RecommendedApps));
                Assert.Contains("TextBlock \"Sternkarte Nord\"", phone.Show());
            }
        }

        [Fact]
        public void AustrianSimLoadsTheAustrianCatalogue()
        {
            using (var web = new Web())
            {
                // An IMSI starting with 232 gives location AT and the Austrian feed.
                var phone = Device.New("232011234567890");
                Device.Loaded(phone);

                Assert.Equal("AT", App.Settings.Location);
                Assert.StartsWith("GET http://www.appguide-at.example/go/topapps_windows ", web.Requests[0]);
                Assert.Equal("Almhuetten Guide", App.ViewModel.PopularApps[0].AppName);
            }
        }

        [Fact]
        public void SimOfAnotherCountryShowsTheSimFailureAndLoadsNothing()
        {
            using (var web = new Web())
            {
                // An IMSI starting with 310 matches no location. No request is made at all, and
                // the SIM failure grid shows instead of the welcome.
                var phone = Device.New("310150123456789");

                Assert.True(App.SIMFailed);
                Assert.Empty(web.Requests);
                string shown = phone.Show();
                Assert.Contains("Grid gridSIMFailure", shown);
                Assert.Contains("SIM-Standort", shown);
                Assert.DoesNotContain("WelcomeMsg", shown);
            }
        }

        [Fact]
        public void UnreadableSimWithoutCacheShowsTheSimAccessError()
        {
            // A null IMSI with no saved data leaves no location, so SIMFailed is set and no load
            // completes.
            var phone = Device.New(null);

            Assert.True(App.SIMFailed);
            Assert.False(App.LoadCompleted);
            Assert.Contains("*SIM-Zugriffsfehler*", phone.Show());
        }

        [Fact]
        public void UnreadableSimWithCacheRunsOnTheSavedLocation()
        {
            using (var web = new Web())
            {
                var phone = Device.New("232011234567890");
                Device.Loaded(phone);
                // The restart with a null IMSI falls back to the location saved on the first run,
                // AT, and its catalogue.
                phone = Device.Restart(phone, null);

                Assert.False(App.SIMFailed);
                Assert.Equal("AT", App.Settings.Location);
                Assert.Equal("Almhuetten Guide", App.ViewModel.PopularApps[0].AppName);
            }
        }

        [Fact]
        public void ImsiFileInTheStoreWinsOverTheSim()
        {
            Device.New(null).Quit();
            // IMSI.txt is written between runs; at the next boot, with no readable SIM, it gives
            // location AT.
            Device.Store("IMSI.txt", "232011234567890");
            Device.Boot();

            Assert.Equal("AT", App.Settings.Location);
            Assert.False(App.SIMFailed);
        }

        [Fact]
        public void ClosingSavesTheFeedAndTheNextStartShowsItWithoutALoad()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.IconsStored(phone);
                // No cache.xml exists while the app runs; it appears after the restart, so closing
                // wrote it.
                Assert.False(Device.Stored("cache.xml"));

                phone = Device.Restart(phone);

                Assert.True(Device.Stored("cache.xml"));
                // The 7 requests are 1 feed load plus 6 icon downloads, all from the first run.
                // The restart adds none, and the lists come from the cache.
                Assert.Equal(7, web.Requests.Length);
                Assert.Equal(3, App.ViewModel.RecommendedApps.Count);
                Assert.Contains("TextBlock \"Wolkenblick\"", phone.Show());
            }
        }

        [Fact]
        public void UnreadableCacheGivesWayToAWebLoad()
        {
            Device.New().Quit();
            // A cache that is not a feed is not used; the app requests the feed instead and fills
            // the lists.
            Device.Store("cache.xml", "not a feed");
            using (var web = new Web())
            {
                var phone = Device.Boot();
                Device.Loaded(phone);

                Assert.Equal(3, App.ViewModel.PopularApps.Count);
                Assert.Contains("TextBlock \"Wolkenblick\"", phone.Show());
            }
        }

        [Fact]
        public void DeactivationSavesTheFeed()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.Loaded(phone);

                phone.Run("deactivate");

                Assert.True(Device.Stored("cache.xml"));
            }
        }

        [Fact]
        public void RefreshIsDueAfterRefreshDays()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.Loaded(phone);
                Device.Restart(phone);
                App.Settings.RefreshDays = 2;
                // The feed was saved 1 day ago with RefreshDays at 2, so the boot uses the cache
                // and only the first feed request exists.
                App.Settings.LastSaveDate = DateTime.Now.AddDays(-1);
                App.Settings.Save();

                Device.Boot();
                Assert.Single(web.Requests, r => r.Contains("/go/"));
                Assert.Equal(3, App.ViewModel.PopularApps.Count);

                // At 2 days old the refresh is due, and the boot makes a second feed request.
                App.Settings.LastSaveDate = DateTime.Now.AddDays(-2);
                App.Settings.Save();
                Device.Loaded(Device.Boot());
                Assert.Equal(2, web.Requests.Count(r => r.Contains("/go/")));
            }
        }
    }
}
