/*
 * Limits screen of the send flow. OnInit fills the three limit labels from SettingsProvider,
 * Upgrade opens the purchase page as a modal, and Restore asks CVBilling about each product in
 * turn. CreateView must run before OnInit, which writes to the view's labels. NextPage must be set
 * before Next is pressed, because OnNext passes it on unchecked.
 */
using System;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.Helpers.Utils;
using ContactTransfer2.Translation;
using ContactTransfer2.ViewModels.Modals;
using ContactTransfer2.Views.Components;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using static ContactTransfer2.Helpers.Constants;

namespace ContactTransfer2.ViewModels
{
    /// <summary>
    /// Shown to a user who has not bought the unlock: the free limits, Upgrade Now and Restore.
    /// Next goes on to NextPage with the limits in force, Back returns to SenderVM.
    /// </summary>
    public class LimitationVM : ViewBaseVM, IBaseVM
    {
        LimitationView _view;
        MainPageVM _mainVM;

        public IBaseVM NextPage { get; set; }
        public IAsyncCommand<Button> UpgradeCmd { get; set; }
        public IAsyncCommand RestoreCmd { get; set; }

        public LimitationVM()
        {
            UpgradeCmd = new AsyncCommand<Button>(Upgrade);
            RestoreCmd = new AsyncCommand(Restore);
        }

        public View CreateView()
        {
            _view = new LimitationView(this);
            return _view;
        }

        public void OnInit(MainPageVM mainVM)
        {
            mainVM._Page.MainNav.EnableNext(true);
            mainVM._Page.MainNav.EnableBack(true);
            _mainVM = mainVM;

            // The resource texts carry the default limits, which are swapped for the configured ones.
            _view.lblLimit1.Text = AppRes.v1Maximumof10contactspertransfer.Replace("10", $"{SettingsProvider.LimitContacts}");
            // For example, with LimitFilesNum 20, each "5" in the text becomes "20".
            _view.lblLimit2.Text = AppRes.v1Maximumof5filespertransfer.Replace("5", $"{SettingsProvider.LimitFilesNum}");
            _view.lblLimit3.Text = AppRes.v1Maximumof5MegaByteperfile.Replace("5", $"{SettingsProvider.LimitFileSize}");

            ViewName = "Limitation";
            ViewMeta = "";
            StartTime = DateTime.Now;
        }

        public void OnNext(MainPageVM mainVM)
        {
            mainVM.GotoViewModel(NextPage);
        }

        public void OnBack(MainPageVM mainVM)
        {
            mainVM.GotoViewModel(SenderVM);
        }

        async Task Upgrade(Button sender)
        {
            // The button is disabled for a second, so a double tap opens the upgrade page only
            // once.
            if (sender != null)
                Utilities.PreventButtonClickFor(sender, 1000);
            Analytics.TrackEvent("Limitation Upgrade pressed");
            await _mainVM._Page.Navigation.PushModalAsync(new UpgradePageVM().GetView());
        }

        async Task Restore()
        {
            bool anythingRestored = false;
            // Every product is checked, even after one is found, so each purchase gets restored.
            // The |= keeps true once any check has returned it.
            foreach (var product in new[] { ProductID.unlockunlimitedall, ProductID.unlockunlimitedcontacts, ProductID.unlockunlimitedfiles })
                anythingRestored |= await CVBilling.CheckPurchase(product.ToString());

            // When nothing is restored the user sees no message, and the Restore event is tracked
            // either way.
            if (anythingRestored)
                await Utilities.ShowMessageAsync(AppRes.v2Purchasedserviceswererestored, AppRes.v2Success, AppRes.v1Ok);
            Analytics.TrackEvent("Restore");
        }
    }
}
