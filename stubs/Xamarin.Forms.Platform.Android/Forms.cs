// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: the phone's platform services (main looper,
// timers, assemblies, opened addresses), system resources, exported renderers and dependencies, and the
// platform's answer to DisplayAlert and DisplayActionSheet (a dialog on the phone).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        static readonly object dialogs = new object();

        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            IsInitialized = true;
            Device.PlatformServices = new PhoneServices();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new PhoneInfo();
            DependencyService.Register<ISystemResourcesProvider, PhoneResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(dialogs, "Xamarin.SendAlert", (page, a) =>
                Phone.Ask($"{a.Title}: {a.Message}", new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(), answer => a.SetResult(answer == a.Accept)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(dialogs, "Xamarin.ShowActionSheet", (page, a) =>
                Phone.Ask(a.Title, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray(), a.SetResult));
        }

        class PhoneInfo : DeviceInfo
        {
            /// <summary>
            /// Every device gets these fixed sizes: a 1080 by 1920 screen at scale 3. Xamarin.Forms
            /// reads them from the display's metrics.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class PhoneResources : ISystemResourcesProvider
        {
            /// <summary>
            /// The dictionary is empty, so none of the Device.Styles keys resolve. Xamarin.Forms on
            /// Android fills it with the platform's text styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Animations complete at once: every frame finishes all running tweens.
        class PhoneTicker : Ticker
        {
            bool enabled;

            protected override void EnableTimer()
            {
                enabled = true;
                new Handler(Looper.MainLooper).PostDelayed(Frame, 16);
            }

            protected override void DisableTimer() => enabled = false;

            void Frame()
            {
                if (!enabled)
                    return;
                SendFinish();
                if (enabled)
                    new Handler(Looper.MainLooper).PostDelayed(Frame, 16);
            }
        }

        // The app's isolated storage (Forms keeps its image cache there), inside the app's files folder.
        class PhoneStorage : IIsolatedStorageFile
        {
            static string FullPath(string path) =>
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".isolated-storage", path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(FullPath(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(FullPath(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(FullPath(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(FullPath(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access, share));
        }

        class PhoneServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// The theme is always Light. Xamarin.Forms on Android reads night mode from the
            /// device's configuration.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => new Handler(Looper.MainLooper).Post(action);
            public Ticker CreateTicker() => new PhoneTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public string GetHash(string input) => GetMD5Hash(input);
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneStorage();
            /// <summary>
            /// The address only goes to Phone.Show, where Xamarin.Forms on Android starts an
            /// activity to view it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Phone.Show("[uri] " + uri);
            public void QuitApplication() => global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
            /// <summary>
            /// Every view gets 100 by 40, whatever the constraints. Xamarin.Forms measures the
            /// view's native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

            /// <summary>
            /// targetElementType and useOldSizes are ignored, though Xamarin.Forms on Android takes
            /// them into account.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    case NamedSize.Caption: return 12;
                    default: return 16;
                }
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var handler = new Handler(Looper.MainLooper);
                void Tick()
                {
                    if (callback())
                        handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
                }
                handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
            }
        }
    }
}
