/*
 * Loads an app catalogue XML feed from one of three places: a cache file in isolated storage, a
 * bundled offline file, or an HTTP GET. It then turns the feed into the popular and recommended
 * app lists on the view model. Loads go through BeginLoad and EndLoad, which share the static
 * loadInProgress flag so only one load runs at a time; LoadCachedState sets that flag itself and
 * raises no events. A successful load marks fresh data as unsaved, fills the lists and checks the
 * feed for a newer version of this app, and SaveState later writes the document back to the cache
 * file. Settings and view-model changes are posted to the UI dispatcher, because ResponseReady
 * runs as an asynchronous request callback.
 */
using System;

using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using TopApps.Resources;
using System.Xml.Linq;
using System.Windows.Threading;

namespace TopApps.Data
{
    public class DataManager
    {
        /* ================================ */
        #region Constants

        const string savedStateFilename = "cache.xml";
        /// <summary>
        /// Relative path handed straight to XDocument.Load by LoadStaticState; it is not read from
        /// isolated storage.
        /// </summary>
        const string staticStateUri = "OfflineData/Datafeed.xml";
        /// <summary>
        /// Category ids are compared upper-cased in FindApps, so "latest" in the feed also matches
        /// this tag.
        /// </summary>
        const string popularAppsTag = "LATEST";
        const string recommendedAppsTag = "RECOMMENDED";

        #endregion
        /* ================================ */
        #region Data

        internal XDocument xmlDoc;

        /// <summary>
        /// None means idle; the other values record which source the current load uses, and EndLoad
        /// reads it to decide whether the result must be saved.
        /// </summary>
        internal enum LoadOperation { None, FromCachedState, FromStaticState, FromWeb }

        /// <summary>
        /// Static, so the busy state is shared by every DataManager instance, not just this one.
        /// </summary>
        static LoadOperation loadInProgress = LoadOperation.None;

        ImageLoader imageLoader;

        #endregion
        /* ================================ */
        #region Events

        public event EventHandler LoadStarted;
        /// <summary>
        /// Raised synchronously from EndLoad on whatever thread finished the load, which for web
        /// loads is the response callback; LoadFailed is posted to the dispatcher instead.
        /// </summary>
        public event EventHandler LoadFinished;
        public event EventHandler LoadFailed;

        #endregion
        /* ================================ */
        #region Private members

        internal DataManager()
        {
            // The loader is a shared singleton, and its events pass the TopApplication whose icon
            // was requested as the sender.
            imageLoader = ImageLoader.Instance;
            imageLoader.LoadFinished += new EventHandler(imageLoader_LoadFinished);
            imageLoader.LoadFailed += new EventHandler(imageLoader_LoadFailed);
        }

        #endregion
        /* ================================ */
        #region Public members

        public void Load()
        {
            // Load never reads the cache file; callers use LoadCachedState for that.
            if (App.Settings.LocalMode)
                LoadStaticState();
            else
                LoadFromWeb(App.Settings.DataSource, App.Settings.UserAgentHeader);
        }

