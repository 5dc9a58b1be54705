/*
 * Holds the active localized resource object and raises PropertyChanged on every assignment so
 * bindings to LocalizedResources refresh; ResourceFile.Apply finds this instance in the
 * application resources and swaps the object in.
 */
using System.ComponentModel;

namespace TopApps.Localization
{
    public class LocalizedStrings : INotifyPropertyChanged
    {
        private object _localizedResources;

        public object LocalizedResources
        {
            get
            {
                return _localizedResources;
            }
            set
            {
                _localizedResources = value;
                NotifyPropertyChanged("LocalizedResources");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public LocalizedStrings()
        {
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
