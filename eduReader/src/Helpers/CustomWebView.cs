/*
 * Defines a Xamarin.Forms WebView subclass that carries five extra string values: Uri, Password,
 * Offset, Title and PageNumber. Each value is a bindable property with a CLR wrapper over GetValue
 * and SetValue. None registers a change callback, so the renderer has to read the values or watch
 * them itself.
 */
using System;
using Xamarin.Forms;

namespace eduReader.Helpers
{
    /// <summary>
    /// The reader's web view: the renderer opens the PDF viewer with these values.
    /// </summary>
    public class CustomWebView : WebView
    {

        /// <summary>
        /// The name "Uri" must match the wrapper property's name for XAML bindings to reach it. The
        /// default is null and the binding mode is OneWay. The trailing nulls leave out the
        /// validate, changed, changing, coerce and default-creator callbacks.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create("Uri", typeof(string), typeof(CustomWebView), default(string), BindingMode.OneWay, null, null, null, null, null);

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public static readonly BindableProperty PasswordProperty = BindableProperty.Create("Password", typeof(string), typeof(CustomWebView), default(string), BindingMode.OneWay, null, null, null, null, null);

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// Offset is typed as a string, so a numeric value has to be converted before it is set.
        /// </summary>
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create("Offset", typeof(string), typeof(CustomWebView), default(string), BindingMode.OneWay, null, null, null, null, null);

        public string Offset
        {
            get { return (string)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(CustomWebView), default(string), BindingMode.OneWay, null, null, null, null, null);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// PageNumber is also a string, so a page number such as 12 is stored as "12".
        /// </summary>
        public static readonly BindableProperty PageNumberProperty = BindableProperty.Create("PageNumber", typeof(string), typeof(CustomWebView), default(string), BindingMode.OneWay, null, null, null, null, null);

        public string PageNumber
        {
            get { return (string)GetValue(PageNumberProperty); }
            set { SetValue(PageNumberProperty, value); }
        }

    }
}
