using System.Collections.Generic;
using Xamarin.Forms;

namespace ContactTransfer2.Helpers.Utils
{
    /// <summary>
    /// Maps both cases of white to hexColor, which must omit '#', e.g. "ff0000" gives "#ff0000".
    /// </summary>
    public class CVColors
    {

        /// <summary>
        /// use button / font / border colors - not bg
        /// </summary>
        public static Dictionary<string, string> ReplaceMapColorBtnBG(string hexColor)
        {
            //### White #ffffff
            return new Dictionary<string, string>
            {
                { "#ffffff", "#" + hexColor },
                { "#FFFFFF", "#" + hexColor }
            };
        }

        public CVColors()
        {
        }
    }
}
