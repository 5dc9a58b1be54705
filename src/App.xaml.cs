/*
 * Startup decides the language and location, builds the localization manager, and then either uses
 * cached data or starts a fresh load. Settings, DataManager and MainViewModel are static, created
 * on first access, and shared by every page. The DataManager's load events set LoadCompleted,
 * LoadFailed and the view model's progress flag, then raise DataChanged; changes to the view
 * model's two app lists raise DataChanged too. Settings changes to LocalMode, Language or Location
 * lead back into the localization manager or into clearing and reloading data. Deactivation and
 * closing save both the data state and the settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

using Microsoft.MobilePartner.Utilities;
using Microsoft.Phone.Controls;
using Microsoft.Phone.InteropServices;
using Microsoft.Phone.Shell;

using Microsoft.Devices;

using TopApps.Data;
using TopApps.Localization;
using TopApps.Resources;

namespace TopApps
{
    public partial class App : Application
    {
        #region def

        /// <summary>
        /// Created once at the end of the constructor's localization setup;
        /// Settings_PropertyChanged later writes DesiredLanguage and DesiredLocation into it.
        /// </summary>
        private LocalizationManager localizationManager;

        public PhoneApplicationFrame RootFrame { get; private set; }
        /// <summary>
        /// Guards InitializePhoneApplication so a second call cannot create a second frame or
        /// attach its handlers twice.
        /// </summary>
        private bool phoneApplicationInitialized = false;

        /// <summary>
        /// Relative resource paths that LoadImage reads through Application.GetResourceStream;
        /// GetBackgroundBrush serves them to pages.
        /// </summary>
        private const string landscapeBackgroungImage = "Images\\SELROLIAGradientGrey1_HiRes_Landscape.jpg";
        private const string portraitBackgroungImage = "Images\\SELROLIAGradientGrey1_HiRes_Portrait.jpg";

        /// <summary>
        /// Raised with null sender and null args on load state changes, and with the changed
        /// collection as sender on list changes; args are always null in this class.
        /// </summary>
        public static event EventHandler DataChanged;

        private static Settings _settings;
        /// <summary>
        /// The first access creates the instance; the constructor reads it before wiring its change
        /// handler, so later accesses get the same object.
        /// </summary>
        public static Settings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new Settings();
                }
                return _settings;
            }
        }

        private static DataManager _dataManager;
        /// <summary>
        /// The three load handlers are attached only when the instance is created, so each load
        /// event reaches its static handler exactly once; outside code reaches the manager through
        /// Reload, Refresh, ClearState and HasSavedState.
        /// </summary>
        private static DataManager DataManager
        {
            get
            {
                if (_dataManager == null)
                {
                    _dataManager = new DataManager();
                    _dataManager.LoadStarted += DataManager_LoadStarted;
                    _dataManager.LoadFinished += DataManager_LoadFinished;
                    _dataManager.LoadFailed += DataManager_LoadFailed;
                }
                return _dataManager;
            }
        }

        private static MainViewModel _viewModel = null;
        /// <summary>
        /// Subscribes to both PopularApps and RecommendedApps, so any add, remove or reset in
        /// either list raises DataChanged.
        /// </summary>
        public static MainViewModel ViewModel
        {
            get
            {
                if (_viewModel == null)
                {
                    _viewModel = new MainViewModel();
                    _viewModel.PopularApps.CollectionChanged += Apps_CollectionChanged;
                    _viewModel.RecommendedApps.CollectionChanged += Apps_CollectionChanged;
                }
                return _viewModel;
            }
        }

        /// <summary>
        /// False from Reload or LoadStarted until LoadFinished or LoadFailed; it is true after a
        /// failure as well, so read LoadFailed alongside it.
        /// </summary>
        public static bool LoadCompleted { get; private set; }

        public static bool LoadFailed { get; private set; }

        /// <summary>
        /// Set only in the constructor: when GetLocation returns "NoSupportSIM", or returns
        /// "ReadSIMError" and no saved state exists; once set, the constructor skips loading data.
        /// </summary>
        public static bool SIMFailed { get; private set; }

        public static bool HasSavedState
        {
            get
            {
                return DataManager.HasSavedState;
            }
        }

        #endregion def

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            // A failure here is swallowed so the application still starts; the next initialization
            // call is guarded in the same way.
            try
            {
                Devices.Initialize();
            }
            catch (Exception)
            {
            }

            try
            {
                HybridUtility.Utility.Initialize("TopApps.HybridUtility.dll");
            }
            catch (Exception)
            {
            }

            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            //Locale
            string _language = GetLanguage();
            // Settings_PropertyChanged is not subscribed yet, so this write does not reach the
            // localization manager; that manager is built from the updated value further down.
            if (_language != Settings.Language)
            {
                Settings.Language = _language;
            }

            //sim
            string _Loc;
            // The emulator path skips the SIM read and keeps the stored location unchanged.
            if (Microsoft.Devices.Environment.DeviceType == Microsoft.Devices.DeviceType.Emulator)
            {
                _Loc = Settings.Location;
            }
            else
            {
                _Loc = GetLocation();
                // This value comes from an MCC that GetLocation does not map, or from an exception
                // while reading; the stored location is kept, and the flag stops the data load
                // below.
                if (_Loc == "NoSupportSIM")
                {
                    SIMFailed = true;
                    _Loc = Settings.Location;
                }
                // An empty IMSI keeps the stored location; it counts as a failure only when there
                // is no saved state to show, so with cached data loading still proceeds.
                if (_Loc == "ReadSIMError")
                {
                    _Loc = Settings.Location;
                    if (!DataManager.HasSavedState)
                    {
                        SIMFailed = true;
                        ViewModel.SIMAccessError = true;
                    }
                }
            }

            //SIM 切换
            if (_Loc != Settings.Location)
            {
                // Cached data belongs to the old location, so it is cleared before the new one is
                // stored; for example, stored "AT" with a SIM MCC of "262" gives "DE", which
                // clears state and saves "DE". In the fallback cases _Loc equals the stored value,
                // so this step is skipped.
                DataManager.ClearState();
                Settings.Location = _Loc;
            }

            // Subscribed only after the startup writes above; otherwise those writes would call
            // ClearState and Reload, or touch localizationManager before it exists.
            Settings.PropertyChanged += Settings_PropertyChanged;

            // Fills the view model's assembly name, version and GUID shown elsewhere; failures
            // leave them unset.
            GetAssemblyInfo();

            // Each Location groups ResourceFile entries for one location code: DE and AT each have
            // an "en" and a "de" entry, while GB and NL have only "en". Each entry carries a
            // language, a location, a culture name, a resource set and a data address.
            Collection<Localization.Location> _locations = new Collection<Localization.Location>
            {
                new Localization.Location
                    (
                        "DE",
                        new Collection<ResourceFile>()
                        {
                            new ResourceFile("en", "DE", "de-DE", new AppResources_en_DE(), new Uri("http://www.appguide-de.example/go/topapps_wp7")),
                            new ResourceFile("de", "DE", "de-DE", new AppResources(), new Uri("http://www.appguide-de.example/go/topapps_wp7"))
                        }
                    ),
                new Localization.Location
                    (
                        "AT",
                        new Collection<ResourceFile>()
                        {
                            new ResourceFile("en", "AT", "de-AT", new AppResources_en_AT(), new Uri("http://www.appguide-at.example/go/topapps_windows")),
                            new ResourceFile("de", "AT", "de-AT", new AppResources(), new Uri("http://www.appguide-at.example/go/topapps_windows"))
                        }
                    ),
                new Localization.Location
                    (
                        "GB",
                        new Collection<ResourceFile>()
                        {
                            new ResourceFile("en", "GB", "en-GB", new AppResources(), new Uri("http://api.catalog.example/wnw4p2/v1.0/portals/en/catalogue?max-depth=1"))
                        }
                    ),
                new Localization.Location
                    (
                        "NL",
                        new Collection<ResourceFile>()
                        {
                            new ResourceFile("en", "NL", "nl-NL", new AppResources_en_NL(), new Uri("http://api.catalog.example/wnw4p2/v1.0/portals/nl/catalogue?max-depth=1"))
                        }
                    )
            };
            // Built from the settings as reconciled above; later changes arrive through the
            // DesiredLanguage and DesiredLocation setters in Settings_PropertyChanged.
            localizationManager = new LocalizationManager(Settings.Language, Settings.Location, new ReadOnlyCollection<Localization.Location>(_locations));

            #region local data

            // With a SIM failure no data is loaded at all; the view model's SIMAccessError, which
            // may have been set above, is left for the UI.
            if(App.SIMFailed) return;

            //local data
            bool _isLoadedlocalData = false;

            // Cached state is used unless loading it fails or RefreshNeeded reports it as stale;
            // in either case a full Load runs instead.
            if (DataManager.HasSavedState)
            {
                _isLoadedlocalData = DataManager.LoadCachedState();
                //refresh data
                if (Data.DataManager.RefreshNeeded())
                {
                    _isLoadedlocalData = false;
                }
            }

            if (!_isLoadedlocalData)
            {
                // Load reports through the LoadStarted, LoadFinished and LoadFailed handlers
                // attached in the DataManager getter.
                DataManager.Load();
            }


            #endregion local data
        }

        #region Methods

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += new NavigatedEventHandler(CompleteInitializePhoneApplication);

            // Handle navigation failures
            RootFrame.NavigationFailed += new NavigationFailedEventHandler(RootFrame_NavigationFailed);

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;

        }

        /// <summary>
        /// Outside the debugger a failed navigation is simply ignored here.
        /// </summary>
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        /// <summary>
        /// Clears LoadCompleted and notifies listeners before starting the load, so the UI shows a
        /// loading state even before LoadStarted fires.
        /// </summary>
        public static void Reload()
        {
            LoadCompleted = false;
            if (DataChanged != null) DataChanged(null, null);
            DataManager.Load();
        }

        /// <summary>
        /// Unlike Reload, leaves LoadCompleted and cached state as they are and only starts a load;
        /// the flag changes when the LoadStarted handler runs.
        /// </summary>
        public static void Refresh()
        {
            DataManager.Load();
        }

        /// <summary>
        /// Drops saved data state without starting a new load.
        /// </summary>
        public static void ClearState()
        {
            DataManager.ClearState();
        }

        #endregion Methods

        #region Startup / Closing / Activated / Deactivated Events

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Only a fresh launch resets the main page's scroll offset; Application_Activated
            // leaves it as it was.
            Settings.MainPageScrollOffset = 0;
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Saves both data and settings on deactivation as well as on closing, since a
            // deactivated application may not come back through Closing.
            DataManager.SaveState();
            Settings.Save(false);
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            DataManager.SaveState();
            Settings.Save(false);
        }

        #endregion Startup / Closing / Activated / Deactivated Events

        #region Private Methods

        /// <summary>
        /// The sender is whichever app list changed and is passed through to DataChanged.
        /// </summary>
        private static void Apps_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (DataChanged != null)
                DataChanged(sender, null);
        }

        void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names not listed here are ignored.
            switch (e.PropertyName)
            {
                // Any LocalMode change throws away cached data and reloads.
                case "LocalMode":
                    //data
                    DataManager.ClearState();
                    Reload();
                    return;
                // A language change updates only the localization manager and does not reload
                // data.
                case "Language":
                    localizationManager.DesiredLanguage = Settings.Language;
                    return;
                case "Location":
                    // The reload happens only when the location differs from the manager's desired
                    // one; setting "AT" while the manager wants "DE" clears and reloads, and
                    // setting "AT" again then does nothing.
                    if (localizationManager.DesiredLocation != Settings.Location)
                    {
                        localizationManager.DesiredLocation = Settings.Location;
                        DataManager.ClearState();
                        Reload();
                    }
                    return;
            }
        }

        #endregion Private Methods

        #region Static Methods

        /// <summary>
        /// All three landscape values share one brush; the portrait values and any other value get
        /// the portrait brush.
        /// </summary>
        public static Brush GetBackgroundBrush(PageOrientation orientation)
        {
            switch (orientation)
            {
                case PageOrientation.Landscape:
                case PageOrientation.LandscapeLeft:
                case PageOrientation.LandscapeRight:
                    return LandscapeBackground;
                case PageOrientation.Portrait:
                case PageOrientation.PortraitDown:
                case PageOrientation.PortraitUp:
                default:
                    return PortraitBackground;
            }
        }

        /// <summary>
        /// Created on first request and cached for the application's lifetime; if the image fails
        /// to load, the brush keeps whatever LoadImage returned.
        /// </summary>
        private static ImageBrush _landscapeBackground = null;
        private static ImageBrush LandscapeBackground
        {
            get
            {
                if (_landscapeBackground == null)
                {
                    _landscapeBackground = new ImageBrush()
                    {
                        ImageSource = LoadImage(new Uri(landscapeBackgroungImage, UriKind.Relative))
                    };
                }
                return _landscapeBackground;
            }
        }

        private static ImageBrush _portraitBackground = null;
        private static ImageBrush PortraitBackground
        {
            get
            {
                if (_portraitBackground == null)
                {
                    _portraitBackground = new ImageBrush()
                    {
                        ImageSource = LoadImage(new Uri(portraitBackgroungImage, UriKind.Relative))
                    };
                }
                return _portraitBackground;
            }
        }

        /// <summary>
        /// Any exception is swallowed, so depending on where it happens the result is null or a
        /// BitmapImage with no source set; callers must accept both.
        /// </summary>
        public static BitmapImage LoadImage(Uri imageSource)
        {
            BitmapImage _image = null;
            try
            {
                System.Windows.Resources.StreamResourceInfo _streamInfo = Application.GetResourceStream(imageSource);

                _image = new BitmapImage();
                _image.SetSource(_streamInfo.Stream);
            }
            catch
            {
            }

            return _image;
        }

        #endregion Static Methods

        /// <summary>
        /// Only breaks into an attached debugger; the handler does not mark the exception as
        /// handled.
        /// </summary>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        private string GetLanguage()
        {
            // Yields codes such as "de" or "en", matching the language field of the ResourceFile
            // entries.
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Returns "DE" for MCC "262", "AT" for "232", "ReadSIMError" for an empty IMSI, and
        /// "NoSupportSIM" for any other MCC or any exception.
        /// </summary>
        private string GetLocation()
        {
            string _location = "NoSupportSIM";
            string _mcc;

            try
            {
                IMSIInfo _IMSIInfo = new IMSIInfo();
                // An empty IMSI returns before the MCC is read, which keeps a read failure apart
                // from an unmapped MCC.
                if (_IMSIInfo.IMSI == "") return "ReadSIMError";

                _mcc = _IMSIInfo.MCC;

                switch (_mcc)
                {
                    case "262":
                        _location = "DE";
                        break;
                    case "232":
                        _location = "AT";
                        break;
                }
            }
            catch
            {
            }

            return _location;
        }

        /// <summary>
        /// Clears LoadCompleted but leaves LoadFailed from the previous run until the load ends.
        /// </summary>
        private static void DataManager_LoadStarted(object sender, EventArgs e)
        {
            LoadCompleted = false;
            ViewModel.IndeterminateLoadInProgress = true;
            if (DataChanged != null)
                DataChanged(null, null);
        }

        /// <summary>
        /// LoadCompleted is set to true even on failure, so pages stop waiting and check
        /// LoadFailed.
        /// </summary>
        private static void DataManager_LoadFailed(object sender, EventArgs e)
        {
            LoadCompleted = true;
            LoadFailed = true;
            ViewModel.IndeterminateLoadInProgress = false;
            if (DataChanged != null)
                DataChanged(null, null);
        }

        /// <summary>
        /// Clears any earlier LoadFailed, so a successful retry removes the failure state.
        /// </summary>
        private static void DataManager_LoadFinished(object sender, EventArgs e)
        {
            LoadCompleted = true;
            LoadFailed = false;
            ViewModel.IndeterminateLoadInProgress = false;
            if (DataChanged != null)
                DataChanged(null, null);
        }

        /// <summary>
        /// Splitting on comma forms and on the "Version=", "Culture=" and "PublicKeyToken=" labels
        /// turns "Name, Version=X, Culture=Y, PublicKeyToken=Z" into ["Name", "X", "Y", "Z"], so
        /// index 0 is the name and index 1 the version text.
        /// </summary>
        private void GetAssemblyInfo()
        {
            try
            {
                Assembly _thisAssembly = Assembly.GetExecutingAssembly();
                string _fullName = _thisAssembly.FullName;
                string[] _splitted = _fullName.Split(new string[] { " , ", ", ", " ,", ",", "Version=", "Culture=", "PublicKeyToken=" }, StringSplitOptions.RemoveEmptyEntries);
                if (_splitted.Length > 1)
                {
                    ViewModel.AssemblyName = _splitted[0];
                    ViewModel.AssemblyVersion = _splitted[1];
                }

                // The GUID attribute is optional; if it is absent, AssemblyGuid is left unset.
                var _objectAttributes = _thisAssembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), false);
                if (_objectAttributes.Length > 0)
                {
                    ViewModel.AssemblyGuid = ((System.Runtime.InteropServices.GuidAttribute)_objectAttributes[0]).Value;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
