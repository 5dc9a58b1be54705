// Stand-in for the Windows Phone 7 runtime (Silverlight): dependency properties, headless.
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        internal object DefaultValue;
        internal bool HasDefault;
        internal PropertyChangedCallback Callback;

        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
            HasDefault = true;
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
        {
            Callback = propertyChangedCallback;
        }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Only NewValue is carried in this stub, while Silverlight's event arguments also give
        /// OldValue and Property.
        /// </summary>
        internal DependencyPropertyChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        internal string Name;
        internal Type PropertyType;
        internal PropertyMetadata Metadata;

        /// <summary>
        /// ownerType is ignored in this stub, while Silverlight records it as the property's owner.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Name = name, PropertyType = propertyType, Metadata = typeMetadata };
        }

        /// <summary>
        /// A value-type property without a default reads default(T).
        /// </summary>
        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.HasDefault)
                    return Metadata.DefaultValue;
                return PropertyType.IsValueType ? Activator.CreateInstance(PropertyType) : null;
            }
        }

        /// <summary>
        /// The property registered as the public static field NameProperty of the type or a base.
        /// </summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var field = type.GetField(name + "Property", Reflection.BindingFlags.Public | Reflection.BindingFlags.Static | Reflection.BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType == typeof(DependencyProperty))
                    return (DependencyProperty)field.GetValue(null);
            }
            return null;
        }
    }

    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        internal readonly Dictionary<DependencyProperty, BindingExpression> Bindings = new Dictionary<DependencyProperty, BindingExpression>();

        /// <summary>
        /// Attached and layout-only values from markup ("Grid.Row", "Margin"), kept as given.
        /// </summary>
        internal readonly Dictionary<string, object> Attached = new Dictionary<string, object>();

        internal bool HasLocalValue(DependencyProperty dp)
        {
            return values.ContainsKey(dp);
        }

        public virtual object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            SetValue(dp, value, false);
        }

        /// <summary>
        /// Change callbacks run only when the value changes. A value set from outside a binding is
        /// written back through a TwoWay binding.
        /// </summary>
        internal void SetValue(DependencyProperty dp, object value, bool fromBinding)
        {
            // No check is made that value fits dp's PropertyType, unlike Silverlight, which throws
            // ArgumentException for a value of the wrong type.
            object old = GetValue(dp);
            values[dp] = value;
            if (Equals(old, value))
                return;
            if (dp.Metadata != null && dp.Metadata.Callback != null)
                dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs(value));
            OnValueChanged(dp, old, value);
            BindingExpression binding;
            if (!fromBinding && Bindings.TryGetValue(dp, out binding))
                binding.UpdateSource(value);
        }

        internal virtual void OnValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
        }
    }
}
