/*
 * Tests App.Settings directly without driving any page: the setters that keep the two welcome
 * options apart, and RestoreDefaults with the change notifications it raises.
 */
using System.Collections.Generic;
using Xunit;

namespace TopApps.Tests
{
    /// <summary>
    /// The settings' own rules: the two welcome options exclude each other, and restoring the
    /// defaults tells every binding.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void WelcomeDisabledAndAlwaysOnExcludeEachOther()
        {
            Device.New();
            var settings = App.Settings;

            settings.WelcomeMessageAlwaysOn = true;
            // Turning Disabled on clears AlwaysOn and turning AlwaysOn on clears Disabled, but
            // turning Disabled off leaves AlwaysOn as it is.
            settings.WelcomeMessageDisabled = true;
            Assert.False(settings.WelcomeMessageAlwaysOn);

            settings.WelcomeMessageAlwaysOn = true;
            Assert.False(settings.WelcomeMessageDisabled);

            settings.WelcomeMessageDisabled = false;
            Assert.True(settings.WelcomeMessageAlwaysOn);
        }

        [Fact]
        public void RestoreDefaultsClearsEverySettingAndNotifiesIt()
        {
            Device.New();
            var settings = App.Settings;
            settings.RefreshDays = 5;
            settings.UserAgentHeader = "other";
            var notified = new List<string>();
            // The handler is subscribed after the edits, so only the notifications raised by
            // RestoreDefaults are recorded.
            settings.PropertyChanged += (sender, e) => notified.Add(e.PropertyName);

            settings.RestoreDefaults();

            Assert.Equal(1, settings.RefreshDays);
            Assert.Equal("TopAppsWP7", settings.UserAgentHeader);
            Assert.Equal("DE", settings.Location);
            Assert.Contains("RefreshDays", notified);
            // MainPageScrollOffset is notified although this test never changed it, so a
            // notification does not depend on a changed value.
            Assert.Contains("MainPageScrollOffset", notified);
        }
    }
}
