/*
 * Tests drive the app's view models and note page against a simulated device. Each test seeds the
 * local database or data folder, builds a view model or page, triggers a command or button, then
 * polls TestDevice for a toast, a page change or a cleared loading flag. Every test in the
 * "Device" collection runs one at a time, so the static Application and Database state is never
 * shared between tests running in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using eduReader.Helpers;
using eduReader.Models;
using eduReader.ViewModels;
using eduReader.Views;
using eduReader.Views.Setup;
using Xamarin.Forms;
using Xunit;

namespace eduReader.Tests
{
    // Offline (the app's own OfflineMode switch), on a fresh database for each test.
    [Collection("Device")]
    public class ViewModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one: it
        /// starts the device, switches on offline mode and logs out.
        /// </summary>
        public ViewModelTests()
        {
            TestDevice.Start();
            Application.Current.Properties["OfflineMode"] = true;
            Database.Logout();
        }

        [Fact]
        public void LoginWithAnEmptyFieldIsRefusedWithAMessage()
        {
            var before = Application.Current.MainPage;
            // The password is a single space, not an empty string, so this checks that
            // whitespace-only input is also refused and the main page stays put.
            var vm = new LoginPageViewModel { Username = "pupil@school.example", Password = " " };

            vm.UserLogin.Execute(null);

            Assert.Contains("Warning: Please Enter Your Username And Password", TestDevice.Toasts);
            Assert.Same(before, Application.Current.MainPage);
        }

        [Fact]
        public async Task OfflineLoginAcceptsOnlyTheRememberedCredentialsThenMakesTheFoldersAndOpensSetup()
        {
            // The cache holds the encrypted password, and a new LoginPageViewModel reads it back
            // to prefill both fields, as the next assert shows.
            Database.InsertUserPasswordCache(new ULoginCache { UserName = "pupil@school.example", Password = CryptoHelper.EncryptPassword("right") });
            // Clearing the setup flag is why a correct login must land on SetupPage rather than
            // another page.
            Keys.IsSetupDone = false;
            var vm = new LoginPageViewModel();
            Assert.Equal(("pupil@school.example", "right"), (vm.Username, vm.Password));

            vm.Password = "wrong";
            // DoUserLogin is called directly and runs asynchronously, so the result is awaited
            // through the toast rather than checked at once.
            vm.DoUserLogin(null);
            await TestDevice.WaitFor(() => TestDevice.Toasts.Contains("Error: Incorrect Username Or Password"));
            Assert.IsNotType<SetupPage>(Application.Current.MainPage);

            vm.Password = "right";
            vm.DoUserLogin(null);
            await TestDevice.WaitFor(() => Application.Current.MainPage is SetupPage);
            foreach (var folder in new[] { "Books", "Covers", "MediaItems", "Tmp", "Assessments" })
                Assert.True(Directory.Exists(Path.Combine(TestDevice.DataFolder, folder)), folder);
        }

        [Fact]
        public async Task LibraryShowsTheUnexpiredDownloadedBooksAndATapOpensTheReader()
        {
            await StorageHelper.CreateFolder("Books");
            await StorageHelper.CreateFolder("Covers");
            // BIO10 and OLD10 get book files but MAT10 gets none. With OLD10's licence expired,
            // only BIO10 is both downloaded and unexpired, so it is the single book shown.
            foreach (var file in new[] { "Books/BIO10.pdf", "Books/OLD10.pdf", "Covers/bio10.jpg" })
                File.WriteAllText(Path.Combine(TestDevice.DataFolder, file), "x");
            Database.StoreUserLicencesInTable(new List<UserLicences>
            {
                new UserLicences { Id = 1, ProductName = "Biology 10", FK_ProductContentStockCode = "BIO10", ExpiryDate = DateTime.Now.AddDays(30), imageNameLocation = "covers/bio10.jpg" },
                new UserLicences { Id = 2, ProductName = "Old 10", FK_ProductContentStockCode = "OLD10", ExpiryDate = DateTime.Now.AddDays(-1), imageNameLocation = "old10.jpg" },
                new UserLicences { Id = 3, ProductName = "Maths 10", FK_ProductContentStockCode = "MAT10", ExpiryDate = DateTime.Now.AddDays(30), imageNameLocation = "mat10.jpg" },
            });
            Database.InsertPasswordCache(new PCache { LicenceId = 1, StockCode = "BIO10", Password = "pdf-pass" });

            var vm = new LibraryPageViewModel();
            await TestDevice.WaitFor(() => !vm.IsLoading);

            var book = Assert.Single(vm.UserLicences);
            Assert.Equal("BIO10", book.FK_ProductContentStockCode);
            // The stored cover path "covers/bio10.jpg" comes back as a full path under the data
            // folder's Covers directory.
            Assert.Equal(Path.Combine(TestDevice.DataFolder, "Covers", "bio10.jpg"), book.imageNameLocation);
            Assert.False(vm.NoDownloadedItems);

            var nav = new NavigationPage(new ContentPage());
            // The tap pushes the reader through this Navigation, so it must be assigned before the
            // command runs.
            vm.Navigation = nav.Navigation;
            vm.libraryListView_ItemTapped.Execute(book);
            await TestDevice.WaitFor(() => nav.CurrentPage is WebViewPageCS);
            Assert.Equal("Biology 10", nav.CurrentPage.Title);
        }

        [Fact]
        public async Task NotesAreGroupedByBookInPageOrder()
        {
            Database.StoreOfflineNote("Cells divide", 12, 1, "BIO10", "Mitosis", "Biology 10");
            Database.StoreOfflineNote("x squared", 5, 1, "MAT10", "Quadratics", "Maths 10");
            // The notes are inserted out of page order: BIO10 page 12 first, then MAT10, then
            // BIO10 page 3.
            Database.StoreOfflineNote("Leaves make food", 3, 1, "BIO10", "Photosynthesis", "Biology 10");

            var vm = new NotesPageViewModel();
            await TestDevice.WaitFor(() => !vm.IsLoading);

            Assert.Equal(new[] { "Biology 10", "Maths 10" }, vm.UserNotesGrouped.Select(g => g.Key));
            // Groups are ordered by book title, and within Biology 10 the page 3 note comes before
            // the page 12 note.
            Assert.Equal(new[] { "Photosynthesis", "Mitosis" }, vm.UserNotesGrouped[0].Select(n => n.NoteTitle));
        }

        [Fact]
        public async Task AddNoteOfflineKeepsTheNoteForTheSyncAndRefusesEmptyContent()
        {
            var page = new AddNotePage("BIO10", 12, "Biology 10");
            var nav = new NavigationPage(new ContentPage());
            await nav.PushAsync(page);
            // This assumes the page content is a StackLayout with exactly one Button, Entry and
            // Editor. Single throws if that layout changes.
            var fields = ((StackLayout)page.Content).Children;
            var save = (IButtonController)fields.OfType<Button>().Single();

            save.SendClicked();
            await TestDevice.WaitFor(() => TestDevice.Toasts.Contains("Warning: The note content cannot be empty"));
            Assert.Empty(Database.GetOfflineNotes());

            fields.OfType<Entry>().Single().Text = "Mitosis";
            fields.OfType<Editor>().Single().Text = "Cells divide";
            save.SendClicked();
            // A successful save pops the page, so the wait ends once the navigation stack has
            // moved off it.
            await TestDevice.WaitFor(() => nav.CurrentPage != page);

            var note = Assert.Single(Database.GetOfflineNotes());
            Assert.Equal(("Mitosis", "Cells divide", "BIO10", 12, "Biology 10"), (note.NoteTitle, note.NoteContent, note.SourceID, note.PageNumber, note.BookTitle));
        }
    }
}
