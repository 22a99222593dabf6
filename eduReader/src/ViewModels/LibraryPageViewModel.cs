/*
 * Backs the library page: the user's unexpired licences whose book is downloaded. Online the
 * licences are fetched and stored, offline the stored ones are used. Covers point at a downloaded
 * cover when there is one, else at the server's cover. A tapped book opens in the reader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using eduReader.Models;
using eduReader.Helpers;
using eduReader.Views;
using PCLStorage;
using Plugin.Toasts;

namespace eduReader.ViewModels
{
    /// <summary>
    /// Loading starts in the constructor, and the constructor does not wait for it because
    /// GetLicences is async void. Pull-to-refresh and the downloaded-items refresh both rerun the
    /// same load.
    /// </summary>
    class LibraryPageViewModel : INotifyPropertyChanged
    {
        private List<UserLicences> _userLicences;
        /// <summary>
        /// The list is replaced whole and never edited in place. A List raises no change events of
        /// its own, so a new list plus one PropertyChanged is what makes the view redraw.
        /// </summary>
        public List<UserLicences> UserLicences
        {
            get { return _userLicences; }
            set { _userLicences = value; OnPropertyChanged("UserLicences"); }
        }

        private bool _isLoading;
        /// <summary>
        /// True only from construction until the first load ends, whether it succeeds or fails.
        /// Later refreshes show progress through ListRefreshing, because nothing sets IsLoading to
        /// true again.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; OnPropertyChanged("IsLoading"); }
        }

        private bool _listRefreshing;
        public bool ListRefreshing
        {
            get { return _listRefreshing; }
            set { _listRefreshing = value; OnPropertyChanged("ListRefreshing"); }
        }

        private bool _noDownloadedItems;
        /// <summary>
        /// True when the filtered library is empty: no licences, all expired, or none of their
        /// books in the Books folder. It is left as it was when the load fails.
        /// </summary>
        public bool NoDownloadedItems
        {
            get { return _noDownloadedItems; }
            set { _noDownloadedItems = value; OnPropertyChanged("NoDownloadedItems"); }
        }

        /// <summary>
        /// RefreshList and RefreshDownloaded run the same handler. Either binding therefore
        /// refetches or rereads the licences and filters them again against the files on disk.
        /// </summary>
        public ICommand RefreshList { get; set; }
        public ICommand RefreshDownloaded { get; set; }
        /// <summary>
        /// Bound to the list's item tap. The tapped item arrives as the command parameter, and
        /// OpenBook casts it to UserLicences.
        /// </summary>
        public ICommand libraryListView_ItemTapped { get; set; }

        /// <summary>
        /// The page's navigation, set by LibraryPage, used to open the reader.
        /// </summary>
        public INavigation Navigation { get; set; }

        /// <summary>
        /// Fetched once, when the view model is created. Every error and warning toast in this
        /// class goes through it.
        /// </summary>
        private IToastNotificator notificator = DependencyService.Get<IToastNotificator>();

        public LibraryPageViewModel()
        {
            RefreshList = new Command(DoListRefresh);
            RefreshDownloaded = new Command(DoListRefresh);
            libraryListView_ItemTapped = new Command(OpenBook);
            // Set before GetLicences so the indicator is already showing while the asynchronous
            // load runs.
            IsLoading = true;
            GetLicences();
        }

        void DoListRefresh(object obj)
        {
            // GetLicences clears this in its finally block, so the refresh spinner stops even when
            // the load fails.
            ListRefreshing = true;
            GetLicences();
        }

        /// <summary>
        /// Being async void, this cannot be awaited by its callers, so every failure must be caught
        /// here. A failure in the connectivity check, fetch, store or filtering ends in the one
        /// error toast.
        /// </summary>
        private async void GetLicences()
        {
            try
            {
                List<UserLicences> Licences;

                if (await ConnectivityHelper.IsConnected())
                {
                    Licences = await RestService.GetUserLicences();
                    // The full fetched list is passed to storage before ProcessLicences filters it
                    // and rewrites its cover locations. Expired and not-downloaded licences are
                    // included in what is stored.
                    Database.StoreUserLicencesInTable(Licences);
                }
                else
                {
                    Licences = Database.GetStoredUserLicences();
                }

                await ProcessLicences(Licences);
            }
            catch (Exception)
            {
                await notificator.Notify(ToastNotificationType.Error, "Error", "We could not retrieve your licences, please try logging out and back in", TimeSpan.FromSeconds(2));
            }
            finally
            {
                IsLoading = false;
                ListRefreshing = false;
            }
        }

        /// <summary>
        /// Keeps the licences whose ExpiryDate is now or later and whose stock code plus ".pdf" is
        /// in the Books folder, and resolves their covers as ResourcePageViewModel does.
        /// </summary>
        private async Task ProcessLicences(List<UserLicences> Licences)
        {
            // Both folder listings are read once per load, then checked against every licence.
            List<string> DownloadedBooks = await StorageHelper.GetAllDownloadedBooks();
            IList<IFile> DownloadedCovers = await StorageHelper.GetAllDownloadedCovers();

            var Library = new List<UserLicences>();

            foreach (UserLicences Licence in Licences)
            {
                // Expiry is compared with local time, and a licence expiring at this exact moment
                // is kept. For example, stock code ABC1 is kept only if the Books folder list
                // holds "ABC1.pdf", matched case-sensitively by List.Contains.
                if (Licence.ExpiryDate >= DateTime.Now && DownloadedBooks.Contains(Licence.FK_ProductContentStockCode + ".pdf"))
                {
                    // A licence with a null image name throws on the next line. That ends the
                    // whole load in GetLicences' error toast, not just this licence.
                    string ImageName = Licence.imageNameLocation;

                    // Only the text after the last slash is matched against downloaded cover
                    // names, so "img/covers/abc.jpg" becomes "abc.jpg". A name with no slash is
                    // used whole.
                    if (ImageName.IndexOf('/') != -1)
                    {
                        ImageName = ImageName.Substring((ImageName.LastIndexOf('/') + 1));
                    }

                    if (DownloadedCovers.Any(x => x.Name == ImageName))
                    {
                        // The licence object itself is changed: its server location is overwritten
                        // with the local file's path.
                        Licence.imageNameLocation = DownloadedCovers.First(x => x.Name == ImageName).Path;
                    }
                    else
                    {
                        Licence.imageNameLocation = StorageHelper.GetCoverLocation(Licence.imageNameLocation);
                    }

                    Library.Add(Licence);
                }
            }

            // The library is published once, after filtering, so the view never sees a partly
            // built list.
            UserLicences = Library;
            NoDownloadedItems = Library.Count == 0;
        }

        /// <summary>
        /// Opens the tapped licence's book in the reader, as LibraryPage's selection handler does.
        /// </summary>
        private async void OpenBook(object obj)
        {
            // "as" gives null for any other parameter type. Reading the stock code below then
            // throws, and the catch shows the generic error toast.
            var item = obj as UserLicences;

            try
            {
                // The book file is checked again at tap time rather than trusting the filter
                // applied when the list was loaded.
                if (await CheckItemExists(item.FK_ProductContentStockCode))
                {
                    string BookName = item.FK_ProductContentStockCode;
                    // Location and password are both looked up by stock code, the same key the
                    // library filter matched on.
                    string FilePath = await GetBookLocation(BookName);
                    string Password = GetBookPassword(BookName);
                    // PageOffset is handed to the reader as a string.
                    WebViewPageCS webView = new WebViewPageCS(FilePath, Password, BookName, item.PageOffset.ToString(), item.ProductName);
                    webView.Title = item.ProductName;
                    // Pushed without animation. Navigation must have been set by the page
                    // beforehand; if it is null this throws and the catch shows the error toast.
                    await Navigation.PushAsync(webView, false);
                }
                else
                {
                    await notificator.Notify(ToastNotificationType.Error, "Warning", "This Item Has Not Been Downloaded Yet, Please Go To The Downloads Tab To Download It", TimeSpan.FromSeconds(2), null, true);
                }
            }
            catch (Exception)
            {
                await notificator.Notify(ToastNotificationType.Warning, "Error", "Something Went Wrong, Please Try Again", TimeSpan.FromSeconds(2), null, true);
            }
        }

        /// <summary>
        /// These three members only forward to StorageHelper and Database. OpenBook calls them in
        /// this order: check, locate, then password.
        /// </summary>
        public Task<bool> CheckItemExists(string StockCode)
        {
            return StorageHelper.CheckBookExists(StockCode);
        }

        public Task<string> GetBookLocation(string StockCode)
        {
            return StorageHelper.GetUserBookItemLocation(StockCode);
        }

        public string GetBookPassword(string StockCode)
        {
            return Database.GetPasswordForItem(StockCode);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // The ?. operator skips raising when nothing is subscribed. The handler is read once,
            // so an unsubscribe between the check and the call cannot cause a null call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
