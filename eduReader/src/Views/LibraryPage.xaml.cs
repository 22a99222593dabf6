/*
 * Shows the user's licensed items in a list and opens a tapped item in a `WebViewPageCS` reader,
 * but only if the view model reports it as downloaded; otherwise a toast points the user to the
 * Downloads tab. The constructor creates the view model, binds it to the page, and subscribes to
 * list selection and view model property changes. The page hides the list while the view model
 * reports no downloaded items. On Android, the back button asks for confirmation before closing
 * the app.
 */
using System;
using System.ComponentModel;
using Plugin.Toasts;
using eduReader.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DLToolkit.Forms.Controls;
using eduReader.Helpers;

using eduReader.Models;

namespace eduReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LibraryPage : ContentPage
    {
        double ScreenWidth{ get; set; }
        double ScreenHeight{ get; set; }
        LibraryPageViewModel VM {get;set;}
        /// <summary>
        /// Fetched once when the page is created and reused for both the "not downloaded" toast and
        /// the error toast.
        /// </summary>
        IToastNotificator notificator = DependencyService.Get<IToastNotificator>();
        public LibraryPage()
        {
            InitializeComponent();
            VM = new LibraryPageViewModel();
            BindingContext = VM;
            libraryListView.ItemSelected += LibraryItemSelected;
            VM.PropertyChanged += Vm_PropertyChanged;
            // Hands the page's navigation stack to the view model.
            VM.Navigation = Navigation;
        }
        void Vm_PropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            // Only `NoDownloadedItems` changes are acted on; every other property change is
            // ignored.
            if (e.PropertyName == "NoDownloadedItems") {
                if (VM.NoDownloadedItems) {
                    libraryListView.IsVisible = false;
                } else {
                    libraryListView.IsVisible = true;
                }
            }
        }        
        async void LibraryItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return; //ItemSelected is called on deselection, which results in SelectedItem being set to null
            var item = e.SelectedItem as UserLicences;
            ((ListView)sender).SelectedItem = null; //de-select the row
            try{
                bool exist = await VM.CheckItemExists (item.FK_ProductContentStockCode);        
                if(exist)
                {
                    string BookName = item.FK_ProductContentStockCode;
                    string FilePath = await VM.GetBookLocation(BookName);
                    string Password = VM.GetBookPassword(BookName);
                    // The stored page offset is passed to the reader as a string so reading
                    // resumes where it stopped.
                    int LastPage = item.PageOffset;
                    string ProductName = item.ProductName;
                    WebViewPageCS webView = new WebViewPageCS (FilePath, Password, BookName, LastPage.ToString(), ProductName);
                    webView.Title = ProductName;
                    await Navigation.PushAsync (webView, false);
                }
                else{
                    await notificator.Notify(ToastNotificationType.Error, "Warning", "This Item Has Not Been Downloaded Yet, Please Go To The Downloads Tab To Download It", TimeSpan.FromSeconds(2), null, true);
                }
            }
            catch(Exception){
                await notificator.Notify(ToastNotificationType.Warning, "Error", "Something Went Wrong, Please Try Again", TimeSpan.FromSeconds(2), null, true);
            }
        }
        protected override bool OnBackButtonPressed ()
        {
            if (Device.RuntimePlatform == Device.Android) {
                Device.BeginInvokeOnMainThread (async () => {
                    if (await DisplayAlert ("Warning", "Do You Really Want To Exit?", "Yes", "No")) {
                        DependencyService.Get<ICloseAndroid> ().CloseApp ();
                    }
                });
            }
            // Returning true consumes the back press on every platform, so the page never pops
            // itself; on Android the app closes only after "Yes".
            return true;
        }
        void Button_Clicked (object sender, System.EventArgs e)
        {
        }
    }
}
