// Stand-in for the Windows Phone 7 runtime (Silverlight): the element tree, headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that takes an element's child content in markup.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public Transform RenderTransform { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonUp;

        /// <summary>
        /// The event is raised only on this element, and only when the host calls this method,
        /// unlike Silverlight, where it bubbles up through the parent elements until Handled is
        /// set.
        /// </summary>
        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (MouseLeftButtonUp != null)
                MouseLeftButtonUp(this, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);

        private ResourceDictionary resources;

        /// <summary>
        /// The names of the markup this element was loaded from, when it is the root of one.
        /// </summary>
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }

        /// <summary>
        /// This stub types Parent as FrameworkElement, while Silverlight types it as
        /// DependencyObject.
        /// </summary>
        public FrameworkElement Parent { get; private set; }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
        }

        internal bool HasResources
        {
            get { return resources != null; }
        }

        /// <summary>
        /// Inherited down the tree until an element sets its own.
        /// </summary>
        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public override object GetValue(DependencyProperty dp)
        {
            if (dp == DataContextProperty && !HasLocalValue(dp))
                return Parent == null ? null : Parent.DataContext;
            return base.GetValue(dp);
        }

        /// <summary>
        /// Loaded, SizeChanged and LayoutUpdated fire only through the Raise methods below, which
        /// the host must call, since nothing is laid out here; Silverlight raises them from its own
        /// layout pass.
        /// </summary>
        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
        }

        internal void RaiseSizeChanged()
        {
            if (SizeChanged != null)
                SizeChanged(this, new SizeChangedEventArgs());
        }

        internal void RaiseLayoutUpdated()
        {
            if (LayoutUpdated != null)
                LayoutUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Looks the name up in the markup names of the nearest loaded component up the tree.
        /// </summary>
        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent)
            {
                object found;
                if (e.NameScope != null && e.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return null;
        }

        /// <summary>
        /// This stub returns nothing, while Silverlight returns the BindingExpressionBase it
        /// creates.
        /// </summary>
        public void SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(this, dp, binding);
            Bindings[dp] = expression;
            expression.Refresh();
        }

        /// <summary>
        /// The elements below this one, as the host walks them.
        /// </summary>
        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { yield break; }
        }

        internal void SetParent(FrameworkElement parent)
        {
            Parent = parent;
            if (!HasLocalValue(DataContextProperty))
                DataContextChanged();
        }

        internal static void Adopt(FrameworkElement parent, object oldChild, object newChild)
        {
            var old = oldChild as FrameworkElement;
            if (old != null && old.Parent == parent)
                old.SetParent(null);
            var child = newChild as FrameworkElement;
            if (child != null)
                child.SetParent(parent);
        }

        internal override void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp == DataContextProperty)
                DataContextChanged();
        }

        /// <summary>
        /// Bindings without a Source read the inherited DataContext again, here and below.
        /// </summary>
        private void DataContextChanged()
        {
            foreach (var binding in new List<BindingExpression>(Bindings.Values))
                if (binding.Binding.Source == null)
                    binding.Refresh();
            foreach (var child in LogicalChildren)
                if (!child.HasLocalValue(DataContextProperty))
                    child.DataContextChanged();
        }
    }

    /// <summary>
    /// Holds its markup and builds a new element tree from it for each item.
    /// </summary>
    public class DataTemplate : DependencyObject
    {
        internal Func<object> Factory;

        public DependencyObject LoadContent()
        {
            return (DependencyObject)Factory();
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Only Handled is kept, while Silverlight's arguments also carry ExceptionObject.
        /// </summary>
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
