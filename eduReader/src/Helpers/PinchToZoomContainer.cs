/*
 * A ContentView that builds a pinch gesture recognizer when constructed and sends its pinch
 * updates to OnPinchUpdated.
 */
using Xamarin.Forms;

namespace eduReader.Helpers
{
    class PinchToZoomContainer : ContentView
    {
        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
        }
    }
}
