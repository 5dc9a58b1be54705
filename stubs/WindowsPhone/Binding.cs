// Stand-in for the Windows Phone 7 runtime (Silverlight): data binding.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    /// <summary>
    /// Lacks OneTime, which Silverlight's BindingMode also has; OneWay is the default here as it is
    /// there.
    /// </summary>
    public enum BindingMode { OneWay, TwoWay }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Carries only a path, Source, Converter and Mode. Silverlight's Binding also has
    /// ConverterParameter and ElementName, and its Path is a public PropertyPath rather than an
    /// internal string.
    /// </summary>
    public class Binding
    {
        public Binding(string path)
        {
            Path = path;
        }

        internal string Path;
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public BindingMode Mode { get; set; }
    }

    /// <summary>
    /// Reads a dotted path of public instance or static properties from the Source, else from the
    /// target's inherited DataContext, and reads it again when an object on the path raises
    /// PropertyChanged for the next name.
    /// </summary>
    internal class BindingExpression
    {
        private const BindingFlags Flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        private readonly DependencyObject target;
        private readonly DependencyProperty property;
        private readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> listening =
            new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            Binding = binding;
        }

        internal Binding Binding { get; private set; }

        private string[] Steps
        {
            get { return string.IsNullOrEmpty(Binding.Path) || Binding.Path == "." ? new string[0] : Binding.Path.Split('.'); }
        }

        private object Root
        {
            get { return Binding.Source ?? (target is FrameworkElement ? ((FrameworkElement)target).DataContext : null); }
        }

        internal void Refresh()
        {
            foreach (var pair in listening)
                pair.Key.PropertyChanged -= pair.Value;
            listening.Clear();

            object value = Root;
            if (value == null)
                return;
            foreach (string step in Steps)
            {
                Listen(value, step);
                PropertyInfo info = value.GetType().GetProperty(step, Flags);
                if (info == null)
                    return;
                try
                {
                    value = info.GetValue(info.GetGetMethod().IsStatic ? null : value, null);
                }
                catch (TargetInvocationException)
                {
                    // A getter that throws leaves the target as it is, as the binding engine does.
                    return;
                }
                if (value == null)
                    break;
            }
            if (Binding.Converter != null)
                value = Binding.Converter.Convert(value, property.PropertyType, null, CultureInfo.CurrentCulture);
            else
                value = XamlLoader.ConvertValue(value, property.PropertyType);
            target.SetValue(property, value, true);
        }

        private void Listen(object source, string step)
        {
            var notifying = source as INotifyPropertyChanged;
            if (notifying == null)
                return;
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == step)
                    Refresh();
            };
            notifying.PropertyChanged += handler;
            listening.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(notifying, handler));
        }

        /// <summary>
        /// TwoWay: writes the target's new value to the source property, converted to its type.
        /// A value that does not convert is dropped.
        /// </summary>
        internal void UpdateSource(object value)
        {
            string[] steps = Steps;
            if (Binding.Mode != BindingMode.TwoWay || steps.Length == 0)
                return;
            object source = Root;
            for (int i = 0; i < steps.Length - 1 && source != null; i++)
                source = source.GetType().GetProperty(steps[i], Flags).GetValue(source, null);
            if (source == null)
                return;
            PropertyInfo info = source.GetType().GetProperty(steps[steps.Length - 1], Flags);
            try
            {
                if (Binding.Converter != null)
                    value = Binding.Converter.ConvertBack(value, info.PropertyType, null, CultureInfo.CurrentCulture);
                else
                    value = XamlLoader.ConvertValue(value, info.PropertyType);
            }
            catch (Exception)
            {
                return;
            }
            info.SetValue(source, value, null);
        }
    }
}
