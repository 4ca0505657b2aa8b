/*
 * Boots the Android side of the app as its launcher activity and routes platform callbacks into
 * the shared Forms code. OnCreate sets the static Current first, because ad setup, the
 * notification channel and the Play Services check all read it. It then starts AdMob, Firebase,
 * Xamarin.Essentials, the Facebook Audience Network, in-app billing, Forms, image caching and AWS
 * logging before loading App. State is shared through static AdsService fields: ad setup stores
 * the AdMob interstitial, the Facebook ad callbacks move LastAdShown, and the installer check sets
 * AllowAds. Permission and activity results are forwarded to Essentials, MessagingCenter
 * subscribers and PhotoUtils.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Gms.Common;
using Android.Gms.Tasks;
using Android.Util;
using Android.Content;
using Android.Gms.Ads;

using Amazon;
using Amazon.Util;

using ContactTransfer2.Droid.Services;
using ContactTransfer2.Helpers;
using ContactTransfer2.Models;
using Firebase.Iid;
using FFImageLoading.Forms.Platform;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xamarin.Facebook.Ads;
using Xamarin.Forms;

namespace ContactTransfer2.Droid
{
    /// <summary>
    /// The activity is locked to portrait and handles screen-size and orientation changes itself,
    /// so Android does not recreate it and rerun OnCreate when those change.
    /// </summary>
    [Activity(Label = "Direct Transfer", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IOnSuccessListener, IInterstitialAdListener
    {
        /// <summary>
        /// Notifications posted on API 26 and later must use this same id, because it names the
        /// channel that CreateNotificationChannel registers.
        /// </summary>
        internal static readonly string CHANNEL_ID = "transfer_contacts_channel";
        internal static readonly int NOTIFICATION_ID = 100;
        public static string TAG = "TC2";
        /// <summary>
        /// Set at the start of OnCreate, before anything else in this class reads it.
        /// </summary>
        public static Android.App.Activity Current { get; internal set; }
        /// <summary>
        /// Stays null until the Firebase success callback fills it in, so readers may see null
        /// early in start-up.
        /// </summary>
        public string FCMToken { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Both layouts are assigned before base.OnCreate, which is when FormsAppCompatActivity
            // reads them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            Current = this;

            InitAds();

            base.OnCreate(savedInstanceState);
            CreateNotificationChannel();
            IsPlayServicesAvailable();

            // The result arrives later through OnSuccess on this activity, which is why the class
            // implements IOnSuccessListener.
            FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(this);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            AudienceNetworkAds.Initialize(this);

            InitIAP();

            // Forms must be initialised before LoadApplication builds App.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            CachedImageRenderer.Init(true);

            AWSConfigs.LoggingConfig.LogMetrics = false;
            AWSConfigs.LoggingConfig.LogResponses = ResponseLoggingOption.OnError;
            AWSConfigs.LoggingConfig.LogMetricsFormat = LogMetricsFormatOption.JSON;
            AWSConfigs.LoggingConfig.LogTo = LoggingOptions.SystemDiagnostics;
            AWSConfigs.AWSRegion = "us-west-2";

            LoadApplication(new App());

            // Dates the last ad three minutes in the past, so any interval check in AdsService
            // treats start-up as three minutes after an ad.
            AdsService.LastAdShown = DateTime.Now.AddMinutes(-3);

            // Ads are allowed only when the installer check passes; on any exception it returns
            // false and ads stay off.
            AdsService.AllowAds = VerifyInstallerID();
        }

        /// <summary>
        /// Runs fire-and-forget from OnCreate, so start-up does not wait for billing. Exceptions
        /// here, such as billing being unavailable, are reported and swallowed. The connection
        /// stays open only while a deferred purchase exists, so the update callback can finalize
        /// it later.
        /// </summary>
        public static async void InitIAP()
        {
            try
            {
                await CrossInAppBilling.Current.ConnectAsync();

                var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(Plugin.InAppBilling.ItemType.InAppPurchase);

                // Purchases can come back null, which is handled the same as having no deferred
                // purchase.
                if(purchases != null && purchases.Any(p => p.State == Plugin.InAppBilling.PurchaseState.Deferred))
                {
                    // The handler finalizes every purchase in the update, not only the ones that
                    // were deferred.
                    InAppBillingImplementation.OnAndroidPurchasesUpdated = async (billingResult, updatedPurchases) =>
                    {
                        await CrossInAppBilling.Current.FinalizePurchaseAsync(updatedPurchases.Select(p => p.TransactionIdentifier).ToArray());
                    };
                }
                else
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns true only when the installing package is one of the two listed names. A null
        /// installer name never matches. The name is sent to analytics on every call.
        /// </summary>
        bool VerifyInstallerID()
        {
            try
            {
                var validInstallers = new List<string>() { "com.android.vending", "com.google.android.feedback" };
                var installer = this.PackageManager.GetInstallerPackageName(this.PackageName);
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Installer " + installer);
                return validInstallers.Contains(installer);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Initialises AdMob and starts loading one interstitial into the static AdsService field;
        /// nothing here shows it.
        /// </summary>
        void InitAds()
        {
            MobileAds.Initialize(ApplicationContext, Constants.Ads.AdmobAppID);

            AdsService.mInterstitialAd = new InterstitialAd(Current);
            AdsService.mInterstitialAd.AdUnitId = Constants.Ads.AdmobInterstitial;
            AdsService.mInterstitialAd.LoadAd(new AdRequest.Builder().Build());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials gets the result first, so permission requests it is waiting on can
            // finish.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Sends one message for the request, carrying only the request code.
            if (permissions.Length > 0)
            {
                // Subscribers get the message whether the permission was granted or denied,
                // because grantResults is not read. An interrupted request with empty arrays sends
                // nothing.
                MessagingCenter.Send(new PermissionMSG { Code = requestCode }, Constants.MSGS.PermissionGranted.ToString());
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Every activity result reaches PhotoUtils along with its request code.
            PhotoUtils.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Returns true only when Play Services reports Success; OnCreate ignores the result.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(MainActivity.Current);
            if (resultCode != ConnectionResult.Success)
            {
                string error = "";
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    error = GoogleApiAvailability.Instance.GetErrorString(resultCode);
                else
                {
                    error = "This device is not supported";
                }
                return false;
            }
            else return true;
        }

        void CreateNotificationChannel()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt < 26)
            {
                // Notification channels are new in API 26 (and not a part of the support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            var channel = new NotificationChannel(CHANNEL_ID, "TC2 Notifications", NotificationImportance.Default)
            {
                Description = "Transfer Contacts Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)MainActivity.Current.GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            // The token is read by calling getToken through Java reflection on the result object,
            // rather than by casting it to a typed result.
            var token = result.Class.GetMethod("getToken").Invoke(result).ToString();
            Log.Debug(TAG, "InstanceID token: " + token);

            FCMToken = token;
        }

        public void OnAdClicked(IAd p0)
        {
            // A click counts as a fresh ad display for the timing in AdsService.
            AdsService.LastAdShown = DateTime.Now;
        }

        public void OnAdLoaded(IAd p0)
        {
            try
            {
                // The Facebook interstitial is shown as soon as it loads. When Show returns true,
                // LastAdShown is set one minute in the past, not to the current time.
                if (AdsService.fbInterstitialAd.Show())
                {
                    AdsService.LastAdShown = DateTime.Now.AddMinutes(-1);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// This callback and the ones below do nothing, so a failed Facebook load leaves
        /// LastAdShown unchanged.
        /// </summary>
        public void OnError(IAd p0, AdError p1)
        {

        }

        public void OnInterstitialDismissed(IAd p0)
        {
        }

        public void OnInterstitialDisplayed(IAd p0)
        {
        }

        public void OnLoggingImpression(IAd p0)
        {
        }
    }
}
