// Stand-in for the shared part of the Toasts.Forms.Plugin: the interface the pages call through
// DependencyService; the Android head registers the implementation that shows the toast.
using System;
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    public enum ToastNotificationType { Info, Success, Warning, Error }

    public interface IToastNotificator
    {
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true);
    }
}
