/*
 * Adds a Close button to the Android media controller that ends the hosting video activity. The
 * constructor keeps the context both as a plain Context and cast to VideoActivity. The button is
 * built in SetAnchorView, after the base controller attaches to its anchor, and its click calls
 * Finish on that activity.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using eduReader.Droid;

namespace eduReader.droid
{
    ///<summary>
    ///Custom Media Control class
    ///</summary>
    public class CustomMediaController : MediaController
    {
        private Button ClosePlayerButton;
        private string isFullScreen;
        private Context context;
        public VideoActivity inst;
        public VideoView videoPlayer;

        public CustomMediaController(Context _context, VideoView _videoPlayer) : base(_context)
        {
            // The cast throws InvalidCastException unless the controller is created from a
            // VideoActivity.
            inst = (VideoActivity)_context;
            context = _context;
            videoPlayer = _videoPlayer;
        }

        public override void SetAnchorView(View view)
        {
            base.SetAnchorView(view);
            ClosePlayerButton = new Button(context);
            ClosePlayerButton.Click += (sender, e) =>
            {
                inst.Finish();
            };
            FrameLayout.LayoutParams lParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lParams.Gravity = GravityFlags.Top;
            lParams.Gravity = GravityFlags.Right;
            lParams.RightMargin = 20;
            AddView(ClosePlayerButton, lParams);
            ClosePlayerButton.Text = "Close";
            ClosePlayerButton.SetTextColor(Android.Graphics.Color.White);
        }
    }
}
