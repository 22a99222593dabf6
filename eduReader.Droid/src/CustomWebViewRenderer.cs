/*
 * Renders the shared CustomWebView on Android by opening a bundled PDF.js viewer page. The page
 * gets the document URI, password, offset, title and last page as query parameters. When the
 * element attaches, file and content access are enabled so the page can read local files.
 */
using System;
using Android.Webkit;
using eduReader.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(eduReader.Droid.CustomWebViewRenderer))]
namespace eduReader.Droid
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        CustomWebView customWebView { get; set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                customWebView = Element as CustomWebView;
                Control.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowContentAccess = true;
                Control.Settings.AllowFileAccessFromFileURLs = true;
                Control.Settings.AllowUniversalAccessFromFileURLs = true;
                // The string values are escaped so that spaces or '&' in a path or title cannot
                // split the query. Offset and PageNumber are appended as they are.
                Control.LoadUrl("file:///android_asset/pdfjs/index.html?file=" + Uri.EscapeDataString(customWebView.Uri) + "&obelix=" + Uri.EscapeDataString(customWebView.Password) + "&Offset=" + customWebView.Offset + "&Title=" + Uri.EscapeDataString(customWebView.Title) + "&LastPage=" + customWebView.PageNumber);
            }
        }

        protected override void OnDetachedFromWindow()
        {
			base.OnDetachedFromWindow();
            // On detach, a tiny placeholder page replaces the viewer, the element reference is
            // cleared and a garbage collection is forced.
            Control.LoadDataWithBaseURL(null, "<html><head></head><body>Replace</body></html>", "text/html", "UTF-8", null);
            customWebView = null;
            System.GC.Collect();
        }
    }
}
