/*
 * Checks the icon pipeline from the outside. Each test drives a phone made by Device against a Web
 * whose Requests list records every request, and icon requests are counted by their "/icons/"
 * path. What is drawn is read from the lines of phone.Show(): a downloaded icon appears as a 62x62
 * imageIcon and the default icon as 48x48, so the size in the text tells stored icons from
 * fallbacks.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace TopApps.Tests
{
    /// <summary>
    /// App icons: downloaded once into the store, the default icon when that fails, the free
    /// badge and the progress bar.
    /// </summary>
    public class IconTests
    {
        [Fact]
        public void IconsAreDownloadedOnceStoredAndShownFromTheStoreNextTime()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.IconsStored(phone);
                // Six icon requests, one for each of the three popular and three recommended apps.
                Assert.Equal(6, web.Requests.Count(r => r.Contains("/icons/")));
                phone.Run("tap buttonSkip");

                phone = Device.Restart(phone);

                // After the restart the count is still 6, so every icon now comes from the store
                // and none is fetched again.
                Assert.Equal(6, web.Requests.Count(r => r.Contains("/icons/")));
                Assert.Equal(6, phone.Show().Split('\n').Count(l => l.Contains("Image imageIcon image 62x62")));
            }
        }

        [Fact]
        public void FailedDownloadShowsTheDefaultIcon()
        {
            // The Web callback deletes one icon file from the served data, so exactly that one
            // download fails.
            using (var web = new Web(data => File.Delete(Path.Combine(data, "icons", "de_rezeptkiste.png"))))
            {
                var phone = Device.New();
                phone.Run("tap buttonStart");
                // Wait until all six icon images exist, the default included, before asserting.
                phone.Wait(10, () => phone.Show().Split('\n').Count(l => l.Contains("Image imageIcon image")) == 6);

                Assert.Single(phone.Show().Split('\n'), l => l.Contains("Image imageIcon image 48x48"));
                // The served icon is stored, while the failed download leaves nothing in the store
                // for its app.
                Assert.True(Device.Stored("de_wolkenblick.png"));
                Assert.False(Device.Stored("de_rezeptkiste.png"));
            }
        }

        [Fact]
        public void UnreadableStoredIconIsDownloadedAgain()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.IconsStored(phone);
                phone.Run("tap buttonSkip");
                // Overwrite one stored icon with text, so it cannot be read as an image on the
                // next start.
                Device.Store("de_wolkenblick.png", "not an image");

                phone = Device.Restart(phone);
                phone.Wait(10, () => phone.Show().Split('\n').Count(l => l.Contains("Image imageIcon image")) == 6);

                // The 6 first-run requests plus 1 download of the overwritten icon give 7.
                Assert.Equal(7, web.Requests.Count(r => r.Contains("/icons/")));
                Assert.Equal(6, phone.Show().Split('\n').Count(l => l.Contains("Image imageIcon image 62x62")));
            }
        }

        [Fact]
        public void FreeAppsShowTheFreeBadge()
        {
            using (var web = new Web())
            {
                var phone = Device.New();
                Device.IconsStored(phone);

                // Only the first popular app gets a badge image and the second's is null; across
                // both lists three badges show.
                Assert.NotNull(App.ViewModel.PopularApps[0].FreeIndicationIcon);
                Assert.Null(App.ViewModel.PopularApps[1].FreeIndicationIcon);
                Assert.Equal(3, phone.Show().Split('\n').Count(l => l.Contains("Image imageFree image 62x62")));
            }
        }

        [Fact]
        public void ProgressBarShowsWhileIconsDownload()
        {
            using (var web = new Web())
            using (var held = new HeldProxy())
            {
                var phone = Device.New();
                // Wait until the first request is held, then release it. The catalogue loads while
                // no icon has arrived, as the "0 of 6" progress shows.
                phone.Wait(10, () => held.Held == 1);
                held.Release(web.Server);
                Device.Loaded(phone);

                Assert.Contains("ProgressBar progressBarDeterminate 0 of 6", phone.Show());

                // Opening the proxy lets the icons through; once all are stored,
                // ProgressMaximumValue drops to 0 and the determinate bar is removed.
                held.Open(web.Server);
                Device.IconsStored(phone);
                phone.Wait(10, () => App.ViewModel.ProgressMaximumValue == 0);
                Assert.DoesNotContain("progressBarDeterminate", phone.Show());
            }
        }
    }
}
