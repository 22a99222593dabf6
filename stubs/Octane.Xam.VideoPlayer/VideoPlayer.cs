// Stand-in for Octane.Xam.VideoPlayer: the Forms video view the non-Android branch of VideoViewPage adds.
// A file that is missing fails at once, raising Failed; an existing one is shown as its source.
using System;
using System.IO;
using Octane.Xam.VideoPlayer.Events;
using Xamarin.Forms;

namespace Octane.Xam.VideoPlayer.Events
{
    public class VideoPlayerErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}

namespace Octane.Xam.VideoPlayer
{
    public class VideoPlayer : View
    {
        public VideoPlayer(string source, bool autoPlay)
        {
            Source = source;
            AutoPlay = autoPlay;
        }

        public string Source { get; }
        public bool AutoPlay { get; }

        public event EventHandler<VideoPlayerErrorEventArgs> Failed;

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null && !File.Exists(Source))
                Failed?.Invoke(this, new VideoPlayerErrorEventArgs { Message = "File not found: " + Source });
        }
    }
}
