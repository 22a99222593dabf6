/*
 * Loads the user's resource licences and downloads their media files one resource at a time. When
 * online it merges server licences with stored ones; when offline it falls back to local storage.
 * It then keeps only unexpired licences, resolves each cover path and sets a status text.
 * AddToQueue appends to Queue and starts HandleDownload when idle; HandleDownload builds the
 * expanded media list, and DoItemDownload walks it by a shared index. Each file is requested with
 * a "DownloadMediaPackItem" message, and the constructor's progress and finish subscriptions drive
 * the loop forward. When the index reaches the count the resource is finalized and CheckQueue
 * starts the next queued one. The index, count, media list, folder and current pack live in fields
 * between messages, so only one download sequence can run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Net.Http;
using Xamarin.Forms;
using System.Windows.Input;
using eduReader.Models;
using eduReader.Messages;
using PCLStorage;
using eduReader.Helpers;
using Plugin.Toasts;

namespace eduReader.ViewModels
{
    /// <summary>
    /// Derives from ContentPage, which supplies the DisplayAlert used for error prompts; every
    /// bound property raises the class's own PropertyChanged declared at the end.
    /// </summary>
    class ResourcePageViewModel : ContentPage, INotifyPropertyChanged
    {

        private List<UserResourceLicences> _userResourceLicences;
        public List<UserResourceLicences> UserResourceLicences
        {
            get { return _userResourceLicences; }
            set { _userResourceLicences = value; OnPropertyChanged("UserResourceLicences"); }
        }

        private bool _noDownloadedItems { get; set; }
        public bool NoDownloadedItems
        {

            get { return _noDownloadedItems; }
            set
            {
                _noDownloadedItems = value;
                OnPropertyChanged("NoDownloadedItems");
            }
        }
        private bool _isLoading { get; set; }
        public bool IsLoading
        {

            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }
        private bool _listRefreshing { get; set; }
        public bool ListRefreshing
        {

            get { return _listRefreshing; }
            set
            {
                _listRefreshing = value;
                OnPropertyChanged("ListRefreshing");
            }
        }
        private bool isDownloading { get; set; }
        public bool IsDownloading
        {

            get { return isDownloading; }
            set
            {
                isDownloading = value;
                OnPropertyChanged("IsDownloading");
            }
        }
        private double _currentMediaItemDownloadingProgress;
        public double CurrentMediaItemDownloadingProgress
        {
            get { return _currentMediaItemDownloadingProgress; }
            set
            {
                _currentMediaItemDownloadingProgress = value;
                OnPropertyChanged("CurrentMediaItemDownloadingProgress");
            }
        }
        private double _totalMediaDownloadProgress;
        public double TotalMediaDownloadProgress
        {
            get { return _totalMediaDownloadProgress; }
            set
            {
                _totalMediaDownloadProgress = value;
                OnPropertyChanged("TotalMediaDownloadProgress");
            }
        }
        private string _amountDownloadText;
        public string AmountDownloadText
        {
            get { return _amountDownloadText; }
            set
            {
                _amountDownloadText = value;
                OnPropertyChanged("AmountDownloadText");
            }
        }
        private string _currentDownloadingItemName;
        public string CurrentDownloadingItemName
        {
            get { return _currentDownloadingItemName; }
            set
            {
                _currentDownloadingItemName = value;
                OnPropertyChanged("CurrentDownloadingItemName");
            }
        }

        private bool _noLicences;
        public bool NoLicences
        {

            get { return _noLicences; }
            set
            {
                _noLicences = value;
                OnPropertyChanged("NoLicences");
            }

        }

        private List<UserResourceLicences> _queue;
        public List<UserResourceLicences> Queue
        {

            get { return _queue; }
            set
            {
                _queue = value;
                OnPropertyChanged("Queue");
            }

        }

        private int _totalQueueItemsDownloaded;
        public int TotalQueueItemsDownloaded
        {

            get { return _totalQueueItemsDownloaded; }
            set
            {
                _totalQueueItemsDownloaded = value;
                OnPropertyChanged("TotalQueueItemsDownloaded");
            }

        }

        /// <summary>
        /// Set to the server list online, or the stored list offline. Because it references the
        /// same server list object, the RemoveAll below also strips already-saved entries from it.
        /// </summary>
        private List<UserResourceLicences> _licencesBeforeTransform { get; set; }

        public ICommand RefreshList { get; set; }
        public ICommand RefreshDownloaded { get; set; }

        /// <summary>
        /// Download state shared by HandleDownload, DoItemDownload and the finish-message handler.
        /// ResourceMediaItems is the expanded media list, and CurrentMediaDownloadIndex points at
        /// the entry being fetched.
        /// </summary>
        private List<PublisherMedia> ResourceMediaItems;
        private string CurrentMediaItemFileName;
        private CancellationTokenSource MediaCts;
        private CancellationToken MediaCancelToken;
        private int CurrentMediaDownloadIndex;
        private int TotalMediaItemCountForDownload;
        private IFolder MediaFolder;
        private string FinalDestination;

        /// <summary>
        /// The finish handler passes this back into DoItemDownload, since the finish message
        /// carries no resource.
        /// </summary>
        private UserResourceLicences CurrentPackDownloading { get; set; }

private IToastNotificator notificator = DependencyService.Get<IToastNotificator>(DependencyFetchTarget.GlobalInstance);

        /// <summary>
        /// Starts the first load as a non-refresh without awaiting it, so the command,
        /// IsDownloading and Queue below are assigned while the load may still be running.
        /// </summary>
        public ResourcePageViewModel()
        {

            IsLoading = true;
            GetResourceLicences(false);
            RefreshList = new Command(DoListRefresh);
            IsDownloading = false;
            Queue = new List<UserResourceLicences>();

            // Progress messages carry a boxed value, cast through dynamic into the double property
            // and assigned on the UI thread.
            MessagingCenter.Subscribe<object>(this, "DownloadProgressMessage", (DownloadProgress) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    CurrentMediaItemDownloadingProgress = (dynamic)DownloadProgress;
                });

            });

            // Each finished file advances the shared index and continues with the next file on the
            // UI thread. With 5 files, the third finish sets the index to 3 and the text to "3 /
            // 5 Downloaded."
            MessagingCenter.Subscribe<object>(this, "DownloadFinishMessage", (Complete) =>
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    CurrentMediaDownloadIndex++;
                    AmountDownloadText = CurrentMediaDownloadIndex + " / " + TotalMediaItemCountForDownload + " Downloaded.";
                    DoItemDownload(CurrentPackDownloading);
                });

            });


        }

        /// <summary>
        /// Same work as DoRefresh, in the shape the Command delegate needs.
        /// </summary>
        void DoListRefresh(object obj)
        {
            ListRefreshing = true;
            GetResourceLicences(true);
        }

        public void DoRefresh()
        {
            ListRefreshing = true;
            GetResourceLicences(true);
        }

        /// <summary>
        /// Online, stored licences still returned by the server are kept with their local state,
        /// stored ones the server no longer returns lose their media records, and new server
        /// licences are added. Offline, the stored licences are shown as they are. Failures surface
        /// as alerts, not exceptions.
        /// </summary>
        private async void GetResourceLicences(bool IsCalledByRefresh)
        {

            try
            {

                var ConnectivityTest = await ConnectivityHelper.IsConnected();
                // The count is read before the branch but only decides the offline path.
                int LicenceCount = Database.GetCountOfStoredUserResourceLicences();


                if (ConnectivityTest)
                {

                    

                    try
                    {

                        List<UserResourceLicences> StoredLicences = Database.GetStoredUserResourceLicences();

                        var LicencesFromApi = await RestService.GetUserResourceLicences();
                        this._licencesBeforeTransform = LicencesFromApi;

                        foreach (UserResourceLicences LicenceFromApi in LicencesFromApi)
                        {

                            // Flags server licences that already have a stored copy, so they can
                            // be dropped in favour of that copy.
                            if (StoredLicences.Any(x => x.Id == LicenceFromApi.Id))
                            {
                                LicenceFromApi.AlreadySavedLocal = true;
                            }

                        }

                        var FoundResources = new List<UserResourceLicences>();
                        var RemainingResurcesToBeRemoved = new List<UserResourceLicences>();

                        foreach (UserResourceLicences StoredLocalResource in StoredLicences)
                        {

                            // IsDownloading set here is cleared again for every licence in
                            // ProcessLicenceReturn.
                            if (LicencesFromApi.Any(x => x.Id == StoredLocalResource.Id))
                            {
                                StoredLocalResource.IsDownloading = true;
                                FoundResources.Add(StoredLocalResource);
                            }
                            else
                            {
                                RemainingResurcesToBeRemoved.Add(StoredLocalResource);
                            }

                        }

                        foreach (UserResourceLicences LicenceResourceThatIsRemoved in RemainingResurcesToBeRemoved)
                        {
                            Database.RemoveResourceMediaItems(LicenceResourceThatIsRemoved);
                        }

                        // Example: with stored {1,2} and server {2,3}, licence 2 is kept from
                        // storage and 1 has its media removed. This line leaves the server list as
                        // {3}, so the merged list is {2,3}.
                        LicencesFromApi.RemoveAll(x => x.AlreadySavedLocal);

                        var ConcatedList = FoundResources.Concat(LicencesFromApi).ToList();

                        // The table call is skipped when the merged list is empty, but the empty
                        // list is still processed and displayed.
                        if (ConcatedList.Count >= 1)
                        {
                            Database.StoreUserResourceLicencesInTable(ConcatedList);
                        }

                        await ProcessLicenceReturn(ConcatedList);
                        StoredLicences = null;
                    }
                    catch (Exception ex)
                    {
                        // The inner catch alerts but does not rethrow, so ListRefreshing is still
                        // cleared below.
                        await this.DisplayAlert("Error", "Failed to retrieve licences from server, please log back in and try again", "OK");

                    }



                }
                else
                {

                    // With no stored licences offline, only a toast is shown and the list
                    // properties stay unchanged; IsLoading is cleared below.
                    if (LicenceCount >= 1)
                    {
                        List<UserResourceLicences> Licences = Database.GetStoredUserResourceLicences();
                        this._licencesBeforeTransform = Licences;

                        if (Licences != null)
                        {
                            await ProcessLicenceReturn(Licences);
                        };

                    }
                    else
                    {

                        await notificator.Notify(ToastNotificationType.Error, "Warning", "You Are Not Online And We Cant Find Any Stored Licences", TimeSpan.FromSeconds(2), null, true);

                    }




                };

                // Runs after both branches; the outer catch clears both as well.
                ListRefreshing = false;
                IsLoading = false;

            }
            catch (Exception ex)
            {

                ListRefreshing = false;
                IsLoading = false;
                await this.DisplayAlert("Error", "We could not retrieve your licences from the server, please try logging out and back in", "Ok");

            }




        }

        /// <summary>
        /// Keeps licences whose ExpiryDate is now or later and points each cover at a downloaded
        /// file with the same name, or else at StorageHelper's cover location. It then sets the
        /// status text from IsDownloaded, replaces the list as a whole and sets both empty-state
        /// flags from its count. Always returns true.
        /// </summary>
        private async Task<bool> ProcessLicenceReturn(List<UserResourceLicences> LicenceCollection)
        {

            await StorageHelper.GetAllDownloadedBooks();
            IList<IFile> DownloadedCovers = await StorageHelper.GetAllDownloadedCovers();

            List<UserResourceLicences> RemainingResourcesBasedOnDate = new List<UserResourceLicences>();

            foreach (UserResourceLicences Licence in LicenceCollection)
            {

                Licence.IsDownloading = false;

                // An expired licence is only left out of the displayed list; nothing is removed
                // from storage here.
                if (Licence.ExpiryDate >= DateTime.Now)
                {

                    string ImageName = Licence.imageNameLocation;

                    // Only the name after the last slash is compared, e.g. "a/b/cover.jpg" gives
                    // "cover.jpg"; a name with no slash is compared whole.
                    if (ImageName.IndexOf('/') != -1)
                    {
                        ImageName = ImageName.Substring((ImageName.LastIndexOf('/') + 1));
                    }

                    if (DownloadedCovers.Any(x => x.Name == ImageName))
                    {
                        Licence.imageNameLocation = DownloadedCovers.Where(x => x.Name == ImageName).First().Path;
                    }
                    else
                    {
                        Licence.imageNameLocation = StorageHelper.GetCoverLocation(Licence.imageNameLocation);
                    }

                    if (Licence.IsDownloaded)
                    {
                        Licence.ItemStatus = "View";
                    }
                    else
                    {
                        Licence.ItemStatus = "Awaiting Download";
                    }

                    RemainingResourcesBasedOnDate.Add(Licence);

                }

            }

            UserResourceLicences = RemainingResourcesBasedOnDate;
            IsLoading = false;

            if (UserResourceLicences.Count > 0)
            {
                NoLicences = false;
                NoDownloadedItems = false;
            }
            else
            {
                NoLicences = true;
                NoDownloadedItems = true;
            }

            return true;
        }

        /// <summary>
        /// Every item is appended to Queue, and the item being downloaded stays at its head until
        /// CheckQueue removes it. When a download is already running, the new item is only marked
        /// Queued.
        /// </summary>
        public void AddToQueue(UserResourceLicences Item)
        {

            Queue.Add(Item);

            if (IsDownloading == false)
            {
                Item.ItemStatus = "Downloading";
                TotalQueueItemsDownloaded = 0;
                HandleDownload(Item);
            }
            else
            {
                if (Item.ItemStatus != "Queued")
                {
                    Item.ItemStatus = "Queued";
                }
            }

        }

        /// <summary>
        /// Fetches the resource's media list and replaces each gallery entry with the media items
        /// named in its comma-separated id list. It saves the expanded list, saves the links and
        /// resets the index and count, then starts the per-file loop.
        /// </summary>
        public async void HandleDownload(UserResourceLicences Item)
        {

            CurrentPackDownloading = Item;
            MediaFolder = await StorageHelper.GetUserMediaFolder();

            IsDownloading = true;

            // The displayed entry with the same Id is flagged, since the item passed in may be a
            // different instance.
            UserResourceLicences ResourceItem = UserResourceLicences.FirstOrDefault(x => x.Id == Item.Id);
            ResourceItem.IsDownloading = true;

            try
            {
                // GetResourceMediaItems returns object, so its result is assigned through dynamic.
                ResourceMediaItems = (dynamic)(await GetResourceMediaItems(Item.FK_ProductContentStockCode));

                var GalleryItems = new List<PublisherMedia>();

                if (ResourceMediaItems.Any(x => x.FileType == "gallery"))
                {
                    GalleryItems = ResourceMediaItems.Where(x => x.FileType == "gallery").ToList();
                    // Gallery entries are removed and their items appended at the end, one request per
                    // id. A gallery "12,15" adds two entries, and the count below includes them.
                    foreach (var GalleryItem in GalleryItems)
                    {

                        ResourceMediaItems.Remove(GalleryItem);
                        string[] GalleryFulIdCSV = GalleryItem.GalleryItems.Split(new[] { ',' });

                        foreach (string GalleryItemId in GalleryFulIdCSV)
                        {
                            PublisherMedia GalleryMediaDetails = await RestService.GetMediaItemDetails(Int32.Parse(GalleryItemId));
                            ResourceMediaItems.Add(GalleryMediaDetails);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The media list or a gallery's items could not be had (the list request returns
                // its exception, which the dynamic assignment throws): the pack goes back to
                // Awaiting Download and the queue moves on.
                IsDownloading = false;
                ResourceItem.IsDownloading = false;
                Item.ItemStatus = "Awaiting Download";
                CheckQueue(Item);
                await notificator.Notify(ToastNotificationType.Error, "Warning", "Something Went Wrong While Downloading The Media Pack", TimeSpan.FromSeconds(2));
                return;
            }

            Database.SaveResourceMediaItems(ResourceMediaItems);
            // Not awaited, so saving links runs alongside the file downloads and its errors never
            // reach here.
            GetSaveResourceItemMediaItemsLinks(Item.FK_ProductContentStockCode);

            CurrentMediaDownloadIndex = 0;
            TotalMediaItemCountForDownload = ResourceMediaItems.Count();

            AmountDownloadText = "0" + " / " + TotalMediaItemCountForDownload + " Downloaded.";


            DoItemDownload(Item);

        }

        /// <summary>
        /// Handles the entry at CurrentMediaDownloadIndex. A file already in the media folder, or
        /// an entry still typed gallery, is passed over by advancing the index and recursing. Any
        /// other entry is requested by message, and the loop resumes from the finish subscription.
        /// Once the index equals the count, the resource is finalized.
        /// </summary>
        private async void DoItemDownload(UserResourceLicences MainItem)
        {

            // Equivalent to index < count, so the index always addresses a real entry here.
            if ((TotalMediaItemCountForDownload - 1) >= CurrentMediaDownloadIndex)
            {

                CurrentDownloadingItemName = ResourceMediaItems[CurrentMediaDownloadIndex].Title;
                string FileName = ResourceMediaItems[CurrentMediaDownloadIndex].FileName;
                CurrentMediaItemFileName = FileName;

                if (await MediaFolder.CheckExistsAsync(FileName) == ExistenceCheckResult.FileExists)
                {
                    // Overall progress is the files done over the count. With 5 files, skipping
                    // index 2 gives 3/5 = 0.6, and the last index gives 1.
                    TotalMediaDownloadProgress = ((double)CurrentMediaDownloadIndex + 1)/TotalMediaItemCountForDownload;
                    CurrentMediaItemDownloadingProgress = 0;
                    // Counts the skipped file as done before the index moves on, e.g. index 2 of 5
                    // shows "3 / 5 Downloaded."
                    AmountDownloadText = CurrentMediaDownloadIndex+1 + " / " + TotalMediaItemCountForDownload + " Downloaded.";
                    CurrentMediaDownloadIndex++;
                    DoItemDownload(MainItem);

                }
                else
                {


                // No request is sent for these entries, and the counter text is not updated for
                // them.
                if (ResourceMediaItems[CurrentMediaDownloadIndex].FileType == "gallery")
                {
                    
                CurrentMediaItemDownloadingProgress = 0;
                CurrentMediaDownloadIndex++;
                DoItemDownload(MainItem);
                
                }
                else
                {

                    // A new token source is created for each requested file and kept in fields.
                    MediaCts = new CancellationTokenSource();
                    MediaCancelToken = MediaCts.Token;

                    string FileType = ResourceMediaItems[CurrentMediaDownloadIndex].FileType;
                    string FileDownloadUrlRoot = "http://www.media-host.example/images/";

                    // The folder segment follows the file type; any other type leaves the bare
                    // root with no file name appended.
                    switch (FileType)
                    {
                        case "image":
                            FileDownloadUrlRoot = FileDownloadUrlRoot + "PublisherMediaImages/" + FileName;
                            break;
                        case "video":
                            FileDownloadUrlRoot = FileDownloadUrlRoot + "PublisherMediaVideo/" + FileName;
                            break;
                        case "html":
                            FileDownloadUrlRoot = FileDownloadUrlRoot + "PublisherMediaHTML/" + FileName;
                            break;
                        case "audio":
                            FileDownloadUrlRoot = FileDownloadUrlRoot + "PublisherMediaAudio/" + FileName;
                            break;
                    }

                    Messages.Messages.DownloadMessage DownloadMessage = new Messages.Messages.DownloadMessage()
                    {
                        VideoTitle = ResourceMediaItems[CurrentMediaDownloadIndex].Title,
                        StoreLocation = MediaFolder,
                        Url = FileDownloadUrlRoot
                    };

                    // Returns at once; for this file, the loop continues only when
                    // DownloadFinishMessage arrives.
                    MessagingCenter.Send<object, Messages.Messages.DownloadMessage>(this, "DownloadMediaPackItem", DownloadMessage);

                }

                }

                

            }
            else if (CurrentMediaDownloadIndex == TotalMediaItemCountForDownload)
            {
                // Reached when the index equals the count, e.g. after the fifth finish of five
                // files. The resource is marked viewable, saved to the local database, and the
                // queue advanced.
                IsDownloading = false;

                MainItem.IsDownloaded = true;
                MainItem.ItemStatus = "View";
                MainItem.IsDownloading = false;

                Database.UpdateResourceLocalDb(MainItem);
                CheckQueue(MainItem);
            }

            

        }

        /// <summary>
        /// Removes the finished resource by reference and starts the new head of Queue, if any.
        /// HandleDownload sets IsDownloading again, so AddToQueue keeps queuing while it runs.
        /// </summary>
        void CheckQueue(UserResourceLicences LastItemDownloaded)
        {
            Queue.Remove(LastItemDownloaded);

            if (Queue.Count > 0)
            {
                HandleDownload(Queue[0]);
            }


        }

        /// <summary>
        /// Returns the server's media list, or the caught exception object itself rather than
        /// throwing.
        /// </summary>
        public async Task<object> GetResourceMediaItems(string StockCode)
        {


            try
            {
                return await RestService.GetMediaOfProduct(StockCode);
            }
            catch (Exception EX)
            {
                return EX;
            }

        }

        /// <summary>
        /// Fetch or save errors are swallowed, so a failure here leaves the file downloads running.
        /// </summary>
        public async void GetSaveResourceItemMediaItemsLinks(string StockCode)
        {

            var MediaLinkList = new List<PublisherMediaLink>();

            try
            {
                MediaLinkList = await RestService.GetResourceMediaLinksForUserProducts(StockCode);

                Database.SaveResourceMediaItemsLinks(MediaLinkList);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Because the class lists INotifyPropertyChanged again, that interface maps to this new
        /// event rather than to the one inherited from ContentPage.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
