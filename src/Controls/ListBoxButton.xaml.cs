/*
 * A tappable list entry that pushes Contents into its text block on every change. The visual state
 * changes only in the mouse-up handler and in Reset, so the Selected look stays after Click
 * returns until the owner calls Reset.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TopApps.Controls
{
    public partial class ListBoxButton : UserControl
    {
        #region Events and Event Handlers

        public delegate void ClickHandler(object sender, EventArgs e);
        /// <summary>
        /// The sender is this control, and the args are the mouse event args from the tap.
        /// </summary>
        public event ClickHandler Click;

        /// <summary>
        /// A tap shows the Selected look and raises Click; Reset returns it to Normal.
        /// </summary>
        private void borderButton_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The state changes before Click is raised, so handlers see the control already
            // Selected.
            System.Windows.VisualStateManager.GoToState(this, "Selected", true);
            if (Click != null) Click(this, e);
        }

        #endregion Events and Event Handlers

        #region Properties

        public static readonly DependencyProperty ContentsProperty =
            DependencyProperty.Register("Contents", typeof(string), typeof(ListBoxButton),
            new PropertyMetadata(ContentsPropertyChanged));
        public string Contents
        {
            get { return (string)GetValue(ContentsProperty); }
            set { SetValue(ContentsProperty, value); }
        }
        private static void ContentsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ListBoxButton).textBlockContent.Text = (string)e.NewValue;
        }

        #endregion Properties

        #region Constructor

        public ListBoxButton()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Must be called by the owner to clear the Selected look; a later tap selects the control
        /// again.
        /// </summary>
        public void Reset()
        {
            System.Windows.VisualStateManager.GoToState(this, "Normal", true);
        }

        #endregion Methods
    }
}
