/*
 * Checks a remote update service for a newer build of the installed package, then downloads and
 * installs it through a platform service. The static manager resolves the platform IAppUpdate once
 * and starts a timer. The timer's callback asks UpdateClient whether the server reports a newer
 * version, stores the answer in IsUpdateAvailable and raises UpdateAvailable on the main thread.
 * UpdateUIPage does the actual update: when it is constructed it downloads the package bytes with
 * progress reporting and hands them to InstallUpdate. The timer, the background check and the
 * install step are all skipped when the platform reports it cannot update.
 */
namespace ALTALIX.Updating
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using Xamarin.Forms;

    class UpdateManager
    {
        #region Static Variables

        /// <summary>
        /// Filled lazily by the AppUpdate property; read it through that property so it is resolved
        /// before use.
        /// </summary>
        private static IAppUpdate ms_auUpdate;
        /// <summary>
        /// Kept in a static field so the timer stays referenced for the life of the app; Init
        /// creates it at most once.
        /// </summary>
        private static Timer ms_tUpdateTimer;

        #endregion

        #region Update Event Handler

        public delegate void UpdateAvailableDelegate();
        /// <summary>
        /// Raised only from the timer path, on the main thread, and only when a check finds an
        /// update.
        /// </summary>
        public static event UpdateAvailableDelegate UpdateAvailable;

        #endregion

        #region Properties

        /// <summary>
        /// Holds the last result of CheckForUpdates; it is false until a check has run and after
        /// any failed check.
        /// </summary>
        public static bool IsUpdateAvailable { get; private set; }

        public static string PackageName
        {
            get
            {
                // Empty when the platform cannot update, so a check made then sends an empty
                // package name.
                if (AppUpdate.UpdateCapable) return AppUpdate.GetPackageName();
                return string.Empty;
            }
        }
        public static int Version
        {
            get
            {
                // Zero when the platform cannot update, so a check made then sends version 0.
                if (AppUpdate.UpdateCapable) return AppUpdate.GetPackageVersion();
                return 0;
            }
        }

        static IAppUpdate AppUpdate
        {
            get
            {
                // GlobalInstance makes DependencyService hand out one shared instance, which is
                // then cached here.
                if (ms_auUpdate == null)
                    ms_auUpdate = DependencyService.Get<IAppUpdate>(DependencyFetchTarget.GlobalInstance);
                return ms_auUpdate;
            }
        }

        #endregion

        //===============================================================================================

        #region Static Methods

        public static void Init()
        {
            // The first check fires 5 seconds after Init and then every 12 hours; repeated Init
            // calls leave the existing timer running.
            if (ms_tUpdateTimer == null && AppUpdate.UpdateCapable)
                ms_tUpdateTimer = new Timer(OnTimerExpire, null, TimeSpan.FromSeconds(5), TimeSpan.FromHours(12));
        }
        /// <summary>
        /// Because this is async void, callers cannot await it or see its errors; its result
        /// reaches them only through IsUpdateAvailable, and no event is raised.
        /// </summary>
        public static async void BackgroundUpdateCheck()
        {
            if (AppUpdate.UpdateCapable)
                await CheckForUpdates();
        }
        public static async Task<bool> CheckForUpdates()
        {
            var uClient = new UpdateClient();

            // CheckUpdate turns any failure into false, so a failed request clears the flag rather
            // than throwing here.
            IsUpdateAvailable = await uClient.CheckUpdate(PackageName, Version);

            return IsUpdateAvailable;
        }

        /// <summary>
        /// Private, yet callable from the nested UpdateUIPage, since nested types can reach the
        /// private members of the type that contains them.
        /// </summary>
        private static void InstallUpdate(byte[] abytApk)
        {
            if (AppUpdate.UpdateCapable)
                AppUpdate.DoUpdate(abytApk);
        }
        /// <summary>
        /// The timer callback runs on a thread-pool thread, so the event is posted to the main
        /// thread for UI subscribers.
        /// </summary>
        private static async void OnTimerExpire(object arg)
        {
            if (await CheckForUpdates()) Device.BeginInvokeOnMainThread(() => UpdateAvailable?.Invoke());
        }

        #endregion

        //===============================================================================================

        #region Embedded Classes

        public class UpdateUIPage : ContentPage
        {
            #region Controls

            private StackLayout m_slContainer;
            private Label m_lblTitle;
            private Grid m_gLayout;
            private Label m_lblStatus;
            private ProgressBar m_pbProgress;
            private Button m_butReturn;

            #endregion

            #region Member Variables

            private UpdateClient m_ucClient = new UpdateClient();

            #endregion

            //===========================================================================================

            #region Constructors

            public UpdateUIPage()
            {
                // Hides the navigation back arrow; together with OnBackButtonPressed, this means
                // the page can only be left through the return button.
                NavigationPage.SetHasBackButton(this, false);
                Title = "Software Update";

                #region Controls Initializations

                m_slContainer = new StackLayout();

                m_lblTitle = new Label
                {
                    Text = "Software Update",
                    FontSize = (double)new FontSizeConverter()
                          .ConvertFromInvariantString("Large"),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };

                m_gLayout = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                // The star rows above and below share the spare height, which centres the
                // auto-height status row and the 40-unit progress row vertically.
                m_gLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                m_gLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                m_gLayout.RowDefinitions.Add(new RowDefinition { Height = 40 });
                m_gLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                m_lblStatus = new Label
                {
                    Text = "Preparing...",
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                m_pbProgress = new ProgressBar
                {
                    MinimumHeightRequest = 40,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // Starts disabled; UpdateProcedure enables it once the install call returns or an
                // exception is caught.
                m_butReturn = new Button
                {
                    Text = "Return to App",
                    IsEnabled = false,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                #endregion

                #region Controls Connecting

                // Column 0, rows 1 and 2: the status label goes in the auto row and the progress
                // bar in the fixed 40-unit row.
                m_gLayout.Children.Add(m_lblStatus, 0, 1);
                m_gLayout.Children.Add(m_pbProgress, 0, 2);

                m_slContainer.Children.Add(m_lblTitle);
                m_slContainer.Children.Add(m_gLayout);
                m_slContainer.Children.Add(m_butReturn);

                Content = m_slContainer;
                #endregion

                #region Control Events Connecting

                m_butReturn.Clicked += m_butReturn_Clicked;
                // Subscribed before UpdateProcedure starts, so the first progress event, sent with
                // 0 received, reaches the bar.
                m_ucClient.DownloadProgress += m_ucClient_DownloadProgress;

                #endregion

                // Starts the download without awaiting it, so the constructor returns while the
                // update carries on.
                UpdateProcedure();
            }

            #endregion

            //===========================================================================================

            #region Control Events

            private async void m_butReturn_Clicked(object sender, EventArgs e)
            {
                // Removes this page from the navigation stack, returning to the page that pushed
                // it.
                await Navigation.PopAsync();
            }

            /// <summary>
            /// Each UI change is posted to the main thread because the awaited download may resume
            /// on another thread. An exception in either step shows the failure text and still
            /// enables the return button.
            /// </summary>
            private async void UpdateProcedure()
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() => m_lblStatus.Text = "Downloading update...");
                    var abytApk = await m_ucClient.DownloadUpdate(PackageName);

                    Device.BeginInvokeOnMainThread(() => m_lblStatus.Text = "Installing update...");
                    UpdateManager.InstallUpdate(abytApk);

                    Device.BeginInvokeOnMainThread(() => m_butReturn.IsEnabled = true);
                }
                catch (Exception)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        m_lblStatus.Text = "Update failed! Please try again.";
                        m_butReturn.IsEnabled = true;
                    });
                }
            }

            private void m_ucClient_DownloadProgress(object sender, UpdateClient.DownloadProgressEventArgs e)
            {
                // The guard skips a zero total; for example, 2048 of 8192 bytes sets the bar to
                // 0.25.
                if (e.Total > 0) m_pbProgress.Progress = (double)e.Progress / e.Total;
            }

            protected override bool OnBackButtonPressed()
            {
                // Returning true consumes the hardware back press, so the page stays open while
                // the update runs.
                return true;
            }
            #endregion
        }

        #endregion

        private class UpdateClient
        {
            /// <summary>
            /// Upper bound for each read; with a 10000-byte body, the reads ask for at most 4096,
            /// 4096 and 1808 bytes.
            /// </summary>
            private const int STREAM_CHUNK_SIZE = 4096;

            private const string UPDATE_URL = "http://updates.example/AndroidUpdate/";

            public event DownloadProgressEventHandler DownloadProgress;

            /// <summary>
            /// Sends the package and version as query parameters. Only a body that decodes to
            /// exactly "1" means an update exists, and any exception becomes false.
            /// </summary>
            public async Task<bool> CheckUpdate(string strPackageName, int intVersion)
            {
                try
                {
                    var abytRes = await ProcessHttpQuery("UpdateCheck.ashx",
                        new Param("package", strPackageName),
                        new Param("version", intVersion.ToString())
                        );
                    return Encoding.UTF8.GetString(abytRes) == "1";
                }
                catch (Exception)
                {
                    return false;
                }
            }
            /// <summary>
            /// Returns the whole body as bytes, or null when any step throws, including a download
            /// that ends short.
            /// </summary>
            public async Task<byte[]> DownloadUpdate(string strPackageName)
            {
                try
                {
                    return await ProcessHttpQueryWithProgress("UpdateDownload.ashx", new Param("package", strPackageName));
                }
                catch (Exception)
                {
                    return null;
                }
            }

            private async Task<byte[]> ProcessHttpQuery(string strEndpoint, params Param[] apParams)
            {
                var wcClient = new WebClient();
                var uri = new Uri(UPDATE_URL + strEndpoint);

                // Rebuilds the address from scheme, authority and path, which drops any query or
                // fragment before the parameters are appended.
                var strUri = $"{uri.Scheme}{Uri.SchemeDelimiter}{uri.Authority}{uri.AbsolutePath}";

                if (apParams != null && apParams.Length > 0)
                {
                    // Build URL
                    var strParams = new List<string>();
                    // Each pair is URL-encoded and the pairs are joined with &, e.g.
                    // package=a+b&version=12; with no parameters the original URI is used
                    // unchanged.
                    foreach (var prmU in apParams) strParams.Add(prmU.AsQuery());

                    // Create URI
                    uri = new Uri(strUri + "?" + string.Join("&", strParams));
                }

                //Open Stream
                using (var sStream = await wcClient.OpenReadTaskAsync(uri))
                {
                    using (var msStream = new MemoryStream())
                    {
                        // Copies the whole body into memory synchronously before the array is
                        // returned.
                        sStream.CopyTo(msStream);
                        return msStream.ToArray();
                    }
                }
            }

            private async Task<byte[]> ProcessHttpQueryWithProgress(string strEndpoint, params Param[] apParams)
            {
                // Setup web request
                var wcClient = new WebClient();
                // Used by both branches as the running count; in the second branch it is also the
                // offset for copying.
                var intReceivedBytes = 0;

                // Time of the last progress event, used to limit events to about one per second.
                var dtLastEvent = DateTime.UtcNow;
                var uri = new Uri(UPDATE_URL + strEndpoint);

                var strUri = $"{uri.Scheme}{Uri.SchemeDelimiter}{uri.Authority}{uri.AbsolutePath}";

                if (apParams != null && apParams.Length > 0)
                {
                    // Build URL
                    var strParams = new List<string>();
                    foreach (var prmU in apParams) strParams.Add(prmU.AsQuery());

                    // Create URI
                    uri = new Uri(strUri + "?" + string.Join("&", strParams));
                }

                //Open Stream
                using (var sStream = await wcClient.OpenReadTaskAsync(uri))
                {
                    byte[] abytOutput;

                    // Get the Response size to know how many bytes we need on the array
                    if (wcClient.ResponseHeaders[HttpResponseHeader.ContentLength] != null)
                    {
                        // int.Parse throws for a non-numeric header or a length above
                        // int.MaxValue, and DownloadUpdate's catch turns that into null.
                        var intTotalBytes = int.Parse(wcClient.ResponseHeaders[HttpResponseHeader.ContentLength]);

                        // This first event, with 0 received, lets the page know the total before
                        // any bytes arrive.
                        DownloadProgress?.Invoke(this,
                            new DownloadProgressEventArgs(0, intTotalBytes));

                        // Sized exactly from the header; the loop fills it in place at the running
                        // offset, so it never needs resizing.
                        abytOutput = new byte[intTotalBytes];

                        while (intReceivedBytes < intTotalBytes)
                        {
                            //Read a chunk of Stream - minus what we've received
                            var intRead = await sStream.ReadAsync(abytOutput, intReceivedBytes, Math.Min(abytOutput.Length - intReceivedBytes, STREAM_CHUNK_SIZE));

                            if (intRead == 0)
                            {
                                DownloadProgress?.Invoke(this,
                                    new DownloadProgressEventArgs(intReceivedBytes, intTotalBytes));
                                // Yields once so the rest of this method resumes asynchronously
                                // before the exception is thrown.
                                await Task.Yield();
                                // A stream that ends short of the declared length is a failed download.
                                throw new EndOfStreamException("The update download ended after " + intReceivedBytes + " of " + intTotalBytes + " bytes.");
                            }

                            // Count the new received bytes
                            intReceivedBytes += intRead;

                            // Math.Abs means a backwards change of the clock also counts toward
                            // the one-second gap.
                            if (Math.Abs((DateTime.UtcNow - dtLastEvent).TotalMilliseconds) >= 1000)
                            {
                                DownloadProgress?.Invoke(this,
                                    new DownloadProgressEventArgs(intReceivedBytes, intTotalBytes));

                                dtLastEvent = DateTime.UtcNow;
                            }
                        }
                    }
                    else
                    {
                        // Without Content-Length the total is unknown, so this branch raises no
                        // progress events.
                        var Buffer = new byte[STREAM_CHUNK_SIZE]; //We will get STREAM_CHUNK_SIZE bytes at a time, however many times it takes to read everything
                        int bytesRead;
                        abytOutput = new byte[0];

                        do
                        {
                            //Read a chunk of Stream
                            bytesRead = await sStream.ReadAsync(Buffer, 0, Buffer.Length);
                            if (bytesRead == 0)
                            {
                                await Task.Yield();
                                break;
                            }

                            // Grows the output by each chunk and copies the chunk to the old end;
                            // an empty body returns a zero-length array.
                            Array.Resize(ref abytOutput, abytOutput.Length + bytesRead);
                            Array.Copy(Buffer, 0, abytOutput, intReceivedBytes, bytesRead);

                            // Count the new received bytes
                            intReceivedBytes = intReceivedBytes + bytesRead;
                        } while (bytesRead != 0);
                    }

                    return abytOutput;
                }
            }

            /// <summary>
            /// One query-string entry, holding an unencoded name and value.
            /// </summary>
            private class Param
            {
                public string Name;
                public string Value;

                public Param(string strName, string strValue)
                {
                    Name = strName;
                    Value = strValue;
                }

                public string AsQuery()
                {
                    // Both sides are encoded by HttpUtility.UrlEncode, so a space becomes + and &
                    // inside a value cannot split the query.
                    return $"{HttpUtility.UrlEncode(Name)}={HttpUtility.UrlEncode(Value)}";
                }
            }

            /// <summary>
            /// Progress is the number of bytes received and Total the declared length, both carried
            /// as long.
            /// </summary>
            public class DownloadProgressEventArgs : EventArgs
            {
                public long Progress { get; }
                public long Total { get; }

                public DownloadProgressEventArgs(long lngProgress, long lngTotal)
                {
                    Progress = lngProgress;
                    Total = lngTotal;
                }
            }

            public delegate void DownloadProgressEventHandler(object sender, DownloadProgressEventArgs e);
        }
    }
}
