/*
 * A WebView subclass that adds a one-way bindable string Uri property, which defaults to null.
 */
using System;
using Xamarin.Forms;

namespace eduReader.Helpers
{
    public class CustomVideoPlayer : WebView
    {

        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(CustomVideoPlayer), default(string), BindingMode.OneWay, null, null, null, null, null);


        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
