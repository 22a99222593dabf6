/*
 * Runs the app twice in one fresh data folder: the first run taps through the introduction to its
 * end and lands on an empty Login page, and the second, given no commands, opens straight at
 * Login, so finishing the introduction is kept in that folder.
 */
using System.Collections.Generic;
using System.Linq;
using eduReader.Helpers;
using eduReader.Models;
using Xunit;

namespace eduReader.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void FirstStartShowsTheIntroductionAndAfterFinishTheNextStartShowsLogin()
        {
            var data = Launcher.NewDataFolder();

            var first = Launcher.Run(data, "tap 3", "tap 3", "tap 3", "tap 3", "tap 3", "tap 4");
            var second = Launcher.Run(data);

            Assert.StartsWith("===  ===\nimage: intro1.png\n[1] label: Welcome to eduReader Mobile", first);
            Assert.Contains("label: Support", first);
            Assert.EndsWith("=== Login ===\nimage: mainLogoEdit.png\n[1] entry:  (Username)\n[2] entry:  (Password)\n[3] button: Log In\n[4] button: Register\n[5] label: Can't Log In?\n\n", first);
            Assert.StartsWith("=== Login ===", second);
        }
    }
}
