// Stand-in for the handheld's Xamarin.Forms Android platform (no platform package is served here):
// the UI thread with its SynchronizationContext, and the platform services Xamarin.Forms asks for.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>The UI thread: runs posted work one item at a time and counts async work started on it.</summary>
    public sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> m_bcQueue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread m_tThread;
        private int m_intOutstanding;
        private int m_intRunning;

        public UiThread()
        {
            m_tThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            m_tThread.Start();
        }

        /// <summary>Runs after every work item, as a renderer does after the app's code returns.</summary>
        public Action AfterWork { get; set; }

        /// <summary>What an unhandled exception of the app's code does (a device would close the app).</summary>
        public Action<Exception> Unhandled { get; set; }

        public bool IsCurrent => Thread.CurrentThread == m_tThread;

        /// <summary>No work queued or running, and no async work of the app still under way.</summary>
        public bool IsIdle(bool blnIgnoreOutstanding) => m_bcQueue.Count == 0 && m_intRunning == 0 && (blnIgnoreOutstanding || m_intOutstanding == 0);

        public override void Post(SendOrPostCallback d, object state) => m_bcQueue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public override void OperationStarted() => Interlocked.Increment(ref m_intOutstanding);

        public override void OperationCompleted() => Interlocked.Decrement(ref m_intOutstanding);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the function on the UI thread and returns its result.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
            {
                return func();
            }
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception ex) { tcs.SetException(ex); }
            }, null);
            return tcs.Task.GetAwaiter().GetResult();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach ((SendOrPostCallback callback, object state) in m_bcQueue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref m_intRunning, 1);
                try
                {
                    callback(state);
                    AfterWork?.Invoke();
                }
                catch (Exception ex)
                {
                    Unhandled?.Invoke(ex);
                }
                finally
                {
                    Interlocked.Exchange(ref m_intRunning, 0);
                }
            }
        }
    }

    /// <summary>The platform services Xamarin.Forms calls through Device.PlatformServices.</summary>
    public sealed class PlatformServices : IPlatformServices
    {
        private readonly UiThread m_utUi;
        private readonly Action m_aQuit;

        public PlatformServices(UiThread utUi, Action aQuit)
        {
            m_utUi = utUi;
            m_aQuit = aQuit;
        }

        public bool IsInvokeRequired => !m_utUi.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => m_utUi.Post(_ => action(), null);

        public Ticker CreateTicker() => new TimerTicker(m_utUi);

        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, NamedSize.Title => 24, _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the phone stand-in.");

        public void OpenUriAction(Uri uri) => Console.WriteLine("(open " + uri + ")");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => m_utUi.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }

        public void QuitApplication() => m_aQuit();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        /// <summary>Animation ticks from a timer, on the UI thread.</summary>
        private sealed class TimerTicker : Ticker
        {
            private readonly UiThread m_utUi;
            private Timer m_tTimer;

            public TimerTicker(UiThread utUi) => m_utUi = utUi;

            protected override void EnableTimer() => m_tTimer = new Timer(_ => m_utUi.Post(__ => SendSignals(), null), null, 16, 16);

            protected override void DisableTimer() => m_tTimer?.Dispose();
        }
    }

    /// <summary>The system resources Application asks DependencyService for.</summary>
    public sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
