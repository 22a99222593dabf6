using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using eduReader.Helpers;
using eduReader.Models;
using Xunit;

namespace eduReader.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// ContentId is built from the product name ("Maths" gives "Maths-01").
        /// </summary>
        static AssessmentSplit Split(int id, string product, int page, int unit) =>
            new AssessmentSplit { AssessmentId = id, ContentId = product + "-01", ProductName = product, AssessmentName = "Test " + id, PageNumber = page, UnitNumber = unit };

        [Fact]
        public void GroupAssessmentsGroupsByProductWithARowPerPageAndItsUnits()
        {
            // Physics comes first and Maths page 4 appears with units 2, 1 and 1, so the result
            // must sort groups by name and pages by number, and drop the repeated unit 1.
            var groups = AssessmentHelper.GroupAssessments(new List<AssessmentSplit>
            {
                Split(2, "Physics", 9, 3), Split(1, "Maths", 4, 2), Split(1, "Maths", 4, 1), Split(1, "Maths", 7, 5), Split(1, "Maths", 4, 1),
            });

            Assert.Equal(new[] { "Maths", "Physics" }, groups.Select(g => g.Key));
            var maths = groups[0];
            Assert.Equal(new[] { 4, 7 }, maths.Select(r => r.PageNumber));
            Assert.Equal("1,2", maths[0].UnitNumbers);
            Assert.Equal("Units 1,2", maths[0].UnitsDisplay);
            Assert.Equal("Page 7", maths[1].PageNumberDisplay);
        }

        [Fact]
        public async Task ExtractZipFileMakesItsFoldersAndSkipsAnEntryThatClimbsOut()
        {
            await StorageHelper.CreateFolder("MediaItems");
            // The zip is written into MediaItems, since ExtractZipFile takes only the file name
            // and unpacks into a folder named after it without the extension.
            var zipPath = Path.Combine(TestDevice.DataFolder, "MediaItems", "anim.zip");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // The "../escape.txt" entry would land in MediaItems itself if it were extracted.
                foreach (var name in new[] { "index.html", "js/lib/app.js", "../escape.txt" })
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write("content of " + name);
            }

            var folder = await ZipFileHelper.ExtractZipFile("anim.zip");

            Assert.Equal(Path.Combine(TestDevice.DataFolder, "MediaItems", "anim"), folder);
            Assert.Equal("content of js/lib/app.js", File.ReadAllText(Path.Combine(folder, "js", "lib", "app.js")));
            Assert.True(File.Exists(Path.Combine(folder, "index.html")));
            Assert.False(File.Exists(Path.Combine(TestDevice.DataFolder, "MediaItems", "escape.txt")));
        }

        [Fact]
        public void CryptoHelperDecryptsWhatItEncrypted()
        {
            // The space and the non-ASCII letter check that the round trip keeps every character.
            var encrypted = CryptoHelper.EncryptPassword("s3cret pässword");

            Assert.NotEqual("s3cret pässword", encrypted);
            Assert.Equal("s3cret pässword", CryptoHelper.DecryptPassword(encrypted));
        }
    }
}

namespace eduReader.Tests
{
    // DownloadHelper fetches from the publisher server stand-in (stubs/setup-server.sh).
    public class DownloadHelperTests
    {
        class Progress : IProgress<double>
        {
            /// <summary>
            /// RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
            /// thread that calls Report.
            /// </summary>
            public readonly TaskCompletionSource<double> Done = new TaskCompletionSource<double>(TaskCreationOptions.RunContinuationsAsynchronously);
            /// <summary>
            /// TrySetResult ignores any later report of 100 or more instead of throwing.
            /// </summary>
            public void Report(double value) { if (value >= 100) Done.TrySetResult(value); }
        }

        [Fact]
        public async Task DownloadPdfWritesTheBookToTheBooksFolderAndReportsOneHundred()
        {
            foreach (var name in new[] { "Books", "Tmp" })
                await StorageHelper.CreateFolder(name);
            var progress = new Progress();

            // The returned task is not awaited; the finish is seen through the progress instead,
            // with a 30 second limit.
            DownloadHelper.DownloadPDF("HIS10", "his10-learner", 102, progress, CancellationToken.None);

            Assert.Equal(100, await progress.Done.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            Assert.True(await StorageHelper.CheckBookExists("HIS10"));
            // A PDF file begins with "%PDF".
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(TestDevice.DataFolder, "Books", "HIS10.pdf")));
        }

        [Fact]
        public async Task ADownloadThatFailsThrowsToItsCallerAndNeverReportsOneHundred()
        {
            foreach (var name in new[] { "Books", "MediaItems", "Tmp" })
                await StorageHelper.CreateFolder(name);
            var progress = new Progress();

            // Both calls ask for files the server does not have and must fail with
            // HttpRequestException.
            await Assert.ThrowsAsync<System.Net.Http.HttpRequestException>(() => DownloadHelper.DownloadPDF("NONE", "no-such-book", 0, progress, CancellationToken.None));
            await Assert.ThrowsAsync<System.Net.Http.HttpRequestException>(() => DownloadHelper.DownloadMediaItem("no-such.png", "image", progress, CancellationToken.None));
            Assert.False(progress.Done.Task.IsCompleted);
        }
    }
}
