// Stand-in for the Windows Phone 7 runtime (Silverlight): the controls the app's markup uses,
// headless: they hold their values and children and draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), null);

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        internal override void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp == ContentProperty)
                Adopt(this, oldValue, newValue);
            base.OnValueChanged(dp, oldValue, newValue);
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                var child = Content as FrameworkElement;
                if (child != null)
                    yield return child;
            }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement content;

        public UIElement Content
        {
            get { return content; }
            set
            {
                Adopt(this, content, value);
                content = value;
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                var child = content as FrameworkElement;
                if (child != null)
                    yield return child;
            }
        }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            FrameworkElement.Adopt(owner, null, item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            FrameworkElement.Adopt(owner, item, null);
        }

        protected override void SetItem(int index, UIElement item)
        {
            FrameworkElement.Adopt(owner, this[index], item);
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                FrameworkElement.Adopt(owner, item, null);
            base.ClearItems();
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                foreach (var child in Children)
                    if (child is FrameworkElement)
                        yield return (FrameworkElement)child;
            }
        }
    }

    public class Grid : Panel
    {
        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }
    }

    /// <summary>
    /// Holds no Height, unlike Silverlight's RowDefinition. ColumnDefinition below likewise has no
    /// Width.
    /// </summary>
    public class RowDefinition : DependencyObject
    {
    }

    public class ColumnDefinition : DependencyObject
    {
    }

    /// <summary>
    /// Has no Orientation property, unlike Silverlight's StackPanel.
    /// </summary>
    public class StackPanel : Panel
    {
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement child;

        public UIElement Child
        {
            get { return child; }
            set
            {
                Adopt(this, child, value);
                child = value;
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                if (child is FrameworkElement)
                    yield return (FrameworkElement)child;
            }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    /// <summary>
    /// Raises no TextChanged event when Text is set, unlike Silverlight's TextBox.
    /// </summary>
    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }

    public class ProgressBar : Control
    {
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), null);
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ProgressBar), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ProgressBar), null);

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void RaiseClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// Derives from Button in this stub, so any check for Button also matches a CheckBox. In
    /// Silverlight, CheckBox derives from ToggleButton and ButtonBase, not from Button.
    /// </summary>
    public class CheckBox : Button
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CheckBox), new PropertyMetadata(false));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// A tap toggles the box before Click.
        /// </summary>
        internal override void RaiseClick()
        {
            // Toggles only to true or false, with null becoming true, and raises no Checked or
            // Unchecked event. Silverlight raises those events, and with IsThreeState set it also
            // passes through null.
            IsChecked = IsChecked != true;
            base.RaiseClick();
        }
    }

    public class ScrollViewer : ContentControl
    {
        public double VerticalOffset { get; private set; }

        /// <summary>
        /// Stores the offset exactly as given, with no clamping. Silverlight keeps it between 0 and
        /// ScrollableHeight.
        /// </summary>
        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = offset;
        }
    }

    /// <summary>
    /// Carries no AddedItems or RemovedItems, unlike Silverlight's SelectionChangedEventArgs.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// Builds one element from ItemTemplate for each item of ItemsSource, its DataContext the
    /// item, and builds them again when the collection changes.
    /// </summary>
    public class ListBox : Control
    {
        /// <summary>
        /// This ListBox derives from Control, not from Selector and ItemsControl as in Silverlight.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ListBox), null);
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(ListBox), new PropertyMetadata(-1));

        private readonly List<object> items = new List<object>();
        private readonly List<FrameworkElement> containers = new List<FrameworkElement>();

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private DataTemplate itemTemplate;

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                ItemsChanged(this, null);
            }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return SelectedIndex >= 0 && SelectedIndex < items.Count ? items[SelectedIndex] : null; }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal override void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp == ItemsSourceProperty)
            {
                if (oldValue is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)oldValue).CollectionChanged -= ItemsChanged;
                if (newValue is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)newValue).CollectionChanged += ItemsChanged;
                ItemsChanged(this, null);
            }
            else if (dp == SelectedIndexProperty && SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionChangedEventArgs());
            }
            base.OnValueChanged(dp, oldValue, newValue);
        }

        /// <summary>
        /// Added and removed items change only their own elements; anything else builds all again.
        /// </summary>
        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null && e.Action == NotifyCollectionChangedAction.Add)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                    Realize(e.NewStartingIndex + i, e.NewItems[i]);
                return;
            }
            if (e != null && e.Action == NotifyCollectionChangedAction.Remove)
            {
                for (int i = 0; i < e.OldItems.Count; i++)
                {
                    Adopt(this, containers[e.OldStartingIndex], null);
                    containers.RemoveAt(e.OldStartingIndex);
                    items.RemoveAt(e.OldStartingIndex);
                }
                return;
            }
            foreach (var container in containers)
                Adopt(this, container, null);
            containers.Clear();
            items.Clear();
            if (ItemsSource != null)
                foreach (object item in ItemsSource)
                    Realize(items.Count, item);
        }

        private void Realize(int index, object item)
        {
            // The template's root is itself the item's element, with the ListBox as its Parent.
            // Silverlight's ListBox wraps each item in a ListBoxItem instead.
            var container = (FrameworkElement)ItemTemplate.LoadContent();
            items.Insert(index, item);
            containers.Insert(index, container);
            Adopt(this, null, container);
            container.DataContext = item;
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return containers.ToArray(); }
        }
    }
}
