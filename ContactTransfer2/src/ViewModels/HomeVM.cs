using System;
using System.Windows.Input;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Translation;
using ContactTransfer2.ViewModels.Modals;
using ContactTransfer2.Views.Components;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    /// <summary>
    /// Home screen: Contacts and Files are enabled again, the upgrade button shows while the app is
    /// not fully unlocked, and the rate button while the settings ask for it and the user has not rated.
    /// </summary>
    public class HomeVM : ViewBaseVM, IBaseVM
    {
        HomeView _view;
        MainPageVM _mainVM;

        public ICommand UpgradeCmd => new Command(Upgrade);
        public ICommand RateCMD => new Command(Rate);
        public ICommand PPCmd => new Command(PrivacyPolicy);

        public View CreateView()
        {
            _view = new HomeView(this);
            return _view;
        }

        public async void OnInit(MainPageVM mainVM)
        {
            mainVM._Page.MainNav.EnableNext(false);
            mainVM._Page.MainNav.EnableBack(false);
            mainVM._Page.btnContacts.IsEnabled = true;
            mainVM._Page.btnFiles.IsEnabled = true;
            _mainVM = mainVM;
            ViewName = "Home";
            ViewMeta = "";
            StartTime = DateTime.Now;

            HelpTitle = AppRes.v6WelcomeToDirectTransfer;
            HelpMessage = AppRes.v6Thisisfirstpageoftheapptostart;

            _view.btnApp.IsVisible = !CVBilling.IsFullyUnlocked;
            _view.gridRate.IsVisible = SettingsProvider.ShowRateOnHome && !await CVBilling.HomeRated();
        }

        async void Upgrade(object sender)
        {
            if (sender != null)
                Utilities.PreventButtonClickFor((Button)sender, 1000);
            Analytics.TrackEvent("Home Upgrade pressed");
            await _mainVM._Page.Navigation.PushModalAsync(new UpgradePageVM().GetView());
        }

        /// <summary>
        /// Opens the store page and records that the user was asked, so the button is not shown again.
        /// </summary>
        async void Rate(object sender)
        {
            Analytics.TrackEvent("Rating from Home");
            if (Device.RuntimePlatform == Device.Android)
                await Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=YOUR_APP_PACKAGE"));
            else
                await Launcher.OpenAsync(new Uri("https://itunes.apple.com/us/app/apple-store/idYOUR_APP_ID?mt=8"));
            await CVBilling.SetHomeRated(true);
            _view.gridRate.IsVisible = false;
        }

        void PrivacyPolicy(object sender)
        {
            Analytics.TrackEvent("Privacy Policy");
            Device.OpenUri(new Uri("http://apps.example/w1/index.php/direct-transfer-contacts-files-privacy-policy/"));
        }

        public void OnNext(MainPageVM mainVM)
        {
        }

        public void OnBack(MainPageVM mainVM)
        {
        }
    }
}
