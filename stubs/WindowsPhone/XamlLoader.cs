// Stand-in for the Windows Phone 7 runtime (Silverlight): reads the app's markup at run time and
// builds the element tree it describes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static class XamlLoader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// The default XAML namespace: the stand-in's System.Windows.* types by name.
        /// </summary>
        private static readonly Dictionary<string, Type> presentationTypes = typeof(XamlLoader).Assembly.GetExportedTypes()
            .Where(t => t.Namespace != null && t.Namespace.StartsWith("System.Windows"))
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        /// <summary>
        /// Placeholders for the phone's theme resources.
        /// </summary>
        private static readonly Dictionary<string, object> themeResources = new Dictionary<string, object>
        {
            { "PhoneFontFamilyNormal", "Segoe WP" },
            { "PhoneFontSizeNormal", 20.0 },
            { "PhoneForegroundBrush", new SolidColorBrush() },
            { "PhoneChromeBrush", new SolidColorBrush() }
        };

        private class Context
        {
            public object Component;
            public Dictionary<string, object> Names = new Dictionary<string, object>();
            public List<object> Scopes = new List<object>();
        }

        internal static void Load(object component, XElement root)
        {
            var context = new Context { Component = component };
            if (component is FrameworkElement)
                ((FrameworkElement)component).NameScope = context.Names;
            Fill(component, root, context);
        }

        private static object Create(XElement element, Context context)
        {
            Type type = ResolveType(element.Name.NamespaceName, element.Name.LocalName, context);
            if (type.IsEnum || type.IsPrimitive || type == typeof(string))
                return ConvertValue(element.Value.Trim(), type);
            if (type == typeof(DataTemplate))
            {
                XElement content = element.Elements().Single();
                var scopes = new List<object>(context.Scopes);
                return new DataTemplate
                {
                    Factory = () =>
                    {
                        var inner = new Context { Component = context.Component, Scopes = new List<object>(scopes) };
                        object built = Create(content, inner);
                        ((FrameworkElement)built).NameScope = inner.Names;
                        return built;
                    }
                };
            }
            object instance = Activator.CreateInstance(type);
            Fill(instance, element, context);
            return instance;
        }

        private static void Fill(object target, XElement element, Context context)
        {
            context.Scopes.Add(target);
            var attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
            foreach (var attribute in attributes)
                if (attribute.Name.LocalName == "Name" && (attribute.Name.Namespace == XamlNamespace || attribute.Name.Namespace == XNamespace.None))
                {
                    PropertyInfo name = target.GetType().GetProperty("Name");
                    if (name != null)
                        name.SetValue(target, attribute.Value, null);
                    context.Names[attribute.Value] = target;
                }
            foreach (var attribute in attributes)
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.Namespace == XamlNamespace || name == "Name")
                    continue;
                EventInfo handler = target.GetType().GetEvent(name);
                if (handler != null)
                {
                    MethodInfo method = context.Component.GetType().GetMethod(attribute.Value,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    handler.AddEventHandler(target, Delegate.CreateDelegate(handler.EventHandlerType, context.Component, method));
                }
                else
                    SetMember(target, name, attribute.Value, context);
            }
            foreach (var child in element.Elements())
            {
                string name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot < 0)
                {
                    var content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(target.GetType(), typeof(ContentPropertyAttribute));
                    AddTo(target, content.Name, new[] { child }, context);
                }
                else if (target.GetType().GetProperty(name.Substring(dot + 1)) != null)
                    AddTo(target, name.Substring(dot + 1), child.Elements(), context);
                else
                {
                    // An attached collection, such as VisualStateManager.VisualStateGroups.
                    Type owner = ResolveType(child.Name.NamespaceName, name.Substring(0, dot), context);
                    var list = (IList)owner.GetMethod("Get" + name.Substring(dot + 1)).Invoke(null, new[] { target });
                    foreach (var item in child.Elements())
                        list.Add(Create(item, context));
                }
            }
            context.Scopes.RemoveAt(context.Scopes.Count - 1);
        }

        /// <summary>
        /// Adds the elements to a collection or dictionary property, or sets the property to one.
        /// </summary>
        private static void AddTo(object target, string property, IEnumerable<XElement> elements, Context context)
        {
            PropertyInfo info = target.GetType().GetProperty(property);
            object current = info.GetValue(target, null);
            foreach (var element in elements)
            {
                object value = Create(element, context);
                if (current is IDictionary)
                {
                    XAttribute key = element.Attribute(XName.Get("Key", XamlNamespace)) ?? element.Attribute(XName.Get("Name", XamlNamespace));
                    ((IDictionary)current)[key.Value] = value;
                }
                else if (current is IList && !(current is string))
                    ((IList)current).Add(value);
                else
                    SetProperty(target, property, value);
            }
        }

        private static void SetMember(object target, string name, string text, Context context)
        {
            object value = text;
            if (text.StartsWith("{") && !text.StartsWith("{}"))
            {
                string kind;
                var parts = ParseExtension(text, out kind);
                if (kind == "Binding")
                {
                    // Reads only the path, Source, Converter and Mode in this stub, while
                    // Silverlight's Binding markup also sets ConverterParameter, ElementName and
                    // others.
                    var binding = new Binding(parts.ContainsKey("") ? parts[""] : parts.ContainsKey("Path") ? parts["Path"] : null);
                    if (parts.ContainsKey("Source"))
                        binding.Source = Evaluate(parts["Source"], context);
                    if (parts.ContainsKey("Converter"))
                        binding.Converter = (IValueConverter)Evaluate(parts["Converter"], context);
                    if (parts.ContainsKey("Mode"))
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), parts["Mode"]);
                    ((FrameworkElement)target).SetBinding(DependencyProperty.Find(target.GetType(), name), binding);
                    return;
                }
                value = Evaluate(text, context);
            }
            PropertyInfo info = name.Contains('.') ? null : target.GetType().GetProperty(name);
            if (info != null && info.CanWrite)
                info.SetValue(target, ConvertValue(value, info.PropertyType), null);
            else
                ((DependencyObject)target).Attached[name] = value;
        }

        internal static void SetProperty(object target, string property, object value)
        {
            PropertyInfo info = target.GetType().GetProperty(property);
            info.SetValue(target, ConvertValue(value, info.PropertyType), null);
        }

        /// <summary>
        /// "{Binding Path, Mode=TwoWay, Converter={StaticResource Key}}": the positional value
        /// under "", the others by name.
        /// </summary>
        private static Dictionary<string, string> ParseExtension(string text, out string kind)
        {
            string inner = text.Substring(1, text.Length - 2).Trim();
            int space = inner.IndexOf(' ');
            kind = space < 0 ? inner : inner.Substring(0, space);
            var parts = new Dictionary<string, string>();
            if (space < 0)
                return parts;
            int depth = 0, start = space + 1;
            for (int i = start; i <= inner.Length; i++)
            {
                if (i < inner.Length && inner[i] == '{') depth++;
                if (i < inner.Length && inner[i] == '}') depth--;
                if (i == inner.Length || (inner[i] == ',' && depth == 0))
                {
                    string part = inner.Substring(start, i - start).Trim();
                    int equals = part.IndexOf('=');
                    int brace = part.IndexOf('{');
                    if (equals > 0 && (brace < 0 || equals < brace))
                        parts[part.Substring(0, equals).Trim()] = part.Substring(equals + 1).Trim();
                    else
                        parts[""] = part;
                    start = i + 1;
                }
            }
            return parts;
        }

        /// <summary>
        /// {StaticResource Key}: element resources up the tree, then the application's, then the
        /// phone's theme.
        /// </summary>
        private static object Evaluate(string text, Context context)
        {
            string kind;
            var parts = ParseExtension(text, out kind);
            // Any extension but StaticResource comes back as its own markup text in this stub,
            // where Silverlight evaluates others, such as TemplateBinding.
            if (kind != "StaticResource")
                return text;
            string key = parts[""];
            for (int i = context.Scopes.Count - 1; i >= 0; i--)
            {
                var element = context.Scopes[i] as FrameworkElement;
                if (element != null && element.HasResources && element.Resources.ContainsKey(key))
                    return element.Resources[key];
                var application = context.Scopes[i] as Application;
                if (application != null && application.Resources.ContainsKey(key))
                    return application.Resources[key];
            }
            if (Application.Current != null && Application.Current.Resources.ContainsKey(key))
                return Application.Current.Resources[key];
            if (themeResources.ContainsKey(key))
                return themeResources[key];
            // A PhoneText…Style key gives the key text itself in this stub, unlike the phone's
            // theme, whose entries of that name are Style objects.
            if (key.StartsWith("PhoneText") && key.EndsWith("Style"))
                return key;
            // Silverlight reports a missing resource as a XamlParseException, while this stub
            // throws a plain Exception.
            throw new Exception("Cannot find a Resource with the Name/Key " + key);
        }

        private static Type ResolveType(string xmlNamespace, string name, Context context)
        {
            Type type;
            if (xmlNamespace == PresentationNamespace && presentationTypes.TryGetValue(name, out type))
                return type;
            if (xmlNamespace.StartsWith("clr-namespace:"))
            {
                string clrNamespace = xmlNamespace.Substring("clr-namespace:".Length).Split(';')[0];
                var assemblies = new[] { context.Component.GetType().Assembly, typeof(XamlLoader).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies());
                foreach (var assembly in assemblies)
                {
                    type = assembly.GetType(clrNamespace + "." + name);
                    if (type != null)
                        return type;
                }
            }
            // Silverlight reports an unknown type as a XamlParseException, while this stub throws
            // a plain Exception.
            throw new Exception("The type " + name + " of " + xmlNamespace + " was not found.");
        }

        /// <summary>
        /// Markup text and bound values to the property's type: enums, numbers, bools, Uri,
        /// brushes, and any value to text.
        /// </summary>
        internal static object ConvertValue(object value, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (underlying != null)
                type = underlying;
            if (type.IsInstanceOfType(value))
                return value;
            if (type == typeof(string))
                return value.ToString();
            string text = value as string;
            if (text != null && type.IsEnum)
                return Enum.Parse(type, text, true);
            if (text != null && type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            // Any brush text, whether a color name or a hex value, gives a blank SolidColorBrush
            // in this stub, where Silverlight makes a brush of that color.
            if (text != null && type == typeof(Brush))
                return new SolidColorBrush();
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
