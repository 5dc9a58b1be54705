// Stand-in for the phone: does the device's part for the app on the runtime stand-in. It starts
// the app as the phone does, runs the UI thread's dispatcher, lays pages out and turns the user's
// commands (taps, selections, typing, rotation, the back key) into the events the app handles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Phone
    {
        private int navigations;

        private Phone()
        {
        }

        public PhoneApplicationPage Page
        {
            get { return (PhoneApplicationPage)PhoneApplicationFrame.Instance.Content; }
        }

        /// <summary>
        /// In the app's folder, on this thread as the UI thread: the App created, Launching
        /// raised and the frame navigated to the start page that the app's manifest names.
        /// </summary>
        public static Phone Start()
        {
            string folder = Path.GetDirectoryName(Assembly.Load("TopApps").Location);
            Directory.SetCurrentDirectory(folder);
            Deployment.Start();
            var phone = new Phone();
            Type app = Assembly.Load("TopApps").GetTypes().First(t => typeof(Application).IsAssignableFrom(t));
            Activator.CreateInstance(app);
            PhoneApplicationService.Current.RaiseLaunching();
            string manifest = Path.Combine(folder, "Properties", "WMAppManifest.xml");
            string start = File.Exists(manifest)
                ? XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value
                : "UI/MainPage.xaml";
            PhoneApplicationFrame.Instance.Navigate(new Uri("/" + start, UriKind.Relative));
            phone.Settle();
            return phone;
        }

        /// <summary>
        /// Runs the dispatcher until its queue is empty, laying out a newly shown page.
        /// </summary>
        public void Settle()
        {
            Deployment.Current.Dispatcher.RunPending();
            while (navigations != PhoneApplicationFrame.Instance.Navigations)
            {
                navigations = PhoneApplicationFrame.Instance.Navigations;
                Layout(Page, true);
                Deployment.Current.Dispatcher.RunPending();
            }
            Layout(Page, false);
            Deployment.Current.Dispatcher.RunPending();
        }

        /// <summary>
        /// Background work (downloads) goes on while the dispatcher runs.
        /// </summary>
        public void Wait(double seconds, Func<bool> until = null)
        {
            Deployment.Current.Dispatcher.RunUntil(until ?? (() => false), TimeSpan.FromSeconds(seconds));
            Settle();
        }

        private static void Layout(FrameworkElement element, bool sized)
        {
            if (sized)
                element.RaiseSizeChanged();
            element.RaiseLayoutUpdated();
            foreach (var child in element.LogicalChildren.ToList())
                Layout(child, sized);
        }

        /// <summary>
        /// Runs one command line; false once the app has closed.
        /// </summary>
        public bool Run(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            try
            {
                switch (words[0])
                {
                    case "show": Console.Write(Show()); break;
                    case "tap": Tap(words[1]); break;
                    case "select": Find<ListBox>(words[1]).SelectedIndex = int.Parse(words[2]); break;
                    case "type": Find<TextBox>(words[1]).Text = words.Length > 2 ? words[2] : ""; break;
                    case "scroll": Find<ScrollViewer>(words[1]).ScrollToVerticalOffset(double.Parse(words[2], CultureInfo.InvariantCulture)); break;
                    case "rotate": Rotate(); break;
                    case "back": if (!Back()) return false; break;
                    case "deactivate": PhoneApplicationFrame.Instance.Deactivate(); break;
                    case "wait": Wait(double.Parse(words[1], CultureInfo.InvariantCulture)); break;
                    case "quit": Quit(); return false;
                    default: Console.WriteLine("error: unknown command " + words[0]); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                Console.WriteLine("error: " + e.Message);
            }
            catch (IndexOutOfRangeException)
            {
                Console.WriteLine("error: " + words[0] + " needs more arguments");
            }
            Settle();
            return true;
        }

        /// <summary>
        /// The visible elements in tree order with their depth, collapsed ones skipped with all
        /// below them.
        /// </summary>
        private static IEnumerable<KeyValuePair<FrameworkElement, int>> Visible(FrameworkElement element, int depth)
        {
            if (element.Visibility != Visibility.Visible)
                yield break;
            yield return new KeyValuePair<FrameworkElement, int>(element, depth);
            foreach (var child in element.LogicalChildren)
                foreach (var below in Visible(child, depth + 1))
                    yield return below;
        }

        public T Find<T>(string name) where T : FrameworkElement
        {
            foreach (var pair in Visible(Page, 0))
                if (pair.Key.Name == name && pair.Key is T)
                    return (T)pair.Key;
            throw new ArgumentException("no visible " + typeof(T).Name + " named " + name);
        }

        /// <summary>
        /// The current page and its orientation, then each visible element that has a name or
        /// shows something.
        /// </summary>
        public string Show()
        {
            var text = new StringBuilder();
            text.AppendLine("page " + Page.GetType().Name + " (" + Page.Orientation + ")");
            foreach (var pair in Visible(Page, 0).Skip(1))
            {
                string shown = Describe(pair.Key);
                bool own = pair.Key.GetType().Assembly != typeof(FrameworkElement).Assembly;
                bool item = pair.Key.Parent is ListBox;
                if (pair.Key.Name == null && shown.Length == 0 && !own && !item)
                    continue;
                text.Append(new string(' ', 2 * pair.Value)).Append(item ? "item " : "").Append(pair.Key.GetType().Name);
                if (pair.Key.Name != null)
                    text.Append(" " + pair.Key.Name);
                text.AppendLine(shown);
            }
            return text.ToString();
        }

        private static string Describe(FrameworkElement element)
        {
            if (element is TextBlock)
                return Quote(((TextBlock)element).Text);
            if (element is TextBox)
                return " [" + ((TextBox)element).Text + "]";
            if (element is CheckBox)
                return (((CheckBox)element).IsChecked == true ? " [x]" : " [ ]") + Quote(((CheckBox)element).Content as string);
            if (element is Button)
                return Quote(((Button)element).Content as string);
            if (element is Image)
                return Picture(((Image)element).Source, " image ");
            if (element is Panel && ((Panel)element).Background is ImageBrush)
                return Picture(((ImageBrush)((Panel)element).Background).ImageSource, " background ");
            var progress = element as ProgressBar;
            if (progress != null)
                return progress.IsIndeterminate ? " busy" : " " + progress.Value + " of " + progress.Maximum;
            if (element is ScrollViewer)
                return " offset " + ((ScrollViewer)element).VerticalOffset;
            return "";
        }

        private static string Quote(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : " \"" + text + "\"";
        }

        private static string Picture(ImageSource source, string label)
        {
            var bitmap = source as BitmapSource;
            return bitmap == null ? "" : label + bitmap.PixelWidth + "x" + bitmap.PixelHeight;
        }

        /// <summary>
        /// A finger tap: MouseLeftButtonUp on the innermost visible content of the named element,
        /// bubbling up through its parents; a Button or CheckBox under it takes the tap as Click.
        /// </summary>
        public void Tap(string name)
        {
            FrameworkElement element = Find<FrameworkElement>(name);
            while (true)
            {
                var child = element.LogicalChildren.FirstOrDefault(c => c.Visibility == Visibility.Visible);
                if (child == null)
                    break;
                element = child;
            }
            var args = new MouseButtonEventArgs();
            for (; element != null && !args.Handled; element = element.Parent)
            {
                if (element is Button)
                {
                    ((Button)element).RaiseClick();
                    return;
                }
                element.RaiseMouseLeftButtonUp(args);
            }
        }

        /// <summary>
        /// Portrait and Landscape in turn.
        /// </summary>
        public void Rotate()
        {
            Page.ChangeOrientation(Page.Orientation == PageOrientation.Landscape ? PageOrientation.Portrait : PageOrientation.Landscape);
            Layout(Page, true);
        }

        /// <summary>
        /// The back key: the previous page, or on the first page the app closes.
        /// </summary>
        public bool Back()
        {
            if (PhoneApplicationFrame.Instance.CanGoBack)
            {
                PhoneApplicationFrame.Instance.GoBack();
                return true;
            }
            Quit();
            return false;
        }

        public void Quit()
        {
            PhoneApplicationService.Current.RaiseClosing();
            Deployment.Current.Dispatcher.RunPending();
        }
    }
}
