// Stand-in for Android.Views, Android.Widget and Android.Graphics: a view tree the device launcher shows
// as text; a video view reports what it plays.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Graphics
{
    public struct Color
    {
        /// <summary>
        /// Only red, green and blue are kept; Xamarin's Color also carries alpha, which this
        /// constructor sets opaque.
        /// </summary>
        public Color(int r, int g, int b) { R = (byte)r; G = (byte)g; B = (byte)b; }

        public byte R, G, B;

        public static Color White => new Color(255, 255, 255);
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags : uint { DrawsSystemBarBackgrounds = 0x80000000 }

    [Flags]
    public enum GravityFlags { Right = 5, Top = 48 }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { }

        public int Id { get; set; }
        public bool Focusable { get; set; }
        public bool KeepScreenOn { get; set; }

        /// <summary>
        /// Always true here; Android gives whether the view actually took focus.
        /// </summary>
        public bool RequestFocus() => true;
        public bool CanResolveLayoutDirection() => true;

        public T FindViewById<T>(int id) where T : View =>
            Id == id ? this as T : (this as ViewGroup)?.Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public IReadOnlyList<View> Children => children;

        public void AddView(View child) => children.Add(child);
        /// <summary>
        /// The layout params are dropped in this stub; Android applies them to the child.
        /// </summary>
        public void AddView(View child, LayoutParams @params) => children.Add(child);

        public class LayoutParams
        {
            public const int MatchParent = -1, WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width, Height;
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public int RightMargin;
        }
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }

        /// <summary>
        /// Ignored in this stub.
        /// </summary>
        public void SetTextColor(Android.Graphics.Color color) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }

        public event EventHandler Click;

        /// <summary>
        /// Always true here; Android's PerformClick gives false when no click listener is set.
        /// </summary>
        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public GravityFlags Gravity;
        }
    }

    public class MediaController : FrameLayout
    {
        public MediaController(Context context) : base(context) { }

        public interface IMediaPlayerControl { }

        public IMediaPlayerControl Player { get; private set; }

        public virtual void SetAnchorView(View view) { }

        public void SetMediaPlayer(IMediaPlayerControl player) => Player = player;
    }

    public class VideoView : View, MediaController.IMediaPlayerControl
    {
        public VideoView(Context context) : base(context) { }

        public string VideoPath { get; private set; }
        public bool IsPlaying { get; private set; }
        public MediaController MediaController { get; private set; }

        public void SetVideoPath(string path) => VideoPath = path;
        public void SetMediaController(MediaController controller) => MediaController = controller;
        public bool CanPause() => true;
        public bool CanSeekBackward() => true;

        public void Start()
        {
            IsPlaying = true;
            StandIn.Phone.Show("[video] playing " + VideoPath);
        }
    }
}
