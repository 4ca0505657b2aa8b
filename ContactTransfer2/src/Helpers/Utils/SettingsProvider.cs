/*
 * Holds app-wide limits and feature switches, starting from built-in defaults that RefreshSettings
 * overwrites from remote settings whose IDs start with "CT2_". RefreshSettings may also grant free
 * full access, either at random by a remote percentage or by region, by writing the same "SS"
 * cache entry that CVBilling.IsUnlocked reads, and records this in WasFree, which
 * CVBilling.ShowAdOk consults. Once settings are applied it logs them to App Center Analytics and
 * broadcasts SettingsLoaded through MessagingCenter so listeners can re-read these fields. Errors
 * are reported to App Center Crashes instead of being thrown.
 */
using CVData.Contracts;
using CVData.Contracts.Models;
using ContactTransfer2.Helpers.Extensions;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ContactTransfer2.Helpers.Utils
{
    public static class SettingsProvider
    {
        /// <summary>
        /// These starting values are also the fallbacks RefreshSettings uses when a remote setting
        /// is missing.
        /// </summary>
        public static int LimitContacts = 10;
        public static int LimitFilesNum = 5;
        public static int LimitFileSize = 5;
        public static bool ShowAds { get; set; }
        public static bool WasFree { get; set; } = false;
        public static bool CollectReviews { get; set; } = false;
        public static bool ExtensiveErrorLog { get; set; } = false;
        public static bool ShowCatForFiles { get; set; } = false;
        public static bool ShowCatForContacts { get; set; } = false;
        public static bool ShowRateOnHome { get; set; } = false;
        public static bool UseFAN = false;
        public static int AdsGraceMinutes = 0;

        /// <summary>
        /// Seeded from the clock ticks cast to int; it drives the free-access percentage draw.
        /// </summary>
        static Random RND = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Loads the remote app settings and applies them
        /// </summary>
        public async static void RefreshSettings()
        {
            // The method is async void, so callers cannot await it and learn of completion only
            // through the SettingsLoaded message; every exception is caught below.
            try
            {
                var list = await CVDataClient.GetSettingsStartingWith("CT2_");

                // Retries once after one second; if the second fetch is also null, no field
                // changes and no message is sent.
                if(list == null)
                {
                    await Task.Delay(1000); //Wait a second and try again.
                    list = await CVDataClient.GetSettingsStartingWith("CT2_");
                }

                if (list != null)
                {
                    var wasFree = false;

                    var askToUpgradeObj = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_AskToUpgrade.AsSetting());
                    if (askToUpgradeObj != null)
                    {
                        try
                        {
                            // Dots are stripped and the digits compared as integers, e.g. remote
                            // "1.2.4" gives 124 and current "1.2.3" gives 123, so 124 > 123 shows
                            // the upgrade prompt; a parse failure is swallowed by the empty catch.
                            var v1 = int.Parse(askToUpgradeObj.Value.Replace(".", ""));
                            var v2 = int.Parse(VersionTracking.CurrentVersion.Replace(".", ""));

                            if (v1 > v2)
                            {
                                await Utilities.ShowMessageAsync(Translation.AppRes.v1Pleaseupgradetolatestversion,
                                                     Translation.AppRes.v1Thereisanewappversion, "Ok");
                                Analytics.TrackEvent("Version Upgrade Message");
                            }

                        }
                        catch { }
                    }

                    // A missing setting falls back through ?? to the same default the field starts
                    // with.
                    LimitContacts = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_LimitContacts.AsSetting())?.Value.AsInteger() ?? 10;
                    LimitFilesNum = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_LimitFilesNo.AsSetting())?.Value.AsInteger() ?? 5;
                    LimitFileSize = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_LimitFileSize.AsSetting())?.Value.AsInteger() ?? 5;

                    // With the default 0, RND.Next(100) returns 0 to 99 and is never below 0, so
                    // nobody is unlocked; with 25, draws 0 to 24 unlock, about one user in four.
                    var freepercent = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_FreePercent.AsSetting())?.Value.AsInteger() ?? 0;

                    //Free Change Random test
                    if (RND.Next(100) < freepercent)
                    {
                        // Writing the cache entry directly makes the next CVBilling.IsUnlocked
                        // call report the full product as owned without asking the store.
                        await SecureStorage.SetAsync("SS" + Constants.ProductID.unlockunlimitedall, "true");
                        wasFree = true;
                    }

                    //Free Country full access test
                    var pc = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_PaidCountries.AsSetting())?.Value;
                    if (pc != null)
                    {
                        var paidCountries = pc.Split(',');
                        // The setting is a comma-separated list of region names compared with
                        // RegionInfo.CurrentRegion.Name; a region absent from the list, or
                        // TestModeFree, gets full access.
                        if (!paidCountries.Contains(RegionInfo.CurrentRegion.Name) || Constants.TestModeFree)
                        {
                            await SecureStorage.SetAsync("SS" + Constants.ProductID.unlockunlimitedall, "true");
                            wasFree = true;
                        }
                    }
                    else if (Constants.TestModeFree)
                    {
                        await SecureStorage.SetAsync("SS" + Constants.ProductID.unlockunlimitedall, "true");
                        wasFree = true;
                    }
                    
                    // Matching is case-insensitive through ToLower; a missing setting or any value
                    // other than "true" gives false.
                    ShowAds = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_ShowAds.AsSetting())?.Value?.ToLower() == "true";
                    ShowRateOnHome = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_ShowRateOnHome.AsSetting())?.Value?.ToLower() == "true";
                    ShowCatForContacts = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_ShowCatForContacts.AsSetting())?.Value?.ToLower() == "true";
                    ShowCatForFiles = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_ShowCatForFiles.AsSetting())?.Value?.ToLower() == "true";

                    UseFAN = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_UseFAN.AsSetting())?.Value?.ToLower() == "true";
                    CollectReviews = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_CollectReviews.AsSetting())?.Value?.ToLower() == "true";
                    // Reviews are collected only when free access was granted during this refresh.
                    CollectReviews = CollectReviews & wasFree;

                    ExtensiveErrorLog = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_ExtensiveErrorLog.AsSetting())?.Value?.ToLower() == "true";
                    AdsGraceMinutes = list.FirstOrDefault(x => x.SettingID == Constants.Settings.CT2_XXX_AdsGraceMinutes.AsSetting())?.Value.AsInteger() ?? 0;

                    // Assigned after all grant checks, so WasFree reflects only grants made in
                    // this refresh.
                    WasFree = wasFree;

                    var evProps = new Dictionary<string, string>();
                    evProps.Add("Unlocked", wasFree.ToString());
                    evProps.Add("CollectReviews", CollectReviews.ToString());
                    evProps.Add("Contacts Limit", LimitContacts.ToString());
                    evProps.Add("File Limit", LimitFilesNum.ToString());
                    evProps.Add("File Size Limit", LimitFileSize.ToString());

                    Analytics.TrackEvent("Settings applied", evProps);

                    // MessagingCenter matches on the sender type, so subscribers must subscribe
                    // with BaseVM as the sender to receive this.
                    MessagingCenter.Send(new ViewModels.BaseVM(), Constants.MSGS.SettingsLoaded.ToString());
                }

                list = null;
            }
            catch (Exception ex)
            {
                // Fields assigned before the failure keep their new values; the rest keep their
                // previous ones.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, Utilities.ErrorInfo());
            }
        }
    }
}
