/*
 * Code-behind for the disclaimer page, which keeps the scroll position of its text across
 * navigation. Leaving the page stores the vertical offset in the page State dictionary. A later
 * size change of the ScrollViewer reads the offset back and scrolls to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using TopApps.Resources;


namespace TopApps.UI
{
    public partial class DisclaimerPage : PhoneApplicationPage
    {
        public DisclaimerPage()
        {
            InitializeComponent();
            this.gridDataLayer.Background = App.GetBackgroundBrush( this.Orientation );
        }

		// occurs with device rotation: portrait, landscape left and right
		private void PhoneApplicationPage_OrientationChanged( object sender, OrientationChangedEventArgs e )
		{
			this.gridDataLayer.Background = App.GetBackgroundBrush( this.Orientation );
		}

        protected override void OnNavigatedFrom( NavigationEventArgs e )
        {
            // The offset is saved under the same key that the SizeChanged handler reads, so the
            // two strings must match.
            State[ "ScrollOffsetKey" ] = disclaimerScrollViewer.VerticalOffset;
        }

        private void disclaimerScrollViewer_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            if ( State.ContainsKey( "ScrollOffsetKey" ) )
            {
                // The restore waits for SizeChanged, after layout has sized the ScrollViewer. The
                // cast to double matches the type of VerticalOffset saved above.
                disclaimerScrollViewer.ScrollToVerticalOffset( ( double )State[ "ScrollOffsetKey" ] );
            }
        }
    }
}
