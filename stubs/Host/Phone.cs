// Stand-in for the phone and its Xamarin.Forms platform: the phone itself (main loop, idle, modal navigation, alerts, scrolling, web views).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// A phone with one portrait screen running a Xamarin.Forms Application on a single main loop.
    /// The thread that calls Start/Run/WaitIdle/PushModal is the main thread while it pumps.
    /// </summary>
    public partial class Phone : INavigation
    {
        const long IdleQuietMs = 300, TimerHorizonMs = 500, AsyncVoidWaitMs = 2000, GiveUpMs = 8000;
        static Phone current;

        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<LoopTimer> timers = new List<LoopTimer>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly LoopContext context;
        readonly Tee tee;
        readonly List<Page> modals = new List<Page>();
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly ConditionalWeakTable<Element, object> attached = new ConditionalWeakTable<Element, object>();
        readonly ConditionalWeakTable<WebView, StrongBox<string>> webStatus = new ConditionalWeakTable<WebView, StrongBox<string>>();
        long lastActivity, lastTick;
        int hostOperations;

        internal Thread MainThread;
        internal readonly LoopTicker Ticker = new LoopTicker();
        internal TextWriter Out => tee;

        /// <summary>Screen size in layout units (Xamarin.Essentials' main display, divided by its density).</summary>
        public double ScreenWidth { get; }
        public double ScreenHeight { get; }
        /// <summary>Set by the quit command or by the app quitting.</summary>
        public bool Quit { get; internal set; }
        public Application App { get; private set; }
        /// <summary>Everything printed so far (the screens, and what the app printed while a command ran).</summary>
        public string Output => tee.All;

        public Phone(TextWriter output = null)
        {
            tee = new Tee(output ?? Console.Out);
            context = new LoopContext(this);
            MainThread = Thread.CurrentThread;
            var display = DeviceDisplay.MainDisplayInfo;
            double density = display.Density > 0 ? display.Density : 1;
            ScreenWidth = display.Width / density;
            ScreenHeight = display.Height / density;

            Device.PlatformServices = new PlatformServices(this);
            Device.Info = new ScreenInfo(ScreenWidth, ScreenHeight, density);
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new string[0]);
            Xamarin.Forms.Internals.Ticker.SetDefault(Ticker);
            // DependencyService scans the loaded assemblies once, at its first use: load those with [Dependency] first
            // (Xamarin.Forms.Xaml registers the loader that StyleSheet and ResourceDictionary sources need).
            GC.KeepAlive(new[] { typeof(Xamarin.Forms.Xaml.Extensions), typeof(Current.App) });
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertyStore>();
            // A relayout left queued on an earlier phone would block Xamarin.Forms' layout queue for good.
            typeof(Layout).GetField("s_relayoutInProgress", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, false);
            HttpWatch.Start();

            if (current != null)
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(current, Page.AlertSignalName);
            }
            current = this;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => alerts.Add(args));
        }

        // ---- public API ----

        /// <summary>Starts the app (a new Current.App when none is given), shows its MainPage and returns the screen.</summary>
        public string Start(Application app = null) => Session(() =>
        {
            UseApp(app ?? new Current.App());
            App.PropertyChanging += (s, e) => { if (e.PropertyName == "MainPage" && modals.Count == 0) App.MainPage?.SendDisappearing(); };
            App.PropertyChanged += (s, e) => { if (e.PropertyName == "MainPage") ShowMainPage(); };
            App.SendStart();
            ShowMainPage();
        });

        /// <summary>Runs one command as typed (tap TEXT, back, sleep, resume, quit), waits for idle and returns what was printed.</summary>
        public string Run(string command) => Session(() => Command(command));

        /// <summary>Pushes a page modally (over the app, or over an empty Application when none was started) and returns the screen.</summary>
        public string PushModal(Page page) => Session(() =>
        {
            if (App == null) UseApp(new Application());
            Watch(App.NavigationProxy.PushModalAsync(page));
        });

        public string Show(Page page) => PushModal(page);

        /// <summary>Pumps the main loop until it is idle.</summary>
        public void WaitIdle() => Session(null, false);

        /// <summary>The page the screen shows: the top modal, else the MainPage, down through NavigationPage/TabbedPage current pages.</summary>
        public Page TopPage => ShownChain().LastOrDefault();

        public IReadOnlyList<Page> ModalStack => modals.ToList();

        /// <summary>The screen as it is now, without pumping.</summary>
        public string Screen => BuildScreen();

        // ---- main loop ----

        long Now => clock.ElapsedMilliseconds;

        internal void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                lastActivity = Now;
                Monitor.PulseAll(gate);
            }
        }

        internal void AddTimer(TimeSpan interval, Func<bool> callback)
        {
            long ms = Math.Max(1, (long)interval.TotalMilliseconds);
            lock (gate)
            {
                timers.Add(new LoopTimer { Due = Now + ms, Interval = ms, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        class LoopTimer
        {
            public long Due, Interval;
            public Func<bool> Callback;
        }

        string Session(Action body, bool printScreen = true)
        {
            var previousContext = SynchronizationContext.Current;
            var previousOut = Console.Out;
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
            Console.SetOut(tee);
            tee.BeginCapture();
            try
            {
                if (body != null) Execute(body);
                lastActivity = Now;
                Pump();
                if (printScreen && !Quit) tee.Write(BuildScreen());
            }
            finally
            {
                Console.SetOut(previousOut);
                SynchronizationContext.SetSynchronizationContext(previousContext);
            }
            return tee.EndCapture();
        }

        /// <summary>Runs the loop until idle: nothing queued, no animation, no timer due soon, nothing posted for a while
        /// and no HTTP request or async void method pending (the latter for at most 2 s); gives up after 8 s.</summary>
        void Pump()
        {
            long start = Now;
            bool refreshed = false;
            while (Now - start < GiveUpMs)
            {
                if (RunOne()) { refreshed = false; continue; }
                if (IsQuiet())
                {
                    if (refreshed) return;
                    refreshed = true;
                    Execute(Refresh);
                    continue;
                }
                lock (gate)
                    if (queue.Count == 0) Monitor.Wait(gate, Ticker.Running ? 4 : 10);
            }
        }

        bool RunOne()
        {
            Action action = null;
            long now = Now;
            if (Ticker.Running && now - lastTick >= 16)
            {
                lastTick = now;
                action = Ticker.Tick;
            }
            else
            {
                lock (gate)
                {
                    if (queue.Count > 0) action = queue.Dequeue();
                    else
                    {
                        var timer = timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                        if (timer != null)
                        {
                            timers.Remove(timer);
                            action = () =>
                            {
                                if (timer.Callback())
                                    lock (gate) { timer.Due = Now + timer.Interval; timers.Add(timer); }
                            };
                        }
                    }
                }
            }
            if (action == null) return false;
            Execute(action);
            lastActivity = Now;
            return true;
        }

        bool IsQuiet()
        {
            long now = Now;
            lock (gate)
            {
                if (queue.Count > 0) return false;
                if (timers.Any(t => t.Due - now < TimerHorizonMs)) return false;
            }
            if (Ticker.Running) return false;
            long quiet = now - Interlocked.Read(ref lastActivity);
            if (quiet < IdleQuietMs) return false;
            if (Volatile.Read(ref hostOperations) > 0 || HttpWatch.Busy(GiveUpMs)) return false;
            if (context.Operations > 0 && OpenAlert == null && quiet < AsyncVoidWaitMs) return false;
            return true;
        }

        /// <summary>Runs app code on the main loop; an exception is printed and the loop goes on.</summary>
        void Execute(Action action)
        {
            try { action(); }
            catch (Exception e) { Report(e); }
        }

        void Report(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
            Out.WriteLine($"Exception: {e.GetType().FullName}: {e.Message.Replace('\n', ' ')}");
        }

        void Watch(Task task)
        {
            if (task != null && task.IsFaulted) Report(task.Exception);
        }

        // ---- pages on the screen ----

        Page ShownRoot => modals.Count > 0 ? modals[modals.Count - 1] : App?.MainPage;

        /// <summary>The shown root page, then down through the current pages of NavigationPages and TabbedPages.</summary>
        List<Page> ShownChain()
        {
            var chain = new List<Page>();
            for (var page = ShownRoot; page != null && !chain.Contains(page); page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            return chain;
        }

        void UseApp(Application app)
        {
            App = app;
            App.NavigationProxy.Inner = this;
            AttachOne(App);
        }

        void ShowMainPage()
        {
            var main = App?.MainPage;
            if (main == null) return;
            Prepare(main);
            if (modals.Count == 0) main.SendAppearing();
        }

        /// <summary>Marks a page's tree platform-enabled, hooks what the platform watches, and lays it out at screen size.</summary>
        void Prepare(Page page)
        {
            AttachTree(page);
            var screen = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
            if (page.Bounds == screen) page.ForceLayout();
            else page.Layout(screen);
        }

        /// <summary>When the loop goes idle: re-attach and re-lay out the shown page (new content, size changes, list rows).</summary>
        void Refresh()
        {
            var root = ShownRoot;
            if (root == null) return;
            Prepare(root);
            AttachTree(root); // list rows laid out after the page got its size
        }

        static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView list:
                    var rows = new List<Element>();
                    if (list.HeaderElement != null) rows.Add(list.HeaderElement);
                    rows.AddRange(list.TemplatedItems);
                    if (list.FooterElement != null) rows.Add(list.FooterElement);
                    return rows;
                case ViewCell cell:
                    return cell.View != null ? new Element[] { cell.View } : new Element[0];
                default:
                    return ((IElementController)element).LogicalChildren.ToList();
            }
        }

        void AttachTree(Element element)
        {
            AttachOne(element);
            foreach (var child in Children(element)) AttachTree(child);
            if (element is ListView list)
            {
                double width = list.Width > 0 ? list.Width : ScreenWidth;
                foreach (var child in Children(list))
                {
                    var view = child as View ?? (child as ViewCell)?.View;
                    if (view == null) continue;
                    double height = child is Cell cell && cell.Height > 0 ? cell.Height
                        : view.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
                    view.Layout(new Rectangle(0, 0, width, height));
                }
            }
        }

        void AttachOne(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled) visual.IsPlatformEnabled = true;
            if (attached.TryGetValue(element, out _)) return;
            attached.Add(element, null);
            switch (element)
            {
                case Application app:
                    app.DescendantAdded += (s, e) => AttachOne(e.Element);
                    break;
                case ScrollView scroll:
                    ((IScrollViewController)scroll).ScrollToRequested += OnScrollToRequested;
                    break;
                case WebView web:
                    web.PropertyChanged += (s, e) => { if (e.PropertyName == WebView.SourceProperty.PropertyName) Load(web); };
                    Load(web);
                    break;
                case TabbedPage tabs:
                    tabs.PropertyChanging += (s, e) => { if (e.PropertyName == "CurrentPage" && ShownChain().Contains(tabs)) tabs.CurrentPage?.SendDisappearing(); };
                    tabs.CurrentPageChanged += (s, e) => { if (ShownChain().Contains(tabs)) tabs.CurrentPage?.SendAppearing(); };
                    break;
                case NavigationPage nav:
                    nav.Pushed += OnNavigationPushed;
                    nav.Popped += OnNavigationPopped;
                    nav.PoppedToRoot += OnNavigationPopped;
                    break;
            }
        }

        void OnNavigationPushed(object sender, NavigationEventArgs e)
        {
            var stack = ((NavigationPage)sender).Navigation.NavigationStack;
            Prepare(e.Page);
            if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
            e.Page.SendAppearing();
        }

        void OnNavigationPopped(object sender, NavigationEventArgs e)
        {
            var nav = (NavigationPage)sender;
            if (e.Page != nav.CurrentPage) e.Page?.SendDisappearing();
            nav.CurrentPage?.SendAppearing();
        }

        // ---- modal navigation: the Application's NavigationProxy.Inner ----

        Task PushModal(Page page, bool animated)
        {
            var below = ShownRoot;
            modals.Add(page);
            Prepare(page);
            below?.SendDisappearing();
            page.SendAppearing();
            // In this stub the animated flag is ignored and the task is already complete, with
            // Disappearing and Appearing sent at once, whereas the platform can animate the push
            // before finishing.
            return Task.CompletedTask;
        }

        Task<Page> PopModal(bool animated)
        {
            if (modals.Count == 0) return Task.FromResult<Page>(null);
            var page = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            page.SendDisappearing();
            ShownRoot?.SendAppearing();
            return Task.FromResult(page);
        }

        Task INavigation.PushModalAsync(Page page) => PushModal(page, true);
        Task INavigation.PushModalAsync(Page page, bool animated) => PushModal(page, animated);
        Task<Page> INavigation.PopModalAsync() => PopModal(true);
        Task<Page> INavigation.PopModalAsync(bool animated) => PopModal(animated);
        IReadOnlyList<Page> INavigation.NavigationStack => new Page[0];
        Task INavigation.PushAsync(Page page) => throw NoGlobalNavigation();
        Task INavigation.PushAsync(Page page, bool animated) => throw NoGlobalNavigation();
        Task<Page> INavigation.PopAsync() => throw NoGlobalNavigation();
        Task<Page> INavigation.PopAsync(bool animated) => throw NoGlobalNavigation();
        Task INavigation.PopToRootAsync() => throw NoGlobalNavigation();
        Task INavigation.PopToRootAsync(bool animated) => throw NoGlobalNavigation();
        void INavigation.InsertPageBefore(Page page, Page before) => throw NoGlobalNavigation();
        void INavigation.RemovePage(Page page) => throw NoGlobalNavigation();

        static Exception NoGlobalNavigation() =>
            new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        // ---- alerts ----

        AlertArguments OpenAlert
        {
            get
            {
                alerts.RemoveAll(alert => alert.Result.Task.IsCompleted);
                return alerts.FirstOrDefault();
            }
        }

        // ---- scroll views ----

        void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
            var scroll = (ScrollView)sender;
            var controller = (IScrollViewController)scroll;
            Point position = e.Mode == ScrollToMode.Element && e.Element is VisualElement target
                ? controller.GetScrollPositionForElement(target, e.Position)
                : new Point(e.ScrollX, e.ScrollY);
            double x = Math.Max(0, position.X), y = Math.Max(0, position.Y);
            if (scroll.ContentSize.Width > 0) x = Math.Min(x, Math.Max(0, scroll.ContentSize.Width - Math.Max(0, scroll.Width)));
            if (scroll.ContentSize.Height > 0) y = Math.Min(y, Math.Max(0, scroll.ContentSize.Height - Math.Max(0, scroll.Height)));
            controller.SetScrolledPosition(x, y);
            // The scroll jumps straight to the clamped position and finishes at once, ignoring
            // ShouldAnimate, whereas a real ScrollView can animate to it.
            controller.SendScrollFinished();
        }

        // ---- web views ----

        void Load(WebView web)
        {
            if (!(web.Source is UrlWebViewSource source) || string.IsNullOrEmpty(source.Url)) return;
            string url = source.Url;
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)web).SendNavigating(navigating);
            if (navigating.Cancel) return;
            webStatus.AddOrUpdate(web, new StrongBox<string>(url + " (loading)"));
            Interlocked.Increment(ref hostOperations);
            Task.Run(async () =>
            {
                WebNavigationResult result;
                try
                {
                    // In this stub loading only requests the address and records Success, Failure
                    // or, after 3 s, Timeout; nothing is rendered or run, unlike a real WebView.
                    using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) })
                    using (var response = await http.GetAsync(url))
                        result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                }
                catch (TaskCanceledException) { result = WebNavigationResult.Timeout; }
                catch (Exception) { result = WebNavigationResult.Failure; }
                Post(() =>
                {
                    Interlocked.Decrement(ref hostOperations);
                    if (web.Source != source) return;
                    webStatus.AddOrUpdate(web, new StrongBox<string>(url + " (" + result + ")"));
                    ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
                });
            });
        }
    }
}