        public void ClearState()
        {
            // Resetting this makes the next HasSavedState read check the disk again. Any storage
            // error is swallowed, and in that case the cookies below are not cleared.
            savedStateKnown = false;
            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                    if (file.FileExists(savedStateFilename))
                        file.DeleteFile(savedStateFilename);

                App.Settings.WnWCookie1 = null;
                App.Settings.WnWCookie2 = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Replaced on every web load that gets past argument checks and BeginLoad.
        /// </summary>
        public HttpWebRequest Request { get; private set; }

        bool _hasUnsavedData;
        /// <summary>
        /// Set to true by EndLoad after a bundled or web load, and cleared only when SaveState has
        /// written the document without error.
        /// </summary>
        public bool HasUnsavedData
        {
            get { return _hasUnsavedData; }
            private set { _hasUnsavedData = value; }
        }

        bool savedStateKnown = false;
        bool _hasSavedState = false;

        public bool HasSavedState
        {
            get
            {
                // The file check runs once and is cached until SaveState or ClearState resets
                // savedStateKnown. If storage throws, the flag stays set and the previous value of
                // _hasSavedState is returned.
                if (savedStateKnown)
                    return _hasSavedState;

                savedStateKnown = true;
                try
                {
                    using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                        _hasSavedState = file.FileExists(savedStateFilename);
                }
                catch (Exception) { }
                return _hasSavedState;
            }
        }

        public bool IsLoading { get { return loadInProgress != LoadOperation.None; } }

        #endregion
        /* ================================ */
        #region Internal members

        internal bool BeginLoad(LoadOperation mode)
        {
            // A busy manager refuses the request without raising LoadStarted, and callers return
            // on false.
            if (loadInProgress != LoadOperation.None)
                return false;
            loadInProgress = mode;
            if (LoadStarted != null)
                LoadStarted(this, null);
            return true;
        }

        /// <summary>
        /// LoadFinished fires before the lists are refilled; that refill is itself only queued on
        /// the dispatcher. The busy flag is cleared last, so IsLoading stays true through
        /// PopulateData and CheckUpdateInfo.
        /// </summary>
        internal void EndLoad(bool success)
        {
            if (success)
            {
                if (LoadFinished != null)
                    LoadFinished(this, null);
                // Only fresh data needs saving; a cache load never reaches EndLoad and so leaves
                // HasUnsavedData as it was.
                if (loadInProgress == LoadOperation.FromStaticState ||
                    loadInProgress == LoadOperation.FromWeb)
                    HasUnsavedData = true;

                PopulateData();
                CheckUpdateInfo();
            }
            else
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (LoadFailed != null)
                        LoadFailed(this, null);
                });

            loadInProgress = LoadOperation.None;
        }

        /// <summary>
        /// Synchronous and silent: it raises no events, and it returns false if a load is running,
        /// the file is missing, or the XML does not parse.
        /// </summary>
        internal bool LoadCachedState()
        {
            if (loadInProgress != LoadOperation.None)
                return false;
            loadInProgress = LoadOperation.FromCachedState;

            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                using (IsolatedStorageFileStream stream = file.OpenFile(savedStateFilename, FileMode.Open))
                {
                    xmlDoc = XDocument.Load(stream);
                    PopulateData();
                    // The flag must be cleared here, since this return skips the catch block that
                    // clears it on failure.
                    loadInProgress = LoadOperation.None;
                    return true;
                }
            }
            catch (Exception) { loadInProgress = LoadOperation.None; }

