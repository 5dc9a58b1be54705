/*
 * Holds the state the pages bind to: the popular and recommended app lists, the selected app,
 * flags for two kinds of loading indicator, progress bar values and assembly details. Setters
 * raise PropertyChanged only when the value differs. Every notification is posted to the UI
 * dispatcher, which lets ImageLoader set progress values from download callbacks.
 * ProgressMaximumValue also drives DeterminateLoadInProgress, which has no public setter.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace TopApps.Data
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private bool _indeterminateLoadInProgress;
        private bool _determinateLoadInProgress;
        private string _assemblyName = "";
        private string _assemblyVersion = "";
        private string _assemblyGuid = "";
        private double _progressMaximumValue;
        private double _progressCurrentValue;

        public MainViewModel()
        {
            // The collections are created once and their setters are private, so bindings to them
            // keep pointing at the same objects.
            PopularApps = new ObservableCollection<TopApplication>();
            RecommendedApps = new ObservableCollection<TopApplication>();
        }

        public ObservableCollection<TopApplication> PopularApps { get; private set; }

        public ObservableCollection<TopApplication> RecommendedApps { get; private set; }

        public TopApplication SelectedApp { get; set; }

        /// <summary>
        /// Whether there are popular apps.
        /// </summary>
        public bool HasPopularApps
        {
            // Computed on every read, and this class raises no PropertyChanged for it or
            // HasRecommendedApps, so a binding shows a new value only when something else
            // refreshes it.
            get
            {
                return PopularApps.Count > 0;
            }
        }

        /// <summary>
        /// Whether there are recommended apps.
        /// </summary>
        public bool HasRecommendedApps
        {
            get
            {
                return RecommendedApps.Count > 0;
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification.
        /// </summary>
        public bool SIMAccessError { get; set; }

        public bool IndeterminateLoadInProgress
        {
            get
            {
                return _indeterminateLoadInProgress;
            }
            set
            {
                if (value != _indeterminateLoadInProgress)
                {
                    _indeterminateLoadInProgress = value;
                    NotifyPropertyChanged("IndeterminateLoadInProgress");
                }
            }
        }

        public bool DeterminateLoadInProgress
        {
            get
            {
                return _determinateLoadInProgress;
            }
            // Set only from ProgressMaximumValue, so the determinate indicator is on exactly while
            // the maximum is above zero.
            private set
            {
                if (value != _determinateLoadInProgress)
                {
                    _determinateLoadInProgress = value;
                    NotifyPropertyChanged("DeterminateLoadInProgress");
                }
            }
        }

        public double ProgressMaximumValue
        {
            get
            {
                return _progressMaximumValue;
            }
            set
            {
                if (value != _progressMaximumValue)
                {
                    _progressMaximumValue = value;
                    NotifyPropertyChanged("ProgressMaximumValue");
                }

                // Re-evaluated on every set, even when the value is unchanged: setting 10 turns
                // the flag on, and ImageLoader's batch reset to 0 turns it off.
                DeterminateLoadInProgress = value > 0;
            }
        }

        /// <summary>
        /// Progress Bar current value.
        /// </summary>
        public double ProgressCurrentValue
        {
            get
            {
                return _progressCurrentValue;
            }
            set
            {
                if (value != _progressCurrentValue)
                {
                    _progressCurrentValue = value;
                    NotifyPropertyChanged("ProgressCurrentValue");
                }
            }
        }

        public string AssemblyName
        {
            get
            {
                return _assemblyName;
            }
            set
            {
                if (value != _assemblyName)
                {
                    _assemblyName = value;
                    NotifyPropertyChanged("AssemblyName");
                }
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return _assemblyVersion;
            }
            set
            {
                if (value != _assemblyVersion)
                {
                    _assemblyVersion = value;
                    NotifyPropertyChanged("AssemblyVersion");
                }
            }
        }

        public string AssemblyGuid
        {
            get
            {
                return _assemblyGuid;
            }
            set
            {
                if (value != _assemblyGuid)
                {
                    _assemblyGuid = value;
                    NotifyPropertyChanged("AssemblyGuid");
                }
            }
        }

        /// <summary>
        /// IsDebugAssembly and BuildInfo return fixed values, so they never raise notifications.
        /// </summary>
        public bool IsDebugAssembly
        {
            get { return false; }
        }

        public string BuildInfo
        {
            get { return ""; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify the app that a property has changed.
        private void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied first, so the null check and the later call use the same
            // delegate even if subscribers change in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // BeginInvoke queues the notification on the UI thread and returns at once, so
                // listeners see it after the setter has finished, possibly after later sets.
                Deployment.Current.Dispatcher.BeginInvoke(() => handler(this, new PropertyChangedEventArgs(propertyName)));
            }
        }
    }
}
