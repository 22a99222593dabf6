using Xamarin.Forms;
using eduReader.Helpers;

namespace eduReader.Views.ReaderPartials
{
    /// <summary>
    /// Shows a local HTML file (an extracted animation or assessment) in a web view, with the query
    /// appended to its address.
    /// </summary>
    public class VideoPage : ContentPage
    {
        public VideoPage(string Location, string Query)
        {
            string Url = "file://" + Location + Query;

            Content = new AnimationWebView
            {
                Uri = Url,
                Source = Url,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }
    }

    /// <summary>
    /// The animation page opened on iOS; the same page.
    /// </summary>
    public class AnimationPage_iOS : VideoPage
    {
        public AnimationPage_iOS(string Location, string Query) : base(Location, Query)
        {
        }
    }
}
