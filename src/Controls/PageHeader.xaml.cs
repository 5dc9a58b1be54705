/*
 * A page header whose refresh text is bound to App.Settings and whose two progress bars are bound
 * to App.ViewModel, unless they already have a DataContext after InitializeComponent. Creating a
 * header therefore creates those shared objects if nothing has yet. Tapping the refresh text
 * starts a data load through App.Refresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace TopApps.Controls
{
    public partial class PageHeader : UserControl
    {
        public PageHeader()
        {
            InitializeComponent();
            // The null check keeps any DataContext that is already present after
            // InitializeComponent.
            if (textBlockRefresh.DataContext == null)
            {
                textBlockRefresh.DataContext = App.Settings;
            }
            if (progressBarIndeterminate.DataContext == null)
            {
                progressBarIndeterminate.DataContext = App.ViewModel; 
            }
            if (progressBarDeterminate.DataContext == null)
            {
                progressBarDeterminate.DataContext = App.ViewModel;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Starts a load without clearing cached state, unlike a location or mode change.
        /// </summary>
        private void textBlockRefresh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.Refresh();
        }

        #endregion Event Handlers      
    }
}
