/*
 * Drives the main page through scripted phone commands (tap, select, scroll, rotate, deactivate,
 * back). Results are read from the text of phone.Show() and from Device.Output, where launches of
 * the marketplace and the browser are written as "launch:" lines. Tests that need feed data
 * without a server use LocalMode; the others run inside a Web, and HeldProxy holds requests back
 * so the page can be inspected while a load is still running. State that must survive, such as the
 * welcome flag or the scroll offset, is checked across Device.Restart.
 */
using System;
using PhoneHost;
using Xunit;

namespace TopApps.Tests
{
    /// <summary>
    /// The main page: its data states, the welcome and update messages, the lists' launches, the
    /// portal and about buttons, rotation and scrolling.
    /// </summary>
    public class MainPageTests
    {
        /// <summary>
        /// Builds a phone that shows the bundled lists. The first load runs with no Web, then the
        /// welcome is dismissed, and turning LocalMode on followed by Settle lets the page reload
        /// from the bundled feed.
        /// </summary>
        private static Phone LocalMode()
        {
            var phone = Device.New();
            Device.Loaded(phone);
            phone.Run("tap buttonStart");
            App.Settings.LocalMode = true;
            phone.Settle();
            return phone;
        }

        [Fact]
        public void LoadFailureOffersRetryWhichLoadsAgain()
        {
            var phone = Device.New();
            Device.Loaded(phone);
            // No Web exists yet, so the first load fails and the no-data grid is shown.
            phone.Run("tap buttonStart");
            Assert.Contains("Grid gridNoData", phone.Show());

            using (var web = new Web())
            {
                // Retry runs inside the Web, so the second load succeeds and the data grid
                // replaces the no-data grid.
                phone.Run("tap stackPanelRetry");
                Device.Loaded(phone);

                string shown = phone.Show();
                Assert.DoesNotContain("gridNoData", shown);
                Assert.Contains("Grid gridData", shown);
            }
        }

        [Fact]
        public void SpinnerShowsDuringALoadOnceTheWelcomeIsGone()
        {
            var phone = Device.New();
            // Dismissing the welcome on the first run records it, so the restarted page has no
            // welcome and the busy panel can show.
            phone.Run("tap buttonStart");
            using (var web = new Web())
            using (var held = new HeldProxy())
            {
                // Requests are held, so the page is still loading when inspected; opening the
                // proxy lets the load finish and the panel goes.
                phone = Device.Restart(phone);
                Assert.Contains("AppBusyPanel pageBusyPanel", phone.Show());

                held.Open(web.Server);
                Device.Loaded(phone);
                Assert.DoesNotContain("pageBusyPanel", phone.Show());
            }
        }

        [Fact]
        public void WelcomeShowsOnTheFirstStartOnlyUnlessAlwaysOn()
        {
            var phone = Device.New();
            Assert.Contains("Willkommen bei WantWantMe", phone.Show());

            phone.Run("tap buttonStart");
            Assert.DoesNotContain("WelcomeMsg", phone.Show());
            // Tapping start hides the welcome and sets WelcomeMessageShown, which keeps the
            // welcome away on later starts unless WelcomeMessageAlwaysOn is set.
            Assert.True(App.Settings.WelcomeMessageShown);

            phone = Device.Restart(phone);
            Assert.DoesNotContain("WelcomeMsg", phone.Show());

            App.Settings.WelcomeMessageAlwaysOn = true;
            phone = Device.Restart(phone);
            Assert.Contains("WelcomeMsg", phone.Show());
        }

        [Fact]
        public void WelcomeNeverShowsWhenDisabled()
        {
            var phone = Device.New();
            phone.Run("tap buttonSettings");
            // The welcome is disabled from settings before it is ever dismissed.
            // WelcomeMessageShown therefore stays false, yet the welcome still does not show after
            // a restart.
            phone.Run("tap checkBoxWelcomeMessageDisabled");

            phone = Device.Restart(phone);

            Assert.False(App.Settings.WelcomeMessageShown);
            Assert.DoesNotContain("WelcomeMsg", phone.Show());
        }

        [Fact]
        public void NewerVersionInTheFeedIsOfferedOnceAndUpdateOpensTheMarketplace()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.Loaded(phone);

                // The served feed carries version 1.1.0.0. Update launches the marketplace details
                // for the app id and stores that version in LatestVersion.
                phone.Run("tap buttonUpdate");
                Assert.Contains("launch: marketplace details baa7be6c-d34a-45f0-8b36-906489b0bb1c (Applications)", Device.Output.ToString());
                Assert.Equal("1.1.0.0", App.Settings.LatestVersion);

