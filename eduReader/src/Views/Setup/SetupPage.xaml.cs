/*
 * A four-step first-run setup page. Step two lists licensed books that are not yet stored and
 * downloads the chosen ones, step three does the same for publisher media grouped by file type,
 * and step four does it for assessments. Each download chain runs one item at a time: the next
 * item starts from the progress callback once it reports completion, or from the catch block after
 * an error alert. A step's bootstrap method fills the fields that its start and download handlers
 * later read. Skipping or finishing marks setup as done and replaces the application's main page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eduReader.Helpers;
using eduReader.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Threading;

namespace eduReader.Views.Setup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupPage : ContentPage
    {
        #region Step Two
        /// <summary>
        /// After BootstrapStepTwo this holds only licences whose stock code has no stored PDF;
        /// DownloadBook looks each selected item up here by Id.
        /// </summary>
        List<UserLicences> Licences { get; set; }
        /// <summary>
        /// One entry per listed licence, keyed by licence Id. StartLibraryDownloads replaces it
        /// with only the toggled entries, and DownloadBook indexes into that filtered list.
        /// </summary>
        private List<MultipleDownloadHelper> ProductsToDownload { get; set; }
        #endregion

        #region Step Three
        /// <summary>
        /// Unique, named, non-gallery media items not yet stored; StartMediaDownloads picks from it
        /// by file type.
        /// </summary>
        private List<PublisherMedia> MediaItems { get; set; }
        /// <summary>
        /// Queue length when media downloads start, kept as a double so the overall progress
        /// division is not integer division.
        /// </summary>
        double TotalMediaItemsToDownload { get; set; }
        #endregion

        #region Step Four
        /// <summary>
        /// Created here because BootstrapStepFour adds to it; the other collections are assigned in
        /// their own step's bootstrap.
        /// </summary>
        private List<MultipleDownloadHelper> AssessmentsToDownload { get; set; }
        /// <summary>
        /// Assessment splits, deduplicated by ContentId, whose zip is not yet stored;
        /// StartAssessmentDownloads filters these by the toggled ids.
        /// </summary>
        private List<AssessmentSplit> AllAssessmentSplits { get; set; }
        #endregion

        public SetupPage()
        {
            InitializeComponent();

            AssessmentsToDownload = new List<MultipleDownloadHelper>();

        }

        /// <summary>
        /// Clears the page content, forces a garbage collection, marks setup as done and then swaps
        /// in MainPage.
        /// </summary>
        void SkipSetupClicked(object sender, EventArgs e)
        {
            Content = null;

            GC.Collect();

            Keys.IsSetupDone = true;
            Application.Current.MainPage = new MainPage();

        }

        /// <summary>
        /// BootstrapStepTwo is async void, so this handler returns before the licences have loaded.
        /// </summary>
        private void StartStepTwo(object sender, EventArgs e)
        {
            VwStepOne.IsVisible = false;
            VwStepTwo.IsVisible = true;
            BootstrapStepTwo();
        }

        #region Update Product Licence Data

        /// <summary>
        /// Asks for the licence count first and fetches the full list only when it is positive. All
        /// fetched licences go to the database before any filtering, and the on-screen list and
        /// ProductsToDownload hold only those not already on disk. For example, a stored "ABC.pdf"
        /// becomes "ABC", which hides a licence whose stock code is ABC.
        /// </summary>
        private async void BootstrapStepTwo()
        {
            var userLicences = await RestService.GetTotalUserLicences();

            if (userLicences > 0)
            {
                Licences = await RestService.GetUserLicences();

                Database.StoreUserLicencesInTable(Licences);

                List<string> alreadyDownloaded = await StorageHelper.GetAllDownloadedBooks();

                for (var i = 0; i < alreadyDownloaded.Count; i++)
                {
                    // Replace removes every ".pdf" occurrence in the name, not only a trailing
                    // one.
                    alreadyDownloaded[i] = alreadyDownloaded[i].Replace(".pdf", "");
                }

                // If every licence is already stored, this list is empty and the grid is shown
                // with an empty table.
                Licences = Licences.Where(x => !alreadyDownloaded.Contains(x.FK_ProductContentStockCode)).ToList();

                ProductsToDownload = new List<MultipleDownloadHelper>();

                var tableView = new TableView { Intent = TableIntent.Settings, Root = new TableRoot(), BackgroundColor = Color.White };
                var tableSection = new TableSection();

                foreach (var license in Licences)
                {
                    ProductsToDownload.Add(new MultipleDownloadHelper
                    {
                        Title = license.ProductName,
                        Identifier = license.Id,
                        IsToggled = true
                    });

                    // ItemId links the cell to the ProductsToDownload entry with the same licence
                    // Id.
                    var cell = new CustomSwitchCell { On = true, Text = license.ProductName, ItemId = license.Id };
                    cell.OnChanged += BookDownloadSwitchCell_OnChanged;

                    tableSection.Add(cell);
                }

                tableView.Root.Add(tableSection);

                this.LstLicenceDownloads.Children.Add(tableView);

                this.LdrStepTwo.IsVisible = false;
                this.GrdStepTwoItems.IsVisible = true;
                this.StepTwoResult.IsVisible = false;
            }
            else
            {
                this.LdrStepTwo.IsVisible = false;
                this.GrdStepTwoItems.IsVisible = false;
                this.GrdStepTwoDownloading.IsVisible = false;
                // A count of zero or less lands here and shows this message in place of the list.
                this.LblStepTwoResultText.Text = "We could not find any library items for your account";
                this.StepTwoResult.IsVisible = true;
            }
        }

        /// <summary>
        /// Every entry with the cell's Id is updated, so licences sharing an Id toggle together.
        /// </summary>
        private void BookDownloadSwitchCell_OnChanged(object sender, ToggledEventArgs e)
        {
            var cell = sender as CustomSwitchCell;

            foreach (var book in ProductsToDownload.Where(x => x.Identifier == cell.ItemId))
            {
                book.IsToggled = e.Value;
            }
        }

        /// <summary>
        /// The filter replaces the list, so untoggled entries are gone for any later call,
        /// including after the user cancels the warning.
        /// </summary>
        async void StartLibraryDownloads(object sender, EventArgs e)
        {

            ProductsToDownload = ProductsToDownload.Where(x => x.IsToggled == true).ToList();

            if (ProductsToDownload.Count <= 0)
            {
                var CTA = await DisplayAlert("Warning", "You haven't selected anything to download, are you sure you want to continue?", "Yes", "Cancel");

                if (CTA == true)
                {
                    // StartStepThree ignores its arguments, so passing nulls is enough.
                    StartStepThree(null, null);
                }

            }
            else
            {
                GrdStepTwoItems.IsVisible = false;
                GrdStepTwoDownloading.IsVisible = true;

                // Not awaited; the chain begins at index 0 and drives itself from there.
                DownloadBook();
            }
        }

        /// <summary>
        /// Downloads the item at downloadIndex, then continues with downloadIndex + 1 either from
        /// the progress callback or after an error. With three selected products, indices 0, 1 and
        /// 2 download and index 3 finds no item, so it shows the step result.
        /// </summary>
        async void DownloadBook(int downloadIndex = 0)
        {
            PrgBarBookDownloadProgress.IsVisible = false;

            try
            {
                // An index past the end gives null rather than throwing, which is how the chain
                // ends.
                var itemToDownload = ProductsToDownload.Count - 1 >= downloadIndex ? ProductsToDownload[downloadIndex] : null;

                if (itemToDownload == null)
                {
                    this.GrdStepTwoDownloading.IsVisible = false;
                    this.StepTwoResult.IsVisible = true;
                    return;
                }

                // First throws if no licence has that Id; the outer catch then alerts and moves to
                // the next index.
                var lic = Licences.Where(x => x.Id == itemToDownload.Identifier).First();

                LblStepTwoItemDownloadingName.Text = lic.ProductName;

                PrgBarBookDownloadProgress.Progress = 0;

                LblStepTwoItemDownloadingStatus.Text = "Downloading Cover";

                var pathToCover = await DownloadHelper.DownloadCoverImage(lic.imageNameLocation);

                this.ImgCurrentBookDownloading.Source = pathToCover;

                this.ImgCurrentBookDownloading.IsVisible = true;

                LblStepTwoItemDownloadingStatus.Text = "Getting Product Download Details";

                List<DownloadResponse> downLoadDetailsResult = await RestService.GetDownloadValue(lic.Id);

                // With a null result the cache insert is skipped and the indexing below throws, so
                // the outer catch alerts and skips to the next item. An empty list throws there
                // too.
                if (downLoadDetailsResult != null)
                {
                    // Only the first response's password is cached, keyed by licence Id and stock
                    // code.
                    Database.InsertPasswordCache(new PCache() { LicenceId = lic.Id, Password = downLoadDetailsResult[0].Password, StockCode = lic.FK_ProductContentStockCode });
                }

                var downloadDetails = downLoadDetailsResult[0];

                LblStepTwoItemDownloadingStatus.Text = "Downloading";

                var cts = new CancellationTokenSource();
                var cToken = cts.Token;

                // Progress<T> posts to the context it was created on, so this callback can update
                // controls while the download runs in Task.Run.
                var progress = new Progress<double>(percent =>
                {

                    // The helper reports 0 to 100 and the bar takes 0 to 1, so 45 becomes 0.45.
                    double percentDouble = percent / 100;

                    PrgBarBookDownloadProgress.Progress = percentDouble;

                    LblStepTwoItemDownloadingStatus.Text = $"Downloading - {Math.Round(percent, 0)}%";

                    // The next book starts here, not after the await below. The recursive call
                    // runs until its first await, so the cover is cleared afterwards and is set
                    // again when the next item reaches its cover step.
                    if (percent >= 100)
                    {
                        DownloadBook(downloadIndex + 1);
                        this.ImgCurrentBookDownloading.Source = "";
                        this.ImgCurrentBookDownloading.IsVisible = false;

                    }
                });

                PrgBarBookDownloadProgress.IsVisible = true;

                try
                {
                    // A TaskCanceledException is swallowed without moving to the next item; any
                    // other exception reaches the outer catch.
                    await Task.Run(() => DownloadHelper.DownloadPDF(lic.FK_ProductContentStockCode, downloadDetails.Location, lic.Id, progress, cToken));
                }
                catch (TaskCanceledException)
                {

                }
            }
            catch (Exception)
            {
                // After the alert the chain continues with the next index, so one failure does not
                // stop the remaining books.
                await DisplayAlert("Error", "Something went wrong while downloading the current item", "Ok");

                DownloadBook(downloadIndex + 1);
            }
        }

        #endregion

        #region Step Three

        /// <summary>
        /// Reached from the step-two button and from StartLibraryDownloads when the user confirms
        /// an empty selection.
        /// </summary>
        private void StartStepThree(object sender, EventArgs e)
        {
            this.VwStepOne.IsVisible = false;
            this.VwStepTwo.IsVisible = false;
            this.vwStepThree.IsVisible = true;
            BootstrapStepThree();
        }

        /// <summary>
        /// Checks the media count first, then fetches media items and links, saves both, and
        /// compares file names against stored media. If anything remains, it counts the
        /// downloadable items per type into the switch labels and keeps them in MediaItems.
        /// </summary>
        public async void BootstrapStepThree()
        {

            var userMediaItems = await RestService.GetTotalUserMediaItems();

            if (userMediaItems > 0)
            {

                var mediaItems = await RestService.GetMediaLinkItemsForUserProducts();

                Database.SaveMediaItems(mediaItems);

                var links = await RestService.GetMediaLinksForUserProducts();

                Database.SaveMediaLinks(links);

                var allDownloaded = await StorageHelper.GetAllStoredMediaItems();

                // This check uses the full list, including gallery and unnamed items, to decide
                // whether to show the choice grid at all.
                var ItemsNotYetDownloaded = mediaItems.Where(x => !allDownloaded.Contains(x.FileName)).ToList();

                // MediaItems stays unset on this path, which is fine because the download grid is
                // never shown.
                if (ItemsNotYetDownloaded.Count <= 0)
                {
                    LdrStepThree.IsVisible = false;
                    GrdStepThree.IsVisible = false;
                    StepThreeResult.IsVisible = true;
                }
                else
                {

                    // Keeps the first item for each Id, so duplicate rows from the service are
                    // downloaded once.
                    List<PublisherMedia> distinct = mediaItems.GroupBy(x => x.Id)
                                     .Select(x => x.First())
                                     .ToList();

                    var existingMediaItems = await StorageHelper.GetAllStoredMediaItems();

                    var itemsToDownload = new List<PublisherMedia>();

                    foreach (var item in distinct)
                    {
                        if (item.FileName != null)
                        {
                            // Galleries, blank names and already stored files are left out. If
                            // only galleries remain, the grid still shows with every count at
                            // zero.
                            if (item.FileType != "gallery" && !String.IsNullOrWhiteSpace(item.FileName) && !existingMediaItems.Contains(item.FileName))
                            {
                                itemsToDownload.Add(item);
                            }
                        }
                    }

                    // File types other than these four can be in MediaItems, but no switch ever
                    // enqueues them.
                    swtchImages.Text = $"Images ({itemsToDownload.Where(x => x.FileType == "image").Count()})";
                    swtchAudio.Text = $"Audio ({itemsToDownload.Where(x => x.FileType == "audio").Count()})";
                    swtchAnimations.Text = $"Animations ({itemsToDownload.Where(x => x.FileType == "html").Count()})";
                    swtchVideos.Text = $"Videos ({itemsToDownload.Where(x => x.FileType == "video").Count()})";

                    MediaItems = itemsToDownload;

                    LdrStepThree.IsVisible = false;
                    GrdStepThree.IsVisible = true;
                }

            }
            else
            {
                LdrStepThree.IsVisible = false;
                GrdStepThree.IsVisible = false;
                StepThreeResult.IsVisible = true;
            }
        }

        /// <summary>
        /// Builds a queue in a fixed order (images, audio, animations, videos) from the switches
        /// that are on. If every switch is off, the user confirms before moving on to step four.
        /// </summary>
        async void StartMediaDownloads(object sender, EventArgs e)
        {
            var queue = new Queue<PublisherMedia>();

            if (!swtchImages.On && !swtchAudio.On && !swtchAnimations.On && !swtchVideos.On)
            {

                var CTA = await DisplayAlert("Warning", "You haven't selected anything to download, are you sure you want to continue?", "Yes", "Cancel");

                if (CTA == true)
                {
                    StartStepFour(null, null);
                }

                return;
            }

            if (swtchImages.On)
            {
                foreach (var item in MediaItems.Where(x => x.FileType == "image").ToList())
                {
                    queue.Enqueue(item);
                }
            }

            if (swtchAudio.On)
            {
                foreach (var item in MediaItems.Where(x => x.FileType == "audio").ToList())
                {
                    queue.Enqueue(item);
                }
            }


            if (swtchAnimations.On)
            {
                foreach (var item in MediaItems.Where(x => x.FileType == "html").ToList())
                {
                    queue.Enqueue(item);
                }
            }

            if (swtchVideos.On)
            {
                foreach (var item in MediaItems.Where(x => x.FileType == "video").ToList())
                {
                    queue.Enqueue(item);
                }
            }


            GrdStepThreeDownloading.IsVisible = true;
            GrdStepThree.IsVisible = false;

            // Captured before any dequeue so the overall fraction can be worked out as items
            // finish.
            TotalMediaItemsToDownload = queue.Count;

            DownloadMediaItem(queue);

        }

        /// <summary>
        /// Dequeues one item and downloads it, and the progress callback or the catch block calls
        /// back in with the same queue. An empty queue finishes the step.
        /// </summary>
        async void DownloadMediaItem(Queue<PublisherMedia> queue)
        {

            if (queue.Count <= 0)
            {
                StepThreeComplete();
                return;
            }

            PublisherMedia currentItem = queue.Dequeue();

            // Gallery items are skipped without a download, although BootstrapStepThree already
            // filters them out.
            if (currentItem.FileType == "gallery")
            {
                DownloadMediaItem(queue);
                return;
            }

            this.txtCurrentMediaItemName.Text = currentItem.Title;

            // Unlisted types leave the previous item's type label in place.
            switch (currentItem.FileType)
            {
                case "image":
                    txtCurrentMediaItemType.Text = "Image";
                    break;

                case "audio":
                    txtCurrentMediaItemType.Text = "Audio";
                    break;

                case "html":
                    txtCurrentMediaItemType.Text = "Animation";
                    break;

                case "video":
                    txtCurrentMediaItemType.Text = "Video";
                    break;

                default:
                    break;
            }

            var cts = new CancellationTokenSource();
            var MediaCancelToken = cts.Token;

            var progress = new Progress<double>(percent =>
            {

                this.prgCurrentItem.Progress = (percent / 100);

                if (percent >= 100)
                {
                    // queue.Count is already the number still waiting. With 4 in total, after the
                    // first item it is 3, so (4 - 3) / 4 = 0.25.
                    this.prgTotal.Progress = (TotalMediaItemsToDownload - queue.Count) / TotalMediaItemsToDownload;
                    DownloadMediaItem(queue);
                }
            });

            try
            {
                // The token is passed both to Task.Run and to the helper.
                await Task.Run(() => DownloadHelper.DownloadMediaItem(currentItem.FileName, currentItem.FileType, progress, MediaCancelToken), MediaCancelToken);
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Something went wrong while downloading the current item", "Ok");

                DownloadMediaItem(queue);
            }

        }

        /// <summary>
        /// Called by DownloadMediaItem once the queue is empty, and it switches the view to the
        /// result panel.
        /// </summary>
        private void StepThreeComplete(String status = null)
        {
            if (status == null)
            {
                status = "All your media items have been downloaded";
            }

            this.LdrStepThree.IsVisible = false;
            this.GrdStepThree.IsVisible = false;
            this.GrdStepThreeDownloading.IsVisible = false;
            this.StepThreeResult.IsVisible = true;
        }

        #endregion

        #region Step Four

        private void StartStepFour(object sender, EventArgs e)
        {
            this.VwStepOne.IsVisible = false;
            this.VwStepTwo.IsVisible = false;
            this.vwStepThree.IsVisible = false;
            this.vwStepFour.IsVisible = true;

            BootstrapStepFour();
        }

        /// <summary>
        /// Fetches the user's assessment splits, deduplicates them by ContentId, and keeps those
        /// whose AssessmentId has no stored zip. It then builds one switch cell per remaining
        /// split. Any exception is rethrown unchanged.
        /// </summary>
        public async void BootstrapStepFour()
        {

            try
            {

                var allSplits = await AssessmentHelper.GetUserAssessmentSplits();

                // Dedup is by ContentId, so two splits sharing an AssessmentId but not a ContentId
                // both stay and each gets its own cell.
                List<AssessmentSplit> distinct = allSplits.GroupBy(x => x.ContentId)
                                 .Select(x => x.First())
                                 .ToList();

                var allDownloaded = await StorageHelper.GetAllDownloadedAssessments();

                List<AssessmentSplit> canDownload = new List<AssessmentSplit>();

                foreach (var item in distinct)
                {
                    if (!allDownloaded.Contains($"{item.AssessmentId}.zip"))
                    {
                        canDownload.Add(item);
                    }
                }

                AllAssessmentSplits = canDownload;

                if (AllAssessmentSplits == null || AllAssessmentSplits.Count <= 0)
                {
                    // An empty result skips the choice list and goes straight to the result panel
                    // with this message.
                    StepFourComplete("There were no assessments to download");
                    return;
                }

                var tableView = new TableView { Intent = TableIntent.Settings, Root = new TableRoot(), BackgroundColor = Color.White };
                var tableSection = new TableSection();

                foreach (var item in canDownload)
                {
                    // The entry's Title comes from ProductName, while the cell shows
                    // AssessmentName.
                    AssessmentsToDownload.Add(new MultipleDownloadHelper
                    {
                        Title = item.ProductName,
                        Identifier = item.AssessmentId,
                        IsToggled = true
                    });

                    var cell = new CustomSwitchCell { On = true, Text = item.AssessmentName, ItemId = item.AssessmentId };
                    cell.OnChanged += AssessmentDownloadSwitchCell_OnChanged;

                    tableSection.Add(cell);
                }

                tableView.Root.Add(tableSection);

                this.LstAssessmentDownloads.Children.Add(tableView);

                this.LdrStepFour.IsVisible = false;
                this.GrdStepFourItems.IsVisible = true;

            }
            catch (System.Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Matches on AssessmentId, so entries for splits sharing one id all take this cell's
        /// value.
        /// </summary>
        private void AssessmentDownloadSwitchCell_OnChanged(object sender, ToggledEventArgs e)
        {
            var cell = sender as CustomSwitchCell;

            foreach (var assessment in AssessmentsToDownload.Where(x => x.Identifier == cell.ItemId))
            {
                assessment.IsToggled = e.Value;
            }
        }

        async void StartAssessmentDownloads(object sender, EventArgs e)
        {
            // Distinct ids are taken here, but the next line selects every split with those ids.
            // Two splits with AssessmentId 7 are both enqueued.
            var itemsToDownload = AssessmentsToDownload.Where(x => x.IsToggled == true).Select(x => x.Identifier).Distinct().ToList();

            var itemsToActuallyDownload = AllAssessmentSplits.Where(x => itemsToDownload.Contains(x.AssessmentId)).ToList();

            var queue = new Queue<AssessmentSplit>();

            foreach (var item in itemsToActuallyDownload)
            {
                queue.Enqueue(item);
            }

            this.StepFourResult.IsVisible = false;
            this.LdrStepFour.IsVisible = false;
            this.GrdStepFourItems.IsVisible = false;
            this.GrdStepFourDownloading.IsVisible = true;

            // There is no empty-selection warning here; an empty queue goes straight to
            // StepFourComplete with the default message.
            DownloadAssessments(queue);
        }

        /// <summary>
        /// Processes the queue one assessment at a time: it resolves the download file name,
        /// downloads it, and advances from the progress callback or the catch block.
        /// </summary>
        async void DownloadAssessments(Queue<AssessmentSplit> queue)
        {

            if (queue.Count <= 0)
            {
                StepFourComplete(null);
                return;
            }

            var currentItem = queue.Dequeue();

            this.txtCurrentAssessmentItem.Text = currentItem.AssessmentName;
            this.txtCurrentAssessmentItemStatus.Text = "Retrieving download details, please wait";

            var DownloadFileName = await RestService.GetAssessmentDownloadLocation(currentItem.AssessmentId);

            // No download location means the item is skipped silently and the next one starts.
            if (DownloadFileName == null)
            {
                DownloadAssessments(queue);
                return;
            }

            DownloadFileName = DownloadFileName.Trim();

            // After trimming, the name must be exactly 17 characters; any other length is skipped
            // silently.
            if (DownloadFileName.Length != 17)
            {
                DownloadAssessments(queue);
                return;
            }

            this.txtCurrentAssessmentItemStatus.Text = "Downloading Assessment";

            var progress = new Progress<double>(percent =>
            {

                this.prgCurrentAssessmentItem.Progress = (percent / 100);

                // Unlike the book and media chains, this needs exactly 100, so the chain advances
                // only if the helper reports that exact value.
                if (percent == 100)
                {
                    DownloadAssessments(queue);
                }

            });

            var cts = new CancellationTokenSource();
            var AssessmentCancelToken = cts.Token;

            try
            {
                await Task.Run(() => DownloadHelper.DownloadAssessment(DownloadFileName, currentItem.AssessmentId, progress, AssessmentCancelToken), AssessmentCancelToken);
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Something went wrong while downloading the current item", "Ok");

                DownloadAssessments(queue);
            }

        }

        /// <summary>
        /// Without a status, the default completion text is shown in the result label.
        /// </summary>
        private void StepFourComplete(String status = null)
        {
            if (status == null)
            {
                status = "All your assessments have been downloaded";
            }

            this.LblStepFourResultText.Text = status;

            this.LdrStepFour.IsVisible = false;
            this.GrdStepFourItems.IsVisible = false;
            this.GrdStepFourDownloading.IsVisible = false;
            this.StepFourResult.IsVisible = true;
        }

        #endregion

        /// <summary>
        /// Does the same as SkipSetupClicked but swaps in MainPage before marking setup done and
        /// clearing the content.
        /// </summary>
        private void FinishSetup(object sender, EventArgs e)
        {
            Application.Current.MainPage = new MainPage();
            Keys.IsSetupDone = true;
            Content = null;
            GC.Collect();
        }

        /// <summary>
        /// A SwitchCell that carries the id used to find the matching MultipleDownloadHelper entry
        /// when toggled.
        /// </summary>
        private class CustomSwitchCell : SwitchCell
        {
            public int ItemId { get; set; }
        }

        /// <summary>
        /// Toggle state per listed item; Identifier holds a licence Id in step two and an
        /// AssessmentId in step four.
        /// </summary>
        private class MultipleDownloadHelper
        {
            public String Title { get; set; }
            public bool IsToggled { get; set; }
            public int Identifier { get; set; }
        }

    }
}
