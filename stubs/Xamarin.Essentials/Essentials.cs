// Replacement for Xamarin.Essentials (the served package throws on every call off a phone). It keeps
// its state in the stand-in phone's folder: secure storage, version history and the network state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static string Folder;
        internal static Action<Uri> OpenUri;

        /// <summary>
        /// Called by the phone at start, as MainActivity does on Android: its folder and how it opens an address.
        /// </summary>
        public static void Init(string folder, Action<Uri> openUri)
        {
            Folder = folder;
            OpenUri = openUri;
        }

        internal static string PathOf(string name) => Path.Combine(Folder, name);

        static readonly object _lock = new object();

        internal static T Read<T>(string name) where T : new()
        {
            lock (_lock)
                return File.Exists(PathOf(name)) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(PathOf(name))) : new T();
        }

        internal static void Update<T>(string name, Action<T> change) where T : new()
        {
            lock (_lock)
            {
                var value = Read<T>(name);
                change(value);
                File.WriteAllText(PathOf(name), JsonConvert.SerializeObject(value, Formatting.Indented));
            }
        }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Platform.Folder;
    }

    public static class SecureStorage
    {
        const string FileName = "securestorage.json";

        public static Task<string> GetAsync(string key)
        {
            Platform.Read<Dictionary<string, string>>(FileName).TryGetValue(key, out var value);
            return Task.FromResult(value);
        }

        public static Task SetAsync(string key, string value)
        {
            Platform.Update<Dictionary<string, string>>(FileName, x => x[key] = value);
            return Task.CompletedTask;
        }
    }

    public static class VersionTracking
    {
        const string FileName = "versions.json";

        /// <summary>
        /// The stand-in phone has no package manifest, so the installed version is fixed.
        /// </summary>
        public static string CurrentVersion => "1.0";

        public static bool IsFirstLaunchForCurrentVersion { get; private set; }

        public static void Track()
        {
            IsFirstLaunchForCurrentVersion = !Platform.Read<List<string>>(FileName).Contains(CurrentVersion);
            if (IsFirstLaunchForCurrentVersion)
                Platform.Update<List<string>>(FileName, x => x.Add(CurrentVersion));
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Platform.OpenUri(uri);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    /// <summary>
    /// The phone's network is the word in its file "network": wifi (also when there is no file), cellular or none.
    /// </summary>
    public static class Connectivity
    {
        static string Network => File.Exists(Platform.PathOf("network")) ? File.ReadAllText(Platform.PathOf("network")).Trim().ToLowerInvariant() : "wifi";

        public static NetworkAccess NetworkAccess => Network == "none" ? NetworkAccess.None : NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            Network == "wifi" ? new[] { ConnectionProfile.WiFi } : Network == "cellular" ? new[] { ConnectionProfile.Cellular } : Enumerable.Empty<ConnectionProfile>();
    }
}