                // A second load through the About page's refresh finds the same version, and back
                // on the main page no update message reappears, so each version is offered once.
                phone.Run("tap listBoxButtonAbout");
                phone.Run("tap buttonRefresh");
                Device.Loaded(phone);
                phone.Run("back");
                Assert.DoesNotContain("updateMsg", phone.Show());
            }
        }

        [Fact]
        public void SkipDeclinesTheUpdate()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.Loaded(phone);

                // Skip marks the update as offered without launching anything, and the welcome is
                // gone as well.
                phone.Run("tap buttonSkip");

                Assert.True(App.Settings.UpdateOffered);
                Assert.DoesNotContain("launch:", Device.Output.ToString());
                Assert.DoesNotContain("WelcomeMsg", phone.Show());
            }
        }

        [Fact]
        public void UpdateFoundAfterStartShowsTheUpdateMessage()
        {
            using (var web = new Web())
            using (var held = new HeldProxy())
            {
                var phone = Device.New();
                // Start is tapped while requests are held, so the welcome is gone before the feed
                // with the newer version arrives. The update then shows in its own message, whose
                // button1 launches the marketplace and closes the message.
                phone.Run("tap buttonStart");
                held.Open(web.Server);
                Device.Loaded(phone);

                phone.Run("tap button1");

                Assert.Contains("launch: marketplace details baa7be6c", Device.Output.ToString());
                Assert.DoesNotContain("updateMsg", phone.Show());
            }
        }

        [Fact]
        public void MainPageOpenedAgainShowsTheListsAndTheUpdateOffer()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.Loaded(phone);

                ((App)System.Windows.Application.Current).RootFrame.Navigate(new Uri("/UI/MainPage.xaml", UriKind.Relative));
                // A second navigation to the main page must show the lists and the update offer
                // that are already loaded.
                phone.Settle();

                string shown = phone.Show();
                Assert.Contains("TextBlock \"Wolkenblick\"", shown);
                Assert.Contains("Button buttonUpdate", shown);
            }
        }

        [Fact]
        public void SelectingAnAppOpensTheMarketplaceForAGuidAndTheBrowserForAUrl()
        {
            var phone = LocalMode();

            // Item 0 carries a GUID and opens marketplace details, while item 2 carries a URL and
            // opens the browser. Afterwards SelectedIndex is -1, so the list keeps no selection.
            phone.Run("select listBoxPopularApps 0");
            phone.Run("select listBoxPopularApps 2");

            Assert.Equal("launch: marketplace details 837CCD47-05D9-4CD2-9304-1497A18CE5D4 (Applications)\n"
                         + "launch: web browser http://www.appguide-de.example/cityguide/\n", Device.Output.ToString());
            Assert.Equal(-1, phone.Find<System.Windows.Controls.ListBox>("listBoxPopularApps").SelectedIndex);
        }

        [Fact]
        public void PortalAndAboutButtonsWork()
        {
            var phone = LocalMode();

            phone.Run("tap listBoxButtonPortal");
            Assert.Contains("launch: web browser http://www.appguide-de.example/", Device.Output.ToString());

            phone.Run("tap listBoxButtonAbout");
            Assert.StartsWith("page AboutPage", phone.Show());
            phone.Run("tap buttonDisclaimer");
            phone.Run("scroll disclaimerScrollViewer 80");
            // The disclaimer's scroll offset of 80 survives deactivation.
            phone.Run("deactivate");
            Assert.Contains("disclaimerScrollViewer offset 80", phone.Show());

            phone.Run("back");
            phone.Run("tap buttonSettings");
            Assert.StartsWith("page SettingsPage", phone.Show());
        }

        [Fact]
        public void AboutRefreshLoadsAgainWithTheSessionCookies()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.Loaded(phone);

                phone.Run("tap listBoxButtonAbout");
                phone.Run("tap buttonRefresh");
                Device.Loaded(phone);

                // There are two feed loads, the start and the refresh, and the second one sends
                // the cookies set by the first, WNWSESSION and WNWPORTAL=de.
                string[] loads = System.Array.FindAll(web.Requests, r => r.Contains("/go/"));
                Assert.Equal(2, loads.Length);
                Assert.Contains("cookies: WNWSESSION=", loads[1]);
                Assert.Contains("; WNWPORTAL=de ", loads[1]);
            }
        }

        [Fact]
        public void RotationSwapsTheBackgroundAndTheMainPageKeepsItsScrollPositionUntilANewLaunch()
        {
            var phone = LocalMode();
            // The portrait background is 480x800, and rotating swaps it to 800x480.
            Assert.Contains("gridDataLayer background 480x800", phone.Show());

            phone.Run("rotate");
            Assert.Contains("gridDataLayer background 800x480", phone.Show());

            // The offset of 120 is kept when the page is left and returned to. A restart still
            // starts again at 0, even after a new offset of 60 was scrolled.
            phone.Run("scroll scrollViewerData 120");
            phone.Run("tap buttonSettings");
            phone.Run("back");
            Assert.Contains("scrollViewerData offset 120", phone.Show());

            phone.Run("scroll scrollViewerData 60");
            phone.Run("tap buttonSettings");
            phone = Device.Restart(phone);
            Assert.Contains("scrollViewerData offset 0", phone.Show());
        }
    }
}
