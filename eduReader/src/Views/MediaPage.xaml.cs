/*
 * Shows the user's media items from the local database. When the device is online and the database
 * is empty, or a pull-to-refresh forces it, the data is first fetched from the server and saved.
 * The constructor loads the list once without forcing a refresh, then wires the selection, refresh
 * and row-disappearing handlers. Selecting a row checks that the item's file is stored locally and
 * opens a viewer page chosen by its file type. The Android back button asks for confirmation
 * before closing the app.
 */
using Plugin.Toasts;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using eduReader.Helpers;
using eduReader.Models;
using eduReader.Views.ReaderPartials;

namespace eduReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaPage : ContentPage
	{
        /// <summary>
        /// Resolved once when the page is created; it shows the short warning toasts for media
        /// whose files are not stored locally yet.
        /// </summary>
        IToastNotificator notificator = DependencyService.Get<IToastNotificator>();
        public MediaPage ()
		{
			InitializeComponent ();
            // The call is async void and is not awaited, so the handlers below are wired before
            // the list has finished loading.
            GetUserMediaItems(false);
            mediaItemsList.ItemSelected += MediaItemsList_ItemSelected;
            mediaItemsList.RefreshCommand = new Command(DoRefresh);
            mediaItemsList.ItemDisappearing += MediaItemsList_ItemDisappearing;

        }

        /// <summary>
        /// Runs each time any row scrolls out of view; it shrinks the pull-to-refresh hint to zero
        /// scale over 250 ms and then hides it.
        /// </summary>
        private async void MediaItemsList_ItemDisappearing(object sender, ItemVisibilityEventArgs e) {
            await lblPullToRefresh.ScaleTo(0, 250);
            lblPullToRefresh.IsVisible = false;
        }

        /// <summary>
        /// Passing true makes GetUserMediaItems fetch from the server when connected; when offline
        /// it still falls back to the rows already in the database.
        /// </summary>
        private void DoRefresh(object obj)
        {
            //have to get list from calling server no matter what
            mediaItemsList.IsRefreshing = true;
            lblPullToRefresh.IsVisible = false;
            GetUserMediaItems(true);
        }

        async void GetUserMediaItems(bool MustRefresh)
        {
                mediaItemsList.IsVisible = false;
                stckLoadingIndicator.IsVisible = true;

            bool IsConnected = await ConnectivityHelper.IsConnected();


            int NumberOfMediaItemsInDB = Database.GetCountOfMediaItems();
            // There are three cases. Online with an empty database or a forced refresh fetches and
            // saves. Otherwise any stored rows are shown as they are. With nothing stored, the
            // no-media text appears. For example, offline with 5 stored rows takes the second
            // branch, and offline with 0 rows takes the third even on refresh.
            if ((IsConnected && NumberOfMediaItemsInDB <= 0) || (IsConnected && MustRefresh))
            {

                // Both sets are saved before the list is read back, so the display reflects the
                // freshly fetched data.
                Database.SaveMediaLinks(await RestService.GetMediaLinksForUserProducts());
                Database.SaveMediaItems(await RestService.GetMediaLinkItemsForUserProducts());
                // Grouping by Title keeps only the first row per title, so two rows both titled
                // "Map" appear once.
                List<MediaItemPageDisplayType> MediaItems = Database.GetAllMediaItemLinks().GroupBy(x => x.Title).Select(x => x.First()).ToList();
                mediaItemsList.ItemsSource = MediaItems;
                mediaItemsList.IsRefreshing = false;
                mediaItemsList.IsVisible = true;
            }
            else if (NumberOfMediaItemsInDB > 0 )
            {
                List<MediaItemPageDisplayType> MediaItems = Database.GetAllMediaItemLinks().GroupBy(x => x.Title).Select(x => x.First()).ToList();
                mediaItemsList.ItemsSource = MediaItems;
                mediaItemsList.IsVisible = true;
            }
            else
            {
                mediaItemsList.IsVisible = false;
                txtNoMedia.IsVisible = true;
            }
                // Runs after every branch, so the spinner and the refresh indicator stop even when
                // there is no media.
                stckLoadingIndicator.IsVisible = false;
                mediaItemsList.IsRefreshing = false;
        }

        /// <summary>
        /// Clearing the selection lets the same row be tapped again; that clearing raises this
        /// event with a null item, which the first check ignores.
        /// </summary>
        private async void MediaItemsList_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            if (e.SelectedItem == null)
                return;
            MediaItemPageDisplayType MediaItem = (e.SelectedItem as MediaItemPageDisplayType);
            ((ListView)sender).SelectedItem = null;

            //if gallery then need to get gallery files and go to gallery else go through main types of media
            if (MediaItem.FileType !="gallery") {

                // Items whose file is not stored locally open nothing and only show a one-second
                // warning toast.
                if (await StorageHelper.CheckMediaItemFileLocation(MediaItem.FileName))
                {
                    if (MediaItem.FileType == "image")
                    {
                        Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new ImageViewPage(MediaItem.FileName, MediaItem.Title, MediaItem.Description, MediaItem.Copyright, MediaItem.PageNumber) { Title = "Image - " + MediaItem.Title }));
                    }
                    else if (MediaItem.FileType == "video")
                    {
                            Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new VideoViewPage(MediaItem.FileName) { Title = "Video - " + MediaItem.Title }));

                    }
                    else if (MediaItem.FileType == "audio")
                    {
                        // The audio page receives the whole item rather than just the file name.
                        await Navigation.PushAsync(new AudioPlayerPage(MediaItem) { Title = "Audio - " + MediaItem.Title });
                    }
                    else if (MediaItem.FileType == "html")
                    {
                            
                            try {
                                // Html items are extracted from a zip, and the folder plus
                                // "/index.html" goes to a platform-specific page. Any exception
                                // shows an alert with its message, inner exception and source.
                                string Location = await ZipFileHelper.ExtractZipFile(MediaItem.FileName);
                                Location += "/index.html";
                                if (Device.RuntimePlatform == Device.iOS) {

                                    Device.BeginInvokeOnMainThread(async () =>
                                        await Navigation.PushAsync(new AnimationPage_iOS(Location, "") { Title = "Animation - " + MediaItem.Title }));
                                } else {
                                    Device.BeginInvokeOnMainThread(async () =>
                                        await Navigation.PushAsync(new VideoPage(Location, "") { Title = "Animation - " + MediaItem.Title ,}));

                                }
                            } catch (Exception ExceptionMessage)
                            {
                                await DisplayAlert("Woah!", "Something Went Wrong : " + ExceptionMessage.Message + " : " + ExceptionMessage.InnerException + " : " + ExceptionMessage.Source, "OK");
                            }
                             
                    }
                }
                else
                {
                    await notificator.Notify(ToastNotificationType.Warning,
                   "Warning", "The Media Item Has Not Been Downloaded Yet", TimeSpan.FromSeconds(1));
                }
            } else {
                //get all the gallery items

                string[] GalleryMediaID = MediaItem.GalleryItems.Split(',');
                List<PublisherMedia> ListOfItems = new List<PublisherMedia>();
                // GalleryItems holds comma-separated ids; "4,7" loads records 4 and 7. The first
                // record whose file is missing stops the loop with a toast, and no gallery opens.
                foreach (string MediaItemId in GalleryMediaID) {
                    PublisherMedia Image = Database.GetMediaItemById(Convert.ToInt32(MediaItemId));
                    ListOfItems.Add(Image);
                    //if one has not been downloaded yet then show the alert
                    if (!await StorageHelper.CheckMediaItemFileLocation(Image.FileName))
                    {
                        await notificator.Notify(ToastNotificationType.Warning,
                        "Warning", "Some Of The Images Have Not Been Downloaded Yet", TimeSpan.FromSeconds(1));
                        return;
                    }
                }
                Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new GalleryPage(ListOfItems) { Title = "Gallery - " + MediaItem.Title }));
            }
        }

        /// <summary>
        /// Returning true marks the back press as handled on every platform; only Android shows the
        /// exit prompt and calls CloseApp on Yes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == "Android")
            {
                Device.BeginInvokeOnMainThread(async () =>
                { if (await this.DisplayAlert("Warning", "Do You Really Want To Exit?", "Yes", "No"))
                        DependencyService.Get<ICloseAndroid>().CloseApp(); });
            }
            return true;
        }
    }
}
