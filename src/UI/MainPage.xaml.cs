using System;
using System.Windows;
using Microsoft.Phone.Controls;

// Application-specific components
using TopApps.Data;
using TopApps.Controls;
using MessageBox = TopApps.Controls.MessageBox;

// Phone launchers
using Microsoft.Phone.Tasks;

namespace TopApps.UI
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Conditions handled in programming along with the OnNavigatedTo() event
        // that initializes the instance of this object.
        private enum DataViewState
        {
            /// <summary>
            /// SetDataViewState never produces this value. It only seeds previousState, so the first
            /// call on each page always applies a layout.
            /// </summary>
            Unknown,
            FirstDownload,
            Blank,
            PopularAppsOnly,
            RecommendedAppsOnly,
            AllApps,
            LoadFailure,
            SIMFailure
        }

        // Persistent state of the data view to help smooth out transitions
        // and recognize apps that allow they themselves to reload periodically
        private DataViewState previousState = DataViewState.Unknown;

        // A placeholder for the welcome message for first-time launches
        private WelcomeMsg welcomeMsg;

        // A placeholder for the popup message to offer an update
        private MessageBox updateMsg;

        // Convenience value for general understanding of what is
        // (and should be) visible)
        private bool spinnerEnabled = false;

        // Represents the data fields pulled in from XML and what happens
        // when the page gets navigated to generally

        public MainPage()
        {
            InitializeComponent();

            // Attach to newDataReceived events -- dropping the
            // delegate didn't work for reasons unknown.

            App.DataChanged += new EventHandler(App_DataChanged);

            // Attach to settings-changed events to know when
            // to display a notification about first-time
            // startup
            App.Settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Settings_PropertyChanged);

            // The background is set here for the starting orientation, and OrientationChanged
            // reapplies it after each turn.
            gridDataLayer.Background = App.GetBackgroundBrush(this.Orientation);
        }

        /// <summary>
        /// The offset saved here is applied once by scrollViewerData_SizeChanged and then cleared.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Store the vertical offset for later use whch should normally
            // only be reset between runs of the Marketplace page (the last
            // MainPage-related events in an artificial app Tombstone lifetime).

            App.Settings.MainPageScrollOffset = scrollViewerData.VerticalOffset;

            // This is a surface hit area issue since the phone's dimensions
            // and likely position of the finger on the surface will cause
            // this button to go down
            listBoxButtonPortal.Reset();
            listBoxButtonAbout.Reset();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Late-bind the data context to the view; this doesn't work on
            // Settings Changed.
            if (this.DataContext == null)
            {
                // The DataContext is assigned only on the first navigation; later visits keep the
                // one already set.
                this.DataContext = App.ViewModel;
            }

            // This runs on every arrival so the layout reflects data that changed while the page
            // was away. It still does nothing when the computed state matches previousState.
            SetDataViewState();
        }

        // Event handler for when the application signals that its new data
        // is ready; it observes which fields are populated as a way to
        // determine which UI elements are visible
        void App_DataChanged(object sender, EventArgs e)
        {
            // Execute UI changes on the UI thread
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Make changes to the UI
                SetDataViewState();
            });
        }

        // Change visibility of given UI elements based on an examination of
        // content
        private void SetDataViewState()
        {
            // Determine if popular applications are available to show
            bool arePopularApps = App.ViewModel.HasPopularApps;


            // Determine if recommended applications are ready for lave
            // viewing
            bool areRecommendedApps = App.ViewModel.HasRecommendedApps;

            // Detect app-specific failure to load
            bool loadFailed = App.LoadFailed;

            // Detect app-specific load in progress
            bool loadInProgress = App.ViewModel.IndeterminateLoadInProgress;

            // Detect failure to sense SIM
            bool SIMFailed = App.SIMFailed;

            // Simplify component logic by setting the view state flag
            DataViewState viewState;
            // The order sets precedence. A SIM failure overrides everything, any loaded list beats
            // a load failure, and the busy spinner appears only after spinnerEnabled is set, which
            // happens once the welcome message is dismissed or not needed. Until then an
            // in-progress load falls through to Blank.
            if (SIMFailed)
            {
                viewState = DataViewState.SIMFailure;
            }
            else if (arePopularApps && areRecommendedApps)
            {
                viewState = DataViewState.AllApps;
            }
            else if (arePopularApps)
            {
                viewState = DataViewState.PopularAppsOnly;
            }
            else if (areRecommendedApps)
            {
                viewState = DataViewState.RecommendedAppsOnly;
            }
            else if (loadFailed)
            {
                viewState = DataViewState.LoadFailure;
            }
            else if (loadInProgress && spinnerEnabled)
            {
                // In-progress operation and ready to display busy signal
                viewState = DataViewState.FirstDownload;
            }
            else
            {
                viewState = DataViewState.Blank;
            }

            // This process has been micro-managed and it got clunky, so
            // now it's a state checker; We disable a state change event for
            // LoadInProgress because a failure response is immediate (the outcome
            // is almost certain) and the screen will jump to the failue log.
            if (previousState == viewState)
            {
                // Whole states are compared, not single flags, so repeated DataChanged events with
                // the same outcome change nothing.
                return;
            }

            // Store the new state so it can be checked against when needed next time
            previousState = viewState;

            // Each case sets every element it depends on, because it can follow any other state.
            // The Blank and failure cases leave the two list panels as they were, which has no
            // visible effect while gridData is collapsed.
            switch (viewState)
            {
                case DataViewState.Blank:
                    gridData.Visibility = Visibility.Collapsed;
                    pageBusyPanel.Visibility = Visibility.Collapsed;
                    gridNoData.Visibility = Visibility.Collapsed;
                    break;

                case DataViewState.FirstDownload:
                    gridData.Visibility = Visibility.Collapsed;
                    pageBusyPanel.Visibility = Visibility.Visible;
                    gridNoData.Visibility = Visibility.Collapsed;
                    break;

                case DataViewState.LoadFailure:
                    gridData.Visibility = Visibility.Collapsed;
                    pageBusyPanel.Visibility = Visibility.Collapsed;
                    gridNoData.Visibility = Visibility.Visible;
                    break;

                case DataViewState.SIMFailure:
                    gridData.Visibility = Visibility.Collapsed;
                    pageBusyPanel.Visibility = Visibility.Collapsed;
                    gridNoData.Visibility = Visibility.Collapsed;
                    // Only this case touches gridSIMFailure.
                    gridSIMFailure.Visibility = Visibility.Visible;
                    break;

                case DataViewState.RecommendedAppsOnly:
                    stackPanelPopularApps.Visibility = Visibility.Collapsed;
                    stackPanelRecommendedApps.Visibility = Visibility.Visible;
                    gridData.Visibility = Visibility.Visible;
                    pageBusyPanel.Visibility = Visibility.Collapsed;
                    gridNoData.Visibility = Visibility.Collapsed;
                    break;

                case DataViewState.PopularAppsOnly:
                    stackPanelPopularApps.Visibility = Visibility.Visible;
                    stackPanelRecommendedApps.Visibility = Visibility.Collapsed;
                    gridData.Visibility = Visibility.Visible;
                    pageBusyPanel.Visibility = Visibility.Collapsed;
                    gridNoData.Visibility = Visibility.Collapsed;
                    break;

                case DataViewState.AllApps:
                    stackPanelPopularApps.Visibility = Visibility.Visible;
                    stackPanelRecommendedApps.Visibility = Visibility.Visible;
                    gridData.Visibility = Visibility.Visible;
                    pageBusyPanel.Visibility = Visibility.Collapsed;
                    gridNoData.Visibility = Visibility.Collapsed;
                    break;

                default:
                    break;
            }
        }

        // The first page has finished rendering, so either the loading
        // spinner or a reaction to data received, needs to be shown now
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // See if a first-time welcome message is viable
            ShowWelcomeMessage();

            // See if there is a need to update
            ShowUpdateMessage();
        }

        // Detect events related to the user's own settings
        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The show methods are re-run when these flags change. Both re-check their own guards,
            // so a change that should not open a message is ignored.
            switch (e.PropertyName)
            {
                // Show the first-time message if needed
                case "WelcomeMessageShown":
                    {
                        ShowWelcomeMessage();
                        break;
                    }

                // Show the update-offered message if needed
                case "UpdateOffered":
                    {
                        ShowUpdateMessage();
                        break;
                    }
            }
        }

        // Create a First-time welcome message
        private void ShowWelcomeMessage()
        {
            // Don't show more than one message at a time coming or going
            if (welcomeMsg != null)
            {
                return;
            }

            // No greeting when the SIM failure message is up, because it
            // claims the Lease with Death [sic] button
            if (App.SIMFailed)
            {
                // Returning here leaves spinnerEnabled false on this path, so no spinner is
                // enabled while the SIM failure is up.
                return;
            }

            // Don't show any more messages if the user didn't decide about
            // the other one like the first welcome or possiby an update
            // announcement
            if (welcomeMsg != null && welcomeMsg.IsVisible)
            {
                return;
            }
            // The update offer may already be on screen. In that case the greeting is not opened,
            // so two overlays never stack.
            if (updateMsg != null && updateMsg.IsVisible)
            {
                return;
            }

            // Don't show the message if it is disabled
            if (App.Settings.WelcomeMessageDisabled)
            {
                // Hit the timer directly, not the more mystical LoadInProgress
                // nature of the spinner
                spinnerEnabled = true;

                // spinnerEnabled must be set before this call; otherwise a load already in
                // progress resolves to Blank and the spinner never appears.
                SetDataViewState();

                // Close the method
                return;
            }

            // If the welcome message has been displayed this run, and the user
            // has not opted to always show welcome, dont show it
            if (App.Settings.WelcomeMessageShown == true && App.Settings.WelcomeMessageAlwaysOn == false)
            {
                // Hit the timer directly, not the more mystical "load in progress"
                // event
                spinnerEnabled = true;

                // Otherwise the spinner doesn't wake up.
                SetDataViewState();

                // Close the method
                return;
            }
            
            // Create the welcome message
            welcomeMsg = new WelcomeMsg();

            // Add in some handlers so the user can answer the message
            welcomeMsg.ButtonStartClick += new WelcomeMsg.ClickHandler(welcomeMsg_ButtonStartClick);
            welcomeMsg.ButtonUpdateClick += new WelcomeMsg.ClickHandler(welcomeMsg_ButtonUpdateClick);
            welcomeMsg.ButtonSkipClick += new WelcomeMsg.ClickHandler(welcomeMsg_ButtonSkipClick);

            // Change the title and messages to match localized resources
            welcomeMsg.SetBinding(WelcomeMsg.IconProperty, new System.Windows.Data.Binding("LocalizedResources.AppIcon") { Source = Application.Current.Resources["LocalizedStrings"]
                                , Converter = new ImageConverter() });

            welcomeMsg.SetBinding(WelcomeMsg.TextProperty, new System.Windows.Data.Binding("LocalizedResources.WelcomeMessageText")
                                { Source = Application.Current.Resources["LocalizedStrings"] });

            welcomeMsg.SetBinding(WelcomeMsg.UpdateTextProperty, new System.Windows.Data.Binding("LocalizedResources.UpdateMessageText")
                                { Source = Application.Current.Resources["LocalizedStrings"] });

            welcomeMsg.SetBinding(WelcomeMsg.ButtonStartContentProperty, new System.Windows.Data.Binding("LocalizedResources.StartButton")
                                { Source = Application.Current.Resources["LocalizedStrings"] });

            welcomeMsg.SetBinding(WelcomeMsg.ButtonUpdateContentProperty, new System.Windows.Data.Binding("LocalizedResources.UpdateButton")
                                { Source = Application.Current.Resources["LocalizedStrings"] });

            welcomeMsg.SetBinding(WelcomeMsg.ButtonSkipContentProperty, new System.Windows.Data.Binding("LocalizedResources.SkipButton")
                                { Source = Application.Current.Resources["LocalizedStrings"] });

            // Now add the message as a child and show its message
            LayoutRoot.Children.Add(welcomeMsg);
            // CloseWelcomeMessage removes this instance from LayoutRoot again; a closed instance
            // is never reused.
            welcomeMsg.Show();
        }

        // Close the first-time welcome message
        private void CloseWelcomeMessage()
        {
            // WelcomeMessageShown is set while welcomeMsg is still non-null. If that raises
            // Settings.PropertyChanged, the ShowWelcomeMessage it triggers returns at its first
            // check. With WelcomeMessageAlwaysOn true, clearing welcomeMsg first would let that
            // call build a second greeting.
            App.Settings.WelcomeMessageShown = true;
            LayoutRoot.Children.Remove(welcomeMsg);
            welcomeMsg = null;

            // Closing the greeting is what lets the spinner show for a load that is still running.
            spinnerEnabled = true;
            SetDataViewState();
        }

        // First-time welcome message start button event handler
        private void welcomeMsg_ButtonStartClick(object sender, EventArgs e)
        {
            // The greeting is closed first so ShowUpdateMessage does not hand the offer back to it
            // through OfferUpdate.
            CloseWelcomeMessage();

            // Offer an update in case the user wants to see what's going on first
            ShowUpdateMessage();
        }

        // First-time welcome message update button event handler
        void welcomeMsg_ButtonUpdateClick(object sender, EventArgs e)
        {
            // Closing the greeting first and then marking UpdateOffered means any
            // ShowUpdateMessage reached through Settings_PropertyChanged stops at its
            // UpdateOffered check.
            CloseWelcomeMessage();

            // Mark that we have offered and they consented, which is
            // as clean a state as offering them but somehow they don't
            // do it

            App.Settings.UpdateOffered = true;

            // Direct the user to marketplace thus narrowing down its influence
            LaunchMarketplaceAppDetails(App.ViewModel.AssemblyGuid);
        }

        // First-time welcome message skip button event handler
        void welcomeMsg_ButtonSkipClick(object sender, EventArgs e)
        {
            // Skipping the greeting also counts as declining the update, so ShowUpdateMessage
            // returns early from then on.
            CloseWelcomeMessage();

            // Update offer: Don't offer more than once, at all, until
            // the user does something like tell us to
            App.Settings.UpdateOffered = true;
        }

        // Create an update-offering message a little like the
        // first-launch message
        private void ShowUpdateMessage()
        {
            // Don't show more than one message at a time coming or going
            if (updateMsg != null)
            {
                return;
            }

            // No gossip when the SIM failure message is up, because it
            // claims Lease with Death [sic] button
            if (App.SIMFailed)
            {
                return;
            }

            // Don't offer the update again once it has been offered
            if (App.Settings.UpdateOffered)
            {
                return;
            }

            // Don't show a second window during the first launch and update
            // combination -- and certainly no attempt to restart a window that's
            // already running here; don't forget the minimum styles of play to
            // only one window at a time, please
            if (welcomeMsg != null && welcomeMsg.IsVisible)
            {
                // Set a flag to make the existing welcome message re-display itself
                welcomeMsg.OfferUpdate = true;
                // With the greeting open, the offer is passed to it through OfferUpdate instead of
                // opening a second overlay.
                return;
            }
            if (updateMsg != null && updateMsg.IsVisible)
            {
                return;
            }

            // Create the update message which is just like the welcome message
            // but with less text
            updateMsg = new MessageBox();
            updateMsg.Name = "updateMsg";
            // Add in some handlers so the user can answer the message
            updateMsg.Button1Click += new MessageBox.ClickHandler(updateMsg_Button1Click);
            updateMsg.Button2Click += new MessageBox.ClickHandler(updateMsg_Button2Click);

            // Change the title and messages to match localized resources
            updateMsg.SetBinding(MessageBox.TitleProperty, new System.Windows.Data.Binding("LocalizedResources.UpdateMessageTitle")
                                { Source = Application.Current.Resources["LocalizedStrings"] });

            // The update prompt reuses WelcomeMessageText as its body.
            updateMsg.SetBinding(MessageBox.TextProperty, new System.Windows.Data.Binding("LocalizedResources.WelcomeMessageText")
                                { Source = Application.Current.Resources["LocalizedStrings"] });

            updateMsg.SetBinding(MessageBox.Button1ContentProperty, new System.Windows.Data.Binding("LocalizedResources.UpdateButton")
                                { Source = Application.Current.Resources["LocalizedStrings"] });

            updateMsg.SetBinding(MessageBox.Button2ContentProperty, new System.Windows.Data.Binding("LocalizedResources.SkipButton")
                                { Source = Application.Current.Resources["LocalizedStrings"] });


            // Now add the message as a child and show its message
            LayoutRoot.Children.Add(updateMsg);
            updateMsg.Show();
        }

        // Close the update offering message in one of a variety of
        // scenarios
        private void CloseUpdateMessage()
        {
            // Limit the welcome/update messages to launch # 0, forever.
            App.Settings.UpdateOffered = true;

            // UpdateOffered is set before removal, so a ShowUpdateMessage reached through the
            // settings change stops at its own guards. Once either button is pressed, the offer
            // does not come back.
            LayoutRoot.Children.Remove(updateMsg);
            updateMsg = null;
        }

        // Update message yep button event handler
        private void updateMsg_Button1Click(object sender, EventArgs e)
        {
            CloseUpdateMessage();

            // Direct the user to marketplace thus narrowing down its influence
            LaunchMarketplaceAppDetails(App.ViewModel.AssemblyGuid);
        }


        // Update message nope button event handler
        private void updateMsg_Button2Click(object sender, EventArgs e)
        {
            CloseUpdateMessage();
        }


        // When an item is selected in one of the list boxes you should proceed
        // to do something meaningful
        private void listBoxApps_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Sort out the list box that initiataed this
            System.Windows.Controls.ListBox thisListBox = (System.Windows.Controls.ListBox)sender;

            // If no item is selected because it's just constructed or an empty list,
            // skip this operation
            if (thisListBox.SelectedIndex == -1)
            {
                // Clearing the selection at the end raises SelectionChanged again with index -1,
                // and this return absorbs that second event.
                return;
            }

            // Otherwise, the event has happened, so get the item that was set to
            // "selected" which might mean "deselected" as well.
            //
            // Per error from people who tried out the app quickly at the release's ship date, it 
            // turns out that the list box wasn't getting its objects in the proper order.
            TopApplication thisApp = (TopApplication)thisListBox.SelectedItem;

            // If the listed item is a GUID for a TopApp launch Marketplace over
            // to the right page.  If it's a URL, open the URL.
            switch (thisApp.IDType)
            {
                // Items must be TopApplication. An item stays Unknown only if its AppID never
                // changed from the initial empty string, and tapping it opens nothing. Any other
                // ID that is not a URL goes to Marketplace as a GUID.
                case TopApplication.AppIDType.GUID:
                    LaunchMarketplaceAppDetails(thisApp.AppID);
                    break;
                case TopApplication.AppIDType.URL:
                    LaunchWebBrowser(thisApp.AppID);
                    break;

                // Do nothing with this unusual case
                case TopApplication.AppIDType.Unknown:
                default:
                    break;
            }

            // Clear the selected item in case the user wants to select the
            // same link twice.
            thisListBox.SelectedIndex = -1;
        }

        // Open the settings page
        private void buttonSettings_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(
                new Uri("/UI/SettingsPage.xaml", UriKind.Relative));
        }

        // Handle page orientation
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Set the Grid background to a gradient fill that matches the
            // properties of the front cover shell Grid (XAML Grid, that is),
            // and that embeds the correct gradient as described.
            gridDataLayer.Background = App.GetBackgroundBrush(this.Orientation);
        }

        // Load the portal link
        private void listBoxButtonPortal_Click(object sender, EventArgs e)
        {
            // Use the web browser to load the web site
            WebBrowserTask wt = new WebBrowserTask{URL = this.textBlockPortalLink.Text};
            // The target is the text shown in textBlockPortalLink, so changing that text changes
            // the destination.
            wt.Show();
        }

        // Load the About page
        private void listBoxButtonAbout_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(
                new Uri("/UI/AboutPage.xaml", UriKind.Relative));
        }

        // Retry loading the report (which is apparently a real thing if its
        // connection were just a little bit faster).

        private void stackPanelRetry_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            App.Reload();
        }

        // Perform a best-effort attempt to go back to the offset where you left
        // off last time.
        private void scrollViewerData_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Move the ScrollViewer over to the point of interest; it's just
            // one line you would think, except that nothing else is happening
            // yet so you should know better to plan for longer content length
            // being allowed in.

            if (App.Settings.MainPageScrollOffset != null)
            {
                // The offset is restored on the first SizeChanged after returning, once the
                // content has been laid out. It is then cleared, so later resizes such as an
                // orientation change do not jump back.
                scrollViewerData.ScrollToVerticalOffset((double)App.Settings.MainPageScrollOffset);

                // Reset the offset to null so you don't end up getting jerked
                // around for no reason later on
                App.Settings.MainPageScrollOffset = null;
            }
        }

        #region Launcher targets

        // Open Marketplace to the details page of the given app; without an
        // app, or when that fails, open the Marketplace home page instead.
        private void LaunchMarketplaceAppDetails(string contentIdentifier = "")
        {
            // contentIdentifier must not be null, because Length is read before anything else. The
            // default, an empty string, goes straight to the Marketplace hub.
            if (contentIdentifier.Length == 0)
            {
                LaunchMarketplaceHub();
                return;
            }

            // Move over to Marketplace with the right screen
            // loaded to view info about a paricular app
            try
            {
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask
                {
                    ContentIdentifier = contentIdentifier,
                    ContentType = MarketplaceContentType.Applications
                };
                // If Show throws, the catch falls back to the hub, which swallows its own
                // failures, so a failed launch ends with nothing shown.
                marketplaceDetailTask.Show();
            }
            catch (Exception)
            {
                // If this fails, try hitting the home page of the Marketplace
                // instead so at least they can get somewhere.
                LaunchMarketplaceHub();
            }
        }

        // Open the Marketplace home page
        private void LaunchMarketplaceHub()
        {
            try
            {
                MarketplaceHubTask marketplaceHubTask = new MarketplaceHubTask
                {
                    ContentType = MarketplaceContentType.Applications
                };
                marketplaceHubTask.Show();
            }
            catch (Exception)
            {
                // If there are problems with bad connectivity, user administration,
                // or anything else, show nothing.
            }
        }

        // Open the web browser
        private void LaunchWebBrowser(string url)
        {
            try
            {
                WebBrowserTask wt = new WebBrowserTask { URL = url };
                // Any failure to launch is swallowed, and the user sees nothing happen.
                wt.Show();
            }
            catch (Exception)
            {
                // Show no web browsing.  That well is dry.
            }
        }

        #endregion

    }

    // Convert Boolean results to XAML-bound Visibility type
    public class VisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Accepts a bool or a string. Strings go through bool.Parse, which takes "true" or "false"
        /// in any letter case and throws FormatException otherwise. Any other value, null included,
        /// throws NotImplementedException. True maps to Visible, false to Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            bool result;
            if (value is Boolean)
            {
                result = (bool)value;
            }
            else if (value is string)
            {
                result = bool.Parse((string)value);
            }
            else
            {
                throw new NotImplementedException();
            }
            return result ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            // One-way only: a TwoWay binding using this converter throws when it writes back.
            throw new NotImplementedException();
        }
    }

    // Convert boolean results to inverse visibilities
    public class VisibilityInverseConverter : System.Windows.Data.IValueConverter
    {

        /// <summary>
        /// Same input rules as VisibilityConverter with the result flipped: false gives Visible,
        /// true gives Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            bool result;
            if (value is Boolean)
            {
                result = (bool)value;
            }
            else if (value is string)
            {
                result = bool.Parse((string)value);
            }
            else
            {
                throw new NotImplementedException();
            }
            return !result ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
