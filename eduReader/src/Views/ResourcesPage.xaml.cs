/*
 * Code-behind for a page that lists a user's resource licences. It creates and binds its view
 * model, then shows or hides a no-licences label whenever the view model reports a change to
 * NoLicences. Tapping a downloaded item opens ResourceItemPage. Tapping an item that is neither
 * downloading nor queued adds it to the view model's queue if a download check passes, and shows a
 * warning toast if it fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using eduReader.Helpers;
using eduReader.Models;
using eduReader.ViewModels;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eduReader.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ResourcesPage : ContentPage
	{
		ResourcePageViewModel BndContext { get; set; }
		IToastNotificator notificator = DependencyService.Get<IToastNotificator>();

		public ResourcesPage()
		{
			InitializeComponent();

			BndContext = new ResourcePageViewModel();

			BindingContext = BndContext;

			// Only changes to NoLicences are acted on; changes to every other property name fall
			// through both branches.
			BndContext.PropertyChanged += Vm_PropertyChanged;
		}

		void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "NoLicences" && BndContext.NoLicences == true)
			{
				lblNoLicences.IsVisible = true;
			}
			else if (e.PropertyName == "NoLicences" && BndContext.NoLicences == false)
			{
				lblNoLicences.IsVisible = false;
			}
		}

		void Button_Clicked(Object sender, EventArgs e)
		{
		}

		async void resourceListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing SelectedItem later in this handler raises the event again with null, and
			// this return ends that second call.
			if (e.SelectedItem == null)
			{
				return;
			}
			UserResourceLicences item = e.SelectedItem as UserResourceLicences;

			if (item.IsDownloaded == true)
			{
				((ListView)sender).SelectedItem = null;

				InitiateResourceItemsView(item);

			}
			else if (item.ItemStatus != "Downloading" && item.ItemStatus != "Queued")
			{
				((ListView)sender).SelectedItem = null;

				// The item is queued only when TestDownloadCapability returns true; otherwise a
				// two-second warning toast appears.
				bool IsOnline = await eduReader.Helpers.ConnectivityHelper.TestDownloadCapability();
				bool APIAvailable = await eduReader.Helpers.ConnectivityHelper.CanConnectToApi();
				bool WebsiteAvailable = await eduReader.Helpers.ConnectivityHelper.CanConnectToWebsite();

				if (IsOnline == true)
				{
					BndContext.AddToQueue(item);
				}

				else if (IsOnline == false)
				{
					await notificator.Notify(ToastNotificationType.Warning,
							"Warning", "You are not connected to the Internet.", TimeSpan.FromSeconds(2));
				}
			}

			((ListView)sender).SelectedItem = null;

		}

		public async void ShowWaitForDownloadCompletion()
		{
			await notificator.Notify(ToastNotificationType.Info,
						"", "Please wait for the current item to complete downloading.", TimeSpan.FromSeconds(2));
		}

		async void InitiateResourceItemsView(UserResourceLicences item)
		{
			// Pushes with animation and hands this page, along with the licence, to
			// ResourceItemPage.
			await Navigation.PushAsync(new ResourceItemPage(item, this), true);
		}

		public class MediaPackItemToQueue
		{
			public UserResourceLicences Item;
			public List<PublisherMedia> ItemsMedia;

		}

	}
}
