/*
 * Runs a drawer-style layout in which picking a menu entry swaps the detail pane. Each target page
 * is wrapped in a green-bar NavigationPage and cached by its type name, so returning to an entry
 * reuses the same instance and its navigation stack. The constructor seeds the cache with the
 * dashboard, then subscribes to the master list's selection event.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Xamarin.Forms;
using eduReader.Models;

#endregion

namespace eduReader.Views
{
    public partial class MainPage : MasterDetailPage
    {
        #region Private Fields

		/// <summary>
		/// Cache of wrapped pages, matched by type-name string; entries are only ever added, never
		/// removed.
		/// </summary>
		List<PageCacheModel> navigationPages = new List<PageCacheModel>();

        #endregion

        #region Constructors

		public MainPage()
        {
            InitializeComponent();

            // Seeds only when the XAML left Detail unset.
            if (Detail == null)
            {
				var page = new NavigationPage(new DashboardPage ())
				{
					BarTextColor = Color.White,
					BarBackgroundColor = Color.FromHex ("#4CAF50")
				};

				var model = new PageCacheModel ()
				{ 
					StateTypeName = typeof(DashboardPage).ToString(),
					Page = page
				};

				navigationPages.Add (model);
				Detail = page;
			}

			masterPage.ListView.ItemSelected += OnItemSelected;
        }

        #endregion

		#region Private Methods

		/// <summary>
		/// Linear scan returning the first entry with an equal type name, or null when none match.
		/// </summary>
		private NavigationPage GetPageIfExists(string stateName)
		{
			foreach (var item in navigationPages)
			{
				if (item.StateTypeName == stateName)
					return item.Page;
			}

			return null;
		}

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
			try
			{
	            var item = e.SelectedItem as MasterPageItem;
	            if (item != null)
				{
					var details = GetPageIfExists(item.TargetType.ToString());
					if (details != null)
						Detail = details;
					else
					{
						// Activator needs a public parameterless constructor; any failure here
						// lands in the catch below and is shown as an alert.
						var page = new NavigationPage((Page)Activator.CreateInstance(item.TargetType))
						{
							BarTextColor = Color.White,
							BarBackgroundColor = Color.FromHex ("#4CAF50")
						};

						var model = new PageCacheModel ()
						{ 
							StateTypeName = item.TargetType.ToString(),
							Page = page
						};

						navigationPages.Add (model);
						Detail = page;
					}

	                // Clearing the selection lets the same entry be picked again; this raises
	                // ItemSelected with a null item, which the null check above ignores.
	                masterPage.ListView.SelectedItem = null;
	                IsPresented = false;
				}
			}
			catch (Exception ex)
			{
				DisplayAlert ("Error", ex.Message + ex.InnerException, "OK");
			}
        }

        #endregion
    }
}
