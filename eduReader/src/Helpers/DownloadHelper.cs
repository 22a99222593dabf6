/*
 * Fetches cover images, PDFs, media files and assessment zips over HTTP into PCLStorage folders.
 * Cover images are written straight into the "Covers" folder. The other three downloads stream the
 * body in 4096-byte chunks into a file in the user's temp folder. They move that file into its
 * final folder only when the bytes received equal the Content-Length. Progress goes to an optional
 * IProgress<double> as a percentage. Cancellation is checked after each chunk and deletes the temp
 * file. On failure the temp stream is disposed and the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using eduReader.Models;
using PCLStorage;
using Xamarin.Forms;

namespace eduReader.Helpers
{
    static class DownloadHelper
    {
        /// <summary>
        /// Because the method is async void, the caller can neither await it nor catch its
        /// exceptions. Items are fetched one after another, and each file is written in a
        /// continuation of its download.
        /// </summary>
        public async static void DownloadCoverImages(List<ImageDownloadItem> ItemsToDownload) 
        {
            foreach (var item in ItemsToDownload)
            {
                // A new client is made for each item. GetByteArrayAsync fails on a body larger
                // than 9999999 bytes.
                var client = new HttpClient {
                    MaxResponseContentBufferSize = 9999999,
                };

                await client.GetByteArrayAsync(item.Location).ContinueWith(async (data) => 
                {        
                    // Expects a "Covers" folder to exist already under LocalStorage;
                    // GetFolderAsync does not create it.
                    IFolder folder = await FileSystem.Current.LocalStorage.GetFolderAsync("Covers");

                    // ReplaceExisting replaces an older cover with the same name. The file is then
                    // looked up again by name to be opened.
                    await folder.CreateFileAsync(item.ImageName, CreationCollisionOption.ReplaceExisting);

                    IFile document = await folder.GetFileAsync(item.ImageName);

                    using (var stream = await document.OpenAsync(FileAccess.ReadAndWrite))
                    {
                         await stream.WriteAsync(data.Result, 0, data.Result.Length);
                    }

                    return;
                });
            }
        }

        /// <summary>
        /// Downloads one cover by name from the product image path into "Covers" and returns the
        /// local path. imageName is appended to the URL as it is given, without escaping. Network
        /// and storage errors reach the caller.
        /// </summary>
        public async static Task<string> DownloadCoverImage(string imageName) 
        {
            var client = new HttpClient();
            client.MaxResponseContentBufferSize = 9999999;

            var url = "http://www.publisher.example/images/PublisherProductImages/" + imageName;

            byte[] imgBytes = await client.GetByteArrayAsync(url);
            IFolder folder = await FileSystem.Current.LocalStorage.GetFolderAsync("Covers");

            await folder.CreateFileAsync(imageName, CreationCollisionOption.ReplaceExisting);
            IFile document = await folder.GetFileAsync(imageName);
            using (var stream = await document.OpenAsync(FileAccess.ReadAndWrite))
            {
                await stream.WriteAsync(imgBytes, 0, imgBytes.Length);
            }

            return document.Path;
        }

        /// <summary>
        /// StockCode names both the temp file and the final file, StockCode.pdf. ItemName chooses
        /// the file on the server.
        /// </summary>
        public async static Task DownloadPDF(string StockCode, string ItemName, int ItemId, IProgress<double> progress, CancellationToken CancelToken)
        {
            bool FileIsWritten = false;

            IFolder UserBookFolder = await StorageHelper.GetUserBookFolder();
           
            string FinalDestination = UserBookFolder.Path + "/" + StockCode + ".pdf";

            IFolder LocalTMPFolder = await StorageHelper.GetUserTmpFolder();
            // ReplaceExisting overwrites a temp file left over from an earlier attempt.
            var Item = await LocalTMPFolder.CreateFileAsync(StockCode + ".pdf", CreationCollisionOption.ReplaceExisting);
            // The stream is opened before the request is sent, so every exit path disposes it:
            // completion, cancellation and the catch block.
            var WritableItem = await Item.OpenAsync(PCLStorage.FileAccess.ReadAndWrite);

            var DownloadPath = "http://www.publisher.example/tmp/" + ItemName + ".pdf";	

			long receivedBytes = 0;
			long totalBytes = 0;

            var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(1000) };
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body can be read
                // chunk by chunk instead of being buffered whole. A non-2xx status throws here and
                // ends in the catch block.
                using (var response = (await client.GetAsync(DownloadPath, HttpCompletionOption.ResponseHeadersRead)).EnsureSuccessStatusCode())
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    var buffer = new byte[4096];
                    // Casting the nullable ContentLength throws when the server sends no length,
                    // so a Content-Length header is required.
                    totalBytes = (long)response.Content.Headers.ContentLength;
                    while (true)
                    {
                        var read = await stream.ReadAsync(buffer, 0, buffer.Length);

                        receivedBytes += read;

                        // The comparisons and percentages below use int copies of the long
                        // counters.
                        var ReceivedBytes = (int)receivedBytes;
                        var TotalBytes = (int)totalBytes;

                        // The download counts as complete only when the stream has ended and every
                        // announced byte has arrived.
                        if (read == 0 && ReceivedBytes == TotalBytes)
                        {
                            WritableItem.Dispose();

                            // The flag lets the move and the final report happen once.
                            if (!FileIsWritten)
                            {
                                FileIsWritten = true;
                                // ReplaceExisting overwrites a book already stored under the same
                                // stock code.
                                await Item.MoveAsync(FinalDestination, NameCollisionOption.ReplaceExisting);
                                if(progress!= null)
                                    progress.Report(100);

                                await Task.Yield();
                                break;
                            }

                        }

                        // The token is checked only between chunks and is not passed to ReadAsync,
                        // so a read that is waiting is not interrupted.
                        if(CancelToken.IsCancellationRequested)
                        {
                            WritableItem.Dispose();

                            await Item.DeleteAsync();

                            await Task.Yield();

                            // On cancel this reports 3000, a value no percentage reaches, so a
                            // progress handler can tell a cancel apart from completion at 100.
                            if(progress!= null)
                                progress.Report(3000);

                            break;
                        }

                        // The stream ended short of Content-Length. The catch disposes the stream
                        // and rethrows, and the partial temp file stays on disk.
                        if (read == 0)
                            throw new System.IO.IOException("The download ended before its length was received");

                        byte[] Converted = new byte[read];

                        // Copies only the bytes read in this pass into an array of exactly that
                        // size, so stale bytes left in the buffer from an earlier, longer read are
                        // not written.
                        buffer.ToList().CopyTo(0, Converted, 0, read);

                        WritableItem.Write(Converted, 0, Converted.Length);

                        // For example, 409600 of 1638400 bytes gives 25.
                        var percentage = ((float)ReceivedBytes / TotalBytes) * 100;

                        // Holds back the report at full length, so 100 is reported only after the
                        // move has succeeded.
                        if(progress!= null && ReceivedBytes != TotalBytes)
                            progress.Report(percentage);
                    }

                     System.GC.Collect();
                }
            }
            catch (Exception)
            {
                WritableItem.Dispose();
                throw;
            }

            return;
        }

        /// <summary>
        /// Works like DownloadPDF, but FileType picks the server folder and the file keeps ItemName
        /// in both the temp and media folders. For example, "video" with "clip.mp4" fetches
        /// .../images/PublisherMediaVideo/clip.mp4.
        /// </summary>
        public async static Task DownloadMediaItem(string ItemName, string FileType, IProgress<double> progress, CancellationToken CancelToken)
        {
            IFolder UserMediaFolder = await StorageHelper.GetUserMediaFolder();
           
            string FinalDestination = UserMediaFolder.Path + "/" + ItemName;

            IFolder LocalTMPFolder = await StorageHelper.GetUserTmpFolder();
            var Item = await LocalTMPFolder.CreateFileAsync(ItemName, CreationCollisionOption.ReplaceExisting);
            var WritableItem = await Item.OpenAsync(PCLStorage.FileAccess.ReadAndWrite);

            var MediaRootPath = "http://www.publisher.example/images/";

            
            // Any other FileType leaves the URL as the bare media root with no file name.
            switch (FileType) 
            {
                case "image":
                    MediaRootPath = MediaRootPath + "PublisherMediaImages/" + ItemName;
                    break;
                case "video":
                    MediaRootPath = MediaRootPath + "PublisherMediaVideo/" + ItemName;
                    break;
                case "html":
                    MediaRootPath = MediaRootPath + "PublisherMediaHTML/" + ItemName;
                    break;
                    case "audio":
                    MediaRootPath = MediaRootPath + "PublisherMediaAudio/" + ItemName;
                    break;
            }

			long receivedBytes = 0;
			long totalBytes = 0;

            // The client uses HttpClient's default timeout.
            var client = new HttpClient();
            try
            {
                using (var response = (await client.GetAsync(MediaRootPath, HttpCompletionOption.ResponseHeadersRead)).EnsureSuccessStatusCode())
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    var buffer = new byte[4096];
                    totalBytes = (long)response.Content.Headers.ContentLength;
                    while (true)
                    {
                        var read = await stream.ReadAsync(buffer, 0, buffer.Length);

                        receivedBytes += read;

                        var ReceivedBytes = (int)receivedBytes;
                        var TotalBytes = (int)totalBytes;

                        // There is no once-only flag here: the move happens, 100 is reported and
                        // the loop ends.
                        if (read == 0 && ReceivedBytes == TotalBytes)
                        {
                            WritableItem.Dispose();

                            await Item.MoveAsync(FinalDestination, NameCollisionOption.ReplaceExisting);
                            if(progress!= null)
                                progress.Report(100);

                            await Task.Yield();
                            break;
                        }

                        if(CancelToken.IsCancellationRequested)
                        {
                            WritableItem.Dispose();

                            await Task.Yield();

                            // An error while deleting the temp file is ignored, so cancellation
                            // always reaches the report and the break.
                            try
                            {
                                await Item.DeleteAsync();
                            }
                            catch (Exception)
                            {
                                
                            }

                            // Unlike DownloadPDF and DownloadAssessment, a cancel here reports
                            // 100, the same value as a completed download.
                            if(progress!= null)
                                progress.Report(100);

                            break;
                        }

                        if (read == 0)
                            throw new System.IO.IOException("The download ended before its length was received");

                        byte[] Converted = new byte[read];

                        buffer.ToList().CopyTo(0, Converted, 0, read);

                        WritableItem.Write(Converted, 0, Converted.Length);

                        var percentage = ((float)ReceivedBytes / TotalBytes) * 100;

                        if(progress!= null && ReceivedBytes != TotalBytes)
                            progress.Report(percentage);

                        
                    }

                     System.GC.Collect();
                }
            }
            catch (Exception)
            {
                WritableItem.Dispose();
                throw;
            }

            return;
        }

        /// <summary>
        /// ItemName is the file name on the server. ItemId names the temp file ItemId.tmp and the
        /// final file ItemId.zip, so a new download of the same id replaces the stored zip.
        /// </summary>
        public async static Task DownloadAssessment(string ItemName, int ItemId, IProgress<double> progress, CancellationToken CancelToken)
        {
            bool FileIsWritten = false;

            IFolder UserAssessmentFolder = await StorageHelper.GetUserAssessmentFolder();

            string FinalDestination = UserAssessmentFolder.Path + "/" + ItemId + ".zip";

            IFolder LocalTMPFolder = await StorageHelper.GetUserTmpFolder();
            var Item = await LocalTMPFolder.CreateFileAsync(ItemId + ".tmp", CreationCollisionOption.ReplaceExisting);
            var WritableItem = await Item.OpenAsync(PCLStorage.FileAccess.ReadAndWrite);

            var DownloadPath = "http://www.publisher.example/images/Assessments/" + ItemName;

            long receivedBytes = 0;
            long totalBytes = 0;

            // The 5-second timeout is much shorter than DownloadPDF's 1000 seconds.
            var client = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) };
            try
            {
                using (var response = (await client.GetAsync(DownloadPath, HttpCompletionOption.ResponseHeadersRead)).EnsureSuccessStatusCode())
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    var buffer = new byte[4096];
                    totalBytes = (long)response.Content.Headers.ContentLength;
                    while (true)
                    {
                        var read = await stream.ReadAsync(buffer, 0, buffer.Length);

                        receivedBytes += read;

                        var ReceivedBytes = (int)receivedBytes;
                        var TotalBytes = (int)totalBytes;

                        if (read == 0 && ReceivedBytes == TotalBytes)
                        {
                            WritableItem.Dispose();

                            if (!FileIsWritten)
                            {
                                FileIsWritten = true;
                                await Item.MoveAsync(FinalDestination, NameCollisionOption.ReplaceExisting);
                                if(progress!= null)
                                    progress.Report(100);

                                await Task.Yield();
                                break;
                            }

                        }

                        if(CancelToken.IsCancellationRequested)
                        {
                            WritableItem.Dispose();

                            await Item.DeleteAsync();

                            await Task.Yield();

                            // Reports 3000 on cancel, as DownloadPDF does.
                            if(progress!= null)
                                progress.Report(3000);

                            break;
                        }

                        if (read == 0)
                            throw new System.IO.IOException("The download ended before its length was received");

                        byte[] Converted = new byte[read];

                        buffer.ToList().CopyTo(0, Converted, 0, read);

                        WritableItem.Write(Converted, 0, Converted.Length);

                        var percentage = ((float)ReceivedBytes / TotalBytes) * 100;

                        if(progress!= null && ReceivedBytes != TotalBytes)
                            progress.Report(percentage);
                    }

                     System.GC.Collect();
                }
            }
            catch (Exception)
            {
                WritableItem.Dispose();
                throw;
            }

            return;
        }
    }
}
