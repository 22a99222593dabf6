/*
 * Drives the app through the launcher with scripted commands and checks the text each screen
 * prints: the introduction, login online and offline, registration, login help, exit and the
 * start-up certificate check. Launcher.Run returns the whole transcript, where each command
 * follows "\n> " and is followed by what the screen then showed, so assertions match on those
 * fragments. AtLogin prepares a new data folder that is already past the introduction, and Then
 * joins command lists. A second class stops the publisher server to check the connectivity test
 * offline, and its collection keeps any other test from running while the server is down.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace eduReader.Tests
{
    // Jobs 2-6, 27 and 29 of ../shared/JOBS.md on the device launcher, against the publisher server stand-in.
    public class StartAndLoginJobTests
    {
        // Walks the six introduction slides and taps Finish: the run ends at the Login page.
        internal static readonly string[] Introduction = { "tap 3", "tap 3", "tap 3", "tap 3", "tap 3", "tap 4" };

        /// <summary>
        /// Runs the introduction once in a new data folder and returns that folder, so later runs
        /// on it start at the Login page.
        /// </summary>
        internal static string AtLogin()
        {
            var data = Launcher.NewDataFolder();
            Launcher.Run(data, Introduction);
            return data;
        }

        /// <summary>
        /// Builds a new array of first's commands followed by more, leaving both inputs unchanged.
        /// </summary>
        internal static string[] Then(string[] first, params string[] more)
        {
            var all = new string[first.Length + more.Length];
            first.CopyTo(all, 0);
            more.CopyTo(all, first.Length);
            return all;
        }

        [Fact]
        public void IntroductionOpenedFromOptionsIsModalAndClosesBackToOptions()
        {
            // After login, menu row 9 opens Options and its row 4 the introduction; walking the
            // slides to Finish must land back on Options, not on Login.
            var output = Launcher.Run(Launcher.SignedIn(), Then(new[] { "tap 3", "waitfor Home", "menu", "tap 9", "tap 4" }, Introduction));

            // The introduction page has an empty title, which prints as "===  ===".
            Assert.Contains("> tap 4\n===  ===\nimage: intro1.png\n[1] label: Welcome to eduReader Mobile", output);
            Assert.Contains("[3] button: Get Started\n[4] tap: Finish", output);
            Assert.EndsWith("[4] tap: Finish\n\n> tap 4\n=== Options ===\n[1] section: Account\n[2] row: Log Out\n[3] section: Other\n[4] row: Introduction\n"
                + "[5] row: Connectivity Test\n[6] row: Clear Cached Covers\n[7] row: Licences\n[8] row: Developer\n\n", output);
        }

        [Fact]
        public void LoginOnlineChecksTheFieldsAndPasswordGoesToSetupFirstThenToTheMainPageAndRemembersTheUser()
        {
            var data = AtLogin();

            // The first "tap 3" has only a username, so it gets the empty-fields warning; the
            // first password is refused; the second opens the setup welcome page, where row 3
            // (Skip Setup) goes on to Home.
            var first = Launcher.Run(data, "type 1 anna@school.example", "tap 3", "type 2 Reading#2", "type 2 Reading#1", "waitfor Skip Setup", "tap 3", "waitfor Home");
            // A second run on the same folder finds the fields already filled and goes straight to
            // Home, with no setup page.
            var later = Launcher.Run(data, "tap 3", "waitfor Home");

            Assert.Contains("> tap 3\n[toast] Warning Warning: Please Enter Your Username And Password\n=== Login ===", first);
            Assert.Contains("> type 2 Reading#2\n[toast] Error Error: Incorrect Username Or Password\n=== Login ===", first);
            Assert.Contains("> type 2 Reading#1\n===  ===\n[1] label: Welcome to eduReader\n[2] button: Start Setup\n[3] label: Skip Setup", first);
            Assert.StartsWith("=== Login ===\nimage: mainLogoEdit.png\n[1] entry: anna@school.example (Username)\n[2] entry: Reading#1 (Password)\n", later);
            Assert.Contains("> tap 3\n=== Home ===\n[1] label: Welcome Back\n[2] label: Anna\n", later);
            Assert.DoesNotContain("Skip Setup", later);
        }

        [Fact]
        public void LoginOfflineTakesOnlyTheRememberedCredentials()
        {
            // Offline, the first pair of credentials gets the same error as a wrong password; only
            // the pair stored by this folder's earlier online login reaches Home.
            var output = Launcher.Run(Launcher.SignedIn(), true,
                "type 1 ben@school.example", "type 2 Reading#2", "type 1 anna@school.example", "type 2 Reading#1", "waitfor Home");

            Assert.Contains("> type 2 Reading#2\n[toast] Error Error: Incorrect Username Or Password\n=== Login ===", output);
            Assert.Contains("> type 2 Reading#1\n=== Home ===", output);
            Assert.Contains("label: You Are Offline", output);
        }

        [Fact]
        public void RegisterOpensThePublishersRegistrationAddress()
        {
            // Register is reported as a [uri] line for the browser, and the app stays on Login.
            var output = Launcher.Run(AtLogin(), "tap 4");

            Assert.Contains("> tap 4\n[uri] https://www.publisher.example/Account/Register\n=== Login ===", output);
        }

        [Fact]
        public void LoginHelpClosesBackToLoginAndOpensTheConnectivityTest()
        {
            // Row 5 on Login is Can't Log In?; on the help page, row 10 is Close and row 9 opens
            // the connectivity test.
            var output = Launcher.Run(AtLogin(), "tap 5", "tap 10", "tap 5", "tap 9");

            Assert.Contains("> tap 5\n=== Login Help ===\n[1] label: Username/Password Issues", output);
            Assert.Contains("[10] button: Close\n\n> tap 10\n=== Login ===\n", output);
            Assert.EndsWith("> tap 9\n=== Connectivity Test ===\n[1] label: This test will help you identify possible connectivity issues\n[2] button: Start Test\n\n", output);
        }

        [Fact]
        public void BackOnAMainPageAsksToExitAndYesClosesTheApp()
        {
            // Back on Home asks before exiting, and Yes ends the process.
            var output = Launcher.Run(Launcher.SignedIn(), "tap 3", "waitfor Home", "back", "answer Yes");

            Assert.Contains("> back\n[dialog] Warning: Do You Really Want To Exit? [Yes|No]\n=== Home ===", output);
            Assert.EndsWith("> answer Yes\n[process ended]\n", output);
        }

        [Fact]
        public void StartUpTlsCheckAsksForTheCertificatesOnlyOnAPhoneThatDoesNotTrustTheServer()
        {
            // The first introduction slide, which the app shows once start-up is finished.
            const string Welcome = "===  ===\nimage: intro1.png\n[1] label: Welcome to eduReader Mobile\n[2] label: Swipe left or tap on `next` to continue.\n[3] tap: Next\n";
            // With the default trust store, no certificate dialog may appear within the two-second
            // wait.
            var output = Launcher.Run(Launcher.NewDataFolder(), "wait 2");
            // An empty trust store.
            var untrusted = new ProcessStartInfo("dotnet") { Environment = { ["SSL_CERT_FILE"] = "/dev/null", ["SSL_CERT_DIR"] = Directory.CreateTempSubdirectory().FullName } };
            // This run's environment points OpenSSL's certificate file and directory at empty
            // ones, so the server is not trusted and the app asks for certificates.
            var asked = Launcher.Run(untrusted, Launcher.NewDataFolder(), false, "waitfor Certificate Missing", "answer OK", "wait 2");

            Assert.DoesNotContain("Certificate Missing", output);
            Assert.EndsWith("> wait 2\n" + Welcome + "\n", output);
            Assert.Contains("[dialog] Certificate Missing: A required digital certificate is not installed.", asked);
            // OK sends the install-credentials intent, and the app then goes on to the first
            // slide.
            Assert.Contains("> answer OK\n[intent] android.credentials.INSTALL\n" + Welcome, asked);
            Assert.EndsWith("> wait 2\n" + Welcome + "\n", asked);
        }
    }

    /// <summary>
    /// No other collection runs in parallel with this one, because it stops the server that other
    /// tests need.
    /// </summary>
    [CollectionDefinition("server stopped", DisableParallelization = true)]
    public class StartAndLoginServerStoppedCollection { }

    // Stops the publisher server stand-in, so it runs alone; the server is started again (seed state) at the end.
    [Collection("server stopped")]
    public class ConnectivityTestJobTests
    {
        /// <summary>
        /// Walks up from the test binaries to the folder holding eduReader.sln, then runs the
        /// server script with "start" or "stop" and waits for it to finish.
        /// </summary>
        static void Server(string argument)
        {
            var root = AppContext.BaseDirectory;
            // TrimEnd drops the trailing separator; without it, GetDirectoryName would return the
            // same folder and the loop would never move up.
            while (!File.Exists(Path.Combine(root, "eduReader.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            using (var process = Process.Start("bash", new[] { Path.Combine(root, "stubs", "setup-server.sh"), argument }))
                process.WaitForExit();
        }

        /// <summary>
        /// {0} is filled with "Yes" or "No" for all four checks at once.
        /// </summary>
        const string Checks = "=== Connectivity Test ===\n[1] label: Connected To Network\n[2] label: {0}\n[3] label: Connection To Pellatix Web Portal\n[4] label: {0}\n"
            + "[5] label: Connection To Pellatix API\n[6] label: {0}\n[7] label: Data Down Check\n[8] label: {0}\n";

        [Fact]
        public void ConnectivityTestSaysYesFourTimesWithTheServerUpAndNoFourTimesOffline()
        {
            var data = StartAndLoginJobTests.AtLogin();
            // From Login: Can't Log In? (5), Connectivity Test (9), Start Test (2), then wait
            // until Start Test shows again with the results.
            var script = new[] { "tap 5", "tap 9", "tap 2", "waitfor Start Test" };
            var online = Launcher.Run(data, script);
            string offline;
            Server("stop");
            // The server is started again in finally, so a failed offline run does not leave it
            // stopped for the tests that follow.
            try
            {
                // The network is also turned off for this run.
                offline = Launcher.Run(data, true, script);
            }
            finally
            {
                Server("start");
            }

            Assert.Contains("> waitfor Start Test\n" + string.Format(Checks, "Yes"), online);
            Assert.Contains("> waitfor Start Test\n" + string.Format(Checks, "No"), offline);
        }
    }
}
