using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace eduReader.Tests
{
    // One data folder for the reading jobs: ben's first login runs the Setup (job 8), which downloads
    // Life Sciences Grade 10 (BIO10), the audio, animation and video media and the BIO10 assessment.
    public class SetUpDevice
    {
        public readonly string Data = Launcher.NewDataFolder();
        public readonly string Setup;

        public SetUpDevice()
        {
            Setup = Launcher.Run(Data, "tap 3", "tap 3", "tap 3", "tap 3", "tap 3", "tap 4",
                "type 1 ben@school.example", "type 2 Reading#2", "waitfor Skip Setup", "tap 2", "waitfor Start Downloads",
                // Books: ben's History licence is row 2, and a third row when RestServiceTests has claimed its voucher;
                // Start Downloads is then 4, else 3 (a toggle or tap the screen has not is refused).
                "toggle 2", "toggle 3", "tap 4", "tap 3", "waitfor Next Step", "tap 2", "waitfor Videos",
                // Media: all off, Start and Cancel stays on this step; then images off, videos on.
                "toggle 2", "toggle 3", "toggle 4", "tap 6", "answer Cancel", "toggle 3", "toggle 4", "toggle 5", "tap 6", "waitfor Next Step", "tap 2", "waitfor Colonial Era Quiz",
                // Assessments: the History quiz off.
                "toggle 3", "tap 4", "waitfor Finish Setup", "tap 2");
        }
    }

    public class ReadingJobTests : IClassFixture<SetUpDevice>
    {
        // Log in, open the Library and in it the book; the run starts with no stored page, so the book opens
        // at its first PDF page (book page -1, no Media or Assessments items) and "type 6 N" is the page entry.
        static readonly string[] OpenBook = { "tap 3", "menu", "tap 2", "tap 3" };
        const string Page2 = "type 6 2";

        readonly SetUpDevice device;

        public ReadingJobTests(SetUpDevice device) => this.device = device;

        // What each command showed: [0] the start, [n] after the n-th command.
        string[] Run(bool networkOff, params string[] commands)
        {
            using (var database = new SQLite.SQLiteConnection(Path.Combine(device.Data, "draridor.db3")))
                database.Execute("DELETE FROM BookPagePositionCache");
            var output = Launcher.Run(device.Data, networkOff, commands);
            var steps = output.Split("\n> ");
            Assert.True(steps.Length == commands.Length + 1 && !output.Contains("FATAL EXCEPTION"), output);
            return steps;
        }

        static string ServerNotes()
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("ben@school.example:Reading#2")));
                return client.GetStringAsync("http://publisher.example:53294/api/notes").Result;
            }
        }

        [Fact]
        public void Job08_SetupDownloadsTheChosenBooksMediaAndAssessmentsAndFinishOpensTheMainPage()
        {
            string In(string path) => Path.Combine(device.Data, path);

            Assert.Contains("row: History Grade 10: off", device.Setup);
            Assert.Contains("All your library items have been downloaded", device.Setup);
            Assert.StartsWith("%PDF", File.ReadAllText(In("Books/BIO10.pdf")));
            Assert.True(File.Exists(In("Covers/bio10.png")));
            Assert.False(File.Exists(In("Books/HIS10.pdf")));
            var cancelled = device.Setup.Split("\n> ").Single(step => step.StartsWith("answer Cancel"));
            Assert.Contains("button: Start Downloads", cancelled);
            Assert.DoesNotContain("All your media items have been downloaded", cancelled);
            Assert.Contains("All your media items have been downloaded", device.Setup);
            Assert.Equal(new[] { "heartbeat.wav", "mitosis.mp4", "osmosis.zip" }, Directory.GetFiles(In("MediaItems")).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Contains("All your assessments have been downloaded", device.Setup);
            Assert.Equal(new[] { "301.zip" }, Directory.GetFiles(In("Assessments")).Select(Path.GetFileName));
            Assert.Contains("> tap 2\n=== Home ===", device.Setup);
            // Setup is done: the next login opens the main page.
            Assert.StartsWith("tap 3\n=== Home ===", Run(false, "tap 3")[1]);
        }

        [Fact]
        public void Job09_EachMainMenuEntryOpensItsPage()
        {
            var titles = new[] { "Home", "Library", "Downloads", "Media Packs", "Notes", "Media", "Assessments", "Tools", "Options" };
            var steps = Run(false, new[] { "tap 3" }.Concat(Enumerable.Range(2, 8).Append(1).SelectMany(n => new[] { "menu", "tap " + n })).ToArray());

            Assert.StartsWith("tap 3\n=== Home ===", steps[1]);
            Assert.Contains(string.Join("", titles.Select((t, i) => $"[{i + 1}] row: {t}\n")), steps[2]);
            for (var n = 2; n <= 10; n++)
                Assert.Contains($"=== {titles[(n - 1) % 9]} ===", steps[2 * n - 1]);
        }

        [Fact]
        public void Job10_DashboardShowsQuoteNameTasksAndStatusAndSendsANoteAddedOfflineWhenOnline()
        {
            var note = "Offline note " + Guid.NewGuid();
            // Tasks: High first, then two Low ones (ids 1, 2, 3); Home's task line is the High one, not the newest Low.
            var tasks = new[] { "tap 3", "type 4 Study for biology test", "tap 5", "answer High", "tap 6", "tap 3", "type 4 Buy pens", "tap 6",
                "tap 5", "type 6 Read chapter two", "tap 8" };
            var offline = Run(true, OpenBook.Take(1).Append("tap 6").Concat(tasks).Append("back").Concat(OpenBook.Skip(1))
                .Concat(new[] { Page2, "tap 1", "type 4 " + note, "tap 5" }).ToArray());
            var kept = ServerNotes();
            var online = Run(false, "tap 3", "wait 1");

            Assert.Matches("=== Home ===\n\\[1\\] label: Welcome Back\n\\[2\\] label: Ben\n\\[3\\] label: \".+\"\n\\[4\\] label: - .+\nimage: avatar.png\n\\[5\\] label: You Are Offline\n" +
                "\\[6\\] tap: No Tasks \\| You Dont Have Any Tasks, Why Not Add Some\n", offline[1]);
            Assert.Contains("=== Tasks ===", offline[2]);
            // Reader > Add Note offline (job 13): kept on the device, not yet on the server.
            Assert.Contains("[toast] Success Success: Note has been saved on the device and will be synced when you are online", offline[^1]);
            Assert.DoesNotContain(note, kept);
            Assert.Contains("image: avatar.png\n[5] label: You Are Online\n[6] tap: Study for biology test | You Have 3 Incomplete Tasks\n", online[1]);
            Assert.Contains(note, ServerNotes());
        }

        [Fact]
        public void Job11_LibraryListsTheDownloadedBookRefreshesAndATapOpensTheReader()
        {
            var steps = Run(false, "tap 3", "menu", "tap 2", "refresh 1", "tap 3");

            Assert.EndsWith("=== Library ===\n[1] list (pull to refresh)\n[2] row: Life Sciences Grade 10\n[3] tap: Life Sciences Grade 10\n", steps[3]);
            Assert.Equal("refresh 1\n=== Library ===\n[1] list (pull to refresh)\n[2] row: Life Sciences Grade 10\n[3] tap: Life Sciences Grade 10\n", steps[4]);
            Assert.Contains("[web] file:///android_asset/pdfjs/index.html?file=" + Uri.EscapeDataString(device.Data + "/Books/BIO10.pdf") + "&", steps[5]);
            Assert.Contains("=== Life Sciences Grade 10 ===", steps[5]);
        }

        [Fact]
        public void Job12_ReaderLoadsTheBookFollowsTheViewersPageReportsAndSendsItPageCommands()
        {
            var steps = Run(false, OpenBook.Concat(new[] { "type 6 3", "tap 9", "slide 6 2", "tap 7", "back", "tap 3" }).ToArray());
            var viewer = "file:///android_asset/pdfjs/index.html?file=" + Uri.EscapeDataString(device.Data + "/Books/BIO10.pdf") + "&obelix=leaf-42&Offset=2&Title=Life%20Sciences%20Grade%2010&LastPage=";
            // From the web view, numbered from first, at a book page (PDF page + 2 of 6): the viewer's report, slider, entry, page count.
            string Bar(int first, int page, int lastPage = 1) => $"[{first}] web: {viewer}{lastPage}#{page}&{page + 2}&2&6\n[{first + 1}] slider: {page} (0..4)\n" +
                $"[{first + 2}] tap: image chev_left.png\n[{first + 3}] entry: {page} ()\n[{first + 4}] label: /4\n";

            Assert.Contains("[web] " + viewer + "1\n", steps[4]);
            Assert.Contains("[2] toolbar: Options\n[3] web: " + viewer + "1#-1&1&2&6\n[4] slider: 0 (0..4)\n[5] tap: image chev_left.png\n[6] entry:  ()\n[7] label: /4\n", steps[4]);
            Assert.Contains("[script] jumpingpage('3')\n", steps[5]);
            Assert.Contains("[2] toolbar: Options\n[3] toolbar: Media\n" + Bar(4, 3), steps[5]);
            Assert.Contains("[script] onNextPage()\n", steps[6]);
            Assert.Contains("[3] toolbar: Media\n[4] toolbar: Assessments\n" + Bar(5, 4), steps[6]);
            Assert.Contains("[script] jumpingpage('2')\n", steps[7]);
            Assert.Contains("[4] toolbar: Assessments\n" + Bar(5, 2), steps[7]);
            Assert.Contains("[script] onPrevPage()\n", steps[8]);
            Assert.Contains("[2] toolbar: Options\n" + Bar(3, 1), steps[8]);
            // Opened again, the viewer starts at the stored PDF page.
            Assert.Contains("[web] " + viewer + "3\n", steps[10]);
            Assert.Contains("[2] toolbar: Options\n" + Bar(3, 1, 3), steps[10]);
        }

        [Fact]
        public void Job13_AddNoteRejectsAnEmptyNoteAndSavesOnTheServerOnline()
        {
            var note = "Online note " + Guid.NewGuid();
            var steps = Run(false, OpenBook.Concat(new[] { Page2, "tap 1", "tap 5", "type 2 Cells", "type 4 " + note, "tap 5" }).ToArray());

            Assert.Contains("=== Add Note ===\n[1] label: Life Sciences Grade 10 - Page 2\n", steps[6]);
            Assert.Contains("[toast] Warning Warning: The note content cannot be empty", steps[7]);
            Assert.Contains("[toast] Success Success: Note has been saved\n", steps[10]);
            Assert.Matches("=== Life Sciences Grade 10 ===\n(.*\n)*\\[\\d+\\] web: ", steps[10]);
            Assert.Contains(JArray.Parse(ServerNotes()), n => (string)n["NoteContent"] == note && (string)n["NoteTitle"] == "Cells" && (int)n["PageNumber"] == 2);
        }

        [Fact]
        public void Job14_ReaderOptionsOpenTheBooksNotesMediaAssessmentsDictionaryCalculatorAndClose()
        {
            var steps = Run(false, OpenBook.Concat(new[] { Page2, "tap 2", "tap 1", "back", "tap 2", "back", "tap 5", "back", "tap 4", "back", "tap 3", "back", "tap 6" }).ToArray());

            Assert.Contains("=== Menu ===", steps[6]);
            Assert.Contains("=== Notes ===\n[1] row: ", steps[7]);
            Assert.Contains("=== Media Items ===\n[1] row: p.2 - Plant Cell - The parts of a plant cell.\n[2] row: p.3 - Heartbeat", steps[9]);
            Assert.Contains("=== Assessments ===\n[1] row: Page 2 - Units 1\n[2] row: Page 4 - Units 2\n", steps[11]);
            Assert.Contains("=== Dictionary ===", steps[13]);
            Assert.Contains("=== Calculator ===", steps[15]);
            // Close shows the book again where it was: the reader under the pushed pages kept its web view.
            Assert.Matches("=== Life Sciences Grade 10 ===\n(.*\n)*\\[\\d+\\] web: .*#2&4&2&6\n\\[\\d+\\] slider: 2 ", steps[17]);
        }
    }
}
