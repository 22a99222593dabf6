/*
 * Tests Tools (calculator, dictionary, tasks, periodic table), Options and the Developer view
 * through the launcher, plus managing notes in a second class. Run puts a login tap and a wait for
 * Home before each script, so the commands start from the main page. Step cuts the transcript down
 * to what one occurrence of a command printed, which keeps assertions from matching the same text
 * on another screen. Most tests use a new signed-in folder; a folder is reused across runs where
 * state such as stored notes or cached covers must carry over.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static eduReader.Tests.ToolsAndOptionsJobTests;

namespace eduReader.Tests
{
    // Jobs 22-26 and 28 (Tools, Options, Developer view) on the device launcher, as ben, against the server stand-in.
    public class ToolsAndOptionsJobTests
    {
        /// <summary>
        /// The account the tests in both classes sign in as; the static using makes it visible to
        /// the notes class.
        /// </summary>
        internal const string User = "ben@school.example", Password = "Reading#2";
        // From the main page: Media Packs, which caches the packs' covers.
        static readonly string[] CacheCovers = { "menu", "tap 4", "wait 1" };

        // Logs in (the run starts at Login) and runs the commands from the main page.
        internal static string Run(string data, bool networkOff, params string[] commands) =>
            Launcher.Run(data, networkOff, new[] { "tap 3", "waitfor Home" }.Concat(commands).ToArray());

        // What the phone printed for the nth run of a command: its screen and lines, up to the next command.
        internal static string Step(string output, string command, int nth = 1)
        {
            // Starts at -1 so the first search begins at index 0; each further pass searches past
            // the last match, so nth = 2 finds the second occurrence.
            var at = -1;
            for (var i = 0; i < nth; i++)
                at = output.IndexOf("\n> " + command + "\n", at + 1, StringComparison.Ordinal);
            // Fails with the command's name when it never appears in the transcript.
            Assert.True(at >= 0, "no step " + command);
            // A step ends at the next "\n> ". The last step has none and takes the rest of the
            // output, cut to one trailing newline: "\n> tap 4\nX\n\n" gives "\n> tap 4\nX\n".
            var end = output.IndexOf("\n> ", at + 1, StringComparison.Ordinal);
            return end < 0 ? output.Substring(at).TrimEnd('\n') + "\n" : output.Substring(at, end - at);
        }

        [Fact]
        public void CalculatorWorksASum()
        {
            // Menu row 8 opens Tools and row 1 the calculator; after the key taps that follow, the
            // display must read 42.
            var output = Run(Launcher.SignedIn(User, Password), false, "menu", "tap 8", "tap 1", "tap 10", "tap 11", "tap 17", "tap 12", "tap 15", "tap 18");

            Assert.Contains("=== Calculator ===\n[1] label: 42\n", Step(output, "tap 18"));
        }

        [Fact]
        public void DictionarySearchesTheServerOnlineAndTheBundledWordsOffline()
        {
            var data = Launcher.SignedIn(User, Password);
            // Online: "cel" lists both words; "Cell" narrows the list to one row; "ab", at two
            // letters, is refused; row 4 opens Cell's definition, and its row 3 searches the web.
            var online = Run(data, false, "menu", "tap 8", "tap 2", "type 1 cel", "waitfor Cellar", "pick 2 1", "type 1 Cell", "waitfor row: Cell",
                "type 1 ab", "tap 4", "waitfor Search The Web", "tap 3");
            // Offline, Tools is reached at menu row 7, and the search uses the bundled words,
            // which are shown in capitals.
            var offline = Run(data, true, "menu", "tap 7", "tap 2", "type 1 absorb");

            Assert.EndsWith("[4] row: Cell - The smallest unit of a living thing.\n[5] row: Cellar - A room under a house.\n", Step(online, "waitfor Cellar"));
            Assert.EndsWith("[4] row: Cell - The smallest unit of a living thing.\n", Step(online, "waitfor row: Cell"));
            Assert.Contains("[toast] Warning Warning: Please Ensure That Your Search Term Has At Least Three Letters", Step(online, "type 1 ab"));
            Assert.EndsWith("=== Definition ===\n[1] label: Cell\n[2] label: The smallest unit of a living thing.\n[3] button: Search The Web\n", Step(online, "waitfor Search The Web"));
            // This is the second "tap 3", because Run's login tap is the first.
            Assert.Contains("[uri] https://www.google.com/search?q=cell", Step(online, "tap 3", 2));
            Assert.EndsWith("[4] row: ABSORB - To take in a liquid, gas or energy, as a sponge takes in water.\n", Step(offline, "type 1 absorb"));
        }

        [Fact]
        public void TasksAreAddedWithAPriorityGroupedByItAndCompleted()
        {
            // "Buy pens" keeps the default priority and "Read chapter two" is set to High. Row 2
            // (the High task) is then completed through its tap dialog, and the remaining task
            // through a long press.
            var output = Run(Launcher.SignedIn(User, Password), false, "menu", "tap 8", "tap 3",
                "tap 3", "type 4 Buy pens", "tap 6", "tap 3", "type 4 Read chapter two", "tap 5", "answer High", "tap 6",
                "tap 2", "answer Mark As Complete", "hold 2", "answer Completed");

            // The second "tap 6" saves the second task: High Priority is listed above Low even
            // though its task was added later.
            Assert.Contains("=== Tasks ===\n[1] group: High Priority\n[2] row: Read chapter two\n[3] group: Low Priority\n[4] row: Buy pens\n", Step(output, "tap 6", 2));
            Assert.Contains("[dialog] Choose Action [Mark As Complete|Cancel]", Step(output, "tap 2"));
            Assert.Contains("=== Tasks ===\n[1] group: Low Priority\n[2] row: Buy pens\n", Step(output, "answer Mark As Complete"));
            Assert.Contains("=== Tasks ===\n[1] label: You Have No Tasks\n", Step(output, "answer Completed"));
        }

        [Fact]
        public void ThePeriodicTableTileOpensThePeriodicTable()
        {
            var output = Run(Launcher.SignedIn(User, Password), false, "menu", "tap 8", "tap 4", "back");

            // The page is an untitled picture of the table.
            Assert.Equal("\n> tap 4\n===  ===\nimage: p_table.png\n", Step(output, "tap 4"));
            // Back from the periodic table returns to Tools.
            Assert.Contains("=== Tools ===\n[1] tap: Calculator", Step(output, "back"));
        }

        [Fact]
        public void OptionsLogOutOnlineOnlyClearCoversIntroductionConnectivityAndLicences()
        {
            var data = Launcher.SignedIn(User, Password);
            // Offline, Options is reached at menu row 8 rather than row 9 online, and Log Out (row
            // 2) is refused.
            var offline = Run(data, true, "menu", "tap 8", "tap 2");
            // Covers are cached first, so Clear Cached Covers (6) has something to remove. Then
            // come Introduction (4), Connectivity Test (5), Licences (7) with its row 4 link, and
            // finally Log Out (2).
            var output = Run(data, false, CacheCovers.Concat(new[] { "menu", "tap 9", "tap 6", "waitfor Are you sure?", "answer Ok",
                "tap 4", "back", "tap 5", "tap 2", "waitfor Data Down Check", "back", "tap 7", "tap 4", "back", "tap 2", "waitfor Are you sure?", "answer Ok" }).ToArray());

            Assert.Contains("[dialog] Error: You can only log out if you are online. [Ok]", Step(offline, "tap 2"));
            Assert.Contains("[toast] Info Success: Cache has been cleared", output);
            // The Covers folder is checked on disk, not only through the toast.
            Assert.Empty(Directory.GetFiles(Path.Combine(data, "Covers")));
            // The first "tap 4" belongs to CacheCovers, so the second is the Options row; the
            // third is the link in Licences.
            Assert.Contains("[1] label: Welcome to eduReader Mobile", Step(output, "tap 4", 2));
            Assert.Contains("=== Options ===", Step(output, "back"));
            Assert.Contains("=== Connectivity Test ===\n[1] label: Connected To Network\n[2] label: Yes\n", Step(output, "waitfor Data Down Check"));
            Assert.Contains("=== Licences ===\n[1] row: PCL Storage - Microsoft Public License (Ms-PL)\n", Step(output, "tap 7"));
            Assert.Contains("[uri] https://github.com/mozilla/pdf.js", Step(output, "tap 4", 3));
            // The second "answer Ok" confirms the log out, and the Login fields then come back
            // empty.
            Assert.EndsWith("=== Login ===\nimage: mainLogoEdit.png\n[1] entry:  (Username)\n[2] entry:  (Password)\n[3] button: Log In\n[4] button: Register\n[5] label: Can't Log In?\n", Step(output, "answer Ok", 2));
        }

        [Fact]
        public void DeveloperViewListsStorageCoversAndSplitsAndOpensTheIntroduction()
        {
            // Opens the Developer view (Options row 8). Its rows 1, 2 and 4 print storage, covers
            // and splits, and row 3 opens the introduction; "tap 4" and "tap 3" are nth 2 because
            // CacheCovers and the login used them first.
            var output = Run(Launcher.SignedIn(User, Password), false, CacheCovers.Concat(new[] { "menu", "tap 9", "tap 8", "tap 1", "tap 2", "tap 4", "tap 3" }).ToArray());

            Assert.Contains("\nBooks\n", Step(output, "tap 1"));
            Assert.Contains("\nCovers\n", Step(output, "tap 1"));
            Assert.Contains("\nbiopack.png\n", Step(output, "tap 2"));
            Assert.Contains(" 301 Life Sciences Grade 10 page 2 unit 1\n", Step(output, "tap 4", 2));
            Assert.Contains("[1] label: Welcome to eduReader Mobile", Step(output, "tap 3", 2));
        }
    }

    // Job 19 changes ben's notes on the server, so it shares the RestService tests' collection (they count ben's notes).
    [Collection("publisher server")]
    public class ToolsAndOptionsNotesJobTests
    {
        // From the main page: Downloads, download Life Sciences Grade 10.
        static readonly string[] DownloadBio10 = { "menu", "tap 3", "tap 4", "waitfor Downloaded" };
        // The reader's page entry (the book opens at PDF page 1, then at the stored page 1): go to page 1.
        const string Viewer = "type 6 1";

        // The number of the row that shows the text.
        static string Row(string screen, string text)
        {
            // Matches "[n] row: " followed by any text on that line that ends with the given text;
            // the first such row wins. Escaping makes characters in note text match literally.
            var row = System.Text.RegularExpressions.Regex.Match(screen, @"\[(\d+)\] row: [^\n]*" + System.Text.RegularExpressions.Regex.Escape(text));
            Assert.True(row.Success, text + " is not listed");
            return row.Groups[1].Value;
        }

        [Fact]
        public async Task NotesAreListedByBookRefreshedEditedAndDeleted()
        {
            var data = Launcher.SignedIn(User, Password);
            // GUID fragments keep this run's notes apart from notes left on the server by earlier
            // runs.
            var online = "tao online " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var offline = "tao offline " + Guid.NewGuid().ToString("N").Substring(0, 8);

            // Online: a note added in the reader shows after a pull to refresh; its edit goes to the server; deleting asks first.
            var added = Run(data, false, DownloadBio10.Concat(new[] { "menu", "tap 5", "menu", "tap 2", "tap 3", Viewer,
                "tap 1", "type 2 Mine", "type 4 " + online, "tap 5", "waitfor toolbar: Add Note", "menu", "tap 5", "refresh 2" }).ToArray());
            // The row number comes from the refreshed list of the previous run, which works
            // because the same folder keeps the notes; "tap 8" saves the edit.
            var edited = Run(data, false, "menu", "tap 5", "tap " + Row(Step(added, "refresh 2"), "Mine - " + online), "type 4 " + online + " edited", "tap 8", "waitfor === Notes ===");
            // Logging RestService in as the same user lets the test read the server's copy of the
            // notes.
            Assert.True(await RestService.Login(User, Password));
            Assert.Contains(await RestService.GetUserNotes(), n => n.NoteContent == online + " edited");
            var row = "tap " + Row(Step(edited, "waitfor === Notes ==="), online + " edited");
            // The first delete is declined and stays on the Note page; the second is confirmed.
            var deleted = Run(data, false, "menu", "tap 5", row, "tap 7", "answer No", "tap 7", "answer Yes", "waitfor === Notes ===");
            // StartsWith covers both the original text and the edited text.
            Assert.DoesNotContain(await RestService.GetUserNotes(), n => n.NoteContent.StartsWith(online));
            // Offline: a note kept on the device is edited and deleted there; empty content is refused.
            var kept = Run(data, true, "menu", "tap 2", "tap 3", Viewer, "tap 1", "type 2 Kept", "type 4 " + offline, "tap 5", "menu", "tap 4");
            // Offline, Notes is reached at menu row 4 instead of 5.
            row = "tap " + Row(Step(kept, "tap 4"), "Kept - " + offline);
            // "type 4" with no text empties the content, so the first save is refused. The content
            // is then set and saved, and the row is opened again and deleted.
            var changed = Run(data, true, "menu", "tap 4", row, "type 4", "tap 8", "type 4 " + offline + " edited", "tap 8", row, "tap 7", "answer Yes");

            // The third "tap 5" opens Notes before the pull to refresh, so the new online note is
            // not listed yet.
            Assert.DoesNotContain(online, Step(added, "tap 5", 3));
            // After the refresh, the notes are grouped under the book's title.
            Assert.Contains("[3] group: Life Sciences Grade 10\n", Step(added, "refresh 2"));
            Assert.Contains("[toast] Success Success: Note has been updated", edited);
            Assert.Contains("[dialog] Warning: Are you sure you want to delete this note? [Yes|No]", Step(deleted, "tap 7"));
            Assert.Contains("=== Note ===", Step(deleted, "answer No"));
            Assert.Contains("[toast] Success Success: Note has been deleted", deleted);
            Assert.DoesNotContain(online, Step(deleted, "waitfor === Notes ==="));
            Assert.Contains("[toast] Warning Warning: The note content cannot be empty", Step(changed, "tap 8"));
            Assert.Contains("row: Kept - " + offline + " edited\n", Step(changed, "tap 8", 2));
            Assert.Contains("[toast] Success Success: Note has been deleted", Step(changed, "answer Yes"));
            Assert.DoesNotContain(offline, Step(changed, "answer Yes"));
        }
    }
}
