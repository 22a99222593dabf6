/*
 * Downloads a video from a URL into a chosen folder on a worker thread. While it runs it shows an
 * Android notification and sends progress and the final path over Xamarin.Forms MessagingCenter.
 * DownloadVideoAsync stores the target folder in a field and then starts DownloadVideo, which
 * reads that field. The data goes to a ".tmp" file first and is renamed to the URL's file name
 * only after the byte count checks out. Any failure is logged, the file is deleted, and null is
 * returned in place of a path.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Icu.Text;
using Android.OS;
using Android.Support.V4.App;
using Java.Net;
using PCLStorage;
using Xamarin.Forms;


namespace eduReader.droid
{
    class VideoHelper
    {
        /// <summary>
        /// Set by DownloadVideoAsync before the task starts and read by DownloadVideo. A second
        /// call on the same instance replaces it.
        /// </summary>
        public FileSystemFolder storelocation;

        public Task<string> DownloadVideoAsync(string url, HelperClass.StorageLocationClass storelocation, string videoTitle)
        {
            this.storelocation = new FileSystemFolder(storelocation.Path);
            // Task.Run moves the blocking Java stream reads and writes off the caller's thread.
            return Task.Run(() => DownloadVideo(url, videoTitle));
        }
        private async Task<string> DownloadVideo(string url, string videoTitle)
        {
            string filePath = "";
            try
            {
                // SetProgress(0, 0, true) shows an indeterminate bar, because no length is known
                // yet.
                var builder = new NotificationCompat.Builder(Android.App.Application.Context, "DownloadChannel")
                  .SetContentTitle("eduReader Downloading...")
                  .SetContentText(videoTitle)
                  .SetProgress(0, 0, true)
                  .SetSmallIcon(Resource.Drawable.ic_launcher)
                  .SetSound(null);

                var notification = builder.Build();
                var notificationManager = Android.App.Application.Context.GetSystemService(Context.NotificationService) as Android.App.NotificationManager;
                // Uses notification id 0, the same id as the later Notify call, so "Complete"
                // replaces this notification instead of adding a second one.
                notificationManager.Notify(0, notification);

                string FinalFileitemName = url.Substring(url.LastIndexOf('/') + 1);
                // Cuts at the first '.', so "clip.mp4" becomes "clip" and "a.b.mp4" becomes "a". A
                // name with no dot makes Substring throw, which ends in the outer catch and
                // returns null.
                string tempFileitemName = FinalFileitemName.Substring(0, FinalFileitemName.IndexOf("."));
                filePath = System.IO.Path.Combine(storelocation.Path, tempFileitemName + ".tmp");
                using (MemoryStream memStream = new MemoryStream())
                {
                    
                    using (URL videoUrl = new URL(url))
                    {
                        URLConnection ucon = videoUrl.OpenConnection();
                        ucon.Connect();
                        // ContentLength is -1 when the server sent no length.
                        int lenghtOfFile = ucon.ContentLength;
                        Java.IO.InputStream input = new Java.IO.BufferedInputStream(videoUrl.OpenStream());
                        Java.IO.OutputStream output = new Java.IO.FileOutputStream(filePath);

                        byte[] data = new byte[4096];
                        long total = 0;
                        int count;

                        // Read returns -1 at end of stream, so the loop stops on any value that is
                        // not positive.
                        while ((count = input.Read(data)) > 0)
                        {
                            total += count;
                            // Sends the fraction received so far, from 0 to 1. For example, 4096
                            // of 8192 bytes sends 0.5.
                            MessagingCenter.Send((object)((float)total / lenghtOfFile), "DownloadProgressMessage");
                            output.Write(data, 0, count);
                        }
                        // A length of -1 is one the server did not send.
                        if (lenghtOfFile != -1 && total != lenghtOfFile)
                            throw new Java.IO.IOException("The download ended before its length was received");
                        else
                        {
                            try
                            {
                                //RENAMING FROM TMP TO ACTUAL FILE EXTENSION
                                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                                var cancellationToken = cancellationTokenSource.Token;
                                // Looks up the temp file through PCLStorage in the folder that
                                // DownloadVideoAsync stored.
                                var tempFile = await storelocation.GetFileAsync(tempFileitemName + ".tmp", cancellationToken);
                                // ReplaceExisting overwrites a file that already has the final
                                // name.
                                await tempFile.RenameAsync(FinalFileitemName, NameCollisionOption.ReplaceExisting);
                                // filePath now points at the renamed file, which is the value
                                // returned and messaged.
                                filePath = System.IO.Path.Combine(storelocation.Path, FinalFileitemName);
                            }
                            catch (Exception e)
                            {
                                // At this point filePath still names the .tmp file, so the partial
                                // download is removed before the outer catch sees the rethrown
                                // error.
                                File.Delete(filePath);
                                throw;
                            }
                        }
                        output.Flush();
                        output.Close();
                        input.Close();
                    }
                }
                //send the file path back to the subscribers
                MessagingCenter.Send((object)filePath, "DownloadFinishMessage");
                // The builder still holds the earlier settings, so only the text and a full,
                // determinate bar change.
                builder.SetContentText("Complete");
                builder.SetProgress(1, 1, false);
                notification = builder.Build();
                notificationManager.Notify(0, notification);

            }
            catch (Exception error)
            {
                // Handle any errors
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Error, "GetImageFromBitmap Error", error.Message);
                // Removes whatever filePath points at, either the temp or the renamed file, before
                // returning null.
                File.Delete(filePath);
                filePath = null;
            }
            return filePath;
        }

    }
}
