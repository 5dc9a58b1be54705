/*
 * Stores the app's preferences, cookies and UI state as typed properties over the isolated-storage
 * application settings dictionary. Each stored-setting getter goes through GetKey, which returns
 * the stored value or the supplied default without writing that default back. Each setter goes
 * through SetKey, which stores the value, marks the instance dirty and raises PropertyChanged with
 * the key name, which matches the property name. Nothing reaches disk until Save is called, and
 * RestoreDefaults clears the dictionary and re-announces every listed key.
 */
using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;

namespace TopApps.Data {
	public class Settings : INotifyPropertyChanged {
		private const string LocalModeProperty = "LocalMode";
		private const string WelcomeMessageShownProperty = "WelcomeMessageShown";
		private const string WelcomeMessageDisabledProperty = "WelcomeMessageDisabled";
		private const string WelcomeMessageAlwaysOnProperty = "WelcomeMessageAlwaysOn";
		private const string DebugRefreshButtonProperty = "DebugRefreshButton";
		private const string DataSourceProperty = "DataSource";
		private const string UserAgentHeaderProperty = "UserAgentHeader";
		private const string LastSaveDateProperty = "LastSaveDate";
		private const string RefreshDaysProperty = "RefreshDays";

        private const string LanguageProperty = "Language";
        private const string LocationProperty = "Location";

		private const string LatestVersionProperty = "LatestVersion";
		private const string UpdateOfferedProperty = "UpdateOffered";

		private const string AppIDProperty = "AppID";

		private const string WnWCookie1Property = "WnWCookie1";
		private const string WnWCookie2Property = "WnWCookie2";

		private const string MainPageScrollOffsetProperty = "MainPageScrollOffset";

		/// <summary>
		/// Filled on first access by ApplicationSettings, so all calls share one dictionary
		/// instance.
		/// </summary>
		private IsolatedStorageSettings _applicationSettings;
		/// <summary>
		/// Set by each successful SetKey and cleared only by a successful Save; it lives in memory
		/// only and RestoreDefaults does not reset it.
		/// </summary>
		private bool _hasUnsavedData;

		public Settings() {}

		private IsolatedStorageSettings ApplicationSettings {
			get {
				if (_applicationSettings == null) {
					_applicationSettings = IsolatedStorageSettings.ApplicationSettings;
				}
				return _applicationSettings;
			}
		}

		public bool LocalMode {
			get { return (bool)GetKey(LocalModeProperty, false); }
			set { SetKey(LocalModeProperty, value); }
		}

		public bool WelcomeMessageShown {
			get { return (bool)GetKey(WelcomeMessageShownProperty, false); }
			set { SetKey(WelcomeMessageShownProperty, value); }
		}

		public bool WelcomeMessageDisabled {
			get { return (bool)GetKey(WelcomeMessageDisabledProperty, false); }
			// Disabled and AlwaysOn exclude each other: turning one on first turns the other off,
			// while turning one off leaves the other alone. The nested setter receives false, so
			// it does not call back into this one.
			set {
				if (value) {
					WelcomeMessageAlwaysOn = false;
				}
				SetKey(WelcomeMessageDisabledProperty, value);
			}
		}

		public bool WelcomeMessageAlwaysOn {
			get { return (bool)GetKey(WelcomeMessageAlwaysOnProperty, false); }
			set {
				if (value) {
					WelcomeMessageDisabled = false;
				}
				SetKey(WelcomeMessageAlwaysOnProperty, value);
			}
		}

		public bool DebugRefreshButton {
			get { return (bool)GetKey(DebugRefreshButtonProperty, false); }
			set { SetKey(DebugRefreshButtonProperty, value); }
		}

		public Uri DataSource {
			get { return (Uri)GetKey(DataSourceProperty, new Uri("http://api.catalog.example/wnw4p2/v1.0/portals/de/catalogue?max-depth=1")); }
			set { SetKey(DataSourceProperty, value); }
		}

		public string UserAgentHeader {
			get { return (string)GetKey(UserAgentHeaderProperty, "TopAppsWP7"); }
			set { SetKey(UserAgentHeaderProperty, value); }
		}

		public DateTime LastSaveDate {
			// With no stored value this returns the current time on every read, so an unset date
			// always looks fresh.
			get { return (DateTime)GetKey(LastSaveDateProperty, DateTime.Now); }
			set { SetKey(LastSaveDateProperty, value); }
		}

