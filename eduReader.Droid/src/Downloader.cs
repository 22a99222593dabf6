/*
 * Runs video downloads as a started Android service. Each start reads a URL, a JSON storage
 * location and a title from the intent, then starts VideoHelper's asynchronous download. When the
 * download completes, it sends a DownloadFinishedMessage through MessagingCenter with the saved
 * file path, or null if the download faulted.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using eduReader.Helpers;
using Newtonsoft.Json;
using static eduReader.droid.HelperClass;
using static eduReader.Messages.Messages;

namespace eduReader.droid
{
    [Service]
    class Downloader : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A sticky restart after the process was killed brings no intent, so no download.
            if (intent == null)
                return StartCommandResult.NotSticky;
            var url = intent.GetStringExtra("url");
            var storagelocation = JsonConvert.DeserializeObject<StorageLocationClass>(intent.GetStringExtra("storelocation"));
            string videoTitle = intent.GetStringExtra("videoTitle");
            VideoHelper videoHelper = new VideoHelper();
            videoHelper.DownloadVideoAsync(url, storagelocation, videoTitle).ContinueWith(download =>
            {
                MessagingCenter.Send(new DownloadFinishedMessage() { FilePath = download.IsFaulted ? null : download.Result }, "DownloadFinishMessage");
            });
            // Sticky lets Android restart the service after its process is killed; that restart
            // comes with a null intent, which returns early above.
            return StartCommandResult.Sticky;
        }
    }
}
