// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: an activity that holds a Forms
// application (the device launcher shows its pages) and hands the back key to its pages first.
using System.Linq;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        public Application FormsApplication { get; private set; }

        protected void LoadApplication(Application application)
        {
            FormsApplication = application;
            application.SendStart();
        }

        public override void OnBackPressed()
        {
            var page = FormsApplication?.MainPage;
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    page.Navigation.PopModalAsync();
            }
            else if (page == null || !page.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }
}
