/*
 * Code-behind for the details page of one application, whose bindings resolve against
 * App.ViewModel.SelectedApp. The background brush follows the orientation at construction and on
 * each rotation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace TopApps.UI
{
    public partial class AppDetailsPage : PhoneApplicationPage
    {
        public AppDetailsPage()
        {
            InitializeComponent();
            this.gridDataLayer.Background = App.GetBackgroundBrush( this.Orientation );
        }

        private void PhoneApplicationPage_OrientationChanged( object sender, OrientationChangedEventArgs e )
        {
            this.gridDataLayer.Background = App.GetBackgroundBrush( this.Orientation );
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // SelectedApp is read only when DataContext is still null, so this instance keeps
            // showing the first app it was given if it is navigated to again.
            if (this.DataContext == null)
                this.DataContext = App.ViewModel.SelectedApp;
        }

        private void gridDataLayer_Loaded( object sender, RoutedEventArgs e )
        {
        }
    }
}
