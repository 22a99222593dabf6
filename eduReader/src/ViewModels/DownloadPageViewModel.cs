/*
 * Drives the reader's download page. It lists the user's licences whose PDF is not yet stored,
 * downloads queued books one at a time, downloads the extra media items of the user's products one
 * at a time, and redeems voucher codes. Books flow through Queue: AddToQueue toggles a licence
 * between Awaiting Download and Queued, DoDownload takes the head of the queue, and its progress
 * callback calls ResetDownloader, which drops the head and starts the next book. Media flows from
 * DoMediaLogic, which fetches and filters the item list, through FilterMediaTypes, which narrows
 * it by the type switches, to DoMediaItemDownload, which walks it by CurrentMediaDownloadIndex.
 * IsDownloading, BookCts and MediaCts are shared between these steps and the cancel commands, and
 * every bound value changes through a setter that raises PropertyChanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

using eduReader.Models;
using eduReader.Helpers;
using System.Collections.Specialized;
using System.Windows.Input;
using Plugin.Toasts;

namespace eduReader.ViewModels
{
    /// <summary>
    /// Acts as both the page and its own binding source; the view reads the properties below and is
    /// told of changes through the PropertyChanged event declared at the end of the class.
    /// </summary>
    class DownloadPageViewModel : ContentPage, INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// Licences still to download. Each carries an ItemStatus string (Awaiting Download,
        /// Queued, Getting Download Details, Downloading, Failed, Downloaded) that drives both the
        /// list display and the queue logic.
        /// </summary>
        private ObservableCollection<UserLicences> _userLicences;
        private bool _hasDownloads;
        private bool _noDownloads;
        private bool _mediaDownloadModeActive;
        private bool _bookDownloadModeActive;
        private string _amountDownloadText;
        public string _mediaStartDownloadText;
        private bool _showMediaStartDownload;
        private bool _showMediaDownloadProgress;
        private double _totalMediaDownloadProgress;
        private string _currentDownloadingItemName;
        private string _currentDownloadingItemType;
        private double _currentMediaItemDownloadingProgress;
        /// <summary>
        /// Set once the media link list has been fetched and saved, so a later visit to the media
        /// tab does not fetch it again; cleared after a full media run so the next visit reloads
        /// it.
        /// </summary>
        private bool HasRetrievedMediaLinks;
        /// <summary>
        /// Same guard for the media item list; while it is set, DoMediaLogic leaves the filtered
        /// list and the switch counts unchanged.
        /// </summary>
        private bool HasRetrievedMediaLinkItems;
        /// <summary>
        /// Position in MediaItemLinkItems of the media item being downloaded; each Start Downloads sets
        /// it to 0, and it increases on a finished item, a skipped gallery item or a Skip answer.
        /// </summary>
        private int CurrentMediaDownloadIndex;
        /// <summary>
        /// Number of items in MediaItemLinkItems; DoMediaItemDownload stops once
        /// CurrentMediaDownloadIndex passes this count minus one.
        /// </summary>
        private int TotalMediaItemCountForDownload;
        private List<PublisherMediaLink> MediaItemLinks;
        /// <summary>
        /// The list that is actually downloaded; FilterMediaTypes replaces it with a narrowed copy
        /// of OriginalMediaItemLinkList.
        /// </summary>
        private List<PublisherMedia> MediaItemLinkItems;
        private int CountOfImages;
        private int CountOfAnimations;
        private int CountOfAudio;
        private int CountOfVideos;
        /// <summary>
        /// Unfiltered result of DoMediaLogic, kept so that turning a type switch back on restores
        /// that type's items.
        /// </summary>
        private List<PublisherMedia> OriginalMediaItemLinkList;
        /// <summary>
        /// Source for the running book download; the progress callback sets it to null once the
        /// download ends, which makes the cancel command do nothing until the next download starts.
        /// </summary>
        private CancellationTokenSource BookCts;
        private CancellationToken BookCancelToken;
        /// <summary>
        /// Same role for the running media item download.
        /// </summary>
        private CancellationTokenSource MediaCts;
        private CancellationToken MediaCancelToken;
        private bool _noMediaDownloads { get; set; }

        private bool _isLoading { get; set; }

        private string _currentBookDownloadName { get; set; }

        private bool _booksAreDownloading { get; set; }

        private bool _booksNotDownloading { get; set; }

        /// <summary>
        /// Height of the grid holding the download-all button: 0 while books download and 50
        /// otherwise, set only by BooksAreDownloading.
        /// </summary>
        private int _downloadButtonGridHeight { get; set; }

        private string _booksButtonColor { get; set; }

        private string _mediaButtonColor { get; set; }

        private double _currentBookDownloadProgress { get; set; }

        private bool _buttonStartDownloadIsVisble { get; set; }

        private string _imageSwitchText { get; set; }

        private string _animationSwitchText { get; set; }

        private string _audioSwitchText { get; set; }

        private string _videoSwitchText { get; set; }

        private bool _mustDownloadImages { get; set; }

        private bool _mustDownloadAnimations { get; set; }

        private bool _mustDownloadAudio { get; set; }

        private bool _mustDownloadVideos { get; set; }

        /// <summary>
        /// Licences waiting to download; Queue[0] is the one being downloaded, and it stays in the
        /// list until ResetDownloader removes it.
        /// </summary>
        private List<PCache> Queue { get; set; }

        /// <summary>
        /// True from the moment DoDownload takes the head of the queue until ResetDownloader runs;
        /// AddToQueue and DoDownload check it so only one book downloads at a time.
        /// </summary>
        public bool IsDownloading { get; set; }

        //Command properties
        public ICommand GoBooks { get; set; }

        public ICommand GoMedia { get; set; }

        public ICommand StartMediaItemDownloads { get; set; }

        public ICommand CancelBookDownload { get; set; }

        public ICommand CancelMediaDownload { get; set; }

        public ICommand DownloadAllBooks { get; set; }

        //Properties that show/hide relevent controls
        public ObservableCollection<UserLicences> UserLicences
        {
            get { return _userLicences; }
            set { _userLicences = value; OnPropertyChanged("UserLicences"); }
        }

        public bool HasDownloads
        {
            get { return _hasDownloads; }
            set { _hasDownloads = value; OnPropertyChanged("HasDownloads"); }
        }

        public bool NoDownloads
        {
            get { return _noDownloads; }
            set { _noDownloads = value; OnPropertyChanged("NoDownloads"); }
        }

        public bool MediaDownloadModeActive
        {
            get { return _mediaDownloadModeActive; }
            set { _mediaDownloadModeActive = value; OnPropertyChanged("MediaDownloadModeActive"); }
        }

        public bool BookDownloadModeActive
        {
            get { return _bookDownloadModeActive; }
            set { _bookDownloadModeActive = value; OnPropertyChanged("BookDownloadModeActive"); }
        }

        public string AmountDownloadText
        {
            get { return _amountDownloadText; }
            set { _amountDownloadText = value; OnPropertyChanged("AmountDownloadText"); }
        }

        public string MediaStartDownloadText
        {
            get { return _mediaStartDownloadText; }
            set { _mediaStartDownloadText = value; OnPropertyChanged("MediaStartDownloadText"); }
        }

        public bool ShowMediaStartDownload
        {
            get { return _showMediaStartDownload; }
            set { _showMediaStartDownload = value; OnPropertyChanged("ShowMediaStartDownload"); }
        }

        public bool ShowMediaDownloadProgress
        {
            get { return _showMediaDownloadProgress; }
            set { _showMediaDownloadProgress = value; OnPropertyChanged("ShowMediaDownloadProgress"); }
        }

        public double TotalMediaDownloadProgress
        {
            get { return _totalMediaDownloadProgress; }
            set { _totalMediaDownloadProgress = value; OnPropertyChanged("TotalMediaDownloadProgress"); }
        }

        public string CurrentDownloadingItemName
        {
            get { return _currentDownloadingItemName; }
            set { _currentDownloadingItemName = value; OnPropertyChanged("CurrentDownloadingItemName"); }
        }

        public string CurrentDownloadingItemType
        {
            get { return _currentDownloadingItemType; }
            set { _currentDownloadingItemType = value; OnPropertyChanged("CurrentDownloadingItemType"); }
        }

        public double CurrentMediaItemDownloadingProgress
        {
            get { return _currentMediaItemDownloadingProgress; }
            set { _currentMediaItemDownloadingProgress = value; OnPropertyChanged("CurrentMediaItemDownloadingProgress"); }
        }

        public bool NoMediaDownloads
        {
            get { return _noMediaDownloads; }
            set { _noMediaDownloads = value; OnPropertyChanged("NoMediaDownloads"); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; OnPropertyChanged("IsLoading"); }
        }

        public string CurrentBookDownloadName
        {
            get { return _currentBookDownloadName; }
            set { _currentBookDownloadName = value; OnPropertyChanged("CurrentBookDownloadName"); }
        }

        public string BooksButtonColor
        {
            get { return _booksButtonColor; }
            set { _booksButtonColor = value; OnPropertyChanged("BooksButtonColor"); }
        }

        public string MediaButtonColor
        {
            get { return _mediaButtonColor; }
            set { _mediaButtonColor = value; OnPropertyChanged("MediaButtonColor"); }
        }

        //Display controls for downloads progress
        public bool BooksAreDownloading
        {
            get { return _booksAreDownloading; }
            // Keeps three bound values in step: BooksAreNotDownloading becomes the inverse, and
            // the button grid collapses to 0 while downloading. The other two properties have no
            // setter, so their change events are raised here. Example: true gives false and 0,
            // while false gives true and 50.
            set 
            {
                _booksAreDownloading = value;
                _booksNotDownloading = !value;
                _downloadButtonGridHeight = value == true ? 0 : 50;
                OnPropertyChanged("BooksAreDownloading");
                OnPropertyChanged("BooksAreNotDownloading");
                OnPropertyChanged("DownloadAllButtonGridSize");
            }
        }

        public bool BooksAreNotDownloading
        {
            get { return _booksNotDownloading; }
        }

        public int DownloadAllButtonGridSize
        {
            get { return _downloadButtonGridHeight; }
        }

        public double CurrentBookDownloadProgress
        {
            get { return _currentBookDownloadProgress; }
            set { _currentBookDownloadProgress = value; OnPropertyChanged("CurrentBookDownloadProgress"); }
        }

        public bool ButtonStartDownloadIsVisble
        {
            get { return _buttonStartDownloadIsVisble; }
            set { _buttonStartDownloadIsVisble = value; OnPropertyChanged("ButtonStartDownloadIsVisble"); }
        }

        /// <summary>
        /// Read by ClaimVoucher; its setter raises no change event.
        /// </summary>
        public string VoucherCode { get; set; }

        //Control properties
        public string ImageSwitchText
        {
            get { return _imageSwitchText; }
            set { _imageSwitchText = value; OnPropertyChanged("ImageSwitchText"); }
        }

        public string AnimationSwitchText
        {
            get { return _animationSwitchText; }
            set { _animationSwitchText = value; OnPropertyChanged("AnimationSwitchText"); }
        }

        public string AudioSwitchText
        {
            get { return _audioSwitchText; }
            set { _audioSwitchText = value; OnPropertyChanged("AudioSwitchText"); }
        }

        public string VideoSwitchText
        {
            get { return _videoSwitchText; }
            set { _videoSwitchText = value; OnPropertyChanged("VideoSwitchText"); }
        }

        public bool MustDownloadImages
        {
            get { return _mustDownloadImages; }
            set { _mustDownloadImages = value; OnPropertyChanged("MustDownloadImages"); }
        }

        public bool MustDownloadAnimations
        {
            get { return _mustDownloadAnimations; }
            set { _mustDownloadAnimations = value; OnPropertyChanged("MustDownloadAnimations"); }
        }

        public bool MustDownloadAudio
        {
            get { return _mustDownloadAudio; }
            set { _mustDownloadAudio = value; OnPropertyChanged("MustDownloadAudio"); }
        }

        public bool MustDownloadVideos
        {
            get { return _mustDownloadVideos; }
            set { _mustDownloadVideos = value; OnPropertyChanged("MustDownloadVideos"); }
        }

        //Service Calls and utilities
        private IToastNotificator notificator = DependencyService.Get<IToastNotificator>();

        public DownloadPageViewModel()
        {
            BookDownloadModeActive = true;
            MediaDownloadModeActive = false;
            // The green and grey hex strings mark the active and inactive tab button; DoGoBooks
            // and DoGoMedia swap them.
            BooksButtonColor = "#4CAF50";
            MediaButtonColor = "#999999";
            IsLoading = false;
            BooksAreDownloading = false;
            ShowMediaStartDownload = false;
            ShowMediaDownloadProgress = false;
            NoMediaDownloads = false;
            CurrentMediaItemDownloadingProgress = 0;
            ButtonStartDownloadIsVisble = true;
            // All four type switches start on, so FilterMediaTypes keeps every item until the user
            // turns one off.
            MustDownloadImages = true;
            MustDownloadAnimations = true;
            MustDownloadAudio = true;
            MustDownloadVideos = true;
            //Call the commands that execute when tapping on the buttons
            GoBooks = new Command(DoGoBooks);
            GoMedia = new Command(DoGoMedia);
            StartMediaItemDownloads = new Command(DoStartMediaItemDownloads);
            CancelBookDownload = new Command(DoCancelBookDownload);
            CancelMediaDownload = new Command(DoCancelMediaDownload);
            DownloadAllBooks = new Command(DoDownloadAllBooks);
            // GetLicences is async void, so it runs up to its first await and the constructor then
            // continues; the list fills in later, and IsLoading covers the wait.
            GetLicences();
            Queue = new List<PCache>();
            IsDownloading = false;

            StorageHelper.ListStoredBooks();
        }

        private async void DoCancelMediaDownload(object obj)
        {
            // Nothing happens when no media download is running, since MediaCts is null before the
            // first one and after each one finishes.
            if (MediaCts != null)
            {
                // An already cancelled token means Cancel was tapped before and no finishing
                // report has cleared MediaCts since. The user is then asked whether to restart the
                // current item or skip it.
                if (MediaCts.IsCancellationRequested)
                {
                    bool answer = await DisplayAlert("Warning", "It seems the file you are trying to download has failed", "Restart", "Skip");
                    if(answer == true)
                    {
                        DoMediaItemDownload();
                    }
                    else
                    {
                        // Skip moves past the current index before starting again; Restart reuses
                        // the same index.
                        CurrentMediaDownloadIndex++;
                        DoMediaItemDownload();
                    }
                }
                else
                {
                    // Only signals the token handed to Task.Run and DownloadMediaItem; the item
                    // stops only if that helper observes the token.
                    MediaCts.Cancel();
                }
            }
        }

        private async void DoCancelBookDownload(object obj)
        {
            // Same flow as DoCancelMediaDownload, applied to the book queue.
            if (BookCts != null)
            {
                if (BookCts.IsCancellationRequested)
                {
                    bool answer = await DisplayAlert("Warning", "It seems the file you are trying to download has failed", "Restart", "Skip");
                    if (answer == true)
                    {
                        // The failed download has ended, so DoDownload may start the head again.
                        IsDownloading = false;
                        DoDownload();
                    }
                    else
                    {
                        // Skip puts the book that was downloading back to Awaiting Download and
                        // drops it from the head of the queue, then starts the next one.
                        ResetDownloader(UserLicences.ToList().FindIndex(x => x.Id == Queue[0].LicenceId), false);
                    }
                }
                else
                {
                    BookCts.Cancel();
                }
            }
        }

        /// <summary>
        /// Loads licences from the server and keeps only those whose PDF is not yet on the device.
        /// Any exception becomes an alert, and the finally block always clears IsLoading.
        /// </summary>
        private async void GetLicences()
        {
            try
            {
                IsLoading = true;

                //Check if connection is available
                //Then get all licence thats not downloaded yet
                if (await ConnectivityHelper.IsConnected())
                {
                    var licences = new List<UserLicences>();
                    var getLicences = await RestService.GetUserLicences();
                    var downloadedPDFs = await StorageHelper.GetAllDownloadedBooks();

                    foreach (var item in getLicences)
                    {
                        // A book counts as stored when the downloaded list holds its stock code
                        // plus ".pdf"; for stock code ABC1, that is the name ABC1.pdf.
                        item.IsDownloaded = downloadedPDFs.Contains(item.FK_ProductContentStockCode + ".pdf");
                        item.ItemStatus = item.IsDownloaded == true ? "In Library" : "Awaiting Download";
                        licences.Add(item);
                    }

                    // Only items not yet downloaded reach the list, so the "In Library" status set
                    // above never shows here.
                    UserLicences = new ObservableCollection<UserLicences>(licences.Where(x => x.IsDownloaded == false).ToList());

                    if (UserLicences.Count > 0)
                    {
                        HasDownloads = true;
                        NoDownloads = false;
                    }
                    else
                    {
                        HasDownloads = false;
                        NoDownloads = true;
                    }
                }
                else
                {
                    // Offline, the page shows the no-downloads state and leaves UserLicences as it
                    // was.
                    HasDownloads = false;
                    NoDownloads = true;
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "We could not retrieve your licences from the server, please try logging out and back in", "Ok");
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Toggles a licence in and out of the download queue, then starts the queue if nothing is
        /// downloading. Other statuses, such as Downloading or Failed, leave both the status and
        /// the queue unchanged.
        /// </summary>
        public void AddToQueue(PCache Item)
        {
            //Add stuff to Download Queue
            //Get index of current item in User licences so we can update the item later
            int Index = UserLicences.ToList().FindIndex(x => x.Id == Item.LicenceId);

            // Checked so a licence is never added twice, nor removed when it is absent.
            int IndexInQueue = Queue.FindIndex(x => x.LicenceId == Item.LicenceId);

            // The licence is looked up by Id in UserLicences, so Item.LicenceId must match one of
            // the listed licences.
            var IndexedItemStatus = UserLicences[Index].ItemStatus;

            //Add to the Queue: Check option'
            if (IndexedItemStatus == "Queued")
            {
                UserLicences[Index].ItemStatus = "Awaiting Download";

                // Un-queuing a licence that is not in the queue only changes its status.
                if (IndexInQueue != -1)
                    Queue.RemoveAt(IndexInQueue);
            }
            else if (IndexedItemStatus == "Awaiting Download")
            {
                UserLicences[Index].ItemStatus = "Queued";

                if (IndexInQueue == -1)
                    Queue.Add(Item);
            }

            // Redraws the list so the new Queued or Awaiting Download status shows.
            UpdateListItems();

            // While a download runs, the new item just waits; ResetDownloader reaches it later.
            if (IsDownloading == false)
            {
                DoDownload();
            }
        }

        /// <summary>
        /// Starts downloading Queue[0] when the queue is not empty and nothing else is downloading;
        /// otherwise it only hides the download progress area. The item is not removed from the
        /// queue here.
        /// </summary>
        private async void DoDownload()
        {
            if (Queue.Count > 0 && IsDownloading == false)
            {
                BooksAreDownloading = true;
                IsDownloading = true;
                var ItemToDownload = Queue[0];
                // The row index is found by licence Id. UpdateListItems keeps the same items in
                // the same order, so this index stays valid for the callbacks below.
                int ChangedIndex = UserLicences.ToList().FindIndex(x => x.Id == ItemToDownload.LicenceId);
                UserLicences[ChangedIndex].ItemStatus = "Getting Download Details";
                CurrentBookDownloadName = UserLicences[ChangedIndex].ProductName;
                CurrentBookDownloadProgress = 0;
                UpdateListItems();
                // Also caches the password from the response; see GetDownloadDetails.
                var DownloadDetails = await GetDownloadDetails(ItemToDownload.LicenceId, ItemToDownload.StockCode);

                //If download details are null it means something went wrong when retrieving the download details
                if (DownloadDetails == null)
                {
                    // ResetDownloader overwrites this status with Awaiting Download right away and
                    // moves on to the next queued book.
                    UserLicences[ChangedIndex].ItemStatus = "Failed";
                    ResetDownloader(ChangedIndex, false);
                    return;
                }

                //But if not then keep going
                else
                {
                    UserLicences[ChangedIndex].ItemStatus = "Downloading";
                }

                UpdateListItems();

                //Lets download and update the progress bar at the same time
                var progress = new Progress<double>(percent =>
                {
                    // DownloadPDF reports percent from 0 to 100, while the bar takes 0 to 1, so 45
                    // becomes 0.45. Progress posts each report to the context it was created on,
                    // so these property updates run there.
                    CurrentBookDownloadProgress = percent / 100;

                    // A report of exactly 100 ends the download: the cancel source is dropped, and
                    // ResetDownloader marks the book Downloaded and starts the next.
                    if (percent == 100)
                    {
                        BookCts = null;
                        ResetDownloader(ChangedIndex, true);
                    }

                    // A report of exactly 3000 takes the unsuccessful path, marking the book
                    // Awaiting Download again and moving on.
                    if (percent == 3000)
                    {
                        BookCts = null;
                        ResetDownloader(ChangedIndex, false);
                    }
                });
                // A new source is created for each book, so cancelling one never affects the next.
                BookCts = new CancellationTokenSource();
                BookCancelToken = BookCts.Token;
                // The task is not awaited; its end is seen only through the progress reports
                // above.
                Task.Run(() => { DownloadHelper.DownloadPDF(UserLicences[ChangedIndex].FK_ProductContentStockCode, DownloadDetails[0].Location, ItemToDownload.LicenceId, progress, BookCancelToken); }, BookCancelToken);
            }
            else
            {
                BooksAreDownloading = false;
            }
        }

        /// <summary>
        /// Ends the current book download and continues the queue. It marks the row Downloaded or
        /// Awaiting Download, removes the head and calls DoDownload, which calls back here when
        /// that book ends, so the queue is worked through as a chain.
        /// </summary>
        private void ResetDownloader(int ItemIndexNumber, bool PreviousWasSuccess)
        {
            // Cleared first so the DoDownload call below is allowed to start.
            IsDownloading = false;
            if (PreviousWasSuccess == true)
            {
                UserLicences[ItemIndexNumber].ItemStatus = "Downloaded";
            }
            else
            {
                UserLicences[ItemIndexNumber].ItemStatus = "Awaiting Download";
            }

            UpdateListItems();

            if (Queue != null && Queue.Count > 0)
            {
                Queue.RemoveAt(0);
                DoDownload();
            }
            else
            {
                // With the queue empty, any rows still marked Queued are put into a new queue.
                // When there are none, DoDownload sees an empty queue and hides the progress area.
                Queue = new List<PCache>();
                for (int i = 0; i < UserLicences.Count; i++)
                {
                    if (UserLicences[i].ItemStatus == "Queued")
                    {
                        //Recreate a download queue with the same items
                        var item = new PCache { LicenceId = UserLicences[i].Id, StockCode = UserLicences[i].FK_ProductContentStockCode };
                        Queue.Add(item);
                    }
                }
                DoDownload();
            }
        }

        /// <summary>
        /// Asks the server for the download details of one licence. It caches the first entry's
        /// password under the licence id and stock code, while a null response is returned
        /// unchanged and skips the cache. Any error also returns null, which DoDownload marks Failed.
        /// </summary>
        private async Task<List<DownloadResponse>> GetDownloadDetails(int LicenceId, string StockCode)
        {
            try
            {
                var ValueFromServer = await RestService.GetDownloadValue(LicenceId);

                if (ValueFromServer != null)
                {
                    Database.InsertPasswordCache(new PCache { LicenceId = LicenceId, Password = ValueFromServer[0].Password, StockCode = StockCode });
                }

                return ValueFromServer;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void UpdateListItems()
        {
            //Update the items in the library
            // A new ObservableCollection over the same items is assigned, so the list control
            // receives a fresh collection and redraws every row, including changed ItemStatus
            // values. The setter already raises the event, so the next line raises it a second
            // time.
            UserLicences = new ObservableCollection<UserLicences>(UserLicences);
            OnPropertyChanged("UserLicences");
        }

        /// <summary>
        /// Rebuilds MediaItemLinkItems from the full list, removing each type whose switch is off.
        /// Example: 10 items with 4 images, 3 html, 2 audio and 1 video, with images and videos
        /// off, leaves 5 and the text "You Have 5 Media Items To Download". Does nothing until
        /// DoMediaLogic has loaded a non-empty list.
        /// </summary>
        public void FilterMediaTypes()
        {
            if (OriginalMediaItemLinkList != null)
            {
                if (OriginalMediaItemLinkList.Count > 0)
                {
                    // Starts from the original each time. Each Where plus ToList builds a new
                    // list, so the original is never changed and a switch turned back on brings
                    // its items back.
                    var FilteredList = OriginalMediaItemLinkList;

                    if (MustDownloadImages == false)
                    {
                        FilteredList = FilteredList.Where(x => x.FileType != "image").ToList();
                    }

                    if (MustDownloadAnimations == false)
                    {
                        //Animations are stored as html items
                        FilteredList = FilteredList.Where(x => x.FileType != "html").ToList();
                    }

                    if (MustDownloadAudio == false)
                    {
                        FilteredList = FilteredList.Where(x => x.FileType != "audio").ToList();
                    }

                    if (MustDownloadVideos == false)
                    {
                        FilteredList = FilteredList.Where(x => x.FileType != "video").ToList();
                    }

                    TotalMediaItemCountForDownload = FilteredList.Count;
                    MediaItemLinkItems = FilteredList;
                    MediaStartDownloadText = "You Have " + TotalMediaItemCountForDownload + " Media Items To Download";

                    // The start button hides when every type is switched off or when the
                    // switched-on types hold no items.
                    if (TotalMediaItemCountForDownload <= 0)
                    {
                        ButtonStartDownloadIsVisble = false;
                    }
                    else
                    {
                        ButtonStartDownloadIsVisble = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the book tab; no data is reloaded.
        /// </summary>
        private void DoGoBooks(object obj)
        {
            BookDownloadModeActive = true;
            MediaDownloadModeActive = false;
            BooksButtonColor = "#4CAF50";
            MediaButtonColor = "#999999";
        }

        /// <summary>
        /// When online, loads the media link list and the media item list, each only until its flag
        /// is set. It builds the switch labels and the start text, or shows the no-media state when
        /// nothing is left to fetch or the device is offline.
        /// </summary>
        public async void DoMediaLogic()
        {
            try
            {
                IsLoading = true;

                if (await ConnectivityHelper.IsConnected())
                {
                    if (HasRetrievedMediaLinks == false)
                    {
                        MediaItemLinks = await RestService.GetMediaLinksForUserProducts();
                        HasRetrievedMediaLinks = true;
                        // The link list is stored as fetched, before any filtering.
                        Database.SaveMediaLinks(MediaItemLinks);
                    }

                    if (HasRetrievedMediaLinkItems == false)
                    {
                        // The item list is de-duplicated by Id, keeping the first of each. It is
                        // then reduced to items that have a file name, are not galleries and whose
                        // file name is not already stored.
                        var MediaLinksFromRest = await RestService.GetMediaLinkItemsForUserProducts();
                        //First Clear out all the dupes.
                        var DistinctList = MediaLinksFromRest.GroupBy(x => x.Id).Select(x => x.First()).ToList();

                        //Only add the links we don't already have in the device
                        var FilteredList = new List<PublisherMedia>();
                        var AlredyDownloaded = await StorageHelper.GetAllStoredMediaItems();

                        foreach (var item in DistinctList)
                        {
                            if (
                                item.FileName != null 
                                && item.FileType != "gallery" 
                                && string.IsNullOrWhiteSpace(item.FileName) == false 
                                && AlredyDownloaded.Contains(item.FileName) == false
                                )
                            {
                                FilteredList.Add(item);
                            }
                        }

                        // The counts come from the list before any switch applies, so each switch
                        // label shows the full number of items of that type.
                        CountOfImages = FilteredList.Where(x => x.FileType == "image").Count();
                        CountOfAnimations = FilteredList.Where(x => x.FileType == "html").Count();
                        CountOfVideos = FilteredList.Where(x => x.FileType == "video").Count();
                        CountOfAudio = FilteredList.Where(x => x.FileType == "audio").Count();

                        ImageSwitchText = string.Format("Images ({0})", CountOfImages);
                        AnimationSwitchText = string.Format("Animations ({0})", CountOfAnimations);
                        AudioSwitchText = string.Format("Audio ({0})", CountOfAudio);
                        VideoSwitchText = string.Format("Videos ({0})", CountOfVideos);

                        //Clean up
                        DistinctList = null;
                        // Both fields point to the same list; FilterMediaTypes only ever builds
                        // new lists from it.
                        MediaItemLinkItems = FilteredList;
                        OriginalMediaItemLinkList = FilteredList;
                        FilteredList = null;

                        TotalMediaItemCountForDownload = MediaItemLinkItems.Count;
                        if (TotalMediaItemCountForDownload > 0)
                        {
                            NoMediaDownloads = false;
                            ShowMediaStartDownload = true;
                            AmountDownloadText = "0 Out Of " + TotalMediaItemCountForDownload + " Downloaded.";
                            MediaStartDownloadText = "You Have " + TotalMediaItemCountForDownload + " Media Items To Download";
                        }
                        else
                        {
                            // Nothing is left to fetch, so the start button stays hidden and the
                            // empty state shows.
                            NoMediaDownloads = true;
                        }

                        // The raw server list, with duplicates and already stored items, is what
                        // gets saved, not the filtered one.
                        Database.SaveMediaItems(MediaLinksFromRest);
                        HasRetrievedMediaLinkItems = true;
                    }
                }
                else
                {
                    NoMediaDownloads = true;
                }
            }
            catch (Exception)
            {
                await notificator.Notify(ToastNotificationType.Error, "Error", "We could not retrieve your media items from the server, please try again.", TimeSpan.FromSeconds(4));
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Swaps the start button for the progress area before the first item starts.
        /// </summary>
        private void DoStartMediaItemDownloads(object obj)
        {
            //Hide the button start media downloads
            ShowMediaStartDownload = false;
            ShowMediaDownloadProgress = true;

            //Start downloading the media items
            CurrentMediaDownloadIndex = 0;
            DoMediaItemDownload();
        }

        /// <summary>
        /// Downloads the item at CurrentMediaDownloadIndex and, through its progress callback, the
        /// next, so items go one after another. Once the index passes the last item, it hides the
        /// progress area, clears both fetch flags and lets DoMediaLogic reload the lists, which
        /// then exclude the files just stored.
        /// </summary>
        private void DoMediaItemDownload()
        {
            if (CurrentMediaDownloadIndex <= (TotalMediaItemCountForDownload - 1))
            {
                string MediaTypeForDownload = MediaItemLinkItems[CurrentMediaDownloadIndex].FileType;
                string MediaForDownloadFIleName = MediaItemLinkItems[CurrentMediaDownloadIndex].FileName;

                CurrentDownloadingItemName = MediaItemLinkItems[CurrentMediaDownloadIndex].Title;
                CurrentDownloadingItemType = MediaTypeForDownload;

                // Gallery items are skipped without a download; the index moves on and the method
                // calls itself.
                if (MediaTypeForDownload == "gallery")
                {
                    CurrentMediaItemDownloadingProgress = 0;
                    CurrentMediaDownloadIndex++;
                    DoMediaItemDownload();
                }
                else
                {
                    var progress = new Progress<double>(percent =>
                    {
                        CurrentMediaItemDownloadingProgress = percent / 100;

                        // Only a report of exactly 100 advances the run. Example with 5 items:
                        // finishing index 2 sets the overall bar to 3 / 5 = 0.6 and the text to "3
                        // Out Of 5 Downloaded.", then index 3 starts.
                        if (percent == 100)
                        {
                            MediaCts = null;
                            TotalMediaDownloadProgress = (CurrentMediaDownloadIndex + 1) / (Double)TotalMediaItemCountForDownload;
                            CurrentMediaItemDownloadingProgress = 0;
                            AmountDownloadText = (CurrentMediaDownloadIndex + 1) + " Out Of " + TotalMediaItemCountForDownload + " Downloaded.";
                            CurrentMediaDownloadIndex++;
                            DoMediaItemDownload();
                        }
                    });

                    // A new source is created for each item, so cancelling one never affects the
                    // next.
                    MediaCts = new CancellationTokenSource();
                    MediaCancelToken = MediaCts.Token;
                    // Passes CurrentDownloadingItemType as the media type; the task is not
                    // awaited, and its end is seen only through the progress reports.
                    Task.Run(() => { DownloadHelper.DownloadMediaItem(MediaForDownloadFIleName, CurrentDownloadingItemType, progress, MediaCancelToken); }, MediaCancelToken);
                }
            }
            else
            {
                ShowMediaDownloadProgress = false;
                HasRetrievedMediaLinks = false;
                HasRetrievedMediaLinkItems = false;
                DoMediaLogic();
                return;
            }
        }


        /// <summary>
        /// Shows the media tab and loads the media lists; DoMediaLogic fetches only while its flags
        /// are clear.
        /// </summary>
        private void DoGoMedia(object obj)
        {
            BookDownloadModeActive = false;
            MediaDownloadModeActive = true;
            BooksButtonColor = "#999999";
            MediaButtonColor = "#4CAF50";

            DoMediaLogic();
        }

        /// <summary>
        /// Passes every licence awaiting download to AddToQueue, where only the first call can start a
        /// download and later ones wait in the queue; a queued one stays queued, since AddToQueue
        /// toggles. The loop runs over a list taken when it began.
        /// </summary>
        private void DoDownloadAllBooks(object obj)
        {
            try
            {
                foreach (var item in UserLicences.Where(x => x.ItemStatus == "Awaiting Download").ToList())
                {
                    PCache cache = new PCache
                    {
                        LicenceId = item.Id,
                        StockCode = item.FK_ProductContentStockCode
                    };
                    AddToQueue(cache);
                }
            }
            catch (Exception ex)
            {
                // Shows the exception message after the generic text.
                DisplayAlert("Error", "Something went wrong while adding all the books to the download queue - " + ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Redeems VoucherCode for a new licence and reports the outcome in a toast. An empty code
        /// is rejected locally with the same content the warning branch checks for, so it shows the
        /// invalid-code warning without a server call.
        /// </summary>
        public async void ClaimVoucher()
        {
            CustomMessage Message = new CustomMessage();

            if (String.IsNullOrEmpty(VoucherCode))
            {
                Message.Content = "Invalid Voucher Code";
                Message.IsError = true;
            }
            else
            {
                Message = await RestService.ClaimVoucherCodeLicence(VoucherCode);
            }

            if (Message.IsError == false)
            {
                // Reloads the licence list so the newly claimed licence appears among the
                // downloads.
                GetLicences();
                VoucherCode = "";
                await notificator.Notify(ToastNotificationType.Success, "Success", "The Licence has been added to your account.", TimeSpan.FromSeconds(4));

            }
            else if (Message.IsError == true)
            {
                if (Message.Content == "Invalid Voucher Code")
                {
                    await notificator.Notify(ToastNotificationType.Warning, "Warning", "The voucher code entered is invalid.", TimeSpan.FromSeconds(4));
                }
                else if (Message.Content == "Something  Went Wrong")
                {
                    await notificator.Notify(ToastNotificationType.Error, "Error", "Something went wrong. Please try again.", TimeSpan.FromSeconds(4));
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given name; every bound setter above goes through this
        /// method.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Forwards the arguments to CollectionChanged subscribers; nothing happens when none are
        /// attached.
        /// </summary>
        private void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, args);
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
