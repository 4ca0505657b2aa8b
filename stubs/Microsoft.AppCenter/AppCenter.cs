// Stand-in for Microsoft.AppCenter with Analytics and Crashes (not served here): instead of sending them
// to App Center, each event and error is appended to analytics.log in the phone's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly object _lock = new object();
        static bool _enabled = true;

        /// <summary>
        /// Only logged here; App Center needs the secret, and drops events unless Analytics was
        /// started.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Write("Start " + string.Join(",", services.Select(x => x.Name)));
        }

        public static Task SetEnabledAsync(bool enabled)
        {
            // Held only for this run; App Center keeps the setting across launches.
            _enabled = enabled;
            return Task.CompletedTask;
        }

        internal static void Write(string line, IDictionary<string, string> properties = null)
        {
            if (!_enabled)
                return;
            if (properties != null && properties.Count > 0)
                line += " " + string.Join("; ", properties.Select(x => x.Key + "=" + x.Value));
            lock (_lock)
                File.AppendAllText(Path.Combine(FileSystem.AppDataDirectory, "analytics.log"), $"{DateTime.Now:s} {line}{Environment.NewLine}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("Event " + name, properties);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Write("Error " + exception.GetType().Name + ": " + exception.Message, properties);
        }
    }
}
