/*
 * Drives the phone app through PhoneHost with text commands (tap, answer, pick, type, sleep,
 * resume) and checks its screen text, its events (opened addresses and the "[ad]" marker), the
 * analytics log and the files in the phone's folder. Starting a second PhoneHost on a kept folder
 * acts as a restart, which is how the rating and ads tests check what the app stored. The billing
 * test skips the phone and calls CVBilling directly after pointing Xamarin.Essentials at a fresh
 * folder. CrossInAppBilling.Current is static, so a purchase recorded there stays for the rest of
 * the test process.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ContactTransfer2.Helpers.Utils;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xunit;

namespace ContactTransfer2.Tests
{
    public class AppTests
    {
        /// <summary>
        /// Reflection name of a nested type: the '+' separates BaseVM from its nested Statics
        /// class, and phone.Static reads a static member of it by name.
        /// </summary>
        const string Statics = "ContactTransfer2.ViewModels.BaseVM+Statics";

        static void Logged(PhoneHost phone, string line)
        {
            // Waits up to about 10 seconds (100 tries of 100 ms) for the line to reach
            // analytics.log, then asserts, so a line that never comes fails with the log's text
            // instead of hanging.
            for (int i = 0; i < 100 && !phone.FileText("analytics.log").Contains(line); i++)
                System.Threading.Thread.Sleep(100);
            Assert.Contains(line, phone.FileText("analytics.log"));
        }

        [Fact]
        public void Upgrade_ShowsTheLimits_BillingDeclines_RestoreFindsNothing_PrivacyPolicyOpens_BackCloses()
        {
            // The address book is written first because the flow at the end picks a contact before
            // it can reach the limitation screen.
            using var phone = new PhoneHost(prepare: ContactTests.Book);
            phone.Run("tap btnApp");
            phone.Shows("== UpgradePage ==");
            phone.Shows("Currently limited to sending 3 contacts per transfer.");
            phone.Shows("Currently limited to sending 2 files and maximum 1 MB file.");

            // None of the three buttons can unlock anything, since every purchase is declined
            // here; only the last tap is checked, through its analytics line.
            phone.Run("tap btnContacts", "tap btnFiles", "tap btnAll");
            Logged(phone, "Event UnlockAll pressed");
            phone.Run("tap RESTORE PURCHASE");
            Logged(phone, "Event Restore");
            // Restore finds no purchase, so the page keeps showing the price and raises no alert.
            Assert.DoesNotContain("PURCHASED", phone.Screen);
            Assert.DoesNotContain("ALERT", phone.Screen);
            Assert.Contains("$0.99", phone.Screen);

            phone.Run("tap Privacy Policy");
            Assert.Contains("http://apps.example/w1/index.php/direct-transfer-contacts-files-privacy-policy/", phone.Events);
            phone.Run("tap Back");
            phone.Shows("[btnApp]");
            Assert.DoesNotContain("UpgradePage", phone.Screen);

            // The limitation screen's UPGRADE NOW opens the same page.
            phone.Run("tap CONTACTS", "tap SEND", "tap Next", "answer Allow", "pick 0", "tap Next", "tap Upgrade NOW");
            phone.Shows("== UpgradePage ==");
        }

        [Fact]
        public void RateOnHome_OpensTheStore_AndIsNotOfferedAgain()
        {
            string folder;
            using (var phone = new PhoneHost())
            {
                phone.Run("tap Rate This App");
                phone.Shows("Privacy Policy");
                // Rating opens the store address, and the button disappears at once.
                Assert.Contains("https://play.google.com/store/apps/details?id=YOUR_APP_PACKAGE", phone.Events);
                Assert.DoesNotContain("Rate This App", phone.Screen);
                folder = phone.Folder;
            }
            // Same folder, new start: the button staying hidden shows the choice was stored in the
            // folder, not only held in memory.
            using (var again = new PhoneHost(folder))
            {
                again.Shows("Privacy Policy");
                Assert.DoesNotContain("Rate This App", again.Screen);
            }
        }

        [Fact]
        public void Help_ShowsTheScreensHelp_AndIsHiddenWhereThereIsNone()
        {
            using var phone = new PhoneHost(prepare: ContactTests.Book);
            phone.Run("tap btnHelp");
            phone.Shows("ALERT Welcome to Direct Transfer: This is first page of the app to start a transfer.");
            phone.Run("answer Ok", "tap CONTACTS", "tap btnHelp");
            phone.Shows("ALERT SEND OR RECEIVE: If this is the sending phone choose SEND.");
            phone.Run("answer Ok", "tap SEND");
            phone.Shows("Please allow this app to access your contacts");
            // The permission screen offers no help button, while Home, Send or Receive and the
            // sending-method screen do.
            Assert.DoesNotContain("[btnHelp]", phone.Screen);
            phone.Run("tap Back");
            ContactTests.PickFourAndGoToSendMethod(phone);
            phone.Run("tap btnHelp");
            phone.Shows("ALERT Select Sending Method: You can Send contacts in two ways:");
        }

        [Fact]
        public void Sleep_RecordsTheTimeOnTheCurrentScreen_ExceptWhilePickingFiles()
        {
            using var phone = new PhoneHost(prepare: FileTests.Pictures);
            phone.Shows("Privacy Policy");
            // The list is fetched once and its count read again after the commands, so the test
            // relies on the app adding to this same list object.
            var actions = (IList)phone.Static(Statics, "UserActions");
            int before = actions.Count;
            phone.Run("sleep", "resume");
            Assert.Equal(before + 1, actions.Count);
            // dynamic is used because the entry type is not referenced here; only its Page is
            // checked.
            Assert.Equal("Home", ((dynamic)actions[before]).Page);

            phone.Run("tap FILES", "tap Next", "answer Allow", "tap PHOTOS", "tap SEND", "tap SELECT PHOTOS");
            phone.Shows("PICKER");
            before = actions.Count;
            phone.Run("sleep", "resume");
            // With the photo picker open, a sleep and resume add no entry.
            Assert.Equal(before, actions.Count);
        }

        [Fact]
        public void Ads_AfterTheGracePeriod_AndOnlyWhileNothingIsUnlocked()
        {
            string folder;
            using (var first = new PhoneHost())
            {
                first.Run("tap btnHelp", "answer Ok");
                first.Shows("Privacy Policy");
                // First start: the help dialog closes without an ad, as the app is still inside
                // its grace period.
                Assert.DoesNotContain("[ad]", first.Events);
                folder = first.Folder;
            }
            // A later start counts the app as started an hour ago, past the 5 minutes of settings.json.
            using (var later = new PhoneHost(folder))
            {
                later.Run("tap btnHelp", "answer Ok");
                later.Shows("Privacy Policy");
                Assert.Contains("[ad]", later.Events);
            }
            // Unlock state is read from secure storage under "SS" plus the product id; unlocking
            // contacts alone is enough to stop the ads.
            File.WriteAllText(Path.Combine(folder, "securestorage.json"), "{\"SSunlockunlimitedcontacts\": \"true\"}");
            using (var unlocked = new PhoneHost(folder))
            {
                unlocked.Run("tap btnHelp", "answer Ok");
                unlocked.Shows("Privacy Policy");
                Assert.DoesNotContain("[ad]", unlocked.Events);
            }
        }

        [Fact]
        public async Task Billing_UnlocksOnlyWhatWasBought_AndStoresIt()
        {
            // A fresh folder per run, so secure storage starts with no unlock keys; opened
            // addresses are ignored.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ct2-billing-" + Guid.NewGuid().ToString("N"))).FullName;
            Platform.Init(folder, _ => { });

            // The purchase is declined by throwing, and MakePurchase reports false instead of
            // passing the exception on.
            Assert.False(await CVBilling.MakePurchase("unlockunlimitedall"));
            Assert.False(await CVBilling.IsUnlocked("unlockunlimitedall"));
            Assert.Null(await SecureStorage.GetAsync("SSunlockunlimitedall"));

            // IsUnlocked finds the recorded purchase and stores "true" under "SS" plus its id, so
            // later checks need no billing call.
            CrossInAppBilling.Current.RecordPurchase("unlockunlimitedfiles");
            Assert.True(await CVBilling.IsUnlocked("unlockunlimitedfiles"));
            Assert.Equal("true", await SecureStorage.GetAsync("SSunlockunlimitedfiles"));
            await CVBilling.UpdateState();
            // Files alone is not a full unlock.
            Assert.False(CVBilling.IsFullyUnlocked);

            await SecureStorage.SetAsync("SSunlockunlimitedcontacts", "true");
            await CVBilling.UpdateState();
            // Contacts plus files counts as fully unlocked although "unlockunlimitedall" was never
            // bought, and that turns ads off.
            Assert.True(CVBilling.IsFullyUnlocked);
            Assert.False(CVBilling.ShowAdOk());
        }
    }
}
