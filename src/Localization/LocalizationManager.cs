/*
 * Chooses which localized resource set the app uses, from a desired language, a desired location
 * and a fixed list of locations. The constructor validates its inputs and selects at once; giving
 * DesiredLanguage or DesiredLocation a new value selects again. A choice only takes effect when
 * the chosen ResourceFile applies itself successfully, after which ResourceFile is updated and
 * ResourceChanged is raised.
 */
using System;
using System.Collections.ObjectModel;

namespace TopApps.Localization
{
    public class LocalizationManager
    {        
        public ReadOnlyCollection<Location> Locations { get; private set; }

        public event EventHandler ResourceChanged;

        private string _desiredLanguage;
        private string _desiredLocation;

        public LocalizationManager(string desiredLanguage, string desiredLocation, ReadOnlyCollection<Location> locations) {
            #region Parameter checks

            // check desiredLanguage format
            if (desiredLanguage.Length != 2 || desiredLanguage != desiredLanguage.ToLower()) {
                throw new ArgumentOutOfRangeException("language", "Language must be in format xx");
            }

            // check desiredLocation format
            if (desiredLocation.Length != 2 || desiredLocation != desiredLocation.ToUpper()) {
                throw new ArgumentOutOfRangeException("location", "Location must be in format XX");
            }

            // check locations
            if (locations == null) {
                throw new ArgumentNullException("locations");
            }

            #endregion

            _desiredLanguage = desiredLanguage;
            _desiredLocation = desiredLocation;
           
            Locations = locations;
            // Runs before any caller can attach to ResourceChanged, so outside handlers never see
            // this first selection.
            SelectResource();
        }

        public string DesiredLanguage
        {
            get
            {
                return _desiredLanguage;
            }
            set
            {
                // Only a different value triggers reselection; unlike the constructor, this setter
                // does not check the xx format.
                if (value != _desiredLanguage)
                {
                    _desiredLanguage = value;
                    SelectResource();
                }
            }
        }

        public string DesiredLocation
        {
            get
            {
                return _desiredLocation;
            }
            set
            {
                // Same rule as DesiredLanguage: no format check, and reselection only on change.
                if (value != _desiredLocation)
                {
                    _desiredLocation = value;
                    SelectResource();
                }
            }
        }

        public ResourceFile ResourceFile { get; private set; }

        public string SelectedLanguage
        {
            get
            {
                // Null until a resource file has applied, for example when Locations is empty, so
                // the desired value is reported instead.
                if (ResourceFile == null)
                {
                    return DesiredLanguage;
                }

                return ResourceFile.Language;
            }
        }

        public string SelectedLocation
        {
            get
            {
                if (ResourceFile == null)
                {
                    return DesiredLocation;
                }

                return ResourceFile.Location;
            }
        }

        private void SelectResource()
        {
            // With no locations nothing is chosen and ResourceFile keeps its previous value.
            if (Locations.Count == 0)
            {
                return;
            }

            string locationName;

            // Desired Location > First Configured Location
            Location matchedLocation = null;

            foreach (Location loc in Locations)
            {
                if (loc.Name == DesiredLocation)
                {
                    matchedLocation = loc;
                    break;
                }
            }

            // Falls back to the first configured location; for example, a desired AT with
            // locations DE and US picks DE.
            if (matchedLocation == null)
            {
                matchedLocation = Locations[0];
            }

            locationName = matchedLocation.Name;

            ResourceFile matchedResourceFile = null;

            foreach (ResourceFile resourceFile in matchedLocation.ResourceFiles)
            {
                // Both fields must match, so a file whose Location differs from its container's
                // name is never chosen by language.
                if (resourceFile.Location == locationName && resourceFile.Language == DesiredLanguage)
                {
                    matchedResourceFile = resourceFile;
                    break;
                }
            }

            if (matchedResourceFile == null)
            {
                // Location's constructor rejects an empty file list, so this falls back to that
                // location's first file.
                matchedResourceFile = matchedLocation.ResourceFiles[0];
            }

            // If Apply fails, ResourceFile stays as it was and no event is raised, though Apply
            // may already have changed part of the app state.
            if (matchedResourceFile.Apply())
            {
                ResourceFile = matchedResourceFile;
                if (ResourceChanged != null)
                {
                    ResourceChanged(this, null);
                }
            }
        }
    }
}
