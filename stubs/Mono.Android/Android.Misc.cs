// Stand-in for the rest of the Android surface the head calls: logging, resource ids, the key chain,
// notification builders, Google Play's security provider and the HTTP handler.
using System;
using Android.Content;

namespace Android.Util
{
    public enum LogPriority { Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6 }

    public static class Log
    {
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            Console.Error.WriteLine($"[log] {priority} {tag}: {msg}");
            // Always 0 here; Android's Log returns the number of bytes written.
            return 0;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Empty in this stub; nothing is updated.
        /// </summary>
        public static void UpdateIdValues() { }
    }
}

// Namespaces the head imports without calling into them.
namespace Android.Icu.Text
{
    public class SimpleDateFormat { }
}

namespace Android.Provider
{
    public static class Settings { }
}

namespace Android.Security
{
    public static class KeyChain
    {
        public static Intent CreateInstallIntent() => new Intent("android.credentials.INSTALL");
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder
        {
            string title, text;
            int max, progress;
            bool indeterminate;

            public Builder(Context context, string channelId) { }

            public Builder SetContentTitle(string title) { this.title = title; return this; }
            public Builder SetContentText(string text) { this.text = text; return this; }
            public Builder SetProgress(int max, int progress, bool indeterminate) { this.max = max; this.progress = progress; this.indeterminate = indeterminate; return this; }
            /// <summary>
            /// The icon and sound are ignored here, as are the context and channel id in the
            /// constructor, and Build's notification carries only its text line.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetSound(Java.Lang.Object sound) => this;

            public Android.App.Notification Build() => new Android.App.Notification
            {
                Line = $"{title}: {text}" + (indeterminate ? " (in progress)" : max > 0 ? $" ({progress}/{max})" : "")
            };
        }
    }
}

namespace Android.Gms.Security
{
    public static class ProviderInstaller
    {
        public interface IProviderInstallListener
        {
            void OnProviderInstalled();
            void OnProviderInstallFailed(int errorCode, Intent recoveryIntent);
        }

        // The stand-in phone's security provider is .NET's own, always up to date.
        public static void InstallIfNeededAsync(Context context, IProviderInstallListener listener) =>
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(listener.OnProviderInstalled);
    }
}

namespace Xamarin.Android.Net
{
    // An untrusted server certificate fails as on Android: a WebException over Java's handshake error.
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler
    {
        protected override async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            catch (System.Net.Http.HttpRequestException ex) when (ex.InnerException is System.Security.Authentication.AuthenticationException)
            {
                throw new System.Net.WebException(ex.Message, new Java.IO.IOException("javax.net.ssl.SSLHandshakeException: java.security.cert.CertPathValidatorException: Trust anchor for certification path not found."));
            }
        }
    }
}
