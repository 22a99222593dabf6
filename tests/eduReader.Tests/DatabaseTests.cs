/*
 * Each test starts the in-process device and logs out first, which empties the remembered user,
 * licences, notes and tasks, so every test sees an empty store. A sync is imitated by calling a
 * store method twice with different lists and reading back what the second call kept, replaced,
 * dropped or added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eduReader.Helpers;
using eduReader.Models;
using Xunit;

namespace eduReader.Tests
{
    // The rules the dashboard sync and the downloads rest on, on a fresh database for each test.
    [Collection("Device")]
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this reset runs before every one; the
        /// Device collection stops these tests from running in parallel with the other tests in
        /// that collection.
        /// </summary>
        public DatabaseTests()
        {
            TestDevice.Start();
            Database.Logout();
        }

        /// <summary>
        /// The stock code follows the id (3 gives S3) and the expiry date is fixed, so two calls
        /// with the same id and name build equal rows.
        /// </summary>
        static UserLicences Licence(int id, string name) =>
            new UserLicences { Id = id, ProductName = name, FK_ProductContentStockCode = "S" + id, ExpiryDate = new DateTime(2030, 1, 1) };

        static UserNotes Note(int noteId, string content) => new UserNotes { NoteID = noteId, NoteContent = content, SourceID = "BIO10" };

        [Fact]
        public void LicenceSyncKeepsUnchangedRowsReplacesChangedOnesDropsRevokedOnesAndAddsNewOnes()
        {
            Database.StoreUserLicencesInTable(new List<UserLicences> { Licence(1, "Biology"), Licence(2, "Maths"), Licence(3, "History") });
            // Maps each server Id to its local OfflineId, so the second sync can show a kept row
            // (same OfflineId) apart from a re-inserted one.
            var before = Database.GetStoredUserLicences().ToDictionary(l => l.Id, l => l.OfflineId);

            // Licence 1 is unchanged, 2 is renamed, 3 is gone and 4 is new: 1 must keep its
            // OfflineId, 2 must get a new one and 3 must vanish.
            Database.StoreUserLicencesInTable(new List<UserLicences> { Licence(1, "Biology"), Licence(2, "Maths 2nd ed"), Licence(4, "Physics") });

            var after = Database.GetStoredUserLicences().OrderBy(l => l.Id).ToList();
            Assert.Equal(new[] { 1, 2, 4 }, after.Select(l => l.Id));
            Assert.Equal(before[1], after[0].OfflineId);
            Assert.NotEqual(before[2], after[1].OfflineId);
            Assert.Equal("Maths 2nd ed", after[1].ProductName);
        }

        [Fact]
        public void NoteSyncReplacesServerNotesAndEditedCopiesButKeepsNotesMadeOffline()
        {
            Database.StoreOfflineNote("made offline", 3, 1, "BIO10", "Offline", "Biology 10");
            // The trailing 7 matches server note 7 of the next sync, which replaces this edited
            // copy; the note above has no such number and survives.
            Database.StoreOfflineNote("edited offline", 4, 1, "BIO10", "Edited", "Biology 10", 7);
            Database.StoreUserNotesInTable(new List<UserNotes> { Note(5, "old server note") });

            // Note 5 is absent from this sync, so it is dropped too.
            Database.StoreUserNotesInTable(new List<UserNotes> { Note(6, "server note"), Note(7, "server copy") });

            Assert.Equal(new[] { "made offline", "server copy", "server note" }, Database.GetStoredUserNotes().Select(n => n.NoteContent).OrderBy(c => c));
            Assert.Equal("made offline", Assert.Single(Database.GetOfflineNotes()).NoteContent);
        }

        [Fact]
        public void AnOfflineNoteNeedsContentPageCategoryBookAndTitle()
        {
            // Each call leaves one field out (null text, page 0, category 0, no book id, no
            // title), and none may store anything.
            Assert.False(Database.StoreOfflineNote(null, 3, 1, "BIO10", "Title", "Book"));
            Assert.False(Database.StoreOfflineNote("text", 0, 1, "BIO10", "Title", "Book"));
            Assert.False(Database.StoreOfflineNote("text", 3, 0, "BIO10", "Title", "Book"));
            Assert.False(Database.StoreOfflineNote("text", 3, 1, null, "Title", "Book"));
            Assert.False(Database.StoreOfflineNote("text", 3, 1, "BIO10", null, "Book"));
            Assert.Empty(Database.GetStoredUserNotes());

            Assert.True(Database.StoreOfflineNote("text", 3, 1, "BIO10", "Title", "Book"));
            Assert.True(Assert.Single(Database.GetOfflineNotes()).WasCreatedOffline);
        }

        [Fact]
        public void LogoutForgetsTheUserAndEverythingStoredForThem()
        {
            Database.InsertUserPasswordCache(new ULoginCache { UserName = "pupil@school.example", Password = CryptoHelper.EncryptPassword("right") });
            Database.StoreUserLicencesInTable(new List<UserLicences> { Licence(1, "Biology") });
            Database.StoreOfflineNote("text", 3, 1, "BIO10", "Title", "Book");
            Database.AddNewTask(new TodoTask { Detail = "Read chapter 2", PriotityLevel = 1 });

            Database.Logout();

            Assert.Null(Database.CheckForRememberedUser());
            Assert.Equal(0, Database.GetCountOfStoredUserLicences());
            Assert.Equal(0, Database.GetCountOfStoredNotes());
            Assert.Equal(0, Database.GetCountOfAllTasks());
        }
    }
}
