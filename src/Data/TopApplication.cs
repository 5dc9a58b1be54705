using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace TopApps.Data
{
    /// <summary>
    /// Bindable app entry. Every setter except Icon raises PropertyChanged only when the stored
    /// value actually changes. AppName, AppID, ShortDescription and both icon URLs reject null with
    /// ArgumentNullException; LongDescription and Cost store null as an empty string.
    /// </summary>
    public class TopApplication : INotifyPropertyChanged
    {
        // Types of ID strings that can be passed to Windows Phone
        // Marketplace
        public enum AppIDType {Unknown,GUID,URL}

        // The kind of ID string contained in the AppID property
        private AppIDType _idType = AppIDType.Unknown;

        // Backing stores for icon image locations
        private string _iconPublicUrl;
        private string _iconLocalUrl;

        // The application's icon
        private BitmapImage _icon = null;

        // A flag to indicate if the application is free so we can display
        // a graphic indicating it is
        private bool _isFree = false;

        // True if the application's AppID property contains a web URL
        // (as opposed to a GUID).
        private bool _isWebLink = false;

        // An image which has an "I"-shaped leader toward the Icon image
        // that says, "This is free."  
        private BitmapImage _freeIndicationIcon = null;

        // An application Name that may not contain more than 64 characters.
        private string _appName = "";

        // An application identifier which may be a UrL like
        // "http://www.google.com" up to 1024 characters long or
        // a app ID GUID like 375C7F39-7AA6-4139-BF4F-4424E4579E94.
        private string _appID = "";

        // A short description that may not be longer than 256
        // characters.
        private string _shortDescription = "";

        // A longer description which may not be longer than 1024
        // characters.
        private string _longDescription = "";

        // The cost of the program.  This is a string because an app can
        // sometimes have a cost like "$0.99 a day."  Since each app is
        // singular though, there is never a time when someone would want
        // to sum up costs or presort them.  The string can't be longer than
        // 16 characters.
        private string _cost = "";

        // Property setter and getters, some of which support length checking of
        // the input -- and throwing of Exceptions on failure to comply with
        // these rules

        // These properties have setters that support length checking which
        // gracefully truncates lengthy input without issuing errors, because
        // having excessive lengthy text is common and is not a fatal condition.
        // Nulls, by contrast, will simply not be permitted and an Exception
        // is thrown so the problem can be repaired by the developer.

        // Name: Always shown, limited to 64 characters
        public string AppName
        {
            get
            {
                return _appName;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else
                {
                    string valueToUse = "";

                    if (value.Length > 64)
                    {
                        // Remove(64) keeps the first 64 characters, so a 70-character name is
                        // stored as its first 64. The change check runs on the cut value, so two
                        // names that differ only past character 64 raise no event.
                        valueToUse = value.Remove(64);
                    }
                    else
                    {
                        valueToUse = value;
                    }

                    if (_appName != valueToUse)
                    {
                        this._appName = valueToUse;
                        NotifyPropertyChanged("AppName");
                    }
                }
            }
        }

        // Application identifier: Always shown, limited to 1024 characters;
        // it can be a GUID or a URL
        public string AppID
        {
            get
            {
                return _appID;
            }

            set
            {
                // Figure out content based on input
                string valueToUse = "";
                AppIDType guidOrURL = AppIDType.Unknown;

                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (value.Length > 1024)
                {
                    // Unlike the text fields, an overlong ID throws instead of being cut, because
                    // a shortened URL or GUID would name a different target.
                    throw new ArgumentOutOfRangeException("value");
                }
                else
                {
                    valueToUse = value;

                    if( value.ToLower().StartsWith("http://") ||
                        value.ToLower().StartsWith("https://"))
                    {
                        guidOrURL = AppIDType.URL;
                    }
                    else
                    {
                        guidOrURL = AppIDType.GUID;
                    }
                }

                // Update appID and related information
                if (valueToUse != this._appID)
                {
                    // IDType only changes when the ID string itself changes. Setting "" on a new
                    // instance equals the initial "", so IDType stays Unknown.
                    this._appID = valueToUse;
                    // IDType is assigned before the AppID notification, so AppID listeners already
                    // see the matching type.
                    this.IDType = guidOrURL;
                    NotifyPropertyChanged("AppID");
                }
            }
        }

        // The type of ID that appID refers to
        public AppIDType IDType
        {
            get
            {
                return _idType;
            }

            // Setter is available only to AppID (in this class)
            private set
            {
                if (this._idType != value)
                {
                    this._idType = value;
                    NotifyPropertyChanged("IDType");
                }
            }
        }

        // Description: Only shown if enough view space,
        // gracefully truncated at 256 characters
        public string ShortDescription
        {
            get
            {
                return _shortDescription;
            }

            set
            {
                string valueToUse = "";

                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else
                {
                    if (value.Length > 256)
                    {
                        valueToUse = value.Remove(256);
                    }
                    else
                    {
                        valueToUse = value;
                    }

                    if (this._shortDescription != valueToUse)
                    {
                        this._shortDescription = valueToUse;
                        NotifyPropertyChanged("ShortDescription");
                    }
                }
            }
        }

        // Long description: Not displayed
        // Limited to 1024 characters
        public string LongDescription
        {
            get
            {
                return _longDescription;
            }

            set
            {
                string valueToUse = "";

                if (value == null)
                {
                    valueToUse = "";
                }
                else if (value.Length > 1024)
                {
                    valueToUse = value.Remove(1024);
                }
                else
                {
                    valueToUse = value;
                }

                if (_longDescription != valueToUse)
                {
                    _longDescription = valueToUse;
                    NotifyPropertyChanged("LongDescription");
                }
            }
        }

        // The URL for the image to dispay.  Localized image locations are given
        // prefernce over all other locations.
        public string IconUrl
        {
            get
            {
                // Setters never store null, so once IconLocalUrl has been set it always wins. The
                // public URL is used only until then, and both can still be null on a fresh
                // instance.
                if (_iconLocalUrl != null)
                {
                    return _iconLocalUrl;
                }

                return _iconPublicUrl;
            }
        }

        // The URL to the repository image for the icon -- limited to 1024
        // characters, potentially unnecessary checking
        public string IconPublicUrl
        {
            get
            {
                return _iconPublicUrl;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (value.Length > 1024)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                else
                {
                    // It's within the length limit so go ahead and update this value
                    if (_iconPublicUrl != value)
                    {
                        _iconPublicUrl = value;
                        NotifyPropertyChanged("IconPublicUrl");
                    }
                }

            }
        }

        // The local icon location -- limited to 1024 characters;
        // potentially unnecessary checking
        public string IconLocalUrl
        {
            get
            {
                return _iconLocalUrl;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (value.Length > 1024)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                else
                {
                    // It's within the length limit so go ahead and update this value
                    if (_iconLocalUrl != value)
                    {
                        _iconLocalUrl = value;
                        NotifyPropertyChanged("IconLocalUrl");
                    }
                }
            }
        }

        // The image to display as app icon
        public BitmapImage Icon 
        {
            // Reading Icon has side effects. The first read loads the image, and every read
            // refreshes FreeIndicationIcon, so the badge shows IsFree as of the last Icon read
            // rather than following Cost by itself. If the loader gives null, _icon stays null and
            // the next read tries again.
            get
            {
                // Return the icon, loading it in if you have to
                if (_icon == null)
                {
                    // Get an ImageLoader so we can grab one for you in a moment
                    ImageLoader iLoader = ImageLoader.Instance;

                    // Make it so
                    _icon = (BitmapImage)iLoader.GetImage(this, true);
                }

                // Turn on the indication for the free image and then
                // turn it off if it is not free.
                if (IsFree)
                {
                    // The badge is set only once an icon exists, so a free app whose image did not
                    // load shows no badge.
                    if (_icon != null)
                    {
                        FreeIndicationIcon = ImageLoader.GetDefaultImage(
                            "Free_Indicator_Blue.png");
                    }
                }
                else
                {
                    FreeIndicationIcon = null;
                }

                return _icon;
            }

            set
            {
                // There is no equality check here, so every assignment notifies. Assigning null
                // makes the next read load the image again through ImageLoader.
                _icon = value;
                NotifyPropertyChanged("Icon");
            }
        }

        // A string representing the cost of the app -- limited to
        // 16 characters
        public string Cost
        {
            get
            {
                return _cost;
            }

            set
            {
                string valueToUse = "";

                if (value == null)
                {
                    valueToUse = "";
                }
                else if (value.Length > 16)
                {
                    // Cost is cut to its first 16 characters before the free test, so digits past
                    // that point never affect IsFree. For example "$0.00 now, was $1.99" is stored
                    // as "$0.00 now, was $" and counts as free.
                    valueToUse = value.Remove(16);
                }
                else
                {
                    valueToUse = value;
                }

                if (this._cost != valueToUse)
                {
                    this._cost = valueToUse;
                    NotifyPropertyChanged("Cost");

                    // Update the free indication status to reflect the
                    // new cost if what you've been told is correct.
                    IsFree = IsCostZero(this._cost);
                }
            }

        }

        // True if the app is free and newer people will want to know this
        public bool IsFree
        {
            get
            {
                return _isFree;
            }

            // Only the Cost setter changes this, and only when the stored cost text changes.
            private set
            {
                if (this._isFree != value)
                {
                    this._isFree = value;
                    NotifyPropertyChanged("IsFree");
                }
            }
        }

        // True if this is an app listing that serves for somewhere for a web URL
        // to be opened (as opposed to a TopApp); default is false
        public bool IsWebLink
        {
            get
            {
                return _isWebLink;
            }
            private set
            {
                if(this._isWebLink != value)
                {
                    this._isWebLink = value;
                    NotifyPropertyChanged("IsWebLink");
                }
            }
        }

        // Given some assumptions about what a cost value can look like (like its
        // groupings of 0s and such, does a best-effort attempt to figure out if a
        // cost is zero.  A true determination of all the possibilities that can
        // represent true "free" status is not something that can easily be achieved
        // by a pattern match.
        private Boolean IsCostZero(string costValue)
        {
            // Free means the text holds at least one '0' and none of the digits 1-9. "$0.00" and
            // "0" are free; "$0.99", "10", "Free" and "" are not. costValue is never null here,
            // because Cost stores null as "".
            Boolean valueToUse = false;

            // If costValue is empty, is is considered not free, even though
            // an app may use that condition to represent "free"
            if (costValue.Length == 0)
            {
                return false;
            }


            // If there is no zero at all, there can be no
            // free app, so that's an easy way out.
            if (costValue.Contains("0"))
            {
                // Otherwise, test for other numbers
                valueToUse = true;
                string testNumbers = "123456789";
                foreach (char number in testNumbers.ToCharArray())
                {
                    if (costValue.Contains(number.ToString()))
                    {
                        // You know that zero is not numbered here so while
                        // this character in your possible chain may look like
                        // a $0.99 per day cost, you know that it's cost is not
                        // zero
                        valueToUse = false;

                        // Break out since you already decided it's not zero
                        // by virtue of the spanning number.
                        break;
                    }
                }
            }

            return valueToUse;
        }

        // A Free indication image that should be bound to Icon widgets
        public BitmapImage FreeIndicationIcon
        {
            get
            {
                return _freeIndicationIcon;
            }

            private set
            {
                // BitmapImage is compared by reference, so only a different instance, or null,
                // raises the event.
                if (_freeIndicationIcon != value)
                {
                    this._freeIndicationIcon = value;
                    NotifyPropertyChanged("FreeIndicationIcon");
                }
            }
        }

        // The event that gets fired when a property value changes
        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
