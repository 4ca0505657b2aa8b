// Stand-in for Xamarin.FFImageLoading.Svg.Forms (not served here): an image view that keeps the string
// replacements to apply to its SVG; nothing is rendered.
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
        public static readonly BindableProperty ReplaceStringMapProperty =
            BindableProperty.Create(nameof(ReplaceStringMap), typeof(Dictionary<string, string>), typeof(SvgCachedImage));

        public Dictionary<string, string> ReplaceStringMap
        {
            get => (Dictionary<string, string>)GetValue(ReplaceStringMapProperty);
            set => SetValue(ReplaceStringMapProperty, value);
        }
    }
}
