/*
 * Plays a local video in a VideoView, taking FilePath and Caller from the launching intent's
 * extras. A CustomMediaController attached to the view provides the playback controls. The view
 * takes focus, keeps the screen on and starts playing right away. NoHistory removes the activity
 * once the user leaves it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Xamarin.Forms.Platform.Android;
using Android.Media;
using eduReader.droid;

namespace eduReader.Droid
{
    [Activity(Theme = "@style/VideoPlayerTheme", MainLauncher = false, NoHistory = true)]
    public class VideoActivity : FormsAppCompatActivity
    {
        public string CallerName;
        public VideoView _videoPlayer;
        TextView Info = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set our view from the video player layout resource
            SetContentView(Resource.Layout.activity_videoplayer);

            // These keys match the extras that NativePages.StartActivityInAndroid puts on the
            // intent.
            var FilePath = Intent.Extras.GetString("FilePath");
            CallerName = Intent.Extras.GetString("Caller");


            VideoView mVideoView = FindViewById<VideoView>(Resource.Id.mVideoView);
            
            mVideoView.SetVideoPath(FilePath);
            var mController = new CustomMediaController(this, mVideoView);
            // The controller is bound to the view as its player and anchored to it, so the
            // controls appear over the video.
            mController.SetMediaPlayer(mVideoView);
            mController.SetAnchorView(mVideoView);
            mVideoView.SetMediaController(mController);

            mVideoView.CanResolveLayoutDirection();
            mVideoView.Focusable = true;
            mVideoView.KeepScreenOn = true;
            mVideoView.CanPause();
            mVideoView.CanSeekBackward();
            mVideoView.RequestFocus();
            mVideoView.Start();
            

        }
    }
}
