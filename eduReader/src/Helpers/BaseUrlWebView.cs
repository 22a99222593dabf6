/*
 * A WebView subclass with two one-way bindable properties: a string Uri that defaults to null and
 * a bool IsCalc that defaults to false.
 */
using System;
using Xamarin.Forms;

namespace eduReader.Helpers
{
    public class BaseUrlWebView : WebView
    {

        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(BaseUrlWebView), default(string), BindingMode.OneWay, null, null, null, null, null);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// IsCalc is only stored on the control here, so any effect it has comes from code that
        /// reads this property.
        /// </summary>
        public static readonly BindableProperty IsCalcProperty = BindableProperty.Create("IsCalc", typeof(bool), typeof(BaseUrlWebView), false, BindingMode.OneWay, null, null, null, null, null);

        public bool IsCalc
        {
            get { return (bool)GetValue(IsCalcProperty); }
            set { SetValue(IsCalcProperty, value); }
        }

    }
}
