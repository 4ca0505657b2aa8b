/*
 * Entry point of the application: on construction it publishes itself as the shared instance,
 * starts version tracking and App Center analytics and crash reporting, and shows the main page.
 * On start it stores a start time chosen by whether this is the first launch of the current
 * version. On sleep it asks the main page view model to register its last state unless files are
 * being picked.
 */
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.ViewModels;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Multilingual;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static App Singleton { get; set; }
        public static DateTime StartTime { get; set; }

        public App()
        {
            InitializeComponent();
            Singleton = this;
            // Tracking must begin here so that OnStart can read IsFirstLaunchForCurrentVersion.
            VersionTracking.Track();

            AppCenter.Start("android={AppCenterAndroidSecret};" + "ios={AppCenterIosSecret}", typeof(Analytics), typeof(Crashes));
            AppCenter.SetEnabledAsync(true);
            // Set before the main page is built, so its translated strings resolve in the device
            // culture.
            ContactTransfer2.Translation.AppRes.Culture = CrossMultilingual.Current.DeviceCultureInfo;

            MainPage = new MainPage();
        }

        protected override async void OnStart()
        {
            // Handle when your app starts
            if (VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                StartTime = DateTime.Now;
            }
            else
            {
                // On later launches the time is pushed back an hour, so starting at 10:00 stores
                // 9:00.
                StartTime = DateTime.Now.AddMinutes(-60);
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            var properties = Utilities.ErrorInfo();
            try
            {
                // Registration is skipped while the file-picking flag is set.
                if (!BaseVM.Statics.PickingFiles)
                    MainPageVM.Singleton.RegisterLast();
            }
            catch (Exception ex)
            {
                // Any failure is reported with the error properties gathered before the try.
                Crashes.TrackError(ex, properties);
                BaseVM.Statics.UserActions.Clear(); //When the action registry is not reset, and app gets closed, on WPF or XDT, every thing behaves abnormal
            }
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
