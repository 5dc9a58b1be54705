using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CatalogServer;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TopApps.Tests
{
    /// <summary>
    /// Starts the app on the phone stand-in as a new process would: the app's static state reset,
    /// a German phone with the given SIM, the web unreachable unless a test starts the catalogue
    /// server. What the launchers print is kept in Output.
    /// </summary>
    public static class Device
    {
        public const string GermanSim = "262011234567890";
        public static StringWriter Output;
        private static readonly int unreachable = FreePort();

        static Device()
        {
            Unplug();
        }

        private static readonly FieldInfo loading = typeof(Data.DataManager).GetField("loadInProgress", BindingFlags.Static | BindingFlags.NonPublic);

        private static bool Idle()
        {
            return (int)loading.GetValue(null) == 0;
        }

        /// <summary>
        /// Runs the phone until the app's load has ended and its results are shown.
        /// </summary>
        public static void Loaded(Phone phone)
        {
            phone.Wait(10, Idle);
        }

        /// <summary>
        /// Runs the phone until every listed app's icon is in the store.
        /// </summary>
        public static void IconsStored(Phone phone)
        {
            phone.Wait(10, () => App.ViewModel.HasPopularApps
                && App.ViewModel.PopularApps.Concat(App.ViewModel.RecommendedApps).All(a => Stored(Path.GetFileName(a.IconPublicUrl))));
        }

        public static Phone Boot(string imsi = GermanSim)
        {
            return Boot(imsi, false);
        }

        private static Phone Boot(string imsi, bool wipe)
        {
            // A web load of the app before ends first, so that it does not reach this one.
            if (System.Windows.Deployment.Current != null)
                System.Windows.Deployment.Current.Dispatcher.RunUntil(Idle, TimeSpan.FromSeconds(10));
            if (wipe)
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    foreach (string file in store.GetFileNames("*"))
                        store.DeleteFile(file);
            foreach (Type type in typeof(App).Assembly.GetTypes())
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            Environment.SetEnvironmentVariable("PHONE_SIM_IMSI", imsi);
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
            Console.SetOut(Output = new StringWriter());
            return Phone.Start();
        }

        /// <summary>
        /// A phone on which the app has never run.
        /// </summary>
        public static Phone New(string imsi = GermanSim)
        {
            return Boot(imsi, true);
        }

        /// <summary>
        /// Closes the app (its settings and feed saved) and starts it again.
        /// </summary>
        public static Phone Restart(Phone phone, string imsi = GermanSim)
        {
            phone.Quit();
            return Boot(imsi);
        }

        public static bool Stored(string file)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.FileExists(file);
        }

        public static void Store(string file, string text)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.CreateFile(file)))
                writer.Write(text);
        }

        public static void UseProxy(int port)
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public static void Unplug()
        {
            UseProxy(unreachable);
        }

        public static string[] Names(IEnumerable<Data.TopApplication> apps)
        {
            return apps.Select(a => a.AppName).ToArray();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The catalogue server stand-in as the app's proxy, serving its data folder or a copy that a
    /// test changed.
    /// </summary>
    public sealed class Web : IDisposable
    {
        private readonly StringWriter log = new StringWriter();
        private readonly string copy;

        public Web(Action<string> change = null)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "catalog");
            if (change != null)
            {
                copy = Path.Combine(Path.GetTempPath(), "catalog-" + Guid.NewGuid().ToString("N"));
                foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(copy, Path.GetRelativePath(data, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                change(copy);
            }
            Server = Server.Start(0, copy ?? data, log);
            Device.UseProxy(Server.Port);
        }

        public Server Server { get; private set; }

        public string[] Requests
        {
            get
            {
                lock (log)
                    return log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public void Dispose()
        {
            Server.Stop();
            Device.Unplug();
            if (copy != null)
                Directory.Delete(copy, true);
        }
    }

    /// <summary>
    /// A proxy that holds each connection until released, then passes them to the server, so a
    /// test sees the app while its requests are open.
    /// </summary>
    public sealed class HeldProxy : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> held = new List<TcpClient>();
        private Server open;

        public HeldProxy()
        {
            listener.Start();
            Device.UseProxy(((IPEndPoint)listener.LocalEndpoint).Port);
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    lock (held)
                    {
                        held.Add(client);
                        if (open != null)
                            Release(open);
                    }
                }
            });
        }

        public int Held
        {
            get { lock (held) return held.Count; }
        }

        /// <summary>
        /// Passes the held connections, and those still to come, to the server.
        /// </summary>
        public void Open(Server server)
        {
            lock (held)
            {
                open = server;
                Release(server);
            }
        }

        /// <summary>
        /// Passes the held connections to the server.
        /// </summary>
        public void Release(Server server)
        {
            lock (held)
            {
                foreach (TcpClient client in held)
                {
                    var upstream = new TcpClient("127.0.0.1", server.Port);
                    client.GetStream().CopyToAsync(upstream.GetStream());
                    upstream.GetStream().CopyToAsync(client.GetStream()).ContinueWith(t => { client.Dispose(); upstream.Dispose(); });
                }
                held.Clear();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (held)
                foreach (TcpClient client in held)
                    client.Dispose();
        }
    }
}
