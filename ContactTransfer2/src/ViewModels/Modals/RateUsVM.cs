/*
 * Shows a modal that asks the user to rate the app and closes it on either answer. The constructor
 * creates the two async commands, then builds the page from this view model, and GetView returns
 * that page for the caller to show. Yes opens the store page for the current platform and No does
 * not, but both store the rated flag in secure storage and then pop the modal.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Humanizer;
using ContactTransfer2.ViewModels.Modals;
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.Views.Modals;
using Microsoft.AppCenter.Crashes;
using static ContactTransfer2.Helpers.Constants;
using ContactTransfer2.DepServices;
using FFImageLoading.Forms;
using CVData.Contracts.Models.S3;
using ContactTransfer2.Helpers;
using ContactTransfer2.Models;
using ContactTransfer2.Translation;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Helpers.Extensions;
using Microsoft.AppCenter.Analytics;
using ContactTransfer2.Views.Components;

namespace ContactTransfer2.ViewModels.Modals
{
    public class RateUsVM
    {
        private RateUsPage _view;

        public IAsyncCommand<Button> YesCmd { get; private set; }
        public IAsyncCommand<Button> NoCmd { get; private set; }

        public RateUsVM()
        {
            // The commands are assigned before the page is built from this view model, so they
            // already exist when the page receives it.
            YesCmd = new AsyncCommand<Button>(Yes);
            NoCmd = new AsyncCommand<Button>(No);

            _view = new RateUsPage(this);
        }

        private async Task Yes(Button arg)
        {
            Analytics.TrackEvent("Yes to Rate App?");
            // A null button means the command ran without a button parameter, so no click blocking
            // is applied.
            if (arg != null)
                Utilities.PreventButtonClickFor(arg);
            // If the store page fails to open, the error is only reported, so the flag is still
            // stored and the modal still closes.
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                    await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID"));
                else
                    await Launcher.OpenAsync(new Uri("https://itunes.apple.com/us/app/apple-store/idYOUR_APPLE_APP_ID?mt=8"));
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            await SecureStorage.SetAsync(SS.Rated.ToString(), "true");
            await _view.Navigation.PopModalAsync();
        }
        private async Task No(Button arg)
        {
            Analytics.TrackEvent("No to Rate App?");

            if (arg != null)
                Utilities.PreventButtonClickFor(arg);
            // No writes the same flag as Yes, so declining also counts as having answered the
            // prompt.
            await SecureStorage.SetAsync(SS.Rated.ToString(), "true");
            await _view.Navigation.PopModalAsync();
        }

        public RateUsPage GetView()
            => _view;
    }
}
