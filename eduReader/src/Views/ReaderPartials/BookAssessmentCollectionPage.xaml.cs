/*
 * Shows the assessments of one product as a tappable list, and opens the one the user taps,
 * downloading it first when it isn't stored locally. The constructor fills the list from
 * AssessmentHelper, flattening its groups and optionally keeping only one page. A tap runs
 * DoAssessmentLogic. If the zip is stored, it opens it at once. Otherwise it checks the network,
 * asks RestService for a file name and runs DownloadHelper on a worker thread, and a progress
 * callback opens the assessment when the download reports 100. Both paths swap the list for the
 * loading indicator while they work and restore the list when they finish or fail.
 */
using eduReader.Helpers;
using eduReader.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eduReader.Views.ReaderPartials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookAssessmentCollectionPage : ContentPage
    {
        /// <summary>
        /// Holds the source for the current download. A new one is made on each download, and the
        /// progress callback sets it back to null once 100 is reported.
        /// </summary>
        CancellationTokenSource AssessmentCts;
        CancellationToken AssessmentCancelToken;
        private string ProductStockcode { get; set; }
        private int ProductPageNumber { get; set; }

        /// <summary>
        /// Resolved once per page through DependencyService. It shows two-second error and warning
        /// toasts for the offline, server, download and open failures below.
        /// </summary>
        Plugin.Toasts.IToastNotificator notificator = DependencyService.Get<Plugin.Toasts.IToastNotificator>();

        /// <summary>
        /// StockCode chooses whose assessments load. A PageNumber above 0 narrows the list to that
        /// page, and 0 or less shows all of them. The list loads before the selection handler is
        /// attached.
        /// </summary>
        public BookAssessmentCollectionPage(string StockCode, int PageNumber)
        {
            InitializeComponent();
            this.ProductStockcode = StockCode;
            this.ProductPageNumber = PageNumber;
            GetAndAssignAssessments();
            assessmentItemList.ItemSelected += AssessmentItemList_ItemSelected;
        }

        private void AssessmentItemList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) return; //On Selected On List Called Twice And Gets Called With Null, Returns First Time
            var valueItem = e.SelectedItem as GroupedAssessmentsReturnType;
            (sender as ListView).SelectedItem = null;
            // Clearing the selection first lets the same row be tapped again. The null event this
            // raises is dropped by the guard above.
            DoAssessmentLogic(valueItem);
        }

        private void GetAndAssignAssessments()
        {
            var AllAssessmentsData = AssessmentHelper.GetAssessmentSplitsOfProduct(this.ProductStockcode);
            // With no assessments at all, the list is hidden and the txtNoAssessments placeholder
            // is shown instead.
            if (AllAssessmentsData.Count > 0)
            {
                //Sort And Assign
                var groupedAssessmentsData = AssessmentHelper.GroupAssessments(AllAssessmentsData);
                // Groups are flattened in order, for example [[a, b], [c]] becomes [a, b, c], so
                // the page filter can run over one list.
                var sourceData = new List<GroupedAssessmentsReturnType>();
                for (int i = 0; i < groupedAssessmentsData.Count; i++)
                {
                    var groupData = groupedAssessmentsData[i];
                    for (int j = 0; j < groupData.Count; j++)
                    {
                        sourceData.Add(groupData[j]); //flatten the grouped list so we can filter
                    }
                }

                // If no assessment matches the page, the list is shown empty and the placeholder
                // stays hidden.
                if (ProductPageNumber > 0)
                {
                    sourceData = sourceData.Where(x => x.PageNumber == ProductPageNumber).ToList();
                }

                assessmentItemList.ItemsSource = sourceData;
            }
            else
            {
                assessmentItemList.IsVisible = false;
                txtNoAssessments.IsVisible = true;
            }
        }

        /// <summary>
        /// Restores the list after an attempt ends early. It leaves txtNoAssessments unchanged.
        /// </summary>
        private void ShowAssessmentList()
        {
            assessmentItemList.IsVisible = true;
            stckLoadingIndicator.IsVisible = false;
        }

        private async void DoAssessmentLogic(GroupedAssessmentsReturnType Assessment)
        {
            try
            {
                //Set Up The UI
                //Hide The List And Show The Loading Indicator
                assessmentItemList.IsVisible = false;
                stckLoadingIndicator.IsVisible = true;
                //Check Data Was Passed
                if (Assessment == null) { return; }
                // Builds the stored name from the id plus ".zip", the same name OpenAssessment
                // checks again before extracting.
                if (await StorageHelper.CheckForDownloadedAssessment(Assessment.AssessmentId + ".zip"))
                {
                    OpenAssessment(Assessment);
                }
                else
                {
                    try
                    {
                        // When the zip isn't stored and there is no connection, the list comes
                        // back with a warning and nothing is fetched.
                        if (!await ConnectivityHelper.IsConnected())
                        {
                            ShowAssessmentList();
                            await notificator.Notify(Plugin.Toasts.ToastNotificationType.Error, "Warning", "The Assessment Is Not Donwloaded, And You Are Currently Offline. Connect To A Network To Proceed", TimeSpan.FromSeconds(2));
                            return;
                        }

                        string DownloadFileName = await RestService.GetAssessmentDownloadLocation(Assessment.AssessmentId);
                        // A null file name restores the list without a toast.
                        if (DownloadFileName == null) { ShowAssessmentList(); return; }
                        // After trimming, the name must be exactly 17 characters. Any other length
                        // is treated as a bad server response.
                        DownloadFileName = DownloadFileName.Trim();
                        //Check It Was A Good Response
                        if (DownloadFileName.Length != 17)
                        {
                            ShowAssessmentList();
                            await notificator.Notify(Plugin.Toasts.ToastNotificationType.Error, "Warning", "Something Went Wrong While Getting The Assessment From Our Server", TimeSpan.FromSeconds(2));
                            return;
                        }
                        // The Progress is created in this handler, so its callback runs back on
                        // the context that created it. Only a report of exactly 100 restores the
                        // UI and opens the assessment, so opening is driven by this callback and
                        // not by the awaited Task.Run.
                        var progress = new Progress<double>(percent =>
                        {
                            if (percent == 100)
                            {
                                //Clean Comleted Task
                                AssessmentCts = null;
                                //Toggle UI
                                assessmentItemList.IsVisible = true;
                                stckLoadingIndicator.IsVisible = false;
                                OpenAssessment(Assessment);
                            }
                        });

                        // The same token goes to both Task.Run and DownloadHelper.
                        AssessmentCts = new CancellationTokenSource();
                        AssessmentCancelToken = AssessmentCts.Token;

                        //Do The Download - Pass Token For Cancellation
                        await Task.Run(() =>
                            DownloadHelper.DownloadAssessment(DownloadFileName, Assessment.AssessmentId, progress, AssessmentCancelToken)
                        , AssessmentCancelToken);
                    }
                    catch (Exception errorDownloading)
                    {
                        // Exceptions from the connectivity check, the server lookup or the
                        // download end here with a warning toast.
                        ShowAssessmentList();
                        await notificator.Notify(Plugin.Toasts.ToastNotificationType.Warning, "Warning", "Something Went Wrong While Downloading The Assessment", TimeSpan.FromSeconds(2));
                    }
                }
            }
            catch (Exception error)
            {
                // Failures outside the download block restore the list without a toast.
                ShowAssessmentList();
            }
        }

        /// <summary>
        /// Checks for the zip again, because this method is reached both from a stored zip and from
        /// the progress callback. It then extracts the zip and points at index.html inside the
        /// extracted folder.
        /// </summary>
        private async void OpenAssessment(GroupedAssessmentsReturnType AssessmentToOpen)
        {
            try
            {
                //Set UI
                assessmentItemList.IsVisible = false;
                stckLoadingIndicator.IsVisible = true;
                if (await StorageHelper.CheckForDownloadedAssessment(AssessmentToOpen.AssessmentId + ".zip"))
                {
                    string FinalLocation = await ZipFileHelper.ExtractAssessmentZipFile(AssessmentToOpen.AssessmentId + ".zip") + "/index.html";
                    // The iOS page gets an empty second argument. Other platforms get "?units="
                    // plus UnitNumbers, so a UnitNumbers of "3" gives "?units=3".
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // The push is only queued on the main thread, so the finally block below
                        // can restore the list before the page appears.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(new AnimationPage_iOS(FinalLocation, "")
                            {
                                Title = "Assessment - " + AssessmentToOpen.AssessmentName
                            });
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(new VideoPage(FinalLocation, "?units=" + AssessmentToOpen.UnitNumbers)
                            {
                                Title = "Assessment - " + AssessmentToOpen.AssessmentName
                            });
                        });
                    }
                }
            }
            catch (Exception error)
            {
                // Catches errors from the storage check or the extraction.
                await notificator.Notify(Plugin.Toasts.ToastNotificationType.Warning, "Warning", "Something Went Wrong While Opening The Assessment", TimeSpan.FromSeconds(2));
            }
            finally
            {
                // Runs whether or not the zip was found, so a missing zip just returns to the list
                // with no message.
                assessmentItemList.IsVisible = true;
                stckLoadingIndicator.IsVisible = false;
            }
        }
    }
}
