/*
 * Tracks which in-app products the user owns and caches each result as a "true" entry under "SS"
 * plus the product ID in SecureStorage. UpdateState asks IsUnlocked for each of the three product
 * IDs, stores the results in the nullable static flags and derives IsFullyUnlocked. IsUnlocked
 * reads the cached entry and queries the store through CheckPurchase and WasItemPurchased only
 * when no entry exists. MakePurchase and CheckPurchase write "true" into that same cache once the
 * store confirms ownership, so later checks skip the store. ShowAdOk reads the flags
 * synchronously, so it sees null flags until UpdateState has run.
 */
using Plugin.InAppBilling;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ContactTransfer2.Helpers.Utils
{
    public static class CVBilling
    {
        public static bool IsFullyUnlocked { get; set; }
        /// <summary>
        /// These stay null until UpdateState assigns them; ShowAdOk compares them with == true, so
        /// null counts as not owned.
        /// </summary>
        public static bool? unlockunlimitedAll { get; set; }
        public static bool? unlockunlimitedContacts { get; set; }
        public static bool? unlockunlimitedFiles { get; set; }


        #region Fixed Versions
        public static async Task UpdateState()
        {
            bool all = await IsUnlocked(Constants.ProductID.unlockunlimitedall.ToString());
            bool contacts = await IsUnlocked(Constants.ProductID.unlockunlimitedcontacts.ToString());
            bool files = await IsUnlocked(Constants.ProductID.unlockunlimitedfiles.ToString());

            unlockunlimitedAll = all;
            unlockunlimitedContacts = contacts;
            unlockunlimitedFiles = files;

            // Example: all false, contacts true and files true gives true; contacts true and files
            // false gives false.
            IsFullyUnlocked = all || (contacts && files);
        }

        public static async Task<bool> CalledToReview2()
        {
            // A key that was never set returns null, which is not equal to "true", so the flag
            // reads as false.
            return (await SecureStorage.GetAsync("CalledToReview2") == "true");
        }
        public static async Task SetCalledToReview2(bool val)
        {
            // bool.ToString yields "True" or "False"; lower-casing makes it match the "true"
            // comparison in the getter.
            await SecureStorage.SetAsync("CalledToReview2", val.ToString().ToLower());
        }

        public static async Task<bool> HomeRated()
        {
            return await SecureStorage.GetAsync("HomeRated3") == "true";
        }
        public static async Task SetHomeRated(bool val)
        {
            await SecureStorage.SetAsync("HomeRated3", val.ToString().ToLower());
        }


        public static async Task<bool> AppUsed()
        {
            return await SecureStorage.GetAsync("AppUsed") == "true";
        }
        public static async Task SetAppUsed(bool val)
        {
            await SecureStorage.SetAsync("AppUsed", val.ToString().ToLower());
        }

        /// <summary>
        /// SecureStorage required. So a simpler sync version of ShowAd is possible
        /// </summary>
        public static bool ShowAdOk()
        {
            // WasFree is set by SettingsProvider.RefreshSettings when it grants free access; in
            // that case ads are allowed whatever the product flags say.
            if (SettingsProvider.WasFree) return true;

            // Ads are off as soon as any single product is owned, not only on full unlock.
            return !(unlockunlimitedAll == true || unlockunlimitedContacts == true
                || unlockunlimitedFiles == true);
        }

        /// <summary>
        /// This function is cached with SecureStorage
        /// </summary>
        public static async Task<bool> IsUnlocked(string prodID)
        {
            if (Constants.TestMode) return true;

            var o = await SecureStorage.GetAsync("SS" + prodID);

            // Only a missing entry reaches the store; CheckPurchase writes only "true", so a
            // product that is not owned keeps no entry and is queried again on each call.
            if (o == null) return await CheckPurchase(prodID);

            return o == ("true");
        }

        /// <summary>
        /// This function is cached with SecureStorage
        /// </summary>
        public static async Task<bool> MakePurchase(string prodID)
        {
            if (Constants.TestMode)
            {
                // TestMode caches the purchase and reports success without contacting the store.
                await SecureStorage.SetAsync("SS" + prodID, "true");
                return true;
            }

            if (!CrossInAppBilling.IsSupported) return false;

            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    return false;
                }

                var purchase = await billing.PurchaseAsync(prodID, ItemType.InAppPurchase);

                //Possibility that a null came through.
                if (purchase == null)
                {
                    return false;
                }
                else if (purchase.State == PurchaseState.Purchased)
                {
                    // The transaction is finalized before the cache is written; a purchase in any
                    // other state falls through to the final return false.
                    await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.TransactionIdentifier);
                    await SecureStorage.SetAsync("SS" + prodID, "true");
                    return true;
                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                // A purchase exception is logged and falls through to return false, while other
                // exceptions return false directly.
                Utilities.Log("Error: " + ex);
            }
            catch (Exception ex) //Something else has gone wrong, log it
            {
                Utilities.Log("Issue connecting: " + ex);
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the connection opened
                // above is always closed.
                await billing.DisconnectAsync();
            }

            return false;
        }

        /// <summary>
        /// Checks if this item is already purchased, and use this as the check function on app startup
        /// </summary>
        /// <param name="prodID"></param>
        public static async Task<bool> CheckPurchase(string prodID)
        {
            if (Constants.TestMode)
            {
                await SecureStorage.SetAsync("SS" + prodID, "true");
                return true;
            }

            //Google will not trigger MakePurchase if already purchased!
            var yes = await WasItemPurchased(prodID);
            // Only a positive result is cached; a negative one leaves the entry missing.
            if (yes) await SecureStorage.SetAsync("SS" + prodID, "true");
            return yes;
        }

        private static async Task<bool> WasItemPurchased(string productId)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    return false;
                }

                //check purchases
                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                //check for null just in-case
                if (purchases?.Any(p => p.ProductId == productId &&
                p.State == PurchaseState.Purchased) == true)
                {
                    //user has already purchased this
                    return true;
                }

                return false;
            }
            catch (InAppBillingPurchaseException pex)
            {
                Utilities.Log("Error: " + pex);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Disconnects on every path, including the early returns and both catches.
                await billing.DisconnectAsync();
            }

            // Reached only after one of the exceptions was caught.
            return false;
        }



        #endregion
    }
}
