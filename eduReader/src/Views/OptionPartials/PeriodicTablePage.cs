/*
 * Builds in code a page that shows a periodic table image inside a pinch-to-zoom container. The
 * container sits in a grid padded by 20 on every side.
 */
using eduReader.Helpers;
using Xamarin.Forms;

namespace eduReader.Views.OptionPartials
{
    public class PeriodicTablePage : ContentPage
    {
        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
        }

        public PeriodicTablePage()
        {

            var grid = new Grid
            {
                Padding = new Thickness(20),
                Children =
                {
                    new PinchToZoomContainer
                    {
                        // The image is loaded by file name from the platform's bundled resources.
                        Content =  new Image { Source = ImageSource.FromFile("p_table.png")}
                    }
                }
            };

            this.Content = grid;
        }
    }
}