		public int RefreshDays {
			get { return (int)GetKey(RefreshDaysProperty, 1); }
			set { SetKey(RefreshDaysProperty, value); }
		}

		public string LatestVersion {
			// The default argument is read from the view model on every get, even when a stored
			// value exists, because it is evaluated before GetKey runs.
			get { return (string)GetKey(LatestVersionProperty, App.ViewModel.AssemblyVersion); }
			set { SetKey(LatestVersionProperty, value); }
		}

		public bool UpdateOffered {
			get { return (bool)GetKey(UpdateOfferedProperty, true); }
			set { SetKey(UpdateOfferedProperty, value); }
		}

        public string Language {
            get { return (string)GetKey(LanguageProperty, "de"); }
            set { SetKey(LanguageProperty, value); }
        }

        public string Location {
            get { return (string)GetKey(LocationProperty, "DE"); }
            set { SetKey(LocationProperty, value); }
        }

		public Cookie WnWCookie1 {
			get { return (Cookie)GetKey(WnWCookie1Property, null); }
			set { SetKey(WnWCookie1Property, value); }
		}

		public Cookie WnWCookie2 {
			get { return (Cookie)GetKey(WnWCookie2Property, null); }
			set { SetKey(WnWCookie2Property, value); }
		}

		public double? MainPageScrollOffset {
			// The boxed 0.0 default unboxes to a double?, while a stored null comes back as null
			// rather than 0.
			get { return (double?)GetKey(MainPageScrollOffsetProperty, 0.0); }
			set { SetKey(MainPageScrollOffsetProperty, value); }
		}

		#region GetKey and SetKey

		internal object GetKey(string key, object defaultValue) {
			if (ApplicationSettings.Contains(key)) {
				// The catch covers the key disappearing between Contains and the indexer, in which
				// case the default is returned.
				try { return (ApplicationSettings[key]); } catch (System.Collections.Generic.KeyNotFoundException) { }
			}
			return defaultValue;
		}

		internal void SetKey(string key, object value) {
			if (ApplicationSettings.Contains(key)) {
				// This compares object references, so boxed values such as bool or int always
				// count as changed even when equal, and each such set marks data unsaved and
				// raises PropertyChanged.
				if (ApplicationSettings[key] != value) {
					// Any failure is swallowed, leaving the dirty flag unset and listeners
					// unnotified, as if the set never happened.
					try {
						ApplicationSettings[key] = value;
						HasUnsavedData = true;
                        NotifyPropertyChanged(key);
                    } catch {}
				}
			} else {
				try {
					ApplicationSettings.Add(key, value);
					HasUnsavedData = true;
                    NotifyPropertyChanged(key);
                } catch {}
			}
		}

		public bool HasUnsavedData {
			get { return _hasUnsavedData; }
			private set { _hasUnsavedData = value; }
		}

		/// <summary>
		/// Writes only when something changed or enforce is true; returns true only after a
		/// successful write, and false both when there was nothing to do and when Save threw.
		/// </summary>
		public bool Save(bool enforce = false) {
			if (enforce || HasUnsavedData) {
				try {
					ApplicationSettings.Save();
					HasUnsavedData = false;
					return true;
				} catch { }
			}        
			return false;
		}

		#endregion

        /// <summary>
        /// Names re-announced by RestoreDefaults; each is also the property name listeners receive.
        /// </summary>
        private string[] keyNames = { LocalModeProperty, WelcomeMessageShownProperty, WelcomeMessageDisabledProperty, WelcomeMessageAlwaysOnProperty, DebugRefreshButtonProperty, DataSourceProperty, UserAgentHeaderProperty, LastSaveDateProperty, RefreshDaysProperty, LanguageProperty, LocationProperty, LatestVersionProperty, UpdateOfferedProperty, AppIDProperty, WnWCookie1Property, WnWCookie2Property, MainPageScrollOffsetProperty };

        public void RestoreDefaults() {
            // Clears every stored entry, not just these keys, so all getters fall back to their
            // defaults; nothing is written to disk here.
            ApplicationSettings.Clear();
            foreach (string x in keyNames)
                NotifyPropertyChanged(x);
		}

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
	}
}
