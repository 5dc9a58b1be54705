/*
 * An in-page dialog whose title, text and two button labels are dependency properties, each copied
 * into its child element when it changes. Show and Hide switch between the "Visible" and
 * "Collapsed" visual states with transitions. Either button hides the dialog first and then raises
 * its own event, so a handler may call Show again to reopen it. Inside this namespace the name
 * MessageBox refers to this control, not to the platform's message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TopApps.Controls
{
    public partial class MessageBox : UserControl
    {
        #region Events and Event Handlers

        /// <summary>
        /// Both events pass this control as sender and the button's RoutedEventArgs as args.
        /// </summary>
        public delegate void ClickHandler(object sender, EventArgs e);
        public event ClickHandler Button1Click;
        public event ClickHandler Button2Click;

        /// <summary>
        /// Hide runs before Button1Click, so the handler sees a closed dialog; the same order holds
        /// for the second button.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            if (Button1Click != null) Button1Click(this, e);
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            if (Button2Click != null) Button2Click(this, e);
        }

        #endregion Events and Event Handlers

        #region Properties

        /// <summary>
        /// Each property's change callback writes the new value into its element; the getter
        /// returns the dependency value, not the element's text.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(MessageBox),
            new PropertyMetadata(TitlePropertyChanged));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        private static void TitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MessageBox).textBlockTitle.Text = (string)e.NewValue;
        }


        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(MessageBox), 
            new PropertyMetadata(TextPropertyChanged));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MessageBox).textBlockText.Text = (string)e.NewValue;
        }


        public static readonly DependencyProperty Button1ContentProperty =
            DependencyProperty.Register("Button1Content", typeof(string), typeof(MessageBox), 
            new PropertyMetadata(Button1ContentPropertyChanged));
        public string Button1Content
        {
            get { return (string)GetValue(Button1ContentProperty); }
            set { SetValue(Button1ContentProperty, value); }
        }
        /// <summary>
        /// The label is set as a plain string, so the button shows text only.
        /// </summary>
        private static void Button1ContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MessageBox).button1.Content = (string)e.NewValue;
        }


        public static readonly DependencyProperty Button2ContentProperty =
            DependencyProperty.Register("Button2Content", typeof(string), typeof(MessageBox), 
            new PropertyMetadata(Button2ContentPropertyChanged));
        public string Button2Content
        {
            get { return (string)GetValue(Button2ContentProperty); }
            set { SetValue(Button2ContentProperty, value); }
        }
        private static void Button2ContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MessageBox).button2.Content = (string)e.NewValue;
        }


        /// <summary>
        /// Reads LayoutRoot's visibility, not the control's own, so the result follows whatever the
        /// visual states set on LayoutRoot.
        /// </summary>
        public bool IsVisible
        {
            get { return LayoutRoot.Visibility == Visibility.Visible; }
        }

        #endregion Properties

        #region Constructor

        public MessageBox()
        {
            InitializeComponent();

        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Transitions are enabled, so the switch animates as the control's visual states define.
        /// </summary>
        public void Show()
        {
            VisualStateManager.GoToState(this, "Visible", true);
        }

        public void Hide()
        {
            VisualStateManager.GoToState(this, "Collapsed", true);
        }

        #endregion Methods
    }
}
