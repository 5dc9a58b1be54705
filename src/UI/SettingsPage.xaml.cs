/*
 * Code-behind for the settings page. It binds gridData to App.Settings, restores defaults, and
 * clears the saved state and the image cache. It also adds placeholder entries to, or removes the
 * last entry from, the popular and recommended lists of App.ViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using TopApps.Data;

namespace TopApps.UI
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        public SettingsPage()
        {
            InitializeComponent();

            // Only gridData is bound to the settings object, so other parts of the page keep their
            // own DataContext.
            this.gridData.DataContext = App.Settings;
            this.gridDataLayer.Background = App.GetBackgroundBrush( this.Orientation );
        }

		// occurs with device rotation: portrait, landscape left and right
		private void PhoneApplicationPage_OrientationChanged( object sender, OrientationChangedEventArgs e )
		{
			this.gridDataLayer.Background = App.GetBackgroundBrush( this.Orientation );
		}

        private void buttonRestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            App.Settings.RestoreDefaults();
        }

        private void buttonClearCache_Click( object sender, RoutedEventArgs e )
        {
            // Clearing runs in two steps: App state first, then the cached images held by
            // ImageLoader.
            App.ClearState();
            
            ImageLoader.ClearCache();
        }

        private void buttonAddPopularApp_Click(object sender, RoutedEventArgs e)
        {
            // Appends a placeholder entry with fixed text, empty URLs and cost, and a null Icon.
            App.ViewModel.PopularApps.Add( new TopApplication() { AppName = "popular app", ShortDescription = "Maecenas praesent accumsan bibendum", LongDescription = "Facilisi faucibus habitant inceptos interdum lobortis nascetur pharetra placerat pulvinar sagittis senectus sociosqu", IconLocalUrl = "", IconPublicUrl = "", Icon = null, Cost="" } );
        }

        private void buttonDeletePopularApp_Click(object sender, RoutedEventArgs e)
        {
            // Removes the last entry, for example index 2 when there are 3 apps. The removal runs
            // only while HasPopularApps is true.
            if ( App.ViewModel.HasPopularApps )
                App.ViewModel.PopularApps.RemoveAt( App.ViewModel.PopularApps.Count - 1 );
        }

        private void buttonAddRecommendedApp_Click(object sender, RoutedEventArgs e)
        {
            App.ViewModel.RecommendedApps.Add(new TopApplication() { AppName = "recommended application one", ShortDescription = "Maecenas praesent accumsan bibendum", LongDescription = "Facilisi faucibus habitant inceptos interdum lobortis nascetur pharetra placerat pulvinar sagittis senectus sociosqu", IconLocalUrl = "", IconPublicUrl = "", Icon = null, Cost="" } );
        }

        private void buttonDeleteRecommendedApp_Click(object sender, RoutedEventArgs e)
        {
            // Same removal rule as for popular apps, guarded by HasRecommendedApps.
            if ( App.ViewModel.HasRecommendedApps )
                App.ViewModel.RecommendedApps.RemoveAt( App.ViewModel.RecommendedApps.Count - 1 );
        }
    }
}
