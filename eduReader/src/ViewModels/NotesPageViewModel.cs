/*
 * Backs the notes page. Online, the server's notes replace the stored online notes; then every
 * stored note, offline ones included, is shown grouped by the title of its book.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using eduReader.Models;
using eduReader.Helpers;
using Plugin.Toasts;

namespace eduReader.ViewModels
{
    /// <summary>
    /// The constructor starts a load and each refresh starts another. Both go through GetNotes,
    /// which clears both busy flags when it ends.
    /// </summary>
    class NotesPageViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<Grouping<string, UserNotes>> _userNotesGrouped;
        /// <summary>
        /// Each group's key is a book title and its items are that title's notes. The collection is
        /// replaced whole on every successful load.
        /// </summary>
        public ObservableCollection<Grouping<string, UserNotes>> UserNotesGrouped
        {
            get { return _userNotesGrouped; }
            set { _userNotesGrouped = value; OnPropertyChanged("UserNotesGrouped"); }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; OnPropertyChanged("IsLoading"); }
        }

        private bool _isRefreshingData;
        public bool IsRefreshingData
        {
            get { return _isRefreshingData; }
            set { _isRefreshingData = value; OnPropertyChanged("IsRefreshingData"); }
        }

        public ICommand RefreshList { get; set; }

        private IToastNotificator notificator = DependencyService.Get<IToastNotificator>();

        public NotesPageViewModel()
        {
            RefreshList = new Command(DoRefresh);
            IsLoading = true;
            GetNotes();
        }

        public void DoRefresh(object obj)
        {
            IsRefreshingData = true;
            GetNotes();
        }

        private async void GetNotes()
        {
            try
            {
                // Offline, nothing is fetched and the stored notes are shown as they stand.
                if (await ConnectivityHelper.IsConnected())
                {
                    var NotesFromApi = await RestService.GetUserNotes();
                    Database.StoreUserNotesInTable(NotesFromApi);
                }

                // Notes are sorted by title and then page before grouping, and GroupBy keeps that
                // order. For example, one book's notes on pages 12, 3 and 7 list as 3, 7, 12. Two
                // books with the same title share one group.
                var Grouped = Database.GetStoredUserNotes()
                    .OrderBy(x => x.BookTitle)
                    .ThenBy(x => x.PageNumber)
                    .GroupBy(x => x.BookTitle)
                    .Select(NoteGroup => new Grouping<string, UserNotes>(NoteGroup.Key, NoteGroup));

                UserNotesGrouped = new ObservableCollection<Grouping<string, UserNotes>>(Grouped);
            }
            catch (Exception)
            {
                // UserNotesGrouped is assigned only on success, so after a failure the previous
                // grouping stays on screen.
                await notificator.Notify(ToastNotificationType.Error, "Error", "We could not retrieve your notes, please try again", TimeSpan.FromSeconds(2));
            }
            finally
            {
                IsLoading = false;
                IsRefreshingData = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
