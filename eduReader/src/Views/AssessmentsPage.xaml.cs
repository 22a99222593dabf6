using eduReader.Helpers;
using eduReader.Models;
using eduReader.Views.ReaderPartials;
using Plugin.Toasts;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace eduReader.Views
{
    /// <summary>
    /// The page that lists the current user's assessments
    /// </summary>
    public partial class AssessmentsPage : ContentPage
    {
        private bool IsCurrentlyLoadingAssessment { get; set; } = false;
        private IToastNotificator notificator = DependencyService.Get<IToastNotificator>();
        private CancellationTokenSource AssessmentCts;
        private CancellationToken AssessmentCancelToken;

        /// <summary>
        /// Constructor For <see cref="AssessmentsPage"/>
        /// </summary>
        public AssessmentsPage()
        {
            InitializeComponent();

            //Arrange the page to show that we are loading
            stckLoadingIndicator.IsVisible = true;

            //Get the assessments and set them to the list view
            GetAndAssignUserAssessments();

            //Set the on item selected method
            assessmentItemsList.ItemSelected += (sender, e) =>
            {
                //Make sure that the current selected item is not null, does happen
                if (e.SelectedItem == null)
                    return;

                //Set the current assessment to the selected item
                GroupedAssessmentsReturnType CurrentAssessment = e.SelectedItem as GroupedAssessmentsReturnType;

                //Reset the list view's selected item
                (sender as ListView).SelectedItem = null;

                //Do the assessment logic to open the assessment
                DoAssessmentLogic(CurrentAssessment);
            };
        }

        /// <summary>
        /// Handles all the logic that happens when attempting to open an assessment
        /// </summary>
        /// <param name="Assessment"></param>
        private async void DoAssessmentLogic(GroupedAssessmentsReturnType Assessment)
        {
            try
            {
                //If we are already loading an assessment, return and tell user to wait
                if (stckLoadingIndicator.IsVisible)
                {
                    await notificator.Notify(ToastNotificationType.Warning,
                                                "Warning",
                                                "Please Wait For The Current Assessment Process To End",
                                                TimeSpan.FromSeconds(2));
                    return;
                }

                //Set the loader indicator to visible
                stckLoadingIndicator.IsVisible = true;

                //Set the loader text to loading
                txtLoaderText.Text = "Loading Assessment";

                //If for some reason the assessment is null, return
                if (Assessment == null)
                {
                    stckLoadingIndicator.IsVisible = false;
                    return;
                }

                //Check if there is an existing downloaded assessment that coincides with the selected assessments id
                if (await StorageHelper.CheckForDownloadedAssessment($"{Assessment.AssessmentId}.zip"))
                {
                    //If there is already a downloaded assessment, then Immediately open it
                    OpenAssessment(Assessment);
                }
                else
                {
                    //Otherwise we need to request the path to the download of the assessment from the server

                    //We do this within a try catch incase the request fails
                    try
                    {
                        //Set loading text
                        txtLoaderText.Text = "Getting Download Details";

                        //We first need to check for connectivity
                        if (!await ConnectivityHelper.IsConnected())
                        {
                            //Send a toast to notify them
                            await notificator.Notify(ToastNotificationType.Warning,
                                                        "Warning",
                                                        "The Assessment Is Not Downloaded, And You Are Currently Offline. Connect To A Network To Proceed",
                                                        TimeSpan.FromSeconds(2));

                            //Return without doing anything else, since there is nothing else we can do
                            stckLoadingIndicator.IsVisible = false;
                            return;
                        }

                        //Otherwise continue requesting the download location

                        //Set loader text
                        txtLoaderText.Text = "Getting Assessment Details";

                        //Make the request for the string that is the path the server wants to use
                        string DownloadFileName = await RestService.GetAssessmentDownloadLocation(Assessment.AssessmentId);

                        //If the filename is null, then return because something must of gone wrong
                        if (DownloadFileName == null)
                        {
                            stckLoadingIndicator.IsVisible = false;
                            return;
                        }

                        //Trim the name and validate it's length
                        DownloadFileName = DownloadFileName.Trim();

                        //It will always be 17 characters long if it is valid
                        if (DownloadFileName.Length != 17)
                        {
                            await notificator.Notify(ToastNotificationType.Warning,
                                                        "Warning",
                                                        "Something Went Wrong While Getting The Assessment From Our Server",
                                                        TimeSpan.FromSeconds(2));
                            stckLoadingIndicator.IsVisible = false;
                            return;
                        }

                        //Set loader text
                        txtLoaderText.Text = "Downloading Assessment";

                        //Create the progress action that opens the assessment when the download completes
                        var progress = new Progress<double>(percent =>
                        {
                            if (percent == 100)
                            {
                                AssessmentCts = null;
                                OpenAssessment(Assessment);
                            }
                        });

                        //Create the cancellation token
                        AssessmentCts = new CancellationTokenSource();
                        AssessmentCancelToken = AssessmentCts.Token;

                        //Start the download
                        await Task.Run(() => DownloadHelper.DownloadAssessment(DownloadFileName, Assessment.AssessmentId, progress, AssessmentCancelToken), AssessmentCancelToken);
                    }
                    catch (Exception)
                    {
                        //Tell user something went wrong and return
                        stckLoadingIndicator.IsVisible = false;
                        await notificator.Notify(ToastNotificationType.Error,
                                                                    "Warning",
                                                                    "Something Went Wrong While Downloading The Assessment",
                                                                    TimeSpan.FromSeconds(2));
                    }
                }
            }
            catch (Exception)
            {
                //Ignore errors, but stop showing the loader
                stckLoadingIndicator.IsVisible = false;
            }
        }

        /// <summary>
        /// Opens a given assessment of type <see cref="GroupedAssessmentsReturnType"/>
        /// </summary>
        /// <param name="AssessmentToOpen"></param>
        private async void OpenAssessment(GroupedAssessmentsReturnType AssessmentToOpen)
        {
            //Inside of a try catch incase anything goes wrong
            try
            {
                //Set the page to show loading
                stckLoadingIndicator.IsVisible = true;

                txtLoaderText.Text = "Loading Assessment";

                //Check for the existance of the downloaded file
                if (await StorageHelper.CheckForDownloadedAssessment($"{AssessmentToOpen.AssessmentId}.zip"))
                {
                    //If it exists, extract the file
                    string FinalLocation = await ZipFileHelper.ExtractAssessmentZipFile($"{AssessmentToOpen.AssessmentId}.zip");

                    //After its done set the location where the index.html file is
                    FinalLocation += "/index.html";

                    //Open the page that loads the current assessment
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        //Create on the main thread
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(new AnimationPage_iOS(FinalLocation, $"?units={AssessmentToOpen.UnitNumbers}&id={AssessmentToOpen.AssessmentId}")
                            {
                                Title = "Assessment - " + AssessmentToOpen.AssessmentName
                            });
                            stckLoadingIndicator.IsVisible = false;
                        });
                    }
                    else
                    {
                        //Create on the main thread
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushAsync(new VideoPage(FinalLocation, $"?units={AssessmentToOpen.UnitNumbers}&id={AssessmentToOpen.AssessmentId}")
                            {
                                Title = "Assessment - " + AssessmentToOpen.AssessmentName
                            });
                            stckLoadingIndicator.IsVisible = false;
                        });
                    }

                }
            }
            catch (Exception)
            {
                //Notify the user of the error
                stckLoadingIndicator.IsVisible = false;
                await notificator.Notify(ToastNotificationType.Error,
                                            "Warning",
                                            "Something Went Wrong While Opening The Assessment",
                                            TimeSpan.FromSeconds(2));
            }
        }

        /// <summary>
        /// Attempts to retreive the current user's assessments
        /// </summary>
        private async void GetAndAssignUserAssessments()
        {
            //First we show the loading indicator
            stckLoadingIndicator.IsVisible = true;

            //Create the list of assessments
            var AssessmentsToUse = await AssessmentHelper.GetUserAssessmentSplits();

            //Make sure the list is not empty or null
            if (AssessmentsToUse == null || AssessmentsToUse.Count <= 0)
            {
                //If it is, show no assessment labels
                txtNoAssessments.IsVisible = true;
            }
            else
            {
                //Otherwise set the items
                assessmentItemsList.ItemsSource = AssessmentHelper.GroupAssessments(AssessmentsToUse);

                assessmentItemsList.IsVisible = true;
            }

            stckLoadingIndicator.IsVisible = false;
        }

        protected override bool OnBackButtonPressed()
        {
            //Handle Android Back Button
            if (Device.RuntimePlatform == Device.Android)
            {

                Device.BeginInvokeOnMainThread(async () =>
                {
                    var Select = await DisplayAlert("Warning", "Do You Really Want To Exit?", "Yes", "No");

                    if (Select)
                    {
                        DependencyService.Get<ICloseAndroid>().CloseApp();
                    }
                });
            }
            return true;
        }
    }
}
