/*
 * Shows a screen that invites the user to rate the app through RateCMD, which opens the platform's
 * store page. Next passes the flow on to Target and Back returns to SenderVM. OnInit stores the
 * host and records that the review request was shown before it enables both buttons. OnBack and
 * OnNext use that stored host, so OnInit must come first.
 */
using ContactTransfer2.Helpers;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Models;
using ContactTransfer2.Views;
using ContactTransfer2.Views.Components;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    public class CatVM : ViewBaseVM, IBaseVM
    {
        public IBaseVM Target { get; set; }

        public ICommand RateCMD
        {
            // A new Command is built on every read of this property.
            get => new Command(Rate);
        }

        static void Rate(object obj)
        {
            try
            {
                Analytics.TrackEvent("Rating by cat");


                // Any platform other than Android gets the App Store link.
                if (Device.RuntimePlatform == "Android")
                {
                    _ = Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=YOUR_APP_PACKAGE"));
                }
                else
                {
                    _ = Launcher.OpenAsync(new Uri("https://itunes.apple.com/us/app/apple-store/idYOUR_APP_ID?mt=8"));
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        CatView _view;
        public View CreateView()
        {
            _view = new CatView(this);
            return _view;
        }

        public void OnBack(MainPageVM mainVM)
        {
            _mainVM.GotoViewModel(SenderVM);
        }

        public async void OnInit(MainPageVM mainVM)
        {
            
            _mainVM = mainVM;
            // The navigation buttons are enabled only after this call completes.
            await CVBilling.SetCalledToReview2(true);
            mainVM._Page.MainNav.EnableNext(true);
            mainVM._Page.MainNav.EnableBack(true);
            Analytics.TrackEvent("Entering Cat");

        }

        MainPageVM _mainVM;

        public void OnNext(MainPageVM mainVM)
        {
            _mainVM.GotoViewModel(Target);
        }
    }
}
