/*
 * Tests DataManager in two ways. FindApps and UpdateNeeded are called directly on data built in
 * the test. The feed tests boot a fresh phone with Device.New and run it with Device.Loaded until
 * the static load count is back to zero, then read App's static ViewModel and LoadFailed. Those
 * tests hand Web a change that edits a temporary copy of the catalogue data before the server
 * starts, and Web's Dispose stops the server, unplugs the proxy and deletes the copy.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TopApps.Data;
using Xunit;

namespace TopApps.Tests
{
    /// <summary>
    /// The feed rules: which entries become apps, when a feed counts as loaded, the load's
    /// arguments and the version comparison of the update offer.
    /// </summary>
    public class DataManagerTests
    {
        /// <summary>
        /// Each extension is given as "name=value" and split at '=', so a value must not contain
        /// '=' itself: only its text up to the next '=' would be kept.
        /// </summary>
        private static XElement Widget(string title, params string[] extensions)
        {
            return new XElement("widget-definition", new XElement("title", title),
                new XElement("static-extensions", extensions.Select(e => new XElement("static-extension",
                    new XElement("name", e.Split('=')[0]), new XElement("value", e.Split('=')[1])))));
        }

        [Fact]
        public void FindAppsTakesCompleteEntriesOfTheCategoryButTheAppsOwn()
        {
            var doc = new XDocument(new XElement("catalogue-category", new XAttribute("available-widgets", "7"),
                new XElement("category-id", "ROOT"),
                new XElement("catalogue-category", new XElement("category-id", "latest"),
                    Widget("Full", "shortdesc=a", "icon=http://x/full.png", "resource=1", "display.cost=1.99", "longdesc=long"),
                    Widget("WantWantMe", "shortdesc=a", "icon=http://x/own.png", "resource=2"),
                    Widget("NoShort", "icon=http://x/a.png", "resource=3"),
                    Widget("NoIcon", "shortdesc=a", "resource=4"),
                    Widget("NoResource", "shortdesc=a", "icon=http://x/b.png"),
                    Widget("Plain", "shortdesc=b", "icon=http://x/plain.png", "resource=http://x/")),
                new XElement("catalogue-category", new XElement("category-id", "RECOMMENDED"),
                    Widget("Other", "shortdesc=a", "icon=http://x/o.png", "resource=5"))));

            // The category is asked for as LATEST while its id is latest, so the match is expected
            // to ignore case, and the RECOMMENDED entry must stay out.
            var apps = DataManager.FindApps(doc, "LATEST").ToList();

            // NoShort, NoIcon and NoResource each lack one of shortdesc, icon and resource, and
            // WantWantMe is complete yet still expected to be left out.
            Assert.Equal(new[] { "Full", "Plain" }, Device.Names(apps));
            Assert.Equal("1.99", apps[0].Cost);
            Assert.Equal("long", apps[0].LongDescription);
            // A missing display.cost or longdesc is expected as an empty string, not null.
            Assert.Equal("", apps[1].Cost);
            Assert.Equal("", apps[1].LongDescription);
            Assert.Equal(TopApplication.AppIDType.URL, apps[1].IDType);
        }

        [Fact]
        public void FeedWithoutAvailableWidgetsFailsTheLoad()
        {
            using (var web = new Web(data =>
            {
                string feed = Path.Combine(data, "feeds", "de.xml");
                // Replace changes nothing if the text is absent, so this relies on the served
                // de.xml carrying exactly available-widgets="7".
                File.WriteAllText(feed, File.ReadAllText(feed).Replace("available-widgets=\"7\"", "available-widgets=\"0\""));
            }))
            {
                var phone = Device.New();
                Device.Loaded(phone);

                Assert.True(App.LoadFailed);
                Assert.Empty(App.ViewModel.PopularApps);
                Assert.Contains("Grid gridNoData", phone.Show());
            }
        }

        [Fact]
        public void EntryWithoutTitleIsLeftOutAndTheLoadEnds()
        {
            using (var web = new Web(data =>
            {
                string feed = Path.Combine(data, "feeds", "de.xml");
                File.WriteAllText(feed, File.ReadAllText(feed).Replace("<title>Rezeptkiste</title>", ""));
            }))
            {
                var phone = Device.New();
                Device.Loaded(phone);

                phone.Run("tap listBoxButtonAbout");
                // Refresh starts a second load, and the two /go/ requests counted below show that
                // the first load ended despite the entry without a title.
                phone.Run("tap buttonRefresh");
                Device.Loaded(phone);

                Assert.Equal(new[] { "Wolkenblick", "Parkplatz Finder" }, Device.Names(App.ViewModel.PopularApps));
                Assert.Equal(2, web.Requests.Count(r => r.Contains("/go/")));
            }
        }

        [Fact]
        public void LoadFromWebChecksItsArgumentsBeforeStarting()
        {
            Device.Loaded(Device.New());
            var manager = new DataManager();
            var source = new Uri("http://www.appguide-de.example/go/topapps_wp7");

            Assert.Throws<ArgumentNullException>(() => manager.LoadFromWeb(null, "agent"));
            Assert.Throws<ArgumentNullException>(() => manager.LoadFromWeb(source, null));
            // An empty agent is out of range rather than null.
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.LoadFromWeb(source, ""));
            Assert.False(manager.IsLoading);
        }

        /// <summary>
        /// Version 1.2 against 1.10 needs an update because 10 is above 2 as a number, though
        /// "1.10" sorts before "1.2" as text; 1.0 against 1.x needs none when a part of latest
        /// isn't a number.
        /// </summary>
        [Theory]
        [InlineData("1.0.0.0", "1.0.0.0", false)]
        [InlineData("1.2", "1.10", true)]
        [InlineData("1.2.1", "1.2", false)]
        [InlineData("1.3", "1.2.9", false)]
        [InlineData("1..5", "1.0.6", true)]
        [InlineData("1.0", "1.x", false)]
        public void UpdateNeededComparesTheVersionPartsOfLatestNumerically(string current, string latest, bool needed)
        {
            Assert.Equal(needed, new DataManager().UpdateNeeded(current, latest));
        }
    }
}
