using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ContactTransfer2.DepServices;
using ContactTransfer2.Models;
using ContactTransfer2.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ContactTransfer2.Helpers.Utils
{
    public static class Utilities
    {
        public static void Log(string message)
        {
            Debug.WriteLine(message);
        }

        /// <summary>
        /// The properties sent with every event and error: the screen the user is on.
        /// </summary>
        public static Dictionary<string, string> ErrorInfo()
        {
            return new Dictionary<string, string>
            {
                { "View", MainPageVM.Singleton?.CurrentViewVM?.GetType().Name ?? "" },
            };
        }

        public static Dictionary<string, string> AddProp(Dictionary<string, string> properties, string key, string value)
        {
            properties[key] = value;
            return properties;
        }

        public static Task ShowMessageAsync(string message, string title, string button)
        {
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(title, message, button));
        }

        /// <summary>
        /// True when the user answers yes.
        /// </summary>
        public static Task<bool> ShowQuestionMessageAsync(string message, string title, string yes, string no)
        {
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(title, message, yes, no));
        }

        /// <summary>
        /// Disables the button for a moment so that a double tap runs its command once.
        /// </summary>
        public static void PreventButtonClickFor(this Button button, int milliseconds = 500)
        {
            if (button == null)
                return;
            button.IsEnabled = false;
            Device.StartTimer(TimeSpan.FromMilliseconds(milliseconds), () =>
            {
                button.IsEnabled = true;
                return false;
            });
        }

        public static bool IsConnected()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        public static bool IsWifi()
        {
            return Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
        }

        /// <summary>
        /// One vCard 3.0 per contact, with its names, phone numbers and e-mail addresses.
        /// </summary>
        public static string GetVcards(List<Contact> contacts)
        {
            var sb = new StringBuilder();
            foreach (var c in contacts)
            {
                sb.Append("BEGIN:VCARD\r\nVERSION:3.0\r\n");
                sb.Append($"N:{c.Last};{c.First};{c.Middle};;\r\n");
                sb.Append($"FN:{string.Join(" ", new[] { c.First, c.Middle, c.Last }.Where(x => !string.IsNullOrEmpty(x)))}\r\n");
                c.PhoneNumbers?.ForEach(x => sb.Append($"TEL;TYPE={x.Type}:{x.Phone}\r\n"));
                c.Emails?.ForEach(x => sb.Append($"EMAIL;TYPE={x.Type}:{x.Email}\r\n"));
                sb.Append("END:VCARD\r\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Shows an interstitial when the settings allow ads, nothing is unlocked, and the grace
        /// period since the start has passed.
        /// </summary>
        public static void TryShowAds()
        {
            if (SettingsProvider.ShowAds && CVBilling.ShowAdOk() && DateTime.Now >= App.StartTime.AddMinutes(SettingsProvider.AdsGraceMinutes))
                DependencyService.Get<IAdsService>()?.ShowAd();
        }
    }
}
