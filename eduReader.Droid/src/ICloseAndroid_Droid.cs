/*
 * Ends the app by killing its own Android process at once. No further activity lifecycle callbacks
 * run after that.
 */
using Android.App;
using Android.OS;
using eduReader.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(eduReader.Droid.ICloseAndroid_Droid))]
namespace eduReader.Droid
{
    public class ICloseAndroid_Droid : ICloseAndroid
    {
        public ICloseAndroid_Droid()
        {
        }

        public void CloseApp()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
