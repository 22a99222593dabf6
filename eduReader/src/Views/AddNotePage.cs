/*
 * Builds the note form in code. The constructor arguments fix the book, page and title the note
 * belongs to, and the save handler reads the two fields when the button is tapped. Saving makes at
 * most one server call and then tries the device store. The page is popped only after one of them
 * has taken the note; if both fail it stays open with the text kept.
 */
using System;

using Xamarin.Forms;
using Plugin.Toasts;

using eduReader.Helpers;

namespace eduReader.Views
{
    /// <summary>
    /// Adds a note to the page being read. Online the note is saved on the server; offline, or when
    /// the server does not take it, it is kept on the device and the dashboard sync sends it later.
    /// </summary>
    public class AddNotePage : ContentPage
    {
        /// <summary>
        /// The category every note from the reader is filed under.
        /// </summary>
        const int NoteCategoryId = 1;

        /// <summary>
        /// Set once from the constructor and sent unchanged with every save attempt, online or
        /// offline.
        /// </summary>
        string StockCode { get; set; }
        int PageNumber { get; set; }
        string BookTitle { get; set; }

        Entry txtNoteTitle;
        Editor txtNoteContent;

        IToastNotificator notificator = DependencyService.Get<IToastNotificator>();

        public AddNotePage(string StockCode, int PageNumber, string BookTitle)
        {
            this.StockCode = StockCode;
            this.PageNumber = PageNumber;
            this.BookTitle = BookTitle;

            txtNoteTitle = new Entry { Placeholder = "Title" };
            txtNoteContent = new Editor { HeightRequest = 200 };

            var btnSaveNote = new Button { Text = "Save Note", BackgroundColor = Color.FromHex("#4CAF50"), TextColor = Color.White };
            btnSaveNote.Clicked += BtnSaveNote_Clicked;

            Content = new StackLayout
            {
                Padding = new Thickness(10),
                Children =
                {
                    new Label { Text = BookTitle + " - Page " + PageNumber },
                    txtNoteTitle,
                    new Label { Text = "Note" },
                    txtNoteContent,
                    btnSaveNote
                }
            };
        }

        async void BtnSaveNote_Clicked(object sender, EventArgs e)
        {
            string NoteContent = txtNoteContent.Text;
            // A missing title is sent as an empty string, while the content must hold some
            // non-whitespace text.
            string NoteTitle = txtNoteTitle.Text ?? "";

            if (String.IsNullOrWhiteSpace(NoteContent))
            {
                await notificator.Notify(ToastNotificationType.Warning, "Warning", "The note content cannot be empty", TimeSpan.FromSeconds(1));
                return;
            }

            bool SavedOnline = false;

            if (await ConnectivityHelper.IsConnected())
            {
                try
                {
                    var AddNoteResponse = await RestService.AddNewNote(NoteContent, PageNumber, NoteCategoryId, StockCode, NoteTitle, BookTitle);
                    // A Status of 1 counts as saved. Any other value, or any exception while
                    // calling the server or reading the reply, sends the note to the device store
                    // instead.
                    SavedOnline = (int)AddNoteResponse["Status"] == 1;
                }
                catch (Exception)
                {
                    SavedOnline = false;
                }
            }

            if (SavedOnline)
            {
                await notificator.Notify(ToastNotificationType.Success, "Success", "Note has been saved", TimeSpan.FromSeconds(1));
            }
            else if (Database.StoreOfflineNote(NoteContent, PageNumber, NoteCategoryId, StockCode, NoteTitle, BookTitle))
            {
                await notificator.Notify(ToastNotificationType.Success, "Success", "Note has been saved on the device and will be synced when you are online", TimeSpan.FromSeconds(1));
            }
            else
            {
                await notificator.Notify(ToastNotificationType.Error, "Error", "The note could not be saved", TimeSpan.FromSeconds(1));
                // Returning here keeps the page open with the typed text, so the user can save
                // again.
                return;
            }

            // Reached only after the server or the device store has accepted the note.
            await Navigation.PopAsync();
        }
    }
}
