// Stand-in for the Windows Phone 7 runtime (Microsoft.Phone): pages, the frame that navigates
// between them, the application service and the launchers, headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    /// <summary>
    /// Carries no Uri or Content in this stub, unlike Silverlight's NavigationEventArgs, which
    /// gives the target address and the page.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    /// <summary>
    /// Has only Handled in this stub, while Silverlight's NavigationFailedEventArgs also gives the
    /// Exception and the Uri of the failed navigation.
    /// </summary>
    public class NavigationFailedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public sealed class NavigationService
    {
        private readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }
    }
}

namespace System.Windows.Controls
{
    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34
    }

    /// <summary>
    /// Carries no Orientation in this stub, unlike the phone's OrientationChangedEventArgs, though
    /// ChangeOrientation sets the page's Orientation before raising the event.
    /// </summary>
    public class OrientationChangedEventArgs : EventArgs
    {
    }

    public class PhoneApplicationPage : Page
    {
        public PhoneApplicationPage()
        {
            State = new Dictionary<string, object>();
        }

        public PageOrientation Orientation { get; set; }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        /// <summary>
        /// Kept with the page instance, so it is there again when the page is returned to.
        /// </summary>
        public IDictionary<string, object> State { get; private set; }

        internal void ChangeOrientation(PageOrientation orientation)
        {
            Orientation = orientation;
            if (OrientationChanged != null)
                OrientationChanged(this, new OrientationChangedEventArgs());
        }
    }

    /// <summary>
    /// Creates the page that a XAML path's x:Class names and shows it; navigation happens on the
    /// dispatcher after the caller returns, as on the phone.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<KeyValuePair<Uri, Page>> backStack = new Stack<KeyValuePair<Uri, Page>>();
        private Uri current;

        public PhoneApplicationFrame()
        {
            Instance = this;
        }

        internal static PhoneApplicationFrame Instance { get; set; }

        /// <summary>
        /// Counts the pages shown, so the host sees a navigation and lays the page out.
        /// </summary>
        internal int Navigations { get; private set; }

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                Page page;
                try
                {
                    page = CreatePage(source);
                }
                catch (Exception)
                {
                    var failed = new NavigationFailedEventArgs();
                    if (NavigationFailed != null)
                        NavigationFailed(this, failed);
                    if (!failed.Handled)
                        throw;
                    return;
                }
                Show(source, page, true);
            });
            return true;
        }

        public void GoBack()
        {
            var previous = backStack.Pop();
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(previous.Key, previous.Value, false));
        }

        private static Page CreatePage(Uri source)
        {
            string path = source.OriginalString.Split('?')[0].TrimStart('/');
            var assembly = Application.Current.GetType().Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                    throw new InvalidOperationException("No XAML was found at the location '" + source + "'.");
                string type = (string)XDocument.Load(stream).Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
                return (Page)Activator.CreateInstance(assembly.GetType(type, true));
            }
        }

        private void Show(Uri source, Page page, bool forward)
        {
            var args = new NavigationEventArgs();
            var old = Content as Page;
            if (old != null)
            {
                old.NavigatedFrom(args);
                Unload(old);
                if (forward)
                    backStack.Push(new KeyValuePair<Uri, Page>(current, old));
            }
            current = source;
            Content = page;
            page.NavigationService = new NavigationService(this);
            page.NavigatedTo(args);
            if (Navigated != null)
                Navigated(this, args);
            RaiseLoaded(page);
            Navigations++;
        }

        /// <summary>
        /// The app goes to the background and comes back: the page is left and returned to
        /// around Deactivated and Activated, as on the phone.
        /// </summary>
        internal void Deactivate()
        {
            var page = (Page)Content;
            var args = new NavigationEventArgs();
            page.NavigatedFrom(args);
            Unload(page);
            PhoneApplicationService.Current.RaiseDeactivatedAndActivated();
            page.NavigatedTo(args);
            Navigations++;
        }

        /// <summary>
        /// A page that is left loses its layout: its scroll viewers are at the top when it is
        /// shown again.
        /// </summary>
        private static void Unload(FrameworkElement element)
        {
            if (element is ScrollViewer)
                ((ScrollViewer)element).ScrollToVerticalOffset(0);
            foreach (var child in element.LogicalChildren)
                Unload(child);
        }

        private static void RaiseLoaded(FrameworkElement element)
        {
            element.RaiseLoaded();
            foreach (var child in element.LogicalChildren)
                RaiseLoaded(child);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Listed in App.xaml's ApplicationLifetimeObjects; the host raises its events.
    /// </summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        internal void RaiseClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
        }

        internal void RaiseDeactivatedAndActivated()
        {
            if (Deactivated != null)
                Deactivated(this, new DeactivatedEventArgs());
            if (Activated != null)
                Activated(this, new ActivatedEventArgs());
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// Lacks the phone's Music value in this stub.
    /// </summary>
    public enum MarketplaceContentType { Applications }

    /// <summary>
    /// The launchers print what the phone would open on the host's output.
    /// </summary>
    public class WebBrowserTask
    {
        public string URL { get; set; }

        /// <summary>
        /// Only writes a line to the console in this stub, where the phone opens the browser at
        /// URL.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("launch: web browser " + URL);
        }
    }

    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            Console.WriteLine("launch: marketplace details " + ContentIdentifier + " (" + ContentType + ")");
        }
    }

    public class MarketplaceHubTask
    {
        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            Console.WriteLine("launch: marketplace hub (" + ContentType + ")");
        }
    }
}

namespace Microsoft.Phone.InteropServices
{
    /// <summary>
    /// Has no members in this stub, unlike the phone's ComBridge, which offers RegisterComDll.
    /// </summary>
    public static class ComBridge
    {
    }
}

namespace System.Windows.Ink
{
    /// <summary>
    /// Empty in this stub, while Silverlight's Stroke holds StylusPoints and DrawingAttributes.
    /// </summary>
    public class Stroke
    {
    }
}

namespace Microsoft.Devices
{
    public enum DeviceType { Emulator, Device }

    public static class Environment
    {
        /// <summary>
        /// Device, or Emulator when PHONE_DEVICE_TYPE says so.
        /// </summary>
        public static DeviceType DeviceType
        {
            get { return System.Environment.GetEnvironmentVariable("PHONE_DEVICE_TYPE") == "Emulator" ? DeviceType.Emulator : DeviceType.Device; }
        }
    }
}

namespace Microsoft.MobilePartner.Utilities
{
    /// <summary>
    /// Stand-in for the maker's SIM library.
    /// </summary>
    public static class Devices
    {
        public static void Initialize()
        {
        }
    }
}

namespace Microsoft.MobilePartner.Utilities.HybridUtility
{
    public static class Utility
    {
        public static void Initialize(string assemblyName)
        {
        }
    }

    /// <summary>
    /// The simulated SIM: its IMSI is PHONE_SIM_IMSI, or "" when unset, as a phone that can't read
    /// its SIM gives.
    /// </summary>
    public class SIMFacade
    {
        public string GetIMSI()
        {
            return System.Environment.GetEnvironmentVariable("PHONE_SIM_IMSI") ?? "";
        }
    }
}