            return false;
        }

        /// <summary>
        /// The bundled feed counts as valid only if its root is catalogue-category with a positive
        /// available-widgets count; "0" or a non-number gives EndLoad(false).
        /// </summary>
        internal bool LoadStaticState()
        {
            if (BeginLoad(LoadOperation.FromStaticState) == false)
                return false;

            bool success = false;
            try
            {
                xmlDoc = XDocument.Load(staticStateUri);

                // XDocument.Element returns the root only if its name matches, so a different root
                // or a missing attribute throws a NullReferenceException, which is caught below
                // and ends the load as a failure.
                string availableWidgets =
                    xmlDoc.Element("catalogue-category").Attribute("available-widgets").Value;
                if (Int32.Parse(availableWidgets) > 0)
                    success = true;
            }
            catch (Exception) { }

            EndLoad(success);
            return success;
        }

        internal void SaveState()
        {
            // Nothing is written unless a document exists and it came from a bundled or web load
            // not yet saved.
            if (xmlDoc == null)
                return;
            if (HasUnsavedData == false)
                return;

            // The file is about to change, so the next HasSavedState read must look at the disk
            // again.
            savedStateKnown = false;
            try
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (file.FileExists(savedStateFilename))
                        try
                        {
                            file.DeleteFile(savedStateFilename);
                        }
                        catch (Exception) { }

                    using (IsolatedStorageFileStream stream = file.CreateFile(savedStateFilename))
                    {
                        try
                        {
                            xmlDoc.Save(stream);
                            HasUnsavedData = false;
                        }
                        catch (Exception) { }

                        // Settings are touched only on the UI thread, and LastSaveDate drives
                        // RefreshNeeded, so it moves only when the feed was written.
                        if (HasUnsavedData == false)
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                            {
                                App.Settings.LastSaveDate = DateTime.Now;
                            }
                            );
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The arguments are checked before BeginLoad, so a bad argument throws without marking a
        /// load in progress or raising events.
        /// </summary>
        internal void LoadFromWeb(Uri source, string userAgent)
        {
            if (source == null)
                throw new ArgumentNullException("source", "Source Uri cannot be null");
            if (userAgent == null)
                throw new ArgumentNullException("userAgent", "A valid value must be specified for User-Agent");
            if (userAgent.Length == 0)
                throw new ArgumentOutOfRangeException("userAgent",
                    "A valid value must be specified for User-Agent");

            if (BeginLoad(LoadOperation.FromWeb) == false)
                return;

            try
            {
                Request = (HttpWebRequest)WebRequest.Create(source);
                Request.Method = "GET";
                // Each request gets a new container, seeded with at most the two cookies kept from
                // the previous response.
                Request.CookieContainer = new CookieContainer();
                if (App.Settings.WnWCookie1 != null)
                    Request.CookieContainer.Add(source, App.Settings.WnWCookie1);
                if (App.Settings.WnWCookie2 != null)
                    Request.CookieContainer.Add(source, App.Settings.WnWCookie2);
            }
            catch (Exception)
            {
                EndLoad(false);
                return;
            }

            try
            {
                // If the header cannot be set, the error is ignored and the request is still sent.
                Request.Headers["User-Agent"] = userAgent;
            }
            catch (Exception) { }

            try
            {
                // The request is passed as the async state, so ResponseReady reads it from there
                // rather than from the Request property.
                Request.BeginGetResponse(ResponseReady, Request);
            }
            catch (Exception)
            {
                EndLoad(false);
            }
        }

        /// <summary>
        /// Runs as the BeginGetResponse callback. EndGetResponse throws a WebException for failed
        /// connections and error statuses, which ends the load as failed.
        /// </summary>
        internal void ResponseReady(IAsyncResult asynchronousResult)
        {
            HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
            HttpWebResponse webResponse;

            try
            {
                webResponse = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                // Keeps only the first two response cookies. The counter starts at 1, so with
                // three cookies the first goes to cookie1 and the second to cookie2, and the loop
                // breaks on the third.
                int cookieCount = 1;
                Cookie cookie1 = null;
                Cookie cookie2 = null;
                foreach (Cookie cookie in webResponse.Cookies)
                {
                    if (cookieCount == 1)
                        cookie1 = cookie;
                    else if (cookieCount == 2)
                        cookie2 = cookie;
                    else
                        break;

                    cookieCount++;
                }

                // A slot with no new cookie keeps the cookie saved earlier, because null values
                // are not written.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (cookie1 != null)
                        App.Settings.WnWCookie1 = cookie1;
                    if (cookie2 != null)
                        App.Settings.WnWCookie2 = cookie2;
                }
                );
            }
            catch (Exception)
            {
                EndLoad(false);
                return;
            }

            bool success = false;
            // Any status other than OK, or a body without a positive available-widgets count,
            // leaves success false.
            if (webResponse.StatusCode == HttpStatusCode.OK)
            {
                StreamReader reader = new StreamReader(webResponse.GetResponseStream());
                string source = reader.ReadToEnd();
                try
                {
                    xmlDoc = XDocument.Parse(source);

                    string availableWidgets =
                        xmlDoc.Element("catalogue-category").Attribute("available-widgets").Value;
                    if (Int32.Parse(availableWidgets) > 0)
                        success = true;
                }
                catch (Exception) { }
            }
            
            EndLoad(success);
        }

        /// <summary>
        /// Builds a lazy query over every catalogue-category whose category-id matches
        /// case-insensitively. It keeps widget definitions that have a title other than this app's
        /// name and have shortdesc, icon and resource extensions with values. Cost and
        /// LongDescription are null when their extension or its value is missing. Because the query
        /// is lazy, a missing category-id or name element throws only when the result is
        /// enumerated, and each enumeration builds new TopApplication objects.
        /// </summary>
        internal static IEnumerable<TopApplication> FindApps(XDocument doc, string category)
        {
            string myApp = AppResources.AppName;

            var apps = from catalogueCategory in doc.Root.Descendants("catalogue-category")
                       where catalogueCategory.Element("category-id").Value.ToUpper() == category.ToUpper()
                       from widgetDefinition in catalogueCategory.Descendants("widget-definition")
                       where widgetDefinition.Element("title") != null
                              && widgetDefinition.Element("title").Value != myApp
                              && widgetDefinition.Elements("static-extensions").Elements("static-extension")
                                 .FirstOrDefault(x => x.Element("name").Value == "shortdesc" &&
                                                      x.Element("value") != null) != null
                              && widgetDefinition.Elements("static-extensions").Elements("static-extension")
                                 .FirstOrDefault(x => x.Element("name").Value == "icon" &&
                                                      x.Element("value") != null) != null
                              && widgetDefinition.Elements("static-extensions").Elements("static-extension")
                                 .FirstOrDefault(x => x.Element("name").Value == "resource" &&
                                                      x.Element("value") != null) != null
                       let attributes
                         = widgetDefinition.Elements("static-extensions").Elements("static-extension")
                       select
                         new TopApplication
                         {
                             AppName = widgetDefinition.Element("title").Value,
                             ShortDescription = attributes
                                                .First(x => x.Element("name").Value == "shortdesc")
                                                .Element("value").Value,
                             IconPublicUrl = attributes
                                                .First(x => x.Element("name").Value == "icon")
                                                .Element("value").Value,
                             AppID = attributes
                                                .First(x => x.Element("name").Value == "resource")
                                                .Element("value").Value,
                             Cost = attributes
                                                .FirstOrDefault(x => x.Element("name").Value == "display.cost" &&
                                                                     x.Element("value") != null) == null ?
                                                null : attributes
                                                        .First(x => x.Element("name").Value == "display.cost")
                                                        .Element("value").Value,
                             LongDescription = attributes
                                                .FirstOrDefault(x => x.Element("name").Value == "longdesc" &&
                                                                     x.Element("value") != null) == null ?
                                                null : attributes
                                                        .First(x => x.Element("name").Value == "longdesc")
                                                        .Element("value").Value
                         };
            return apps;
         }

        internal void PopulateData()
        {
            IEnumerable<TopApplication> loadedRecommendedApps;
            IEnumerable<TopApplication> loadedPopularApps;
            int expectedImageRequests = 0;

            try
            {
                loadedPopularApps = FindApps(xmlDoc, popularAppsTag);
                // Count enumerates the query inside the try, so a badly formed feed is caught here
                // instead of on the dispatcher; the foreach loops below enumerate it again.
                expectedImageRequests += loadedPopularApps.Count();

                loadedRecommendedApps = FindApps(xmlDoc, recommendedAppsTag);
                expectedImageRequests += loadedRecommendedApps.Count();
            }
            catch (Exception)
            {
                // Most likely format error in the feed
                return;
            }

            // The image loader is told how many icon requests to expect, and only when there is at
            // least one.
            if (expectedImageRequests > 0)
                imageLoader.ImageRequests = expectedImageRequests;

            // Both collections are replaced on the UI thread; each is cleared first so entries
            // from an earlier load do not remain.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                App.ViewModel.PopularApps.Clear();
                foreach (TopApplication widget in loadedPopularApps)
                    App.ViewModel.PopularApps.Add(widget);

                App.ViewModel.RecommendedApps.Clear();
                foreach (TopApplication widget in loadedRecommendedApps)
                    App.ViewModel.RecommendedApps.Add(widget);
            }
            );
        }

        /// <summary>
        /// Looks up this app's own entry in the feed and takes the first value of its "tags"
        /// extension as the latest published version.
        /// </summary>
        internal void CheckUpdateInfo()
        {
            IEnumerable<string> tags = null;
            try
            {
                // ToList forces evaluation inside the try, so an entry without a title or name
                // throws here and leaves tags null, which skips the check.
                tags = (from catalogue in xmlDoc.Descendants("catalogue-category")
                       from def in catalogue.Descendants("widget-definition")
                       where def.Element("title").Value == AppResources.AppName
                       from tag in def.Descendants("static-extension")
                       where tag.Element("name").Value == "tags"
                       select tag.Element("value").Value).ToList();
            }
            catch { } // Any errors, ignore

            if (tags == null)
                return;
            if (tags.Count() == 0)
                return;

            string latestVersion = tags.ElementAt(0);
            if (UpdateNeeded(App.ViewModel.AssemblyVersion, latestVersion) == false)
                return;
            // A version already recorded is not offered again, so UpdateOffered is reset only once
            // for each new version.
            if (App.Settings.LatestVersion == latestVersion)
                return;

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                App.Settings.LatestVersion = latestVersion;
                App.Settings.UpdateOffered = false;
            }
            );
        }

        /// <summary>
        /// Compares the versions one dot-separated number at a time, counting a missing or empty
        /// part as 0. For example, "1.2" against "1.10" gives 1 = 1, then 10 &gt; 2, so true.
        /// "1.2.3" against "1.2" stops after latest's two parts with all equal, so false. Any part
        /// that is not a number throws and yields false.
        /// </summary>
        internal bool UpdateNeeded(string current, string latest)
        {
            if (current == latest)
                return false;

            bool update = false;
            try
            {
                string[] currentVersion = current.Split('.');
                string[] latestVersion = latest.Split('.');

                for (int n = 0; n < latestVersion.Length; n++)
                {
                    int currentNumber = 0;
                    if (n < currentVersion.Length && currentVersion[n].Length > 0)
                        currentNumber = Convert.ToInt32(currentVersion[n]);

                    int latestNumber = 0;
                    if (latestVersion[n].Length > 0)
                        latestNumber = Convert.ToInt32(latestVersion[n]);

                    if (latestNumber > currentNumber)
                    {
                        update = true;
                        break;
                    }
                    else if (latestNumber < currentNumber)
                        break;
                }
            }
            catch { }

            return update;
        }

        /// <summary>
        /// Only whole days count, so with RefreshDays 3 a save made 2 days 23 hours ago gives Days
        /// 2 and no refresh. Any error reading the settings forces a refresh.
        /// </summary>
        internal static bool RefreshNeeded()
        {
            try
            {
                DateTime lastDownload = App.Settings.LastSaveDate;
                TimeSpan timeSince = DateTime.Now.Subtract(lastDownload);
                if (timeSince.Days >= App.Settings.RefreshDays)
                    return true;
            }
            catch (Exception) { return true; }

            return false;
        }

        #endregion
        /* ================================ */
        #region Image loader events

        private void imageLoader_LoadFinished(object sender, EventArgs e)
        {
            // The icon is loaded again through GetImage with false and cast to BitmapImage before
            // it is set on the app.
            TopApplication appItem = (TopApplication)sender;
            appItem.Icon = (BitmapImage)imageLoader.GetImage(appItem, false);
        }

        private void imageLoader_LoadFailed(object sender, EventArgs e)
        {
            TopApplication appItem = (TopApplication)sender;
            // If the load failed, the app shows the bundled default icon instead.
            appItem.Icon = ImageLoader.GetDefaultImage("default_app_icon.png");
        }

        #endregion

    }
}
