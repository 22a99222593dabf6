using System;
using Xamarin.Forms;

namespace eduReader.Views.Developer
{
    public partial class DeveloperView : ContentPage
    {

        /// <summary>
        /// Simple debugging page
        /// </summary>
        public DeveloperView()
        {
            InitializeComponent();

            // Events
            btnLogDownloadedImages.Clicked += BtnLogDownloadedImages_Clicked;
            btnListLocalStorage.Clicked += BtnListLocalStorage_Clicked;
            BtnOpenIntroduction.Clicked += BtnOpenIntroduction_Clicked;
            BtnListAssessmentSplits.Clicked += BtnListAssessmentSplits_Clicked;
        }

        /// <summary>
        /// Log saved ass splits
        /// </summary>
        private void BtnListAssessmentSplits_Clicked(object sender, EventArgs e)
        {
            Helpers.Database.ListStoredAssessmentSplits();
        }

        /// <summary>
        /// Open the intro carousel
        /// </summary>
        private async void BtnOpenIntroduction_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new MiscPartials.IntroductionPage(false));
        }

        /// <summary>
        /// List Local Storage onto debug output
        /// </summary>
        private void BtnListLocalStorage_Clicked(object sender, EventArgs e)
        {
            Helpers.StorageHelper.ListOutAllLocalItems();
        }

        /// <summary>
        /// Pulls a list of downloaded images to console
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnLogDownloadedImages_Clicked(object sender, System.EventArgs e)
        {
            Helpers.StorageHelper.ListStoredCoverImages();
        }

    }
}
