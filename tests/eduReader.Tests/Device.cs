using System;
using System.Diagnostics;
using System.IO;

namespace eduReader.Tests
{
    // Runs the app on the device launcher as a child process with its own data folder, feeds it a script
    // of commands (stdin closes after the last, which ends the run) and returns all it printed: each
    // screen after each command, and the phone's lines (toasts, alerts, opened addresses, ...).
    static class Launcher
    {
        public static string NewDataFolder() => Directory.CreateTempSubdirectory("eduReader-device-").FullName;

        // A fresh data folder in which the user has finished the introduction, logged in online and skipped the setup:
        // a run in it starts at the Login page with the user filled in, and "tap 3" (Log In) opens the main page.
        public static string SignedIn(string user = "anna@school.example", string password = "Reading#1")
        {
            var folder = NewDataFolder();
            Run(folder, "tap 3", "tap 3", "tap 3", "tap 3", "tap 3", "tap 4", "type 1 " + user, "type 2 " + password, "waitfor Skip Setup", "tap 3", "waitfor Home");
            return folder;
        }

        public static string Run(string dataFolder, params string[] commands) => Run(dataFolder, false, commands);

        public static string Run(string dataFolder, bool networkOff, params string[] commands) => Run(new ProcessStartInfo("dotnet"), dataFolder, networkOff, commands);

        // start: the phone's process as the test sets it up (its environment, say).
        public static string Run(ProcessStartInfo start, string dataFolder, bool networkOff, params string[] commands)
        {
            start.RedirectStandardInput = start.RedirectStandardOutput = start.RedirectStandardError = true;
            foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "DeviceLauncher.dll"), "--data", dataFolder })
                start.ArgumentList.Add(arg);
            if (networkOff)
            {
                start.ArgumentList.Add("--network");
                start.ArgumentList.Add("off");
            }
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                foreach (var command in commands)
                    process.StandardInput.WriteLine(command);
                process.StandardInput.Close();
                if (!process.WaitForExit(TimeSpan.FromMinutes(3)))
                    process.Kill(true);
                return output.Result + errors.Result;
            }
        }
    }
}
