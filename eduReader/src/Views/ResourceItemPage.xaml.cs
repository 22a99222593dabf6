/*
 * Shows one licensed resource through ResourceItemPageViewModel and opens the matching viewer when
 * a media item is tapped in its list. The tap handler first clears the selection, then branches on
 * FileType. Gallery entries are resolved id by id from the database. Every other type must already
 * have its file stored locally, checked through StorageHelper, before a viewer page is pushed.
 * Missing downloads produce a warning toast instead of navigation, and only the html branch
 * catches exceptions, reporting them in an alert.
 */
using eduReader.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace eduReader.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ResourceItemPage
    {
        /// <summary>
        /// Typed reference to the same view model object that is assigned to BindingContext.
        /// </summary>
        private ViewModels.ResourceItemPageViewModel BndContext { get; set; }

        private UserResourceLicences ResourceItem { get; set; }

        readonly Plugin.Toasts.IToastNotificator notificator = Xamarin.Forms.DependencyService.Get<Plugin.Toasts.IToastNotificator>();

        public ResourceItemPage(UserResourceLicences resourceItem, object refPage) {
            InitializeComponent();

            Title = resourceItem.ProductName;

            BndContext = new ViewModels.ResourceItemPageViewModel(resourceItem);

            BindingContext = BndContext;
        }

        public async void resourceMediaItemsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting SelectedItem to null raises ItemSelected again with a null item; this
            // return ends that second call.
            if (e.SelectedItem == null)
            {
                return;
            }

            var MediaItem = e.SelectedItem as MediaItemPageDisplayType;
            ((ListView)sender).SelectedItem = null;

            if (MediaItem.FileType != "gallery")
            {
                // Only the file name is checked, and a downloaded file of a type not listed below
                // leads to no navigation.
                bool IsDownloaded = await eduReader.Helpers.StorageHelper.CheckMediaItemFileLocation(MediaItem.FileName);

                if (IsDownloaded)
                {
                    if (MediaItem.FileType == "image")
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(new ReaderPartials.ImageViewPage(MediaItem.FileName, MediaItem.Title, MediaItem.Description, MediaItem.Copyright) { Title = "Image - " + MediaItem.Title });
                        });
                    }
                    else if (MediaItem.FileType == "video")
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(new ReaderPartials.VideoViewPage(MediaItem.FileName) { Title = "Video - " + MediaItem.Title });
                        });
                    }
                    else if (MediaItem.FileType == "audio")
                    {
                        // Audio receives the whole media item, and its push is awaited directly
                        // rather than dispatched to the main thread.
                        await Navigation.PushAsync(new ReaderPartials.AudioPlayerPage(MediaItem) { Title = "Audio - " + MediaItem.Title });
                    }
                    else if (MediaItem.FileType == "html")
                    {
                        try
                        {
                            // The extracted location gets "/index.html" appended, so the viewer is
                            // given the archive's index page.
                            var Location = await Helpers.ZipFileHelper.ExtractZipFile(MediaItem.FileName);
                            Location = Location + "/index.html";
                            // iOS gets AnimationPage_iOS, and every other platform gets VideoPage,
                            // each with an empty second argument.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                  {
                                      await Navigation.PushAsync(new ReaderPartials.AnimationPage_iOS(Location, "") { Title = "Animation - " + MediaItem.Title });
                                  });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Navigation.PushAsync(new ReaderPartials.VideoPage(Location, "") { Title = "Animation - " + MediaItem.Title });
                                });
                            }
                        }
                        catch (Exception exc)
                        {
                            // Concatenating a null InnerException adds an empty string, so the
                            // alert still shows the message and source.
                            await DisplayAlert("Woah!", "Something Went Wrong : " + exc.Message + " : " + exc.InnerException + " : " + exc.Source, "OK");
                        }
                    }
                }
                else
                {
                    await notificator.Notify(Plugin.Toasts.ToastNotificationType.Warning, "Warning", "The Media Item Has Not Been Downloaded Yet", TimeSpan.FromSeconds(1));
                }
            }
            else
            {
                // GalleryItems holds comma-separated ids: "12,15" yields 12 and 15, and each is
                // converted with Convert.ToInt32 and looked up in the database.
                var arrayWithPic = MediaItem.GalleryItems.Split(',');
                List<PublisherMedia> ListOfItems = new List<PublisherMedia>();

                foreach (var picItem in arrayWithPic)
                {
                    var MedItem = Helpers.Database.GetMediaItemById(Convert.ToInt32(picItem));
                    ListOfItems.Add(MedItem);

                    bool IsDownloaded = await eduReader.Helpers.StorageHelper.CheckMediaItemFileLocation(MedItem.FileName);

                    if (!IsDownloaded)
                    {
                        // Stops at the first image whose file is missing, so the items already
                        // gathered are dropped and no gallery opens.
                        await notificator.Notify(Plugin.Toasts.ToastNotificationType.Warning, "Warning", "Some Of The Images Have Not Been Downloaded Yet", TimeSpan.FromSeconds(1));
                        return;
                    }
                }

                // Reached only when every listed image is downloaded, so the gallery receives the
                // full list in its stored order.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new ReaderPartials.GalleryPage(ListOfItems) { Title = "Gallery - " + MediaItem.Title });
                });
            }
        }
    }
}
