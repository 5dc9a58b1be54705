/*
 * Loads app icons for TopApplication items from one of three places: files cached in isolated
 * storage, images bundled with the app, or a WebClient download that is then cached under the
 * URL's file name. A single shared instance tracks a batch. The caller sets ImageRequests to the
 * expected count, and each GetImage call with Request set counts one entry. Once entries reach
 * that count, the progress bar on App.ViewModel starts for the downloads still pending. Each
 * completed download advances the bar, and when the batch ends the counters and bar reset and
 * cached images not asked for during the batch are deleted. LoadFinished and LoadFailed report
 * each download outcome, with the TopApplication as sender.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;

namespace TopApps.Data
{
    public class ImageLoader
    {
        private const string defaultImage = "default_app_icon.png";
        private const string offlineImagePath = "/TopApps;component/OfflineData/";
        private const string imagePath = "/TopApps;component/Images/";
        /// <summary>
        /// Chunk size for every stream copy in this class.
        /// </summary>
        private const int bufferLength = 1024;
        /// <summary>
        /// Downloads started in the current batch; only RequestRemoteImage raises it.
        /// </summary>
        private int items;
        /// <summary>
        /// Downloads completed in the batch, whether they succeeded or failed.
        /// </summary>
        private int progress;
        /// <summary>
        /// GetImage calls with Request set in the batch, compared with limit to decide when to
        /// start the progress bar.
        /// </summary>
        private int entries;
        /// <summary>
        /// Expected number of requests, set through ImageRequests.
        /// </summary>
        private int limit;
        private static ImageLoader instance;

        /// <summary>
        /// Singleton instance of the Image Loader.
        /// </summary>
        public static ImageLoader Instance
        {
            // Created on first access; every later access returns the same object.
            get
            {
                if (instance == null)
                {
                    instance = new ImageLoader();
                }

                return instance;
            }
        }

        /// <summary>
        /// Assigns a fresh list to the static excludedImages field that the static TidyImageFiles()
        /// overload reads, so that overload needs an instance to exist first.
        /// </summary>
        internal ImageLoader()
        {
            excludedImages = new Collection<string>();
        }

        /// <summary>
        /// On success.
        /// </summary>
        public event EventHandler LoadFinished;

        /// <summary>
        /// On failure.
        /// </summary>
        public event EventHandler LoadFailed;

        /// <summary>
        /// Gets the default image bitmap from the local images folder.
        /// </summary>
        /// <param name="imageName">Image name.</param>
        /// <returns>Default image.</returns>
        public static BitmapImage GetDefaultImage(string imageName = defaultImage)
        {
            // imageName is appended to the Images resource folder, so it must be a bare file name.
            string local = imagePath + imageName;
            BitmapImage localImage = null;
            try
            {
                localImage = new BitmapImage();
                var sri = App.GetResourceStream(new Uri(local, UriKind.Relative));
                localImage.SetSource(sri.Stream);
            }
            catch (Exception)
            {
                // Any failure, including a missing resource, returns null rather than a partly set
                // up bitmap.
                localImage = null;
            }

            return localImage;
        }

        /// <summary>
        /// Runs once all expected requests are counted. With downloads pending, the bar starts at
        /// the number already served: for ImageRequests 10 with 3 downloads started, current is 7
        /// and maximum is 10. With no downloads pending, the counters are cleared and the bar is
        /// left alone.
        /// </summary>
        private void StartProgress()
        {
            if (items > 0)
            {
                App.ViewModel.ProgressCurrentValue = limit - items;
                App.ViewModel.ProgressMaximumValue = limit;
            }
            else
            {
                items = 0;
                progress = 0;
                entries = 0;
                limit = 0;
            }
        }

        /// <summary>
        /// Takes a file name as an object; null or any storage error counts as not cached.
        /// </summary>
        private static bool existsImage(object value)
        {
            bool exists = false;
            if (value != null)
            {
                try
                {
                    var store = IsolatedStorageFile.GetUserStoreForApplication();
                    exists = store.FileExists((string)value);
                    store.Dispose();
                }
                catch (Exception)
                {
                    exists = false;
                }
            }

            return exists;
        }

        /// <summary>
        /// Deletes the cached image files that are not in the given list.
        /// </summary>
        public static void TidyImageFiles(Collection<string> excludedImages)
        {
            // Only isolated storage and missing-directory errors are swallowed; any other
            // exception from listing or deleting reaches the caller.
            try
            {
                var store = IsolatedStorageFile.GetUserStoreForApplication();
                ReadOnlyCollection<string> fileList = new ReadOnlyCollection<string>(store.GetFileNames("*"));
                foreach (string file in fileList)
                {
                    // Only .png and .jpg files, in any letter case, can be deleted, and a file is
                    // kept only if its name matches a list entry exactly.
                    if (file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
                        || file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!excludedImages.Contains(file))
                        {
                            store.DeleteFile(file);
                        }
                    }
                }

                store.Dispose();
            }
            catch (System.IO.IsolatedStorage.IsolatedStorageException)
            {
            }
            catch (System.IO.DirectoryNotFoundException)
            {
            }
        }

        /// <summary>
        /// Copies the given local file to the isolated storage.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <returns>Whether it was successfull.</returns>
        public bool SaveLocalImage(string fileName)
        {
            bool saved = false;
            byte[] data = new byte[bufferLength];

            try
            {
                // The source is the bundled OfflineData file, and the copy keeps its name, which
                // is the key GetImage later looks up.
                Uri local = new Uri(offlineImagePath + fileName, UriKind.Relative);
                var resource = App.GetResourceStream(local);

                if (resource != null)
                {
                    using var store = IsolatedStorageFile.GetUserStoreForApplication();
                    using var stream = store.OpenFile(fileName, FileMode.Create);
                    int size = 0;
                    // Copies in bufferLength chunks; the last pass reads 0 bytes, writes nothing
                    // and ends the loop.
                    do
                    {
                        size = resource.Stream.Read(data, 0, bufferLength);
                        stream.Write(data, 0, size);
                    }
                    while (size != 0);

                    stream.Flush();
                    stream.Close();
                    resource.Stream.Close();

                    stream.Dispose();
                    resource.Stream.Dispose();
                    store.Dispose();

                    // Set only after the whole copy completes; any exception leaves the result
                    // false.
                    saved = true;
                }
            }
            catch (Exception)
            {
                // Do not do anything, let it fail to the default image.
            }

            return saved;
        }

        /// <summary>
        /// value must be a TopApplication or null. Without Request, it returns the cached icon or
        /// the default icon and never downloads. With Request, it also counts the call toward the
        /// batch, and when no usable cache file exists it uses the bundled image in local mode or
        /// starts a download, returning null while that download runs.
        /// </summary>
        public object GetImage(object value, bool Request = false)
        {
            BitmapImage image = null;

            if (value != null)
            {
                TopApplication selectedApp = (TopApplication)value;
                // Every icon looked up is recorded, so the tidy step at the end of a batch keeps
                // its cache file.
                excludedImages.Add(System.IO.Path.GetFileName(selectedApp.IconPublicUrl));

                // Cache files are keyed by the last segment of IconPublicUrl, so two apps whose
                // icon URLs end in the same file name share one file.
                if (existsImage(System.IO.Path.GetFileName(selectedApp.IconPublicUrl)))
                {
                    try
                    {
                        //  Load local image.
                        using var appstore = IsolatedStorageFile.GetUserStoreForApplication();
                        using var ireader = appstore.OpenFile(System.IO.Path.GetFileName(selectedApp.IconPublicUrl), FileMode.Open);

                        image = new BitmapImage();
                        image.SetSource(ireader);
                        ireader.Close();

                        ireader.Dispose();
                        appstore.Dispose();

                        if (Request)
                        {
                            entries++;
                        }
                    }
                    catch (Exception e)
                    {
                        // Access-denied errors are passed to the caller; any other read or decode
                        // error falls through to the fallback below.
                        if (e is UnauthorizedAccessException)
                        {
                            throw e;
                        }

                        // The system failed in loading the image.
                        image = null;
                    }
                }

                //if local download fails, try to download remote
                if (image == null)
                {
                    if (Request)
                    {
                        if (App.Settings.LocalMode)
                        {
                            //in local mode, use the bundled image
                            image = GetDefaultImage(System.IO.Path.GetFileName(selectedApp.IconPublicUrl));
                        }

                        if (image == null)
                        {
                            RequestRemoteImage(selectedApp);
                        }

                        // Counted once per requested icon, whether it came from the bundle or a
                        // download was started, and also when starting the download failed.
                        entries++;
                    }
                    else
                    {
                        image = GetDefaultImage(defaultImage);
                    }
                }
            }
            else
            {
                image = GetDefaultImage(defaultImage);
            }

            // Runs on every requested call once entries reach limit, so calls past the limit start
            // it again; with ImageRequests left at 0, every requested call qualifies.
            if (Request && entries >= limit)
            {
                StartProgress();
            }

            return image;
        }

        /// <summary>
        /// A download is counted in items only after OpenReadAsync accepts it; an invalid URL or a
        /// failed start raises LoadFailed without counting.
        /// </summary>
        internal void RequestRemoteImage(object value)
        {
            TopApplication selectedApp = (TopApplication)value;

            WebClient wc = new WebClient();
            try
            {
                // Any error reading the user-agent setting is ignored, and the request goes out
                // without that header.
                wc.Headers["User-Agent"] = App.Settings.UserAgentHeader;
            }
            catch (Exception)
            {
            }

            Uri uri = null;

            try
            {
                uri = new Uri(selectedApp.IconPublicUrl);
            }
            catch (Exception)
            {
                if (LoadFailed != null)
                {
                    LoadFailed(selectedApp, null);
                }
                return;
            }

            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(client_OpenReadCompleted);

            try
            {
                wc.OpenReadAsync(uri, selectedApp);
                items++;
            }
            catch (Exception)
            {
                if (LoadFailed != null)
                {
                    LoadFailed(selectedApp, null);
                }
            }
        }

        /// <summary>
        /// Runs when a download finishes. progress rises even for failed downloads, and the bar
        /// shows progress plus the entries served without a download: with limit 10 and items 3,
        /// the first completion shows 8.
        /// </summary>
        private void client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            TopApplication selectedApp = (TopApplication)e.UserState;
            progress++;
            App.ViewModel.ProgressCurrentValue = progress + limit - items;

            try
            {
                byte[] data = new byte[bufferLength];

                // Reading Result throws when the download failed, and the catch then raises
                // LoadFailed before any cache file is created.
                var reader = e.Result;
                var store = IsolatedStorageFile.GetUserStoreForApplication();
                // FileMode.Create overwrites any earlier file of that name.
                var stream = store.OpenFile(System.IO.Path.GetFileName(selectedApp.IconPublicUrl), FileMode.Create);

                int size = 0;
                do
                {
                    size = reader.Read(data, 0, bufferLength);
                    stream.Write(data, 0, size);
                }
                while (size != 0);

                stream.Flush();
                stream.Close();
                reader.Close();
                store.Dispose();

                if (LoadFinished != null)
                {
                    LoadFinished(selectedApp, null);
                }
            }
            catch (Exception)
            {
                if (LoadFailed != null)
                {
                    LoadFailed(selectedApp, null);
                }
            }

            // The batch ends when the bar reaches its maximum or every started download has
            // completed. The counters and bar then reset, cached images not looked up since the
            // last reset are deleted, and the list starts over.
            if (progress + limit - items >= App.ViewModel.ProgressMaximumValue
                || progress >= items)
            {
                items = 0;
                progress = 0;
                entries = 0;
                limit = 0;

                App.ViewModel.ProgressCurrentValue = 0;
                App.ViewModel.ProgressMaximumValue = 0;

                TidyImageFiles();
                excludedImages.Clear();
            }
        }

        /// <summary>
        /// Image requests to be made.
        /// </summary>
        public int ImageRequests { get { return limit; } set { limit = value; } }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public static void ClearCache()
        {
            // Deletes every .png and .jpg in isolated storage, ignoring the excluded list; all
            // errors are ignored.
            try
            {
                var store = IsolatedStorageFile.GetUserStoreForApplication();
                string[] list = store.GetFileNames("*");
                if (list.Length > 0)
                {
                    for (int i = 0; i < list.Length; i++)
                    {
                        if (list[i].EndsWith(".png", StringComparison.OrdinalIgnoreCase)
                            || list[i].EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                        {
                            store.DeleteFile(list[i]);
                        }
                    }
                }

                store.Dispose();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the list that GetImage has filled since the last batch reset.
        /// </summary>
        internal static void TidyImageFiles()
        {
            TidyImageFiles(excludedImages);
        }

        /// <summary>
        /// Static but assigned by the constructor, so it is null until the first ImageLoader
        /// exists.
        /// </summary>
        private static Collection<string> excludedImages = null;
    }
}
