// Stands in for Xamarin.Forms.Platform.Android: Forms.Init (platform services on the stand-in main
// loop), FormsAppCompatActivity (application, modal stack, page appearing, Back) and ToAndroid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using StandIn;
using Xamarin.Forms.Internals;
using XColor = Xamarin.Forms.Color;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Both arguments are ignored and the idiom is always Phone, unlike Xamarin.Forms on
        /// Android, which reads the idiom from the device's configuration.
        /// </summary>
        public static void Init(Context activity, Bundle bundle) => FormsPlatform.Init();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this XColor self) =>
            new global::Android.Graphics.Color((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
    }

    public class FormsAppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        /// <summary>Shows the application's MainPage; modal pages go on the stand-in's modal stack.</summary>
        protected void LoadApplication(Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            FormsPlatform.Load(application);
            MainLoop.Current?.Post(() => application.SendStart());
        }

        /// <summary>Back: the top modal page handles it or is popped; else MainPage handles it or the
        /// activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (!FormsPlatform.HandleBack())
                base.OnBackPressed();
        }
    }
}

namespace StandIn
{
    using Xamarin.Forms;

    /// <summary>What the platform gives Xamarin.Forms: services, device info, modal navigation and
    /// page appearing.</summary>
    internal static class FormsPlatform
    {
        static Navigation _nav;
        static Xamarin.Forms.Page _shown;
        static Xamarin.Forms.Page _shownInner;

        public static Xamarin.Forms.Application App { get; private set; }

        public static void Init()
        {
            Device.PlatformServices = new Services();
            Device.Info = new Info();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        public static void Load(Xamarin.Forms.Application app)
        {
            App = app;
            _nav = new Navigation();
            _shown = null;
            _shownInner = null;
            app.NavigationProxy.Inner = _nav;
            Sync();
        }

        public static void Reset()
        {
            App = null;
            _nav = null;
            _shown = null;
            _shownInner = null;
        }

        /// <summary>The page a Shell shows: its current content's page (created as the renderer would).</summary>
        public static Page ShellPage(Shell shell)
        {
            var section = shell.CurrentItem?.CurrentItem;
            var content = section?.CurrentItem;
            if (content == null)
                return null;
            var stack = section.Stack;
            if (stack.Count > 1)
                return stack[stack.Count - 1];
            return ((IShellContentController)content).GetOrCreateContent();
        }

        public static IReadOnlyList<Page> Modals => _nav?.Modals ?? (IReadOnlyList<Page>)new Page[0];

        /// <summary>The page the user sees: the top modal, else the Shell's current page, else MainPage.</summary>
        public static Page Visible
        {
            get
            {
                if (_nav != null && _nav.Modals.Count > 0)
                    return _nav.Modals[_nav.Modals.Count - 1];
                return App?.MainPage;
            }
        }

        /// <summary>Sends Appearing/Disappearing when the visible page changes (as the renderers do):
        /// the root (top modal or MainPage) and, in a Shell, its current page.</summary>
        public static void Sync()
        {
            var root = Visible;
            var inner = root is Shell sh ? ShellPage(sh) : null;
            if (root == _shown && inner == _shownInner)
                return;
            if (root != _shown)
                _shown?.SendDisappearing();
            _shownInner?.SendDisappearing();
            _shown = root;
            _shownInner = inner;
            root?.SendAppearing();
            inner?.SendAppearing();
            try
            {
                if (inner != null)
                    LayOut(inner, 80);
                else if (root != null)
                    LayOut(root, 24);
            }
            catch (Exception e)
            {
                DeviceOutput.Note("[error] layout: " + e.Message);
            }
        }

        static readonly PropertyInfo _platformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Page, object> _laid =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Page, object>();

        /// <summary>Gives the page the screen (less the bars) and lays it out as its renderer would;
        /// later measure changes lay it out again.</summary>
        static void LayOut(Page page, double bars)
        {
            if (_laid.TryGetValue(page, out _))
                return;
            _laid.Add(page, null);
            Enable(page);
            page.DescendantAdded += (s, e) => Enable(e.Element);
            bool pending = false;
            page.MeasureInvalidated += (s, e) =>
            {
                if (pending)
                    return;
                pending = true;
                MainLoop.Current?.Post(() =>
                {
                    pending = false;
                    page.ForceLayout();
                });
            };
            var m = Android.Content.Res.Resources.System.DisplayMetrics;
            page.Layout(new Rectangle(0, 0, m.WidthPixels / m.Density, m.HeightPixels / m.Density - bars));
        }

        static void Enable(Element e)
        {
            if (e is VisualElement ve && !(bool)_platformEnabled.GetValue(ve))
                _platformEnabled.SetValue(ve, true);
            foreach (var c in ((IElementController)e).LogicalChildren.ToList())
                Enable(c);
        }

        public static bool HandleBack()
        {
            if (App == null)
                return false;
            if (App.MainPage is Shell s && s.FlyoutIsPresented && _nav.Modals.Count == 0)
            {
                s.FlyoutIsPresented = false;
                return true;
            }
            if (_nav.Modals.Count > 0)
            {
                var top = _nav.Modals[_nav.Modals.Count - 1];
                if (!top.SendBackButtonPressed() && _nav.Modals.LastOrDefault() == top)
                    _ = App.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return App.MainPage != null && App.MainPage.SendBackButtonPressed();
        }

        sealed class Navigation : INavigation
        {
            public readonly List<Page> Modals = new List<Page>();

            IReadOnlyList<Page> INavigation.ModalStack => Modals.ToList();

            IReadOnlyList<Page> INavigation.NavigationStack => new List<Page>();

            public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

            public Task PushModalAsync(Page modal, bool animated)
            {
                OnMain(() =>
                {
                    Modals.Add(modal);
                    AfterAnimation();
                });
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                Page page = null;
                OnMain(() =>
                {
                    if (Modals.Count == 0)
                        return;
                    page = Modals[Modals.Count - 1];
                    Modals.RemoveAt(Modals.Count - 1);
                    AfterAnimation();
                });
                return Task.FromResult(page);
            }

            /// <summary>Pages appear and disappear once the (animated) change is over, as on the device.</summary>
            static void AfterAnimation() => MainLoop.Current?.Post(Sync);

            static void OnMain(Action a)
            {
                var loop = MainLoop.Current;
                if (loop == null)
                    a();
                else
                    loop.Invoke(a);
            }

            // Only modal pages are the platform's: a page stack belongs to a Shell section.
            static Exception NoStack() => new InvalidOperationException("no page stack outside a Shell or navigation page");

            public void InsertPageBefore(Page page, Page before) => throw NoStack();
            public Task<Page> PopAsync() => throw NoStack();
            public Task<Page> PopAsync(bool animated) => throw NoStack();
            public Task PopToRootAsync() => throw NoStack();
            public Task PopToRootAsync(bool animated) => throw NoStack();
            public Task PushAsync(Page page) => throw NoStack();
            public Task PushAsync(Page page, bool animated) => throw NoStack();
            public void RemovePage(Page page) => throw NoStack();
        }

        sealed class Services : IPlatformServices
        {
            public bool IsInvokeRequired => MainLoop.Current != null && !MainLoop.Current.IsMainThread;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Always Light, unlike Android, where the theme follows the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action)
            {
                MainLoop.PostOrRun(action);
            }

            public Ticker CreateTicker() => new LoopTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            /// <summary>The sizes (sp) the Android platform gives the named font sizes.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Default:
                        return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType)
                            || typeof(SearchBar).IsAssignableFrom(targetElementType) ? 18 : 14;
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: throw new ArgumentOutOfRangeException(nameof(size));
                }
            }

