/*
 * Displays the user's licences for download and connects the page's controls to a
 * DownloadPageViewModel created in the constructor. Media-type switches re-run filtering, the
 * voucher entry claims a voucher, and selecting a licence queues it for download. The view model's
 * property notifications fade the download-details panel in and out and reload the list when
 * licences change.
 */
using eduReader.Helpers;
using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using eduReader.Models;
using eduReader.ViewModels;

namespace eduReader.Views
{
	public partial class DownloadsPage : ContentPage
	{

		/// <summary>
		/// 
		/// Constructor
		/// 
		/// </summary>

		public DownloadsPage ()
		{

			// Must run before the try block so that named controls such as downloadListView exist
			// when handlers are attached.
			InitializeComponent ();

			try{

				VM = new DownloadPageViewModel ();
                // Binding to the view model lets the XAML bindings resolve against it.
                BindingContext = VM;

				downloadListView.ItemSelected += HandleItemSelected;

				VM.PropertyChanged += Vm_PropertyChanged;

			}
			catch (Exception ex) {

				VM = null;

			}

			// Events

			swtchImages.OnChanged += SwitchChanged;
			// All four switches share one handler, so any toggle re-applies the full filter.
			swtchAnimations.OnChanged += SwitchChanged;
			swtchAudio.OnChanged += SwitchChanged;
            swtchVideos.OnChanged += SwitchChanged;

            // Fires when the user confirms the voucher entry, such as by pressing return.
            txtVoucher.Completed += (sender, e) => VM.ClaimVoucher();

        }

		/// <summary>
		/// 
		/// Switch Changed
		/// 
		/// </summary>
		/// 
		/// <param name="sender"></param>
		/// <param name="e"></param>

        private void SwitchChanged(object sender, ToggledEventArgs e)
        {
			
			// The toggled switch and its new value are not passed on.
			VM.FilterMediaTypes ();

		}
		/// <summary>
		/// 
		/// Property Changed
		/// 
		/// </summary>
		/// 
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{

			// When we start/stop downloading items show/hide download details

			if (e.PropertyName == "BooksAreDownloading" && VM.BooksAreDownloading && stckBookDownloadDetails.Opacity != 1) {

				// Fades in over 450 ms, only when the panel is not already fully visible.
				stckBookDownloadDetails.FadeTo (1, 450);

			} 
			if(e.PropertyName == "BooksAreDownloading" && !VM.BooksAreDownloading && stckBookDownloadDetails.Opacity != 0) {

				// Hiding is immediate rather than animated.
				stckBookDownloadDetails.Opacity = 0;

			}

			// Reload list if our licences change

            if (e.PropertyName == "UserLicences")
            {

                // A fresh collection copied from the view model replaces the list's source.
                downloadListView.ItemsSource = new ObservableCollection<UserLicences>(VM.UserLicences);

            }	

		}

		/// <summary>
		/// 
		/// Item Selected
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>

		void HandleItemSelected(object sender, SelectedItemChangedEventArgs e)
		{

			// Clearing the selection below raises this event again with null, which returns here.
			if (e.SelectedItem == null)

				return;

			UserLicences selectedItem = e.SelectedItem as UserLicences;

			// The download entry pairs the licence id with its product stock code.
			PCache cache = new PCache {
				LicenceId = selectedItem.Id,
				StockCode = selectedItem.FK_ProductContentStockCode
			};
				
			((ListView)sender).SelectedItem = null;

			try
			{

				VM.AddToQueue (cache);

				// The list is rebuilt so that changes made by queuing are shown.
				downloadListView.ItemsSource = new ObservableCollection<UserLicences>(VM.UserLicences);

			} 
			catch (Exception ex) {
			}

		}

		/// <summary>
		/// 
		/// Disappearing
		/// 
		/// </summary>

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			GC.Collect ();
		}

		/// <summary>
		/// 
		/// Back Button Pressed
		/// 
		/// </summary>
		/// <returns></returns>

        protected override bool OnBackButtonPressed()
        {

			// Only Android asks whether to exit.
			if (Device.RuntimePlatform == "Android") {
				
				Device.BeginInvokeOnMainThread (async () => {
						var answer = await DisplayAlert ("Warning", "Do You Really Want To Exit?", "Yes", "No");
						if (answer) {

							DependencyService.Get<ICloseAndroid>().CloseApp();

						}
					});

			}

            // Returning true handles the back press on every platform, so the page never navigates
            // back.
            return true;

        }

		/// <summary>
		/// 
		/// VM's
		/// 
		/// </summary>

		private DownloadPageViewModel VM { get; set; }

	}

}
