/*
 * Exercises RestService against the running publisher server: login, adding, updating, deleting
 * and counting notes, voucher licences and dictionary lookups. RestService holds the signed-in
 * user in static state, so each test logs in first, and the shared collection keeps these tests
 * from running in parallel with each other. The voucher test passes only once per server start,
 * because a claimed voucher stays claimed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace eduReader.Tests
{
    // Against the publisher server stand-in as stubs/setup-server.sh starts it (fresh: `setup-server.sh restart`).
    // RestService keeps the signed-in user in static fields, so every test that logs in shares this collection.
    [Collection("publisher server")]
    public class RestServiceTests
    {
        [Fact]
        public async Task LoginRefusesAWrongPasswordAndRemembersTheAcceptedUser()
        {
            // A wrong password makes Login return false instead of throwing; the second call then
            // sets the user that GetUserName reports.
            Assert.False(await RestService.Login("anna@school.example", "Reading#2"));
            Assert.True(await RestService.Login("anna@school.example", "Reading#1"));
            Assert.Equal("anna@school.example", RestService.GetUserName());
            Assert.Contains(await RestService.GetUserNotes(), n => n.NoteContent == "Only plant cells have one.");
        }

        [Fact]
        public async Task ANoteAddedIsListedUntilDeletedAndOnlyForItsUser()
        {
            Assert.True(await RestService.Login("ben@school.example", "Reading#2"));
            Assert.DoesNotContain(await RestService.GetUserNotes(), n => n.NoteContent == "Only plant cells have one.");
            // The count is read first, so the later checks compare against it rather than a fixed
            // number that earlier runs or other tests could change.
            int before = (await RestService.GetTotalUserNotes()).Value;

            var added = await RestService.AddNewNote("Mitochondria make energy", 3, 1, "BIO10", "Energy", "Life Sciences Grade 10");
            Assert.Equal(1, (int)added["Status"]);
            var note = Assert.Single(await RestService.GetUserNotes(), n => n.NoteContent == "Mitochondria make energy");
            Assert.Equal(before + 1, await RestService.GetTotalUserNotes());
            // Content of a single space is refused by the server with Status 0 rather than an
            // exception.
            Assert.Equal(0, (int)(await RestService.AddNewNote(" ", 3, 1, "BIO10", "Empty", "Life Sciences Grade 10"))["Status"]);

            Assert.False((await RestService.UpdateNote(note.NoteID, "Mitochondria release energy")).IsError);
            Assert.Contains(await RestService.GetUserNotes(), n => n.NoteID == note.NoteID && n.NoteContent == "Mitochondria release energy");

            Assert.False((await RestService.DeleteUserNoteById(note.NoteID)).IsError);
            Assert.DoesNotContain(await RestService.GetUserNotes(), n => n.NoteID == note.NoteID);
            Assert.Equal(before, await RestService.GetTotalUserNotes());
            // Deleting the same id a second time reports an error, which shows the first delete
            // really removed the note.
            Assert.True((await RestService.DeleteUserNoteById(note.NoteID)).IsError);
        }

        [Fact]
        public async Task AVoucherAddsItsLicenceOnlyOnce()
        {
            Assert.True(await RestService.Login("ben@school.example", "Reading#2"));
            Assert.DoesNotContain(await RestService.GetUserLicences(), l => l.FK_ProductContentStockCode == "HIS10" && l.ExpiryDate > DateTime.Now);

            var first = await RestService.ClaimVoucherCodeLicence("HIST-GIFT-2026");
            // The message says the server must be restarted before this test can pass again.
            Assert.False(first.IsError, "the voucher was claimed before: start the server afresh");
            Assert.Contains(await RestService.GetUserLicences(), l => l.FK_ProductContentStockCode == "HIS10" && l.ExpiryDate > DateTime.Now);

            var second = await RestService.ClaimVoucherCodeLicence("HIST-GIFT-2026");
            Assert.True(second.IsError);
            Assert.Equal("Invalid Voucher Code", second.Content);
        }

        [Fact]
        public async Task DictionaryMatchCaseWantsTheWholeWordInItsCase()
        {
            Assert.True(await RestService.Login("anna@school.example", "Reading#1"));
            // Without match case, "photo" returns both of these words, in this order.
            Assert.Equal(new[] { "Photosynthesis", "Photograph" }, (await RestService.GetDictionaryDefinition("photo", false)).Select(d => d.Word));
            Assert.Empty(await RestService.GetDictionaryDefinition("photo", true));
            // With match case, only the whole word in the same case matches, so a prefix or an
            // all-lowercase spelling finds nothing.
            Assert.Empty(await RestService.GetDictionaryDefinition("photosynthesis", true));
            Assert.Equal("Photosynthesis", Assert.Single(await RestService.GetDictionaryDefinition("Photosynthesis", true)).Word);
        }
    }
}
