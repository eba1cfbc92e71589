// Stand-in for the phone and its Xamarin.Forms platform: platform services, ticker, screen info and the main-thread context.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>What Xamarin.Forms asks of the platform, answered on the Phone's main loop.</summary>
    class PlatformServices : IPlatformServices
    {
        readonly Phone phone;
        public PlatformServices(Phone phone) { this.phone = phone; }

        public bool IsInvokeRequired => Thread.CurrentThread != phone.MainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// The theme is always Light here, while an Android device reports the theme the user has
        /// chosen in the system settings.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => phone.Post(action);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => phone.AddTimer(interval, callback);
        public Ticker CreateTicker() => phone.Ticker;
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// The URI is only written to the output, whereas the Android platform launches an app that
        /// handles it.
        /// </summary>
        public void OpenUriAction(Uri uri) => phone.Out.WriteLine("Launcher: " + uri);
        public void QuitApplication() => phone.Quit = true;
        /// <summary>
        /// This always throws, unlike the Android platform, which returns the app's isolated
        /// storage for files.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the stand-in phone.");

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// These are fixed sizes, and targetElementType and useOldSizes are ignored, whereas
        /// Android derives named sizes from its platform text sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Header: return 22;
                case NamedSize.Title: return 20;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14; // Default, Body
            }
        }

        /// <summary>Estimates the size a native view would ask for: text at 0.55 em a character, 1.2 em a line.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // The size is estimated from character counts and font size instead of being measured
            // by a native Android view, so wrapping and heights only approximate a device. Views
            // other than labels and buttons all get 40 by 40.
            Size size;
            switch (view)
            {
                case Label label:
                {
                    var pad = label.Padding;
                    string text = label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
                    double line = label.LineHeight > 0 ? label.LineHeight : 1;
                    var s = MeasureText(text, label.FontSize, widthConstraint - pad.HorizontalThickness, line);
                    size = new Size(s.Width + pad.HorizontalThickness, s.Height + pad.VerticalThickness);
                    break;
                }
                case Button button:
                {
                    var pad = button.Padding == default(Thickness) ? new Thickness(16, 10) : button.Padding;
                    var s = MeasureText(button.Text, button.FontSize, widthConstraint - pad.HorizontalThickness, 1);
                    size = new Size(s.Width + pad.HorizontalThickness, Math.Max(40, s.Height + pad.VerticalThickness));
                    break;
                }
                default:
                    size = new Size(40, 40);
                    break;
            }
            if (!double.IsInfinity(widthConstraint) && widthConstraint >= 0) size.Width = Math.Min(size.Width, widthConstraint);
            return new SizeRequest(size, size);
        }

        static Size MeasureText(string text, double fontSize, double widthConstraint, double lineFactor)
        {
            if (fontSize <= 0) fontSize = 14;
            double charWidth = 0.55 * fontSize, lineHeight = 1.2 * fontSize * lineFactor;
            if (string.IsNullOrEmpty(text)) return new Size(0, lineHeight);
            double width = 0;
            int lines = 0;
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                double w = paragraph.Length * charWidth;
                if (w > widthConstraint && widthConstraint > 0 && !double.IsInfinity(widthConstraint))
                {
                    int perLine = Math.Max(1, (int)(widthConstraint / charWidth));
                    lines += (paragraph.Length + perLine - 1) / perLine;
                    width = widthConstraint;
                }
                else
                {
                    lines++;
                    width = Math.Max(width, w);
                }
            }
            return new Size(Math.Ceiling(width), Math.Ceiling(lines * lineHeight));
        }
    }

    /// <summary>The animation clock: while enabled, the main loop signals it about every 16 ms.</summary>
    class LoopTicker : Ticker
    {
        public volatile bool Running;
        /// <summary>
        /// This always reports animations as enabled, while Android turns the ticker off when the
        /// system animation setting is off.
        /// </summary>
        public override bool SystemEnabled => true;
        protected override void EnableTimer() => Running = true;
        protected override void DisableTimer() => Running = false;
        public void Tick() => SendSignals();
    }

    /// <summary>One fixed portrait screen.</summary>
    class ScreenInfo : DeviceInfo
    {
        readonly Size pixels, scaled;
        readonly double density;
        public ScreenInfo(double width, double height, double density)
        {
            this.density = density;
            scaled = new Size(width, height);
            pixels = new Size(width * density, height * density);
            // The orientation is set once to portrait and never changes, unlike a device, which
            // updates it when rotated.
            CurrentOrientation = DeviceOrientation.Portrait;
        }
        public override Size PixelScreenSize => pixels;
        public override Size ScaledScreenSize => scaled;
        public override double ScalingFactor => density;
    }

    /// <summary>The system resources Application asks for: none.</summary>
    public class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// This returns an empty dictionary, while the Android platform supplies the built-in
        /// device styles here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Where Application.Properties are saved on sleep: in memory, for this process.</summary>
    public class PropertyStore : IDeserializer
    {
        /// <summary>
        /// The saved properties live only in this static dictionary, so they are lost when the
        /// process ends, unlike Android, which writes them to a file that survives restarts.
        /// </summary>
        static IDictionary<string, object> saved = new Dictionary<string, object>();
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }

    /// <summary>The main thread's SynchronizationContext: awaits resume on the main loop; counts open async void methods.</summary>
    class LoopContext : SynchronizationContext
    {
        readonly Phone phone;
        int operations;
        public LoopContext(Phone phone) { this.phone = phone; }
        public int Operations => Volatile.Read(ref operations);
        public override void Post(SendOrPostCallback d, object state) => phone.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == phone.MainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                phone.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>Counts HTTP requests in flight in this process (HttpClient's diagnostic events), so idle waits for them.</summary>
    static class HttpWatch
    {
        static readonly Dictionary<object, long> requests = new Dictionary<object, long>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static bool started;

        public static void Start()
        {
            if (started) return;
            started = true;
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(OnEvent));
            }));
        }

        static void OnEvent(KeyValuePair<string, object> e)
        {
            var request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value);
            if (request == null) return;
            lock (requests)
            {
                if (e.Key.EndsWith(".Start")) requests[request] = clock.ElapsedMilliseconds;
                else if (e.Key.EndsWith(".Stop")) requests.Remove(request);
            }
        }

        /// <summary>True while a request started less than maxAge ms ago is still open.</summary>
        public static bool Busy(long maxAge)
        {
            lock (requests)
                foreach (var started in requests.Values)
                    if (clock.ElapsedMilliseconds - started < maxAge) return true;
            return false;
        }

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }

    /// <summary>Writes to the real output and keeps a copy of everything, and of what a command printed.</summary>
    class Tee : TextWriter
    {
        readonly TextWriter inner;
        readonly StringBuilder all = new StringBuilder();
        StringBuilder capture;
        public Tee(TextWriter inner) { this.inner = inner; }
        public override Encoding Encoding => Encoding.UTF8;
        public string All { get { lock (all) return all.ToString(); } }
        public void BeginCapture() { lock (all) capture = new StringBuilder(); }
        public string EndCapture() { lock (all) { string s = capture?.ToString() ?? ""; capture = null; return s; } }
        public override void Write(char value) => Write(value.ToString());
        public override void Write(char[] buffer, int index, int count) => Write(new string(buffer, index, count));
        public override void Write(string value)
        {
            if (value == null) return;
            lock (all)
            {
                inner.Write(value);
                all.Append(value);
                capture?.Append(value);
            }
        }
        public override void Flush() { lock (all) inner.Flush(); }
    }
}
