// Stand-in for Xamarin.FFImageLoading.Forms (not served here): the cached image view is a plain
// Xamarin.Forms Image; there is no cache.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
