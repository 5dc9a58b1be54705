/*
 * Pairs a two-character location name with the resource files available for it, validating both on
 * construction.
 */
using System;
using System.Collections.ObjectModel;

namespace TopApps.Localization
{
    public class Location
    {
        private string _name;
        private Collection<ResourceFile> _resourceFiles;

        /// <summary>
        /// Only the name's length is checked, not its case, while LocalizationManager compares it
        /// to DesiredLocation with exact, case-sensitive equality.
        /// </summary>
        public Location(string name, Collection<ResourceFile> resourceFiles)
        {
            // name
            if (name.Length != 2)
            {
                throw new ArgumentOutOfRangeException("name");
            }
            // resourceFiles
            if (resourceFiles == null)
            {
                throw new ArgumentNullException("resourceFiles");
            }
            if (resourceFiles.Count == 0)
            {
                throw new ArgumentOutOfRangeException("resourceFiles");
            }

            _name = name;
            // Keeps the caller's collection itself, so later changes to it show through
            // ResourceFiles and DefaultResourceFile.
            _resourceFiles = resourceFiles;
        }

        public string Name { get { return _name; } }

        public Collection<ResourceFile> ResourceFiles { get { return _resourceFiles; } }

        public ResourceFile DefaultResourceFile { get { return _resourceFiles[0]; } }
    }
}
