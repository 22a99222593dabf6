// Stand-in for Xamarin.Forms.Platform.Android's WebViewRenderer: an Android WebView for a Forms WebView;
// it loads the element's Source, runs its Eval requests and reports finished pages as Navigated.
using System;
using Android.Content;
using Android.Webkit;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class WebViewRenderer : IRegisterable, IWebViewDelegate
    {
        readonly Context context;
        bool attached;

        public WebViewRenderer() : this(Forms.Context) { }

        public WebViewRenderer(Context context) => this.context = context;

        public Xamarin.Forms.WebView Element { get; private set; }
        public global::Android.Webkit.WebView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (Xamarin.Forms.WebView)element;
            attached = true;
            OnElementChanged(new ElementChangedEventArgs<Xamarin.Forms.WebView>(oldElement, Element));
        }

        public void DispatchDetachedFromWindow()
        {
            OnDetachedFromWindow();
            attached = false;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                Control = new global::Android.Webkit.WebView(context);
                Control.SetWebViewClient(new Client(this));
            }
            ((IWebViewController)e.NewElement).EvalRequested += (s, a) => Control.EvaluateJavascript(a.Script, null);
            e.NewElement.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == Xamarin.Forms.WebView.SourceProperty.PropertyName)
                    Element.Source?.Load(this);
            };
            Element.Source?.Load(this);
        }

        protected virtual void OnDetachedFromWindow() { }

        void IWebViewDelegate.LoadUrl(string url) => Control.LoadUrl(url);

        void IWebViewDelegate.LoadHtml(string html, string baseUrl) => Control.LoadDataWithBaseURL(baseUrl, html, "text/html", "UTF-8", null);

        class Client : WebViewClient
        {
            readonly WebViewRenderer renderer;

            public Client(WebViewRenderer renderer) => this.renderer = renderer;

            /// <summary>
            /// Every finished page reports Success here; Xamarin.Forms' client reports Failure when
            /// loading hit an error.
            /// </summary>
            public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                if (renderer.attached)
                    renderer.Element.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, WebNavigationResult.Success));
            }
        }
    }
}