            /// <summary>
            /// Every name gives Color.Default here, unlike Android, which resolves its known named
            /// colours.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new System.Net.Http.HttpClient())
                    return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new Storage();

            /// <summary>
            /// The link is only written to the device output, and no activity is started to open it
            /// as Android would.
            /// </summary>
            public void OpenUriAction(Uri uri) => DeviceOutput.Note("[open] " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var loop = MainLoop.Current;
                // Without a main loop the timer never starts and the callback never runs, unlike
                // Xamarin.Forms, which always schedules it.
                if (loop == null)
                    return;
                long ms = (long)interval.TotalMilliseconds;
                void Tick()
                {
                    if (callback())
                        loop.PostDelayed(Tick, ms, true);
                }
                loop.PostDelayed(Tick, ms, true);
            }

            public void QuitApplication() => Windows.Launcher?.Finish();

            /// <summary>A plain text estimate: 0.55 em per character, 1.2 em a line.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // A guess from text length instead of a measured native view: a Label reading
                // "Hello" at size 14 with no width limit gives 5 × 14 × 0.55 = 38.5 wide and 14 ×
                // 1.2 = 16.8 high, and images are 32 by 32 whatever their source.
                string text = (view as Label)?.Text ?? (view as Label)?.FormattedText?.ToString() ?? (view as Button)?.Text
                    ?? (view as Entry)?.Text ?? (view as Editor)?.Text ?? "";
                double fs = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? (view as Entry)?.FontSize ?? 14;
                if (view is Image || view is ImageButton)
                    return new SizeRequest(new Size(32, 32));
                if (text.Length == 0)
                    return new SizeRequest(new Size(view is Entry || view is Editor ? 100 : 0, fs * 1.2 + (view is Button || view is Entry ? 20 : 0)));
                double w = text.Length * fs * 0.55 + (view is Button ? 32 : 0);
                int lines = 1;
                if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && w > widthConstraint)
                {
                    lines = (int)Math.Ceiling(w / widthConstraint);
                    w = widthConstraint;
                }
                return new SizeRequest(new Size(w, lines * fs * 1.2 + (view is Button ? 20 : 0)));
            }
        }

        /// <summary>Animation frames every 16 ms on the main loop.</summary>
        sealed class LoopTicker : Ticker
        {
            bool _enabled;

            protected override void EnableTimer()
            {
                if (_enabled)
                    return;
                _enabled = true;
                Frame();
            }

            protected override void DisableTimer() => _enabled = false;

            void Frame()
            {
                if (!_enabled)
                    return;
                MainLoop.Current?.PostDelayed(() =>
                {
                    if (!_enabled)
                        return;
                    SendSignals();
                    Frame();
                }, 16, true);
            }
        }

        sealed class Info : DeviceInfo
        {
            static Android.Util.DisplayMetrics M => Android.Content.Res.Resources.System.DisplayMetrics;

            public override Size PixelScreenSize => new Size(M.WidthPixels, M.HeightPixels);

            public override Size ScaledScreenSize => new Size(M.WidthPixels / M.Density, M.HeightPixels / M.Density);

            public override double ScalingFactor => M.Density;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary, so none of the Device.Styles entries that Android provides
            /// resolve here.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application properties and the like, in the app's files folder.</summary>
        sealed class Storage : IIsolatedStorageFile
        {
            static string P(string path) => Path.Combine(Folders.Files, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(P(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(P(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(P(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }
}
