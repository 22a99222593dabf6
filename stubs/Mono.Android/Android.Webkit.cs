// Stand-in for Android.Webkit's WebView: a page load prints the address it loads; the client hears
// when the page has finished, as on a phone. It also plays the bundled PDF viewer page (pdf.js, a renderer
// inside the phone's web view): loaded with the viewer's address, it opens the book's file, shows page
// LastPage and runs jumpingpage(n), onNextPage() and onPrevPage(); after each page change it reports
// the page through the address's fragment, #<page - offset>&<pdf page>&<offset>&<page count>.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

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
        const string Viewer = "file:///android_asset/pdfjs/index.html?";
        WebViewClient client;
        // The open book of the viewer page: its address, PDF page count, offset and the PDF page shown.
        string book;
        int pages, offset, page;

        public WebView(Android.Content.Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            Url = url;
            book = null;
            StandIn.Phone.Show("[web] " + url);
            if (url.StartsWith(Viewer))
            {
                string Query(string name) => Uri.UnescapeDataString(Regex.Match(url, "[?&]" + name + "=([^&#]*)").Groups[1].Value);
                var file = Query("file");
                pages = File.Exists(file) ? Regex.Matches(File.ReadAllText(file, Encoding.Latin1), @"/Type\s*/Page\b").Count : 0;
                if (pages > 0)
                {
                    book = url;
                    int.TryParse(Query("Offset"), out offset);
                    ShowPage(int.TryParse(Query("LastPage"), out var last) && last >= 1 && last <= pages ? last : 1);
                    return;
                }
                StandIn.Phone.Show("[viewer] could not open " + file);
            }
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => client?.OnPageFinished(this, url));
        }

        void ShowPage(int pdfPage)
        {
            page = Math.Clamp(pdfPage, 1, pages);
            var url = Url = book + $"#{page - offset}&{page}&{offset}&{pages}";
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => client?.OnPageFinished(this, url));
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl;
            StandIn.Phone.Show("[web] html " + (data.Length > 80 ? data.Substring(0, 80) + "..." : data));
        }

        public void EvaluateJavascript(string script, Java.Lang.Object resultCallback)
        {
            StandIn.Phone.Show("[script] " + script);
            if (book == null)
                return;
            var jump = Regex.Match(script, @"^jumpingpage\('(-?\d+)'\)$");
            if (jump.Success)
                ShowPage(int.Parse(jump.Groups[1].Value) + offset);
            else if (script == "onNextPage()" || script == "onPrevPage()")
                ShowPage(page + (script == "onNextPage()" ? 1 : -1));
        }
    }
}
