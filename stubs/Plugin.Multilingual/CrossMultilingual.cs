// Stand-in for Plugin.Multilingual (not served here): the device culture is the culture this process runs in.
using System.Globalization;

namespace Plugin.Multilingual
{
    public class Multilingual
    {
        public CultureInfo DeviceCultureInfo => CultureInfo.CurrentUICulture;
    }

    public static class CrossMultilingual
    {
        public static Multilingual Current { get; } = new Multilingual();
    }
}
