/*
 * Launcher activity in portrait with the splash theme. It sets up Forms, the cached image renderer
 * and the carousel renderer, then starts MainActivity at once. Because NoHistory is set, Back
 * never returns to the splash screen.
 */
using Android.App;
using Android.Content;
using Android.OS;

using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

using Android.Graphics;
using FFImageLoading.Forms.Droid;

namespace eduReader.Droid
{
	[Activity(Theme = "@style/Splash", MainLauncher = true, NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class SplashActivity : FormsAppCompatActivity
	{
        static readonly string TAG = "X:" + typeof(SplashActivity).Name;
        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			global::Xamarin.Forms.Forms.Init(this, bundle);

			FFImageLoading.Forms.Droid.CachedImageRenderer.Init(true);

			CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();



			StartActivity(new Intent(Android.App.Application.Context.ApplicationContext, typeof(MainActivity)));
		}

        protected override void OnResume()
        {
            base.OnResume();
        }

    }
}
