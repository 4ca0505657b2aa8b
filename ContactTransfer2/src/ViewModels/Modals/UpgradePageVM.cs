/*
 * Drives the upgrade modal. The constructor wires each command, creates the UpgradePage bound to
 * this view model, and fills its limit labels from current settings. GetView hands that page to
 * whoever presents it. Purchase and restore commands go through CVBilling and then call
 * UpdateButtons. UpdateButtons re-queries each product's unlock state and marks purchased ones on
 * the page.
 */
using System;
using System.Threading.Tasks;
using static ContactTransfer2.Helpers.Constants;
using ContactTransfer2.Translation;
using ContactTransfer2.Views.Modals;
using AsyncAwaitBestPractices.MVVM;
using ContactTransfer2.Helpers.Utils;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;

namespace ContactTransfer2.ViewModels.Modals
{
    public class UpgradePageVM
    {
        public IAsyncCommand PPCmd { get; set; }
        public IAsyncCommand RestoreCmd { get; set; }
        public IAsyncCommand<Button> UnlockContactsCmd { get; set; }
        public IAsyncCommand<Button> UnlockFilesCmd { get; set; }
        public IAsyncCommand<Button> UnlockAllCmd { get; set; }
        public IAsyncCommand<Button> BackCmd { get; set; }

        #region Constructor
        /// <summary>
        /// The page this view model creates and controls directly through its named labels, boxes
        /// and buttons.
        /// </summary>
        UpgradePage _view;

        public UpgradePageVM()
        {
            UnlockContactsCmd = new AsyncCommand<Button>(UnlockContacts); 
            UnlockFilesCmd = new AsyncCommand<Button>(UnlockFiles); 
            UnlockAllCmd = new AsyncCommand<Button>(UnlockAll); 
            BackCmd = new AsyncCommand<Button>(Back); 
            PPCmd = new AsyncCommand(PrivacyPolicy);
            RestoreCmd = new AsyncCommand(Restore);

            // UpdateButtons and the label assignments below both dereference _view, so the page
            // must exist before them.
            _view = new UpgradePage(this);

            UpdateButtons();

            Analytics.TrackEvent("Showing Upgrade Modal");

            // Swaps every literal "10" in the localized text for the current limit. With
            // LimitContacts at 25, "10 contacts" reads "25 contacts". A translation without "10"
            // stays unchanged.
            _view.lblLimit1.Text = AppRes.v1Currentlylimitedtosending10contactspertransfer.Replace("10", $"{SettingsProvider.LimitContacts}");
            Utilities.Log(AppRes.v1Currentlylimitedtosending5filesandmaximum5MBfilethisupgradew);
            // Replaces "5 files" and "5 MB" separately. With LimitFilesNum 3 and LimitFileSize 20,
            // the label shows "3 files" and "20 MB".
            _view.lblLimit2.Text = AppRes.v1Currentlylimitedtosending5filesandmaximum5MBfilethisupgradew.Replace("5 files", $"{SettingsProvider.LimitFilesNum} files").Replace("5 MB", $"{SettingsProvider.LimitFileSize} MB");         

        }

        async Task Restore()
        {
            bool anythingRestored = false;
            // Uses |= instead of || so all three products are checked even after one succeeds. The
            // flag ends true if any check returns true.
            anythingRestored |= await CVBilling.CheckPurchase($"{ProductID.unlockunlimitedall}");
            anythingRestored |= await CVBilling.CheckPurchase($"{ProductID.unlockunlimitedcontacts}");
            anythingRestored |= await CVBilling.CheckPurchase($"{ProductID.unlockunlimitedfiles}");

            if (anythingRestored)
            {
                await Utilities.ShowMessageAsync(AppRes.v2Purchasedserviceswererestored, AppRes.v2Success, AppRes.v1Ok);
                // The success message and refresh happen only when at least one product was
                // restored.
                UpdateButtons();
            }

            Analytics.TrackEvent("Restore");
        }
        async Task PrivacyPolicy()
        {
            Analytics.TrackEvent("Privacy Policy");
            Device.OpenUri(new Uri("http://apps.example/w1/index.php/direct-transfer-contacts-files-privacy-policy/"));
        }

       

        void UpdateButtons()
        {
            // Control changes go through the main thread. The returned task is not awaited, so
            // callers go on before the labels change.
            Device.InvokeOnMainThreadAsync(async () =>
            {


                // Each product is checked on its own. Nothing here resets a control, so controls
                // only ever move toward the purchased state.
                if (await CVBilling.IsUnlocked($"{Helpers.Constants.ProductID.unlockunlimitedcontacts}"))
                {
                    _view.lblContacts.Text = AppRes.v1PURCHASED;
                    _view.lblContacts.FontSize = 10;
                    _view.lblContacts.TextColor = Color.Red;
                    _view.boxBtnContacts.IsVisible = false;
                    _view.btnContacts.IsEnabled = false;
                }

                if (await CVBilling.IsUnlocked($"{Helpers.Constants.ProductID.unlockunlimitedfiles}"))
                {
                    _view.lblFiles.Text = AppRes.v1PURCHASED;
                    _view.lblFiles.FontSize = 10;
                    _view.lblFiles.TextColor = Color.Red;
                    _view.boxBtnFiles.IsVisible = false;
                    _view.btnFiles.IsEnabled = false;
                }

                if (await CVBilling.IsUnlocked($"{Helpers.Constants.ProductID.unlockunlimitedall}"))
                {
                    _view.lblAll.Text = AppRes.v1PURCHASED;
                    _view.lblAll.FontSize = 10;
                    _view.lblAll.TextColor = Color.Red;
                    _view.boxBtnAll.IsVisible = false;
                    _view.btnAll.IsEnabled = false;
                }
            });
        }
        #endregion

        #region View
        async Task Back(Button sender)
        {
            // The command may run without a button parameter, so the click guard applies only when
            // a button was passed.
            if (sender != null)
                Utilities.PreventButtonClickFor(sender, 1000);

            await _view.Navigation.PopModalAsync();

        }


        async Task UnlockAll(Button sender)
        {
            if (sender != null)
                Utilities.PreventButtonClickFor(sender, 1000);

            // UpdateButtons runs once the purchase task completes, whatever its outcome, because
            // it reads unlock state back from CVBilling.
            await CVBilling.MakePurchase($"{ProductID.unlockunlimitedall}");

            UpdateButtons();

            Analytics.TrackEvent("UnlockAll pressed");
        }
        async Task UnlockFiles(Button sender)
        {
            if (sender != null)
                Utilities.PreventButtonClickFor(sender, 1000);

            await CVBilling.MakePurchase($"{ProductID.unlockunlimitedfiles}");

            UpdateButtons();

            Analytics.TrackEvent("UnlockFiles pressed");

        }
        async Task UnlockContacts(Button sender)
        {
            if (sender != null)
                Utilities.PreventButtonClickFor(sender, 1000);

            await CVBilling.MakePurchase($"{ProductID.unlockunlimitedcontacts}");

            UpdateButtons();

            Analytics.TrackEvent("UnlockContacts pressed");
        }
        #endregion

        /// <summary>
        /// Returns the single page created in the constructor for this view model.
        /// </summary>
        public UpgradePage GetView()
        {
            return _view;
        }
    }

}
