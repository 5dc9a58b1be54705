// Stand-in for the Windows Phone 7 runtime: the application settings, kept in a file of the app's
// isolated store (the real System.IO.IsolatedStorage of .NET).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Loaded from what the last Save wrote.
        /// </summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    applicationSettings.Load();
                }
                return applicationSettings;
            }
        }

        /// <summary>
        /// Drops the cached instance, so the next read of ApplicationSettings loads the file again;
        /// Silverlight has no such member.
        /// </summary>
        internal static void Reset()
        {
            applicationSettings = null;
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            values.Add(key, value);
        }

        public void Clear()
        {
            values.Clear();
        }

        public void Save()
        {
            var root = new XElement("settings", values.Select(pair => Write(pair.Key, pair.Value)));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.CreateFile(FileName))
                root.Save(stream);
        }

        private void Load()
        {
            try
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(FileName))
                        return;
                    using (var stream = store.OpenFile(FileName, FileMode.Open))
                        foreach (var entry in XElement.Load(stream).Elements())
                            values[(string)entry.Attribute("key")] = Read(entry);
                }
            }
            catch (Exception)
            {
                values.Clear();
            }
        }

        private static XElement Write(string key, object value)
        {
            var entry = new XElement("value", new XAttribute("key", key));
            var cookie = value as Cookie;
            if (cookie != null)
            {
                entry.Add(new XAttribute("type", "Cookie"), new XAttribute("name", cookie.Name), new XAttribute("path", cookie.Path),
                          new XAttribute("domain", cookie.Domain), cookie.Value);
            }
            else if (value != null)
            {
                entry.Add(new XAttribute("type", value.GetType().Name),
                          value is DateTime ? ((DateTime)value).ToString("o", CultureInfo.InvariantCulture)
                          : value is Uri ? ((Uri)value).OriginalString : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            return entry;
        }

        /// <summary>
        /// Only these types come back, while Silverlight's serializer round-trips any serializable
        /// type; a value of another type is still saved, but it throws here, and the catch in Load
        /// then drops every setting.
        /// </summary>
        private static object Read(XElement entry)
        {
            string text = entry.Value;
            switch ((string)entry.Attribute("type"))
            {
                case null: return null;
                case "Boolean": return bool.Parse(text);
                case "Int32": return int.Parse(text, CultureInfo.InvariantCulture);
                case "Double": return double.Parse(text, CultureInfo.InvariantCulture);
                case "String": return text;
                case "Uri": return new Uri(text, UriKind.RelativeOrAbsolute);
                case "DateTime": return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case "Cookie":
                    return new Cookie((string)entry.Attribute("name"), text, (string)entry.Attribute("path"), (string)entry.Attribute("domain"));
                default: throw new NotSupportedException((string)entry.Attribute("type"));
            }
        }
    }
}
