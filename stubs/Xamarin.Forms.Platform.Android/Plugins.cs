// Stand-in for the Android parts of the plug-ins the head initialises: the toast notificator shows its
// toast on the phone; FFImageLoading's and CarouselView's renderers need no set-up on the stand-in phone.
using System;
using System.Threading.Tasks;
using Android.App;

namespace Plugin.Toasts
{
    public class ToastNotificatorImplementation : IToastNotificator
    {
        public static void Init(Activity activity) { }

        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
        {
            StandIn.Phone.Show($"[toast] {type} {title}: {description}");
            return Task.FromResult(false);
        }
    }
}

namespace FFImageLoading.Forms.Droid
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer) { }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer
    {
        public static void Init() { }
    }
}
