/*
 * Every test runs a script on the device launcher through Steps and asserts on the screen one
 * command printed, so s[5] is the output of the fifth command in that test's script. Steps splits
 * the output at each echoed "> " prompt and drops the Login screen and the Log In tap, which is
 * why each element starts with its command text. Screens that depend on a download are read only
 * after a waitfor, and some tests also check the files left in the data folder.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace eduReader.Tests
{
    // Jobs 15-18, 20 and 21 on the device launcher against the publisher server stand-in, each as anna in a fresh
    // signed-in data folder. The hosts send 4 KB a second, so the Mathematics book (claimed with MATH-FREE-2026)
    // and the Heartbeat audio take long enough to be seen downloading.
    public class DownloadAndMediaJobTests
    {
        const string Voucher = "MATH-FREE-2026";

        // Runs the commands after logging in and returns what each printed: [0] the main page, [i] the i-th command.
        static string[] Steps(string data, bool networkOff, params string[] commands) =>
            Launcher.Run(data, networkOff, new[] { "tap 3", "waitfor Home" }.Concat(commands).ToArray()).Split("\n> ")[2..];

        [Fact]
        public void QueuedBooksDownloadOneAtATimeWithProgressCanBeCancelledAndReachTheLibrary()
        {
            var data = Launcher.SignedIn();
            // Rows sit at [4] to [6] until a download starts; the progress panel then takes [4] to
            // [7] and pushes them to [8] to [10], so tap 8 is Life Sciences (queued, then
            // unqueued) and tap 7 is Cancel, after which Download All Books is [7].
            var s = Steps(data, false, "menu", "tap 3", "waitfor Awaiting", "type 3 " + Voucher, "tap 6", "tap 8", "tap 8",
                "tap 7", "waitfor Download All Books", "tap 7", "waitfor Mathematics Grade 10 | Downloaded", "menu", "tap 2");
            // A later launch in the same folder: with all three books stored, the downloads page
            // lists none.
            var next = Steps(data, false, "menu", "tap 3");

            Assert.Contains("row: Life Sciences Grade 10 | Awaiting Download\n[5] row: History Grade 10 | Awaiting Download\n[6] row: Mathematics Grade 10 | Awaiting Download", s[4]);
            Assert.Matches(@"\[4\] label: Currently Downloading\n\[5\] label: Mathematics Grade 10\n\[6\] progress: 0\.\d+\n\[7\] button: Cancel\n", s[5]);
            Assert.Contains("row: Mathematics Grade 10 | Downloading", s[5]);
            Assert.Contains("row: Life Sciences Grade 10 | Queued", s[6]);
            Assert.Contains("row: Mathematics Grade 10 | Downloading", s[6]);
            Assert.Contains("row: Life Sciences Grade 10 | Awaiting Download", s[7]);
            Assert.DoesNotContain("Currently Downloading", s[9]);
            // Cancelling sends Mathematics back to Awaiting Download.
            Assert.Contains("row: Mathematics Grade 10 | Awaiting Download\n[7] button: Download All Books", s[9]);
            // Right after Download All the other two books already show Downloaded while the slow
            // Mathematics book still runs.
            Assert.Contains("row: Life Sciences Grade 10 | Downloaded\n[9] row: History Grade 10 | Downloaded\n[10] row: Mathematics Grade 10 | Downloading", s[10]);
            Assert.Contains("[4] row: Life Sciences Grade 10 | Downloaded\n[5] row: History Grade 10 | Downloaded\n[6] row: Mathematics Grade 10 | Downloaded", s[11]);
            Assert.StartsWith("tap 2\n=== Library ===", s[13]);
            foreach (var book in new[] { "Life Sciences Grade 10", "History Grade 10", "Mathematics Grade 10" })
                Assert.Contains("tap: " + book, s[13]);
            Assert.Contains("[4] label: You Have No Downloads", next[2]);
        }

        [Fact]
        public void MediaDownloadsCountPerTypeFilterByTheSwitchesSkipTheCurrentItemAndRunAgain()
        {
            var data = Launcher.SignedIn();
            // Toggle 6 is the Animations switch, tap 9 starts, tap 12 skips Heartbeat, and the
            // second toggle 6 turns Animations back on before the second start.
            var s = Steps(data, false, "menu", "tap 3", "waitfor Awaiting", "tap 2", "waitfor Start Downloads", "toggle 6", "tap 9", "tap 12", "waitfor Start Downloads",
                "toggle 6", "tap 9", "waitfor You Have No Media Downloads");

            Assert.Contains("label: You Have 7 Media Items To Download", s[5]);
            Assert.Contains("row: Images (4): on\n[6] row: Animations (1): on\n[7] row: Audio (1): on\n[8] row: Videos (1): on\n[9] button: Start Downloads", s[5]);
            Assert.Contains("label: You Have 6 Media Items To Download", s[6]);
            Assert.Contains("row: Animations (1): off", s[6]);
            Assert.Contains("label: Heartbeat\n[5] label: Media Type:\n[6] label: audio", s[7]);
            Assert.Contains("label: 1 Out Of 6 Downloaded.\n[12] button: Skip Current Item", s[7]);
            // What the first run left: the skipped Heartbeat (Audio 1) and the switched-off
            // animation (Animations 1).
            Assert.Contains("row: Images (0): on\n[6] row: Animations (1): off\n[7] row: Audio (1): on\n[8] row: Videos (0): on", s[9]);
            // A second run in the same session fetches what the first left.
            Assert.Contains("[3] label: Currently Downloading:\n[4] label: Heartbeat", s[11]);
            Assert.Contains("[3] label: You Have No Media Downloads", s[12]);
            // One file per item, seven in all; the animation is kept as its zip here.
            Assert.Equal(new[] { "heartbeat.wav", "leaf.png", "mitosis.mp4", "old-map.png", "osmosis.zip", "plant-cell.png", "root.png" },
                Directory.GetFiles(Path.Combine(data, "MediaItems")).Select(Path.GetFileName).Order());
        }

        [Fact]
        public void AVoucherAddsItsLicenceOnceAndAnInvalidOneIsRefused()
        {
            // NOT-A-CODE is refused, the voucher then adds Mathematics, and the same voucher again
            // is refused with the message an unknown code gets.
            var s = Steps(Launcher.SignedIn(), false, "menu", "tap 3", "waitfor Awaiting", "type 3 NOT-A-CODE", "type 3 " + Voucher, "type 3 " + Voucher);

            Assert.Contains("[toast] Warning Warning: The voucher code entered is invalid.", s[4]);
            // The server keeps a claim until it restarts: a claim made before this test already holds the licence.
            var claimed = s[5].Contains("[toast] Success Success: The Licence has been added to your account.");
            // Exactly one holds: the claim succeeds now, or Mathematics was already listed before
            // the voucher was typed.
            Assert.NotEqual(claimed, s[3].Contains("Mathematics Grade 10"));
            Assert.Contains("row: Mathematics Grade 10 | Awaiting Download", s[5]);
            Assert.Contains("[toast] Warning Warning: The voucher code entered is invalid.", s[6]);
        }

        [Fact]
        public void MediaPacksListUnexpiredPacksDownloadThroughTheServiceAndOpenEachItem()
        {
            // Tap 3 on the pack row starts its download; once it shows View, tap 3 opens the pack
            // and taps 2 to 5 open its rows in turn, with back between them.
            var s = Steps(Launcher.SignedIn(), false, "menu", "tap 4", "waitfor Awaiting", "tap 3", "waitfor View",
                "tap 3", "tap 2", "back", "tap 3", "back", "tap 4", "back", "tap 5");

            Assert.Contains("[3] row: Life Sciences Media Pack | Awaiting Download", s[3]);
            Assert.DoesNotContain("History Media Pack", s[3]);
            Assert.Contains("[notification] eduReader Downloading...: Plant Cell (in progress)", s[4]);
            Assert.Contains("row: Life Sciences Media Pack | Downloading | Heartbeat | 1 / 5 Downloaded.", s[4]);
            Assert.Contains("[notification] eduReader Downloading...: Root (in progress)", s[5]);
            Assert.Contains("row: Life Sciences Media Pack | View", s[5]);
            Assert.Contains("=== Life Sciences Media Pack ===\n[1] list (pull to refresh)\n[2] row: Plant Cell - The parts of a plant cell.\n[3] row: Heartbeat - A resting heart.\n[4] row: Osmosis - Water crossing a membrane.\n[5] row: Plant Organs - Leaf and root.", s[6]);
            Assert.Contains("=== Image - Plant Cell ===", s[7]);
            Assert.Contains("heartbeat.wav at 0 ms of 1500 ms\n=== Audio - Heartbeat ===", s[9]);
            Assert.Contains("MediaItems/osmosis/index.html\n=== Animation - Osmosis ===", s[11]);
            Assert.Contains("[1] label: Leaf\n[2] label: A leaf in section.", s[13]);
        }

        [Fact]
        public void MediaItemsOpenTheirPlayersOnceDownloaded()
        {
            var data = Launcher.SignedIn();
            // Tap 7 (Plant Cell) comes before the media downloads and is refused; afterwards taps
            // 7, 4, 6 and 8 open Plant Cell, Mitosis, Osmosis and Plant Organs, and tap 3 opens
            // Heartbeat for the player steps.
            var s = Steps(data, false, "menu", "tap 6", "waitfor row", "tap 7",
                "menu", "tap 3", "waitfor Awaiting", "tap 2", "waitfor Start Downloads", "tap 9", "waitfor You Have No Media Downloads", "menu", "tap 6", "waitfor row",
                "tap 7", "back", "tap 4", "back", "tap 6", "back", "tap 8", "swipe left", "back",
                "tap 3", "tap 7", "slide 5 1", "tap 6", "tap 8", "tap 6", "back", "tap 3", "toggle 4", "back");

            Assert.Contains("[3] row: Heartbeat - A resting heart.\n[4] row: Mitosis - A cell dividing.\n[5] row: Old Map - The coast in 1652.\n[6] row: Osmosis - Water crossing a membrane.\n[7] row: Plant Cell - The parts of a plant cell.\n[8] row: Plant Organs - Leaf and root.", s[3]);
            Assert.Contains("[toast] Warning Warning: The Media Item Has Not Been Downloaded Yet", s[4]);
            Assert.Contains("=== Image - Plant Cell ===\nimage: " + data + "/MediaItems/plant-cell.png\n[1] label: Plant Cell", s[15]);
            Assert.Contains("[video] playing " + data + "/MediaItems/mitosis.mp4\n=== VideoActivity ===\n[1] video: " + data + "/MediaItems/mitosis.mp4 (playing)", s[17]);
            Assert.Contains("[web] file://" + data + "/MediaItems/osmosis/index.html\n=== Animation - Osmosis ===", s[19]);
            // Opening the animation unpacked osmosis.zip into a folder of its own.
            Assert.True(File.Exists(Path.Combine(data, "MediaItems", "osmosis", "index.html")));
            Assert.Contains("=== Image ===\nimage: " + data + "/MediaItems/leaf.png\n[1] label: Leaf", s[21]);
            Assert.Contains("=== Image ===\nimage: " + data + "/MediaItems/root.png\n[1] label: Root", s[22]);
            Assert.Contains("[audio] playing " + data + "/MediaItems/heartbeat.wav at 0 ms of 1500 ms\n=== Audio - Heartbeat ===", s[24]);
            Assert.Contains("[audio] paused at ", s[25]);
            // The slide to 1 while paused makes the next play start at 1 ms.
            Assert.Contains("heartbeat.wav at 1 ms of 1500 ms", s[27]);
            Assert.Contains("[audio] paused at ", s[28]);
            // After tap 8, playing starts again from 0 ms.
            Assert.Contains("heartbeat.wav at 0 ms of 1500 ms", s[29]);
            Assert.Contains("[audio] stopped", s[30]);
            // Heartbeat is opened again and switch 4 turned on, after which leaving the page no
            // longer stops the audio.
            Assert.Contains("switch: on", s[32]);
            Assert.DoesNotContain("[audio] stopped", s[33]);
            Assert.Contains("=== Media ===", s[33]);
        }

        [Fact]
        public void AssessmentsAreGroupedByBookOpenWithUnitsAndIdAndOfflineNeedADownload()
        {
            var data = Launcher.SignedIn();
            var online = Steps(data, false, "menu", "tap 7", "waitfor group", "tap 4", "waitfor Cells Test");
            // A second launch with the network off: tap 2 is the History row, whose assessment was
            // never stored, and tap 5 is Page 4 of Life Sciences, another split of assessment 301
            // that the online run stored.
            var offline = Steps(data, true, "menu", "tap 6", "waitfor group", "tap 2", "tap 5");

            Assert.Contains("[1] group: History Grade 10\n[2] row: Page 3 - Units 1\n[3] group: Life Sciences Grade 10\n[4] row: Page 2 - Units 1\n[5] row: Page 4 - Units 2", online[3]);
            // The query carries the row's units and the assessment id, and opening it online
            // stored the assessment under Assessments/301.
            Assert.Contains("=== Assessment - Cells Test ===\n[1] web: file://" + data + "/Assessments/301/index.html?units=1&id=301", online[5]);
            Assert.True(File.Exists(Path.Combine(data, "Assessments", "301", "index.html")));
            Assert.Contains("[toast] Warning Warning: The Assessment Is Not Downloaded, And You Are Currently Offline.", offline[4]);
            Assert.Contains("[web] file://" + data + "/Assessments/301/index.html?units=2&id=301", offline[5]);
        }
    }
}
