using FFImageLoading.Forms;
using System;
using System.ComponentModel;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eduReader.Views.ReaderPartials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageViewPage : ContentPage
    {
        public ImageViewPage(string ImageLocation, string Title, string Description, string Copyright, int PageNumber = 0)
        {
            InitializeComponent();
            try
            {
                txtImageTitle.Text = Title;
                txtImageTitle.IsVisible = !string.IsNullOrWhiteSpace(Title);

                txtImageDescription.Text = Description;
                txtImageDescription.IsVisible = !string.IsNullOrWhiteSpace(Description);

                txtImageCopyright.Text = Copyright;
                txtImageCopyright.IsVisible = !string.IsNullOrWhiteSpace(Copyright);

                // Only positive numbers get a label: 12 gives "Page 12", while zero or negative
                // gives an empty string that the next line hides.
                txtImagePageNumber.Text = PageNumber > 0 ? "Page " + PageNumber : "";
                txtImagePageNumber.IsVisible = !string.IsNullOrWhiteSpace(txtImagePageNumber.Text);

                SetImage(ImageLocation);
            }
            catch (Exception)
            {
                DisplayAlert("Error", "Something went wrong while displaying the image, please try again", "Ok");
            }
        }

        /// <summary>
        /// The constructor does not wait for this, so the page can appear before the resolved
        /// location is assigned as the image source.
        /// </summary>
        public async void SetImage(string Location)
        {
            imgImageToDisplay.Source = await Helpers.StorageHelper.GetMediaItemFileLocation(Location);
        }
    }
}
