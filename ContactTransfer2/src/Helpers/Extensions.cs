using System.Linq;
using Xamarin.Forms;

namespace ContactTransfer2.Helpers.Extensions
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The file name at the end of a device path or an S3 key, e.g. "folder/a.jpg" gives "a.jpg".
        /// </summary>
        public static string GetLastPathItem(this string path)
        {
            return path?.Split('/', '\\').Last();
        }

        /// <summary>
        /// The setting's name on CVData: XXX is replaced with the platform, e.g. CT2_Android_LimitContacts.
        /// </summary>
        public static string AsSetting(this Constants.Settings setting)
        {
            return setting.ToString().Replace("XXX", Device.RuntimePlatform);
        }

        /// <summary>
        /// Null when the text is not a whole number, so the caller's default applies.
        /// </summary>
        public static int? AsInteger(this string value)
        {
            return int.TryParse(value?.Trim(), out int result) ? result : (int?)null;
        }

        public static string AsYesNoUnknown(this bool? value)
        {
            return value == null ? "Unknown" : value.Value ? "Yes" : "No";
        }
    }
}
