/*
 * Gives shared code the base URL of the app's bundled Android asset folder.
 */
using eduReader.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(eduReader.Droid.BaseUrl_Android))]
namespace eduReader.Droid
{
    public class BaseUrl_Android : IBaseUrl
    {
        public string Get() { return "file:///android_asset/"; }
    }
}
