// Stand-in for the Windows Phone 7 runtime (Silverlight): the application object, its resources
// and its UI thread's dispatcher, headless.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; internal set; }

        public ResourceDictionary Resources { get; private set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Raises UnhandledException; an exception that no handler marks handled ends the app, as
        /// on the phone.
        /// </summary>
        internal bool ReportUnhandled()
        {
            var args = new ApplicationUnhandledExceptionEventArgs();
            if (UnhandledException != null)
                UnhandledException(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Builds the component from the markup embedded in the assembly that the URI names.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path;
            Assembly assembly = Locate(resourceLocator, out path);
            using (Stream stream = assembly.GetManifestResourceStream(path) ?? assembly.GetManifestResourceStream(path.Replace('/', '\\')))
                XamlLoader.Load(component, System.Xml.Linq.XDocument.Load(stream).Root);
        }

        /// <summary>
        /// "/Assembly;component/Images/x.png" and the relative "Images\x.png" both name a file of
        /// the app's folder; a missing one gives null.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path;
            Assembly assembly = Locate(uriResource, out path);
            string file = Path.Combine(Path.GetDirectoryName(assembly.Location), path);
            if (!File.Exists(file))
                return null;
            return new StreamResourceInfo(new MemoryStream(File.ReadAllBytes(file)));
        }

        private static Assembly Locate(Uri uri, out string path)
        {
            path = uri.OriginalString.Replace('\\', '/');
            Assembly assembly = Current.GetType().Assembly;
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component > 0)
            {
                assembly = Assembly.Load(path.Substring(1, component - 1));
                path = path.Substring(component + ";component/".Length);
            }
            path = path.TrimStart('/');
            return assembly;
        }
    }

    public class Deployment
    {
        internal Deployment()
        {
            Dispatcher = new Dispatcher();
        }

        public static Deployment Current { get; internal set; }

        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// A new process on the phone: the calling thread becomes the UI thread, with a fresh
        /// dispatcher, no application and the settings read again from the store.
        /// </summary>
        internal static void Start()
        {
            Current = new Deployment();
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Current.Dispatcher));
            Application.Current = null;
            System.IO.IsolatedStorage.IsolatedStorageSettings.Reset();
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        internal StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// Runs the actions given from any thread on the UI thread, in order, when the host runs its
    /// queue.
    /// </summary>
    public class Dispatcher
    {
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private readonly AutoResetEvent posted = new AutoResetEvent(false);

        public void BeginInvoke(Action a)
        {
            queue.Enqueue(a);
            posted.Set();
        }

        /// <summary>
        /// Runs the queue until it is empty, the actions those actions post included.
        /// </summary>
        internal void RunPending()
        {
            Action action;
            while (queue.TryDequeue(out action))
            {
                try
                {
                    action();
                }
                catch (Exception)
                {
                    if (Application.Current == null || !Application.Current.ReportUnhandled())
                        throw;
                }
            }
        }

        /// <summary>
        /// Runs the queue as work arrives until the time is up or the condition holds.
        /// </summary>
        internal bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                if (done())
                    return true;
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return false;
                posted.WaitOne(left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
            }
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        internal DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return new DispatcherSynchronizationContext(dispatcher);
        }
    }
}
