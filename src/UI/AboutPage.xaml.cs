/*
 * Code-behind for the About page, which binds to the shared App.ViewModel and paints its
 * background to match the device orientation. Its buttons either call App.Refresh or navigate to
 * the localization settings, settings or disclaimer pages by relative URI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

using TopApps.Resources;
using TopApps.Data;

namespace TopApps.UI
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();
            // The brush is set here as well as on rotation, because OrientationChanged fires only
            // when the orientation changes, not for the starting one.
            this.gridDataLayer.Background = App.GetBackgroundBrush( this.Orientation );
        }

		// occurs with device rotation: portrait, landscape left and right
		private void PhoneApplicationPage_OrientationChanged( object sender, OrientationChangedEventArgs e )
		{
			this.gridDataLayer.Background = App.GetBackgroundBrush( this.Orientation );
		}

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The view model is assigned only while DataContext is null, so a DataContext that is
            // already set stays in place when the page is navigated to again.
            if (this.DataContext == null)
                this.DataContext = App.ViewModel;
        }

        private void buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Refreshing is left to App; the page itself stores no data.
            App.Refresh();
        }

        private void buttonLocalizationSettings_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate( new Uri( "/UI/LocalizationSettingsPage.xaml", UriKind.Relative ) );
        }

        private void buttonSettings_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/UI/SettingsPage.xaml", UriKind.Relative));
        }

        private void buttonDisclaimer_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate( new Uri( "/UI/DisclaimerPage.xaml", UriKind.Relative ) );
        }
    }
}
