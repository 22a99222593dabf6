// Stand-in for Android.Webkit's WebView: a page load prints the address it loads; the client hears
// when the page has finished, as on a phone.
namespace Android.Webkit
{
    public class WebSettings
    {
        public enum RenderPriority { Normal, High, Low }

        public bool AllowFileAccess { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }

        public void SetRenderPriority(RenderPriority priority) { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebView : Android.Views.View
    {
        WebViewClient client;

        public WebView(Android.Content.Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            Url = url;
            StandIn.Phone.Show("[web] " + url);
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => client?.OnPageFinished(this, url));
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl;
            StandIn.Phone.Show("[web] html " + (data.Length > 80 ? data.Substring(0, 80) + "..." : data));
        }

        public void EvaluateJavascript(string script, Java.Lang.Object resultCallback) => StandIn.Phone.Show("[script] " + script);
    }
}
