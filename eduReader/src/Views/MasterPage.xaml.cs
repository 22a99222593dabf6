/*
 * Builds the menu that MainPage listens to, exposing the XAML list through a read-only property.
 * Entries are added in a fixed order, each pairing a title and icon with the page type to create.
 * The Downloads entry appears only if ConnectivityHelper.IsOnMobileNetwork returns true while this
 * constructor runs.
 */
#region Using Directives

using System.Collections.Generic;
using eduReader.Helpers;

using Xamarin.Forms;
using eduReader.Models;

#endregion

namespace eduReader.Views
{
    public partial class MasterPage : ContentPage
    {
        #region Public Properties

        /// <summary>
        /// MainPage subscribes to this list's ItemSelected and clears its SelectedItem after each
        /// pick.
        /// </summary>
        public ListView ListView
        {
            get
            {
                return listView;
            }
        }

        #endregion

        #region Constructors

        public MasterPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                Padding = new Thickness(0, 20, 0, 0);
            }

            var masterPageItems = new List<MasterPageItem>();
			masterPageItems.Add (new MasterPageItem { Title = "Home", IconSource = "home.png", TargetType = typeof(DashboardPage)});
			masterPageItems.Add (new MasterPageItem { Title = "Library", IconSource = "library.png", TargetType = typeof(LibraryPage)});
			// Checked once at construction, so the menu does not gain or lose this entry if
			// connectivity later changes.
			if (ConnectivityHelper.IsOnMobileNetwork ())
			{
				masterPageItems.Add (new MasterPageItem { Title = "Downloads", IconSource = "download.png", TargetType = typeof(DownloadsPage) });
			}
			masterPageItems.Add (new MasterPageItem { Title = "Media Packs", IconSource = "resources_collection.png", TargetType = typeof(ResourcesPage)});
			masterPageItems.Add (new MasterPageItem { Title = "Notes", IconSource = "sticky_note.png", TargetType = typeof(NotesPage)});
			masterPageItems.Add (new MasterPageItem { Title = "Media", IconSource = "play_circle_o.png", TargetType = typeof(MediaPage)});
			masterPageItems.Add (new MasterPageItem { Title = "Assessments", IconSource = "ass.png", TargetType = typeof(AssessmentsPage)});
			masterPageItems.Add (new MasterPageItem { Title = "Tools", IconSource = "tools.png", TargetType = typeof(ToolsPage)});
			masterPageItems.Add (new MasterPageItem { Title = "Options", IconSource = "gear.png", TargetType = typeof(OptionsPage)});

            // A plain List is bound, so items added after this point would not appear in the view.
            listView.ItemsSource = masterPageItems;
        }

        #endregion
    }
}
