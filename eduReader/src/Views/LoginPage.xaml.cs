/*
 * Sets up the login screen by binding it to a new LoginPageViewModel, hiding the navigation bar
 * and moving keyboard focus from user name to password and then to the view model's login call. On
 * iOS it forces black entry text and hides the register button. Tapping the can't-log-in label
 * pushes a help page.
 */
using System;
using eduReader.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eduReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Held so the password Completed handler calls the same view model instance that serves as
        /// the binding context.
        /// </summary>
        LoginPageViewModel VM { get; set; }

        public LoginPage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.iOS)
            {
                txtUserName.TextColor = Color.Black; 
                txtPassword.TextColor = Color.Black;
                btnRegister.IsVisible = false;
            }
            VM = new LoginPageViewModel();
            BindingContext = VM;
            NavigationPage.SetHasNavigationBar(this, false);
            txtUserName.Focus();
            txtUserName.Completed += (sender, e) => 
            {
                txtPassword.Focus();
            };
            txtPassword.Completed += (sender, e) => 
            {
                VM.DoUserLogin(null);
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (sender, e) => {
                await Navigation.PushAsync(new MiscPartials.LoginHelpPage());
            };
            lblCantLogIn.GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
