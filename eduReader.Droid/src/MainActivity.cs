/*
 * Hosts the Xamarin.Forms app as the main Android activity. OnCreate sets up the layouts, Forms
 * and the plugins, starts a TLS probe, loads App and subscribes to download messages. If the probe
 * fails with a certificate trust-path error, the activity requests a security provider update. It
 * also offers to install a bundled CA certificate.
 */
using System;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Support.V4.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Views.ViewGroup;
using Android.Views;
using FFImageLoading.Forms.Droid;
using System.Threading.Tasks;
using System.IO;
using Android.Util;
using Android.Content;
using Android.Provider;
using Java.Security;



using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using eduReader.Messages;
using System.Net.Http;
using Xamarin.Android.Net;
using Android.Gms.Security;

using Java.Security.Cert;
using eduReader.droid;
using Android.Content.PM;
using Java.Interop;

namespace eduReader.Droid
{
    [Activity(Label = "eduReader", Icon = "@drawable/icon", Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate so that other code in the assembly can reach the running activity. It
        /// holds the most recently created instance.
        /// </summary>
        internal static MainActivity Instance { get; private set; }
        protected override async void OnCreate(Bundle bundle)
        {
            Instance = this;
            //Fixes Keyboard issues on some Android phone brands
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);


            //Bottom Tab Navigation
            ToolbarResource = Resource.Layout.toolbar;
            TabLayoutResource = Resource.Layout.tabs;

            base.OnCreate(bundle);
            Xamarin.Forms.Forms.Init(this, bundle);

            // The toast implementation is registered and bound to this activity, so shared code
            // can resolve it and show toasts.
            Xamarin.Forms.DependencyService.Register<Plugin.Toasts.ToastNotificatorImplementation>();
            Plugin.Toasts.ToastNotificatorImplementation.Init(this);

            // Assigned before LoadApplication, so the value is already in place when App code
            // first uses secure storage.
            Plugin.SecureStorage.SecureStorageImplementation.StoragePassword = 
                "YOUR_STORAGE_PASSWORD";

            FFImageLoading.Forms.Droid.CachedImageRenderer.Init(true);

            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();

            //This is required to make sure we can call https URLS on older API phones
            CheckAndInstallTLS();
            // CheckAndInstallTLS is async void and is not awaited, so the app loads while the
            // probe request is still in flight.
            LoadApplication(new App());

            //Wire up Xamarin.Forms messages to this native activity for Long Download Task notifications
            WireUpLongDownloadTask();

        }

        void WireUpLongDownloadTask()
        {
            // Each "DownloadMediaPackItem" message starts the Downloader service with the URL, the
            // store location and the video title as intent extras.
            Xamarin.Forms.MessagingCenter.Subscribe<object, Messages.Messages.DownloadMessage>(this, "DownloadMediaPackItem", (sender, msg) =>
            {
                var intent = new Intent(this, typeof(eduReader.droid.Downloader));

                intent.PutExtra("url", msg.Url);
                // The store location is sent as a JSON string, because an intent extra cannot
                // carry an arbitrary object.
                intent.PutExtra("storelocation", JsonConvert.SerializeObject(msg.StoreLocation));
                intent.PutExtra("videoTitle", msg.VideoTitle);
                this.StartService(intent);
            });
        }

        //THIS FUNCTION SOLVES THE PROBLEM WITH SOME ANDROID 5/6/7 PHONES FAILING TO CONNECT TO A SITE OR API ENDPOINT 
        public async void CheckAndInstallTLS()
        {
            try
            {
                // One GET for a small image works as a connectivity probe. The response is
                // ignored; only a thrown exception matters.
                var handler = new AndroidClientHandler();
                var client = new HttpClient(handler);
                client.BaseAddress = new Uri("https://www.pellatix.co.za/");
                var request = new HttpRequestMessage(HttpMethod.Get, "img/140X140.gif");
                await client.SendAsync(request);
            }
            catch (Exception ex)
            {

                // Only an inner message that contains all three trust-path phrases starts
                // recovery. Any other failure, or one without an inner exception, is ignored.
                if
                (
                ex.InnerException != null
                &&
                ex.InnerException.Message.Contains("Trust anchor")
                &&
                ex.InnerException.Message.Contains("certification path")
                &&
                ex.InnerException.Message.Contains("not found")
                )
                {

                    //Secondaty check:
                    //Try to install newer security certificates via the device provider
                    //This will only happen on outdated devices and once, once the new security certs are installed, this if statement falls away and we don't do both the below checks
                    try
                    {
                        // The listener's callbacks are empty, so the dialog appears whether or not
                        // the provider update succeeds.
                        ProviderInstaller.InstallIfNeededAsync(this, new IProviderListener());
                        AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                        AlertDialog alert = dialog.Create();
                        alert.SetTitle("Certificate Missing");
                        alert.SetMessage("A required digital certificate is not installed. If you do not install this certificate, the application will not work. To install the certificate click Ok.");
                        // OK reads a CA certificate from a raw resource as X.509 and opens the
                        // system key chain install screen with its encoded bytes.
                        alert.SetButton("OK", (c, ev) =>
                        {
                            var cf = CertificateFactory.GetInstance("X.509");
                            Java.Security.Cert.Certificate ca;
                            using (Stream cert = Resources.OpenRawResource(Resource.Raw.USERTrustRSACertificationAuthority))
                            {
                                ca = cf.GenerateCertificate(cert);
                            }
                            using (var comodoCert = Resources.OpenRawResource(Resource.Raw.ComodoRSAAuthority))
                            {
                                cf.GenerateCertificate(comodoCert);
                            }
                            //Install the new digital certs to avoid this error
                            var intent = Android.Security.KeyChain.CreateInstallIntent();
                            try
                            {
                                intent.PutExtra("CERT", ca.GetEncoded());
                                intent.PutExtra("name", "DigiCert Inc");
                                StartActivityForResult(intent, 0);
                            }
                            catch (IOException) { }
                        });
                        // Cancel only shows a second alert warning that the app will not work as
                        // expected.
                        alert.SetButton2("Cancel", (c, ev) =>
                        {
                            AlertDialog alert2 = dialog.Create();
                            alert2.SetMessage("The application will not work as expected");
                            alert2.SetButton("OK", (cancelc, cancelev) =>
                            {
                            });
                            alert2.Show();
                        });
                        alert.Show();
                    }
                    catch (Exception cex)
                    {

                    }
                }
            }
        }


    }

}
