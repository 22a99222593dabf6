// Test-only: what the phone gives the Forms library (no stand-in provides it in-process yet):
// Device.PlatformServices with the calling thread as main thread, the SQLite connection in the
// data folder (the head's SQLite_Android), a toast service that records what it shows, and a running Application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using eduReader.Helpers;
using Plugin.Toasts;
using SQLite;
using Xunit;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace eduReader.Tests
{
    /// <summary>
    /// Gives the Forms library, inside the test process, what a phone would give it. Start
    /// registers the services once, and every toast shown is appended to Toasts.
    /// </summary>
    static class TestDevice
    {
        /// <summary>
        /// Filled by ToastRecorder under a lock on the list itself; nothing here clears it, so it
        /// holds the toasts of every test in the process.
        /// </summary>
        public static readonly List<string> Toasts = new List<string>();

        // The app's data folder, as the app's storage sees it.
        public static string DataFolder => PCLStorage.FileSystem.Current.LocalStorage.Path;
        /// <summary>
        /// Makes Start atomic, so two tests starting at the same time register the services only
        /// once.
        /// </summary>
        static readonly object Gate = new object();

        // On .NET for Linux SpecialFolder.Personal is $HOME/Documents, and "" while that folder is
        // missing; made before any class caches the data folder.
        [ModuleInitializer]
        internal static void MakeDataFolder()
        {
            // As a module initializer, this runs when the test assembly loads, before any test
            // code reaches the data folder.
            AppData.Init();
            Directory.CreateDirectory(Path.Combine(AppData.Folder, "Documents"));
        }

        public static void Start()
        {
            lock (Gate)
            {
                // Application.Current acts as the started flag: it is set last, so any later call
                // returns without registering again.
                if (Application.Current != null)
                    return;
                Device.PlatformServices = new PlatformServices();
                DependencyService.Register<ISQLite, eduReader.Droid.SQLite_Android>();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                // A single recorder instance, so every resolution of the notificator writes to the
                // same Toasts list.
                DependencyService.RegisterSingleton<IToastNotificator>(new ToastRecorder());
                Application.Current = new Application();
            }
        }

        /// <summary>
        /// Polls up to 200 times, 25 ms apart (about five seconds), then checks once more, so a
        /// condition that turns true during the last delay still passes.
        /// </summary>
        public static async Task WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                await Task.Delay(25);
            Assert.True(condition(), "timed out");
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class ToastRecorder : IToastNotificator
        {
            public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
            {
                lock (Toasts) Toasts.Add(type + ": " + description);
                return Task.FromResult(true);
            }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            /// <summary>
            /// The action runs at once, so work posted to the main thread is done before the call
            /// returns.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// Fixed font and view sizes give layout code numbers without any native renderer.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
            /// <summary>
            /// Timers, tickers, hashes, streams, storage, URIs and quitting all throw
            /// NotSupportedException, so code that reaches them fails loudly instead of doing
            /// nothing.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
        }
    }
}
