/*
 * A busy overlay whose Text is copied straight into its text block whenever it changes. Its
 * spinner storyboard runs only while the control is Visible: each layout pass compares the current
 * Visibility with the last value seen and starts or stops the animation only when they differ.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Microsoft.Phone.Shell;

namespace TopApps.Controls
{
    public partial class AppBusyPanel : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AppBusyPanel),
            new PropertyMetadata(TextPropertyChanged));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// Copies the new value into the text block directly instead of using a binding.
        /// </summary>
        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as AppBusyPanel).textBlockContent.Text = (string)e.NewValue;
        }

        // 构造函数
        public AppBusyPanel()
        {
            InitializeComponent();
        }

        #region Layout Rendering

        /// <summary>
        /// Starts as Collapsed, so a control that is Visible at its first layout starts the spinner
        /// once; repeated layouts at the same visibility do nothing.
        /// </summary>
        private Visibility previousVisibility = Visibility.Collapsed;
        private void UserControl_LayoutUpdated(object sender, System.EventArgs e)
        {
            if (previousVisibility != Visibility)
            {
                previousVisibility = Visibility;
                switch (Visibility)
                {
                    case Visibility.Visible:
                        storyboardSpinnerAnimation.Begin();
                        break;
                    default:
                        storyboardSpinnerAnimation.Stop();
                        break;
                }
            }
        }
        #endregion Layout Rendering
    }
}
