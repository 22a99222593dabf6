/*
 * Opens the native VideoActivity from shared code, passing the file path and caller name as intent
 * extras.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

[assembly: Xamarin.Forms.Dependency(typeof(eduReader.Droid.NativePages))]
namespace eduReader.Droid
{
    public class NativePages : INativePages
    {
        public Context _context;

        public NativePages() { }

        public NativePages(Context context)
        {
            _context = context;
        }

        void INativePages.StartActivityInAndroid(string filePath, string callerName)
        {
            var mainIntent = new Intent(Android.App.Application.Context, typeof(VideoActivity));
            mainIntent.PutExtra("FilePath", filePath);
            mainIntent.PutExtra("Caller", callerName);
            // The activity is started from the application context rather than from an activity,
            // and Android requires the NewTask flag in that case.
            mainIntent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(mainIntent);
        }
    }
}
