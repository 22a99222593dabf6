/*
 * Settings page whose buttons get their commands in SetupEvents, with two more actions wired as
 * event handlers. Clearing the cover cache and logging out both check connectivity first, then ask
 * for confirmation, and only then act; when offline they show an alert and change nothing. Logging
 * out swaps the application's root page for a login page. On Android the hardware back button asks
 * whether to exit the app instead of leaving the page.
 */
namespace eduReader.Views
{
    public partial class OptionsPage
    {
        bool IgnoreStatusChange;
        /// <summary>
        /// Resolved once through DependencyService when the page is built, and used for the short
        /// toasts that report the result of clearing the cache.
        /// </summary>
        readonly Plugin.Toasts.IToastNotificator notificator = Xamarin.Forms.DependencyService.Get<Plugin.Toasts.IToastNotificator>();

        public OptionsPage()
        {
            InitializeComponent();

            BindingContext = new ViewModels.OptionsPageViewModel();

            // Must run after InitializeComponent, because the buttons it assigns commands to are
            // created by the XAML load.
            SetupEvents();
        }

        private void SetupEvents()
        {
            btnGoConnTest.Command = new Xamarin.Forms.Command(() =>
            {
                Navigation.PushAsync(new MiscPartials.ConnectivityTestPage(false));
            });

            btnClearCoverCache.Command = new Xamarin.Forms.Command(async () =>
            {
                // Connectivity is checked before any confirmation, so an offline user never sees
                // the prompt and no files are touched.
                var isConnected = await Helpers.ConnectivityHelper.IsConnected();

                if (isConnected)
                {
                    var alert = await DisplayAlert("Are you sure?", "This will delete all cached cover images, they will automatically be downloaded again?", "Ok", "Cancel");

                    if (alert)
                    {
                        // The helper reports success as a bool: true gives a 500 ms info toast,
                        // false gives a 500 ms error toast.
                        var result = await Helpers.StorageHelper.RemoveAllCachedCoverImages();

                        if (result)
                        {
                            await notificator.Notify(Plugin.Toasts.ToastNotificationType.Info, "Success", "Cache has been cleared", System.TimeSpan.FromMilliseconds(500));
                        }
                        else
                        {
                            await notificator.Notify(Plugin.Toasts.ToastNotificationType.Error, "Error", "Something went wrong while clearing the cache, please try again", System.TimeSpan.FromMilliseconds(500));
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Error", "You can only clean the cover cache when you are online.", "Ok");
                }
            });

            btnLogout.Command = new Xamarin.Forms.Command(async () =>
            {
                var isConnected = await Helpers.ConnectivityHelper.IsConnected();

                if (isConnected)
                {
                    var alert = await DisplayAlert("Are you sure?", "This will log you out and you will have to sign back in. You will also lose any unsynced items and your todo list.", "Ok", "Cancel");

                    if (alert)
                    {
                        // The database logout runs only after the user confirms, and before the
                        // root page is replaced.
                        Helpers.Database.Logout();

                        // Assigning MainPage instead of pushing a page discards the whole
                        // navigation stack, so back navigation cannot return to the options page.
                        Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new LoginPage());
                    }
                }
                else
                {
                    await DisplayAlert("Error", "You can only log out if you are online.", "Ok");
                }
            });

            btnIntroduction.Command = new Xamarin.Forms.Command(async () =>
            {
                // Pushed modally, unlike the other pages opened here, which go on the navigation
                // stack.
                await Navigation.PushModalAsync(new MiscPartials.IntroductionPage(false));
            });
        }

        void OpenLicences(object sender, System.EventArgs e)
        {
            var Page = new OptionPartials.LicencesPage();

            // The page is constructed on the calling thread; only the push is marshalled to the
            // main thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(Page);
            });
        }

        async void OpenDeveloperView(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new Developer.DeveloperView());
        }

        protected override bool OnBackButtonPressed()
        {
            // The platform is matched by its string name, so the exit prompt appears only on
            // Android.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    // Wait for user answer
                    if (await DisplayAlert("Warning", "Do You Really Want To Exit?", "Yes", "No"))
                    {
                        // Close Android Application
                        Xamarin.Forms.DependencyService.Get<Helpers.ICloseAndroid>().CloseApp();
                    }
                });
            }
            // Returning true consumes the back press on every platform, so the hardware back
            // button never pops this page; on Android the app closes only if the user answers Yes.
            return true;
        }
    }
}
