/*
 * Drives the app's dashboard screen, filling it in when the page is constructed: a quote, the
 * signed-in user's name, a task summary and an online/offline indicator. When the device is
 * online, the page runs a sync pass. That pass first uploads locally queued notes, then refreshes
 * notes, licences, media items and assessment splits from the server in that order. The server is
 * called through RestService and local storage through Database. Progress is reported in
 * LblSyncMessage, and the GrdSyncDetails panel is visible only while the sync runs.
 */
using System;
using System.Linq; 
using System.Threading.Tasks;
using eduReader.Helpers;
using eduReader.Models;
using Xamarin.Forms;
using Form = Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eduReader.Views
{
    public partial class DashboardPage : ContentPage
    {
        public DashboardPage()
        {
            InitializeComponent();
            LoadQoute();
            LoadUsername();
            CheckTodoItems();
            // DoConnectivityTest is async void and is not awaited, so the constructor returns
            // before the connectivity check or any sync finishes.
            DoConnectivityTest();
        }

        //load qoute of the day
        private void LoadQoute()
        {
            var qoute = Qoutes.GetQoute();
            LblQouteText.Text = $"\"{qoute.Qoute}\"";
            LblQoutePerson.Text = $"- {qoute.Person}";
        }

        //load the username in text
        void LoadUsername()
        {
            try
            {
                // The display name is the part of the stored user name before "@", with its first
                // letter upper-cased and the rest lower-cased, e.g. "jANE.doe@mail" becomes
                // "Jane.doe".
                string username = RestService.GetUserName();
                int indexOfAt = username.IndexOf("@");
                // With no "@" IndexOf returns -1 and Substring throws; with "@" first, username[0]
                // throws on the empty string; either way the catch below leaves the label empty.
                username = username.Substring(0, indexOfAt);

                LblUsername.Text = char.ToUpper(username[0]) + ((username.Length > 1) ? username.Substring(1).ToLower() : string.Empty);
            }
            catch (Exception)
            {
                LblUsername.Text = "";
            }
            
        }

        async void DoConnectivityTest()
        {
            var isOnline = await ConnectivityHelper.IsConnected();

            // Sync is only attempted when online; offline, the indicator turns red and nothing
            // further runs.
            if (isOnline)
            {
                LblNetStatus.Text = "You Are Online";
                BoxConnIndicator.Color = Color.FromHex("#5cb85c");
                BoxConnIndicator.BackgroundColor = Color.FromHex("#5cb85c");

                //do syncing
                CheckSyncStatus();
            }
            else
            {
                LblNetStatus.Text = "You Are Offline";
                BoxConnIndicator.Color = Color.FromHex("#c9302c");
                BoxConnIndicator.BackgroundColor = Color.FromHex("#c9302c");
            }
        }

        //check number of items In the database
        void CheckTodoItems()
        {
            // The message below counts whatever GetCountOfAllTasks returns and switches to
            // singular wording at exactly one.
            var incompleteTasks = Database.GetCountOfAllTasks();

            if(incompleteTasks > 0)
            {
                var taskWord = incompleteTasks == 1 ? "Task" : "Tasks";
                LblTaskMessage.Text = $"You Have {incompleteTasks} Incomplete {taskWord}";

                // Shows the task with the highest PriotityLevel; OrderByDescending is stable, so
                // among equal levels the earliest in GetAllTasks order wins.
                var lastTodoTask =  Database.GetAllTasks().OrderByDescending(x => x.PriotityLevel).First();
                LblTaskDetail.Text = lastTodoTask.Detail;

            }
            else
            {
                LblTaskMessage.Text = "You Dont Have Any Tasks, Why Not Add Some";
                LblTaskDetail.Text = "No Tasks";
            }

        }

        //Open Tasks Page
        async void OpenTasksView(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new OptionPartials.TasksPage());
        }

        #region Check Sync
        /// <summary>
        /// Notes created offline are pushed before the downloads below, so the server's totals
        /// include them when they are compared with local counts.
        /// </summary>
        async void CheckSyncStatus()
        {
            try
            {
                GrdSyncDetails.IsVisible = true;
                LblSyncMessage.Text = $"Checking for notes that aren't synced";


                var offlineNotes = Database.GetOfflineNotes();
                var totalNotesToSync = offlineNotes.Count();

                LblSyncMessage.Text = $"{totalNotesToSync} notes to sync";
                // With three queued notes the label reads "Syncing note 1 of 3" through "Syncing
                // note 3 of 3"; uploads are awaited one at a time in list order.
                for (var i = 0; i < totalNotesToSync; i++)
                {
                    var note = offlineNotes[i];
                    LblSyncMessage.Text = $"Syncing note {(i + 1)} of {totalNotesToSync}";
                    //sync the note
                    var syncNoteResponse = await RestService.AddNewNote(note.NoteContent,
                                                                            note.PageNumber,
                                                                            note.CategoryId,
                                                                            note.SourceID,
                                                                            note.NoteTitle,
                                                                            note.BookTitle);

                    // Only a Status of 1 removes the local copy; any other status leaves the note
                    // queued for the next sync pass.
                    if ((int)syncNoteResponse["Status"] == 1)
                            Database.RemoveOfflineNote(note.OfflineId);
                }

                //sync user notes
                await SyncNotes();
                // Each of these steps catches its own exceptions, so one failing step does not
                // stop the ones after it, and the catch below only sees errors from the upload
                // loop or UI updates.
                await SyncLicences();
                await SyncMediaItems();
                await SyncAssessments();

                GrdSyncDetails.IsVisible = false;
            }
            catch (Exception)
            {
                GrdSyncDetails.IsVisible = false;
                await DisplayAlert("Error", "Something went wrong during the sync procedure", "OK"); 
            }
        }


        /// <summary>
        /// Each Sync method here follows the same rule: ask the server for a total, compare it with
        /// the local count, and download the full set only when the server gave a total and it
        /// differs. A null total or matching counts skip the download and return false.
        /// </summary>
        async Task<bool> SyncNotes()
        {
            try
            {
                LblSyncMessage.Text = $"Checking for notes to sync";
                var totalNotes = await RestService.GetTotalUserNotes();
                var totalOfflineLocalNote = Database.GetCountOfStoredOnlineNotes();

                if (
                    (!(totalNotes == null)) && (!(totalNotes == totalOfflineLocalNote))
                   )
                {
                    LblSyncMessage.Text = $"Retrieving {totalNotes} notes";
                    var retrievedUserNotes = await RestService.GetUserNotes();
                    // Notes are stored sorted by BookTitle, so the table receives them in title
                    // order.
                    var orderedUserNotes = retrievedUserNotes.OrderBy(x => x.BookTitle).ToList();

                    // A successful download returns true; failures show an alert and return false
                    // instead of propagating.
                    Database.StoreUserNotesInTable(orderedUserNotes);
                    return true;
                }

                return false;
            }
            catch(Exception)
            {
                await DisplayAlert("Error", "Something went wrong while trying to sync your notes", "Ok");
                return false;
            }
        }

        async Task<bool> SyncLicences()
        {
            try
            {
                LblSyncMessage.Text = $"Checking for licences to sync";
                var newTotalLicences = await RestService.GetTotalUserLicences();
                var totalOfflineLocalLicences = Database.GetCountOfStoredLicenses();

                if ((!(newTotalLicences == null)) && (!(newTotalLicences == totalOfflineLocalLicences)))
                {
                    LblSyncMessage.Text = $"Retrieving {newTotalLicences} licences";
                    var retrievedUserLicences = await RestService.GetUserLicences();

                    Database.StoreUserLicencesInTable(retrievedUserLicences);
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Something went wrong while trying to sync your licences", "Ok");
                return false;
            }
        }



        /// <summary>
        /// Unlike the other sync steps, a failure here shows no alert and just returns false.
        /// </summary>
        async Task<bool> SyncMediaItems()
        {
            try
            {
                LblSyncMessage.Text = $"Checking for media items to sync";
                var newMediaItems = await RestService.GetTotalUserMediaItems();
                var totalOfflineMediaItems = Database.GetCountOfStoredMediaItems();

                if ((!(newMediaItems == null)) && (!(newMediaItems == totalOfflineMediaItems)))
                {
                    LblSyncMessage.Text = $"Retrieving {newMediaItems} media items";
                    var userMediaItems = await RestService.GetMediaLinkItemsForUserProducts();
                    // Both item and link lists are fetched before anything is saved, so a failed
                    // fetch leaves both local tables untouched.
                    var mediaLinks = await RestService.GetMediaLinksForUserProducts();


                    Database.SaveMediaItems(userMediaItems);
                    Database.SaveMediaLinks(mediaLinks);
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        async Task<bool> SyncAssessments()
        {
            try
            {
                LblSyncMessage.Text = $"Checking for assessments to sync";

                var allAssessments = await RestService.GetTotalUserAssessmentSplits();
                var allLocalAssessments = Database.GetCountOfStoredAssessmentSplits();


                if ((!(allAssessments == null)) && (!(allAssessments == allLocalAssessments)))
                {
                    LblSyncMessage.Text = $"Retrieving {allAssessments} assessment items";

                    var assessmentSplits = await RestService.GetUserAssessmentSplits();
                    Database.StoreAssessmentSplitsInTable(assessmentSplits);

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Something went wrong while trying to sync your assessments", "Ok");
                return false;
            }
        }



        #endregion

        /// <summary>
        /// Returning true consumes the back press on every platform, so this page is never popped
        /// by the back button. On Android the user is asked first and the app closes through the
        /// ICloseAndroid dependency service. The dialog runs via BeginInvokeOnMainThread because
        /// this override must return synchronously and cannot await it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == "Android")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool answer = await this.DisplayAlert("Warning", "Do You Really Want To Exit?", "Yes", "No");
                    if (answer)
                    {
                        DependencyService.Get<ICloseAndroid>().CloseApp();
                    }
                });
            }

            return true;
        }
    }
}
