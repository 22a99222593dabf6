/*
 * Shows notes in a list bound to a NotesPageViewModel created in the constructor. Picking a note
 * clears the selection and pushes a ViewNotePage for it on the main thread, passing this page
 * along. The back button is always consumed, and on Android it offers to close the app.
 */
using System;
using Xamarin.Forms;
using eduReader.Models;
using eduReader.ViewModels;
using eduReader.Helpers;

namespace eduReader.Views
{
    public partial class NotesPage : ContentPage
    {
        private bool IgnoreDissapearing { get; set; }

        private NotesPageViewModel BndContext { get; set; }

        public NotesPage()
        {
            InitializeComponent();

            BndContext = new NotesPageViewModel();

            // XAML bindings resolve against this view model, and BndContext keeps a typed
            // reference for DoExternalRefresh.
            BindingContext = this.BndContext;

            notesListView.ItemSelected += OnItemSelected;

            notesListView.ItemDisappearing += NotesListView_ItemDisappearing;
        }

        private async void NotesListView_ItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
            // This runs whenever any row leaves view, so the first scroll shrinks the
            // pull-to-refresh hint over 250 ms and then hides it.
            await lblPullToRefresh.ScaleTo(0, 250);
            lblPullToRefresh.IsVisible = false;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with null, and this return
            // ends that second call.
            if (e.SelectedItem == null)
            {
                return;
            }

            var selectedItem = e.SelectedItem as UserNotes;
            ((ListView)sender).SelectedItem = null;

            Device.BeginInvokeOnMainThread(async () =>
            {
                IgnoreDissapearing = true;
                await Navigation.PushAsync(
                    new ViewNotePage(selectedItem, this),
                    animated: true);
                IgnoreDissapearing = false;
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect(); //force collect 
        }

        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == "Android")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await this.DisplayAlert("Warning", "Do You Really Want To Exit?", "Yes", "No"))
                    {
                        DependencyService.Get<ICloseAndroid>().CloseApp();
                    }
                });
            }

            // Returning true suppresses default back navigation on every platform.
            return true;
        }

        /// <summary>
        /// External Calls from Other Pages that want a refresh
        /// </summary>
        public void DoExternalRefresh()
        {
            BndContext.DoRefresh(null);
        }
    }
}
