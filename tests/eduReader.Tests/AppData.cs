using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace eduReader.Tests
{
    // The in-process tests share one fresh device data folder (the app's Personal folder is $HOME).
    static class AppData
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "eduReader-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("HOME", Folder);
        }
    }
}
