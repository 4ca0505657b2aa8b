/*
 * Turns a bound bool into an ImageSource for an embedded resource. Bindings can use it one way
 * only, because converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ContactTransfer2.Helpers.Converters
{
    /// <summary>
    /// Picks one of two embedded pictures (names under ContactTransfer2.gfx) by a bool.
    /// </summary>
    public class BoolToImageValue : IValueConverter
    {
        public string TrueValue { get; set; }
        public string FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any value that isn't a bool counts as false, so FalseValue's image is
            // loaded.
            return ImageSource.FromUri(new Uri($"resource://ContactTransfer2.gfx.{(value is bool b && b ? TrueValue : FalseValue)}"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
