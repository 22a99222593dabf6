// Stand-in for Android.Media's MediaPlayer: plays a file in real time (no sound here, the phone's
// speaker is a printed line); its length is read from a WAV header, else taken at 128 kbit/s.
using System;
using System.Diagnostics;
using System.IO;
using Android.OS;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        readonly Stopwatch clock = new Stopwatch();
        string source;
        int offset;

        public event EventHandler Prepared;
        /// <summary>
        /// Error is never raised in this stub; Android's MediaPlayer raises it when playback fails.
        /// </summary>
        public event EventHandler Error;

        public bool IsPlaying => clock.IsRunning && Elapsed < Duration;
        public int Duration { get; private set; }
        public int CurrentPosition => Math.Min(Elapsed, Duration);

        int Elapsed => offset + (int)clock.ElapsedMilliseconds;

        public void SetDataSource(string path) => source = path;

        public void Prepare()
        {
            var length = new FileInfo(source).Length;
            using (var reader = new BinaryReader(File.OpenRead(source)))
            {
                var header = reader.ReadBytes(32);
                var wav = header.Length == 32 && System.Text.Encoding.ASCII.GetString(header, 8, 4) == "WAVE";
                Duration = (int)(wav ? (length - 44) * 1000 / BitConverter.ToInt32(header, 28) : length * 8 / 128);
            }
            new Handler(Looper.MainLooper).Post(() => Prepared?.Invoke(this, EventArgs.Empty));
        }

        public void Start()
        {
            clock.Start();
            StandIn.Phone.Show($"[audio] playing {source} at {CurrentPosition} ms of {Duration} ms");
        }

        public void Pause()
        {
            clock.Stop();
            StandIn.Phone.Show($"[audio] paused at {CurrentPosition} ms");
        }

        public void SeekTo(int msec)
        {
            offset = msec;
            if (clock.IsRunning)
                clock.Restart();
            else
                clock.Reset();
        }

        public void Stop()
        {
            // Only the clock halts here and the position stays, so Start may follow; Android's
            // Stop needs Prepare again before Start.
            clock.Stop();
            StandIn.Phone.Show("[audio] stopped");
        }

        public void Reset()
        {
            clock.Reset();
            offset = 0;
            source = null;
        }
    }
}

// Namespaces the head imports without calling into them.
namespace Android.Media.Session
{
    public class MediaSession { }
}

namespace Android.Support.V4.Media
{
    public class MediaMetadataCompat { }
}
