/*
 * A user control that shows a welcome panel with an icon, a message and either a Start button or
 * an update offer with Update and Skip buttons. Each public property is a dependency property
 * whose change callback copies the new value onto a named element from the XAML, so setting it in
 * code, in XAML or by binding updates the UI the same way. Showing, hiding and switching between
 * the plain and the update layout are done only through visual states. Every button hides the
 * panel first and then raises its own event, so handlers run after the move to the Collapsed state
 * has begun.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TopApps.Controls
{
    public partial class WelcomeMsg : UserControl
    {
        /// <summary>
        /// Handlers receive the WelcomeMsg as sender and the button's routed click arguments as e.
        /// </summary>
        public delegate void ClickHandler(object sender, EventArgs e);
        
        /// <summary>
        /// No default value is given, so the image element keeps what the XAML gives it until Icon
        /// is first set; after that the callback copies each new value, and null clears the image.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(
                "Icon",
                typeof(ImageSource),
                typeof(WelcomeMsg),
                new PropertyMetadata(IconPropertyChanged)
            );

        /// <summary>
        /// Text, UpdateText and the three button captions follow one pattern: the callback writes
        /// the new string onto one named element, and a null value clears it.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(WelcomeMsg),
                new PropertyMetadata(TextPropertyChanged)
            );

        public static readonly DependencyProperty UpdateTextProperty =
            DependencyProperty.Register(
                "UpdateText",
                typeof(string),
                typeof(WelcomeMsg),
                new PropertyMetadata(UpdateTextPropertyChanged)
            );

        public static readonly DependencyProperty ButtonUpdateContentProperty =
            DependencyProperty.Register(
                "ButtonUpdateContent",
                typeof(string),
                typeof(WelcomeMsg),
                new PropertyMetadata(ButtonUpdateContentPropertyChanged)
            );

        public static readonly DependencyProperty ButtonSkipContentProperty =
            DependencyProperty.Register(
                "ButtonSkipContent",
                typeof(string),
                typeof(WelcomeMsg),
                new PropertyMetadata(ButtonSkipContentPropertyChanged)
            );

        public static readonly DependencyProperty ButtonStartContentProperty =
            DependencyProperty.Register(
                "ButtonStartContent",
                typeof(string),
                typeof(WelcomeMsg),
                new PropertyMetadata(ButtonStartContentPropertyChanged)
            );

        /// <summary>
        /// The default is false, the same as the cached field below, so the update layout is
        /// switched in only when OfferUpdate is first set to true.
        /// </summary>
        public static readonly DependencyProperty OfferUpdateProperty =
            DependencyProperty.Register(
                "OfferUpdate",
                typeof(bool),
                typeof(WelcomeMsg),
                new PropertyMetadata(OfferUpdatePropertyChanged)
            );
        /// <summary>
        /// Starts false to match the XAML, where the update text and buttons are collapsed and the
        /// Start button is shown, so an initial false needs no state change. Each control keeps its own.
        /// </summary>
        private bool _offerUpdate = false;

        public WelcomeMsg()
        {
            InitializeComponent();
        }

        public event ClickHandler ButtonStartClick;

        public event ClickHandler ButtonUpdateClick;

        public event ClickHandler ButtonSkipClick;

        /// <summary>
        /// Moves the control into the Visible visual state, using transitions.
        /// </summary>
        public void Show()
        {
            VisualStateManager.GoToState(this, "Visible", true);
        }

        public void Hide()
        {
            VisualStateManager.GoToState(this, "Collapsed", true);
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        private static void IconPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WelcomeMsg).imageIcon.Source = (ImageSource)e.NewValue;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WelcomeMsg).textBlockText.Text = (string)e.NewValue;
        }

        public string UpdateText
        {
            get { return (string)GetValue(UpdateTextProperty); }
            set { SetValue(UpdateTextProperty, value); }
        }

        private static void UpdateTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WelcomeMsg).textBlockUpdateText.Text = (string)e.NewValue;
        }

        public string ButtonUpdateContent
        {
            get { return (string)GetValue(ButtonUpdateContentProperty); }
            set { SetValue(ButtonUpdateContentProperty, value); }
        }

        private static void ButtonUpdateContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WelcomeMsg).buttonUpdate.Content = (string)e.NewValue;
        }

        public string ButtonSkipContent
        {
            get { return (string)GetValue(ButtonSkipContentProperty); }
            set { SetValue(ButtonSkipContentProperty, value); }
        }

        private static void ButtonSkipContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WelcomeMsg).buttonSkip.Content = (string)e.NewValue;
        }

        public string ButtonStartContent
        {
            get { return (string)GetValue(ButtonStartContentProperty); }
            set { SetValue(ButtonStartContentProperty, value); }
        }

        private static void ButtonStartContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WelcomeMsg).buttonStart.Content = (string)e.NewValue;
        }

        public bool OfferUpdate
        {
            get { return (bool)GetValue(OfferUpdateProperty); }
            set { SetValue(OfferUpdateProperty, value); }
        }

        /// <summary>
        /// Compares against the cached _offerUpdate rather than e.OldValue, then picks the
        /// UpdateVisible or UpdateCollapsed state. For example, setting true while the field is
        /// false stores true and calls ShowUpdate, and setting true again returns early without
        /// touching the visual state.
        /// </summary>
        private static void OfferUpdatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as WelcomeMsg)._offerUpdate == (bool)e.NewValue)
            {
                return;
            }

            (d as WelcomeMsg)._offerUpdate = (bool)e.NewValue;

            if ((d as WelcomeMsg)._offerUpdate)
            {
                (d as WelcomeMsg).ShowUpdate();
            }
            else
            {
                (d as WelcomeMsg).HideUpdate();
            }
        }

        /// <summary>
        /// Reads LayoutRoot's Visibility, not the control's own, so it reports true only while that
        /// inner element is Visible.
        /// </summary>
        public bool IsVisible
        {
            get { return LayoutRoot.Visibility == System.Windows.Visibility.Visible; }
        }

        /// <summary>
        /// Hide runs before the event, so the panel starts collapsing even when no handler is
        /// attached. A handler that calls Show puts the panel back, because its state change comes
        /// last.
        /// </summary>
        private void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            if (ButtonStartClick != null)
            {
                ButtonStartClick(this, e);
            }
        }

        /// <summary>
        /// Same order as the Start button: hide, then raise ButtonUpdateClick if any handler is
        /// attached.
        /// </summary>
        private void buttonUpdate_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            if (ButtonUpdateClick != null)
            {
                ButtonUpdateClick(this, e);
            }
        }

        /// <summary>
        /// Same order again: hide, then raise ButtonSkipClick if any handler is attached.
        /// </summary>
        private void buttonSkip_Click(object sender, RoutedEventArgs e)
        {
            Hide();

            if (ButtonSkipClick != null)
            {
                ButtonSkipClick(this, e);
            }
        }

        /// <summary>
        /// Called only from the OfferUpdate callback, which keeps _offerUpdate in step with the
        /// state chosen here.
        /// </summary>
        private void ShowUpdate()
        {
            VisualStateManager.GoToState(this, "UpdateVisible", true);
        }

        private void HideUpdate()
        {
            VisualStateManager.GoToState(this, "UpdateCollapsed", true);
        }
    }
}
