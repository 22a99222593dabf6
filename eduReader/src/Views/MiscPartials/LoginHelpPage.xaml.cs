/*
 * A login help page whose constructor wires two buttons: one pushes a connectivity test page onto
 * the navigation stack, and the other pops the top page off that stack.
 */
using System;
using Xamarin.Forms;

namespace eduReader.Views.MiscPartials
{
    public partial class LoginHelpPage : ContentPage
    {

        public LoginHelpPage()
        {
            InitializeComponent();

            // Events
            btnCloseLoginHelp.Clicked += BtnCloseLoginHelp_Clicked;
            btnOpenConnTest.Clicked += BtnOpenConnTest_Clicked;

        }

        /// <summary>
        /// Opens the Connectivity Test Page
        /// </summary>
        private async void BtnOpenConnTest_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ConnectivityTestPage(false));
        }

        /// <summary>
        /// Closes the page
        /// </summary>
        async void BtnCloseLoginHelp_Clicked(object sender, EventArgs e)
        {
            // PopAsync removes the top page of the non-modal navigation stack, so this close
            // button works only when this page was opened with PushAsync.
            await Navigation.PopAsync();
        }
    }
}
