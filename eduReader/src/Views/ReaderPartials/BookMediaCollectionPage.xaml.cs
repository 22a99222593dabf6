/*
 * Shows the media items linked to a product, optionally only those on one page, and opens the
 * chosen item in a viewer that matches its file type. The constructor loads and binds the list
 * once, and the selection handler does the rest. Before a viewer opens, the storage check must
 * find the item's file, or every file of a gallery; otherwise a short warning toast appears
 * instead.
 */
using eduReader.Helpers;
using eduReader.Models;
using Plugin.Toasts;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
namespace eduReader.Views.ReaderPartials
{
	public partial class BookMediaCollectionPage : ContentPage
	{
		/// <summary>
		/// Loaded from the database in the constructor and bound as the list's items source;
		/// nothing here reloads it later.
		/// </summary>
		List<MediaItemPageDisplayType> MediaItemLinksForBook;
		public BookMediaCollectionPage(string StockCode, int PageNumber, bool ShowOnlyCurrentPage = false)
		{
			InitializeComponent();
			MediaItemLinksForBook = Database.GetMediaItemLinksOfProduct(StockCode);
			// Keeps only links whose PageNumber equals the given page, so on page 5 a link on page
			// 6 is dropped.
			if (ShowOnlyCurrentPage)
				MediaItemLinksForBook = MediaItemLinksForBook.Where(x => x.PageNumber == PageNumber).ToList();
			// An empty result hides the list and shows the no-media text instead.
			if (MediaItemLinksForBook.Count > 0)
			{
				mediaItemsList.IsVisible = true;
				txtNoMedia.IsVisible = false;
			}
			else
			{
				mediaItemsList.IsVisible = false;
				txtNoMedia.IsVisible = true;
			}
			mediaItemsList.ItemsSource = MediaItemLinksForBook;
			mediaItemsList.ItemSelected += MediaItemsList_ItemSelected;
		}
		async void MediaItemsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection below raises this event again with a null item, which this
			// check ignores; clearing lets the same row be tapped again.
			if (e.SelectedItem == null)
				return;
			MediaItemPageDisplayType MediaItem = e.SelectedItem as MediaItemPageDisplayType;
			((ListView)sender).SelectedItem = null;
			// Galleries are checked item by item further down, so only other types get the
			// single-file check here.
			if (MediaItem.FileType != "gallery")
			{
				if (await StorageHelper.CheckMediaItemFileLocation(MediaItem.FileName))
				{
					// A downloaded file whose type is not image, video, audio or html opens
					// nothing.
					if (MediaItem.FileType == "image")
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							await Navigation.PushAsync(new ImageViewPage(MediaItem.FileName, MediaItem.Title, MediaItem.Description, MediaItem.Copyright, MediaItem.PageNumber) { Title = "Image - " + MediaItem.Title }).ConfigureAwait(false);
						});
					}
					else if (MediaItem.FileType == "video")
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							await Navigation.PushAsync(new VideoViewPage(MediaItem.FileName) { Title = "Video - " + MediaItem.Title }).ConfigureAwait(false);
						});
					}
					else if (MediaItem.FileType == "audio")
					{
						await Navigation.PushAsync(new AudioPlayerPage(MediaItem)).ConfigureAwait(false);
					}
					else if (MediaItem.FileType == "html")
					{
						try
						{
							// The html item is a zip archive; the path to index.html inside the
							// extracted folder goes to an iOS-specific page, or to VideoPage on
							// other platforms.
							string Location = await ZipFileHelper.ExtractZipFile(MediaItem.FileName);
							Location += "/index.html";
							if (Device.RuntimePlatform == Device.iOS)
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									await Navigation.PushAsync(new AnimationPage_iOS(Location, "") { Title = "Animation - " + MediaItem.Title }).ConfigureAwait(false);
								});
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									await Navigation.PushAsync(new VideoPage(Location, "") { Title = "Animation - " + MediaItem.Title }).ConfigureAwait(false);
								});
							}
						}
						catch (Exception ex)
						{
							// Extraction or navigation errors are shown in an alert instead of
							// escaping the async void handler.
							await DisplayAlert("Woah!", "Something Went Wrong : " + ex.Message + " : " + ex.InnerException + " : " + ex.Source, "OK").ConfigureAwait(false);
						}
					}
				}
				else
				{
					await notificator.Notify(ToastNotificationType.Warning, "Warning", "The Media Item Has Not Been Downloaded Yet", TimeSpan.FromSeconds(1), null, true).ConfigureAwait(false);
				}
			}
			else
			{
				// GalleryItems holds comma-separated media ids, so "3,7" loads items 3 and 7 in
				// that order.
				var strList = MediaItem.GalleryItems.Split(new[] { ',' });
				List<PublisherMedia> ListOfItems = new List<PublisherMedia>();
				foreach (var item in strList)
				{
					var mediaItem = Database.GetMediaItemById(Convert.ToInt32(item));
					ListOfItems.Add(mediaItem);
					// The first image not yet downloaded stops the loop with a warning, so the
					// gallery opens only when every image is present.
					if (!await StorageHelper.CheckMediaItemFileLocation(mediaItem.FileName))
					{
						await notificator.Notify(ToastNotificationType.Warning, "Warning", "Some Of The Images Have Not Been Downloaded Yet", TimeSpan.FromSeconds(1), null, true).ConfigureAwait(false);
						return;
					}
				}
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Navigation.PushAsync(new GalleryPage(ListOfItems) { Title = "Gallery - " + MediaItem.Title }).ConfigureAwait(false);
				});
			}
		}
		/// <summary>
		/// Toast service resolved through DependencyService when the page is created.
		/// </summary>
		readonly IToastNotificator notificator = DependencyService.Get<IToastNotificator>();
	}
}
