// Stand-in for FFImageLoading.Forms: CachedImage is an Image; the down-sampling options the pages set
// are kept and change nothing on the stand-in device.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }
        public bool DownsampleUseDipUnits { get; set; }
    }
}
