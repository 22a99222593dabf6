using eduReader.Views.OptionPartials;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eduReader.Views.ReaderPartials
{
    /// <summary>
    /// The view for the Reader Option Menu
    /// Users can access the book notes, media, assessments, calculator or dictionary, or close the menu
    /// </summary>
    public partial class ReaderOptionsView : ContentPage
    {
        /// <summary>
        /// Boolean to store whether or not to ignore dissapearing event
        /// </summary>
        bool IgnoreDissapearing;

        /// <summary>
        /// Book stockcode for this current reader session
        /// </summary>
        string ItemStockCode;
        /// <summary>
        /// Current page number for this reader session
        /// </summary>
        int ItemPageNumber;
        /// <summary>
        /// Whether or not the media item collection page is loading
        /// Prevents users from opening the media page more than once while it is still loading
        /// </summary>
        bool MediaPageIsLoading;

        /// <summary>
        /// Reader Options View Constructor
        /// </summary>
        /// <param name="CurrentItemStockCode">Book's stock code</param>
        /// <param name="CurrentItemPageNumber">Current Book Page</param>
        public ReaderOptionsView(string CurrentItemStockCode, int CurrentItemPageNumber)
        {
            InitializeComponent();

            // Store book variables for this whole view
            ItemStockCode = CurrentItemStockCode;
            ItemPageNumber = (CurrentItemPageNumber <= 0 ? 1 : CurrentItemPageNumber);

            // Make back available, just in case
            NavigationPage.SetHasBackButton(this, true);



            TapGestureRecognizer BtnNotesTapRecogniser = new TapGestureRecognizer();
            BtnNotesTapRecogniser.Tapped += this.BtnNotesTapRecogniser_Tapped;
            btnOpenNotes.GestureRecognizers.Add(BtnNotesTapRecogniser);

            TapGestureRecognizer BtnGoLibraryTapRecogniser = new TapGestureRecognizer();
            BtnGoLibraryTapRecogniser.Tapped += this.BtnGoLibraryTapRecogniser_Tapped;
            btnLibrary.GestureRecognizers.Add(BtnGoLibraryTapRecogniser);

            TapGestureRecognizer BtnCalculatorTapRecogniser = new TapGestureRecognizer();
            BtnCalculatorTapRecogniser.Tapped += this.BtnOpenCalculatorTapRecogniser_Tapped;
            btnOpenCalculator.GestureRecognizers.Add(BtnCalculatorTapRecogniser);

            TapGestureRecognizer BtnDictionaryTapRecogniser = new TapGestureRecognizer();
            BtnDictionaryTapRecogniser.Tapped += this.BtnOpenDictionaryTapRecogniser_Tapped;
            btnOpenDictionary.GestureRecognizers.Add(BtnDictionaryTapRecogniser);

            TapGestureRecognizer BtnMediaListTapRecogniser = new TapGestureRecognizer();
            BtnMediaListTapRecogniser.Tapped += this.BtnOpenMediaListTapRecogniser_Tapped;
            btnOpenMediaList.GestureRecognizers.Add(BtnMediaListTapRecogniser);

            TapGestureRecognizer BtnAssessmentListTapRecogniser = new TapGestureRecognizer();
            BtnAssessmentListTapRecogniser.Tapped += this.BtnOpenAssessmentListTapRecogniser_Tapped;
            btnOpenAssessments.GestureRecognizers.Add(BtnAssessmentListTapRecogniser);

        }

        /// <summary>
        /// Call when user clicks assessments icon
        /// </summary>
        private void BtnOpenAssessmentListTapRecogniser_Tapped(object sender, EventArgs e)
        {

            Device.BeginInvokeOnMainThread(async () =>
            {

                IgnoreDissapearing = true;

                // Open Assessments Page
                await Navigation.PushAsync(new BookAssessmentCollectionPage(ItemStockCode, 0));

                IgnoreDissapearing = false;

            });
        }


        /// <summary>
        /// Call when user clicks notes icon
        /// </summary>
        private void BtnNotesTapRecogniser_Tapped(object sender, EventArgs e)
        {

            Device.BeginInvokeOnMainThread(async () =>
            {

                IgnoreDissapearing = true;

                // Open Notes Page
                await Navigation.PushAsync(new BookNoteCollectionPage(ItemStockCode, ItemPageNumber));

                IgnoreDissapearing = false;

            });
            }


        /// <summary>
        /// On click and if the media collection is not currently loading
        /// Open new media collection page
        /// </summary>
        private void BtnOpenMediaListTapRecogniser_Tapped(object sender, EventArgs e)
        {

            if (!MediaPageIsLoading)
            {
                // Mark loading
                MediaPageIsLoading = true;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    IgnoreDissapearing = true;

                    // Open page
                    await Navigation.PushAsync(new BookMediaCollectionPage(ItemStockCode, ItemPageNumber, false));

                    IgnoreDissapearing = false;
                    MediaPageIsLoading = false;
                });
            }
        }



        /// <summary>
        /// Call when the user clicks the dictionary icon
        /// </summary>
        private void BtnOpenDictionaryTapRecogniser_Tapped(object sender, EventArgs e)
        {

            Device.BeginInvokeOnMainThread(async () =>
            {

                IgnoreDissapearing = true;

                // Open Dictionary Page
                await Navigation.PushAsync(new DictionaryPage());

                IgnoreDissapearing = false;
            });
            }

            /// <summary>
            /// Call when the user clicks the Calculator Icon
            /// </summary>
            private void BtnOpenCalculatorTapRecogniser_Tapped(object sender, EventArgs e)
        {
            // On iOS use the iOS calculator. Else Standard Calculator
            if (Device.RuntimePlatform == Device.iOS)
            { 

                CalculatorPage_iOS Page = new CalculatorPage_iOS();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    IgnoreDissapearing = true;

                    // Open Calculator Page
                    await Navigation.PushAsync(Page, true);

                    IgnoreDissapearing = false;
                });

            } else {

                CalculatorPage Page = new CalculatorPage();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    IgnoreDissapearing = true;

                    // Open Calculator Page
                    await Navigation.PushAsync(Page, true);

                    IgnoreDissapearing = false;
                });

            }


        }

        /// <summary>
        /// Call when the user clicks close (Step back into the previous view)
        /// </summary>
        private async void BtnGoLibraryTapRecogniser_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync(false);
        }
    }

}
