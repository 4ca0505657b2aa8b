/*
 * Holds the welcome screen until settings have loaded. OnInit subscribes to the settings-loaded
 * message, disables the contacts and files buttons on the main page, and then asks
 * SettingsProvider to refresh. The handler unsubscribes before moving to HomeVM, so it acts only
 * once.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Humanizer;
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
using Microsoft.AppCenter.Analytics;

namespace ContactTransfer2.ViewModels
{
    public class WelcomeVM : ViewBaseVM, IBaseVM
    {
        Views.Components.WelcomeView _view;

        public View CreateView()
        {
            _view = new Views.Components.WelcomeView(this);
            return _view;
        }

        public void OnBack(MainPageVM mainVM)
        {
        }

        public void OnInit(MainPageVM mainVM)
        {
            // The subscription is made before the refresh at the end of OnInit, so a message sent
            // during the refresh is not missed.
            MessagingCenter.Subscribe<BaseVM>(this, MSGS.SettingsLoaded.ToString(), (sender) =>
            {
                Utilities.Log("Settings loaded going to Home...");
                MessagingCenter.Unsubscribe<BaseVM>(this, MSGS.SettingsLoaded.ToString());
                mainVM.GotoViewModel(new HomeVM());
            });

            // Both buttons stay disabled here; this view model never enables them again.
            mainVM._Page.btnContacts.IsEnabled = false;
            mainVM._Page.btnFiles.IsEnabled = false;

            SettingsProvider.RefreshSettings();
        }

        public void OnNext(MainPageVM mainVM)
        {
        }
    }
}
