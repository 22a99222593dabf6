/*
 * Shows one user note so it can be edited or deleted. After a successful change it tells the page
 * that opened it to refresh, then pops itself off the navigation stack. The constructor fills the
 * fields from the note and wires the handlers. Saving and deleting branch the same way: notes
 * created offline touch only the local database, while online notes need connectivity and a REST
 * call first. Both success paths end in RefreshAndPopToExternal.
 */
using System;
using System.Threading.Tasks;
using eduReader.Helpers;
using eduReader.Models;
using eduReader.Views.ReaderPartials;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eduReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewNotePage : ContentPage
    {
        UserNotes Note { get; set; }
        /// <summary>
        /// The page that opened this one. Only NotesPage and BookNoteCollectionPage instances are
        /// refreshed; a page of any other type is just popped back to.
        /// </summary>
        object ReferencePage { get; set; }

        IToastNotificator notificator = DependencyService.Get<IToastNotificator>();

        public ViewNotePage(UserNotes note, object refPage)
        {
            InitializeComponent();
            ReferencePage = refPage;
            Note = note;

            txtUserContent.Text = Note.NoteContent;
            txtUserNumber.Text = Note.PageNumber.ToString();
            txtUserTitle.Text = Note.NoteTitle.ToString();

            // Any edit to the content makes the save button visible, and nothing here hides it
            // again.
            txtUserContent.TextChanged += HandleTextChanged;
            btnDeleteNote.Clicked += BtnDeleteNote_Clicked;
            btnSaveNoteChanges.Clicked += BtnSaveNoteChanges_Clicked;
        }

        async void BtnSaveNoteChanges_Clicked(object sender, EventArgs e)
        {
            // Empty or whitespace-only content such as "   " is refused with a warning, and
            // nothing is stored.
            if (String.IsNullOrWhiteSpace(txtUserContent.Text) || String.IsNullOrEmpty(txtUserContent.Text))
            {
                await notificator.Notify(ToastNotificationType.Warning, "Warning", "The note content cannot be empty", TimeSpan.FromSeconds(1));
                return;
            }

            // The edited text is assigned before any storage call, so the in-memory note holds it
            // whatever the calls return.
            Note.NoteContent = txtUserContent.Text;

            // Offline-created notes are updated locally whether or not the device is connected.
            // Online notes go to the server first, and the local copy is updated only after the
            // server reports no error.
            if (Note.WasCreatedOffline)
            {
                Database.UpdateNoteOffline(Note);
            }
            else if (await ConnectivityHelper.IsConnected())
            {
                var updateResult = await RestService.UpdateNote(Note.NoteID, Note.NoteContent);

                if (updateResult.IsError)
                {
                    await notificator.Notify(ToastNotificationType.Warning, "Error", "Something went wrong while updating the note", TimeSpan.FromSeconds(1));
                    return;
                }

                Database.UpdateNoteOffline(Note);
            }
            else
            {
                await notificator.Notify(ToastNotificationType.Warning, "Warning", "Cannot modify an online note if you are offline", TimeSpan.FromSeconds(1));
                return;
            }

            // The success toast is not awaited, so the refresh and pop start while it shows.
            notificator.Notify(ToastNotificationType.Success, "Success", "Note has been updated", TimeSpan.FromSeconds(1));
            RefreshAndPopToExternal();
        }

        async void BtnDeleteNote_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only a "Yes" answer continues. Any exception in the flow lands in the empty
                // catch, and the page stays open.
                var answer = await DisplayAlert("Warning", "Are you sure you want to delete this note?", "Yes", "No");

                if (answer)
                {
                    var deleteResult = await DoNoteDeletion();

                    // DoNoteDeletion returns null when blocked by being offline, false when
                    // deletion failed (already reported to the user), and true on success. Only
                    // true refreshes and closes the page.
                    if (deleteResult != null)
                    {
                        if (deleteResult == true)
                        {
                            notificator.Notify(ToastNotificationType.Success, "Success", "Note has been deleted", TimeSpan.FromSeconds(1));
                            RefreshAndPopToExternal();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            btnSaveNoteChanges.IsVisible = true;
        }

        async Task<bool?> DoNoteDeletion()
        {
            try
            {
                bool isConnected = await ConnectivityHelper.IsConnected();

                // An online note cannot be deleted without a connection, so this returns null
                // after warning the user.
                if (!isConnected && !Note.WasCreatedOffline)
                {
                    await notificator.Notify(ToastNotificationType.Warning, "Warning", "You Cannot Delete Online Notes While You Are Offline", TimeSpan.FromSeconds(1));
                    return null;
                }

                if (Note.WasCreatedOffline)
                {
                    try
                    {
                        // Offline notes are removed by OfflineId. Any exception is reported as a
                        // possible earlier deletion, and the method returns false.
                        Database.RemoveOfflineNote(Note.OfflineId);
                        return true;
                    }
                    catch (Exception)
                    {
                        await notificator.Notify(ToastNotificationType.Error, "Error", "Something Went Wrong, You May Have Already Deleted This Item", TimeSpan.FromSeconds(1));
                        return false;
                    }
                }
                else if (isConnected && !Note.WasCreatedOffline)
                {
                    // Online notes are deleted on the server by NoteID only; the local database is
                    // not touched on this path.
                    var deletionResult = await RestService.DeleteUserNoteById(Note.NoteID);

                    if (deletionResult.IsError)
                    {
                        await DisplayAlert("Error", "Something went wrong while deleting the note", "Ok");
                        return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        void RefreshAndPopToExternal()
        {
            // The switch compares the exact runtime class name, so a subclass of either page would
            // fall through and only be popped.
            switch (ReferencePage.GetType().Name)
            {
                case nameof(NotesPage):
                    (ReferencePage as NotesPage).DoExternalRefresh();
                    break;
                case nameof(BookNoteCollectionPage):
                    (ReferencePage as BookNoteCollectionPage).DoExternalRefresh();
                    break;
            }

            // The refresh above always runs before the pop, which is queued on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync();
            });
        }
    }
}
