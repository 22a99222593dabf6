using Xamarin.Forms;

namespace eduReader.Models
{
    /// <summary>
    /// A detail page MainPage already built, kept under the type name of its root page.
    /// </summary>
    public class PageCacheModel
    {
        public string StateTypeName { get; set; }
        public NavigationPage Page { get; set; }
    }
}
