/*
 * Holds the app's fixed values: build switches, the CVData and AWS endpoints, ad unit ids and
 * permission request codes. It also holds the enums that name messages, stored keys, purchasable
 * products, server settings and file kinds.
 */
namespace ContactTransfer2.Helpers
{
    public static class Constants
    {
        // The purchase and free-access checks stay in force: none of these switches is on.
        public const bool TestMode = false;
        public const bool TestModeFree = false;
        public const bool IsDev = false;
        public const bool OptimizedMode = false;

        /// <summary>
        /// CVDataClient uses this only when the CVDATA_URL environment variable is unset, and trims
        /// trailing slashes before adding one.
        /// </summary>
        public const string CVDataURL = "https://cvdata.example/api/";
        public const string AWSIdentityPoolID = "us-west-2:00000000-0000-0000-0000-000000000000";
        public const string BucketName = "tc2photos";
        public const int MaxActiveTransferTasks = 4;

        /// <summary>
        /// These come back as PermissionMSG.Code and tell a contacts answer from a storage answer.
        /// </summary>
        public const int ANDROID_PERM_CONTACTS_REQCODE = 100;
        public const int ANDROID_PERM_STORAGE_REQCODE = 200;

        public static class Ads
        {
            public const string AdmobAppID = "ca-app-pub-0000000000000000~0000000000";
            public const string AdmobInterstitial = "ca-app-pub-0000000000000000/0000000000";
        }

        public enum MSGS
        {
            ViewAddedToParent,
            SettingsLoaded,
            PermissionGranted,
            UploadFinished,
            ReceiveFinished
        }

        /// <summary>
        /// SecureStorage keys.
        /// </summary>
        public enum SS
        {
            CurrentJobID,
            Rated
        }

        public enum ProductID
        {
            /// <summary>
            /// Each name, via ToString, is the id passed to CVBilling.CheckPurchase, and with SS in
            /// front it is a SecureStorage key.
            /// </summary>
            unlockunlimitedall,
            unlockunlimitedcontacts,
            unlockunlimitedfiles
        }

        /// <summary>
        /// CVData setting names; XXX stands for the platform (see AsSetting).
        /// </summary>
        public enum Settings
        {
            /// <summary>
            /// Each new name needs the XXX part for AsSetting to put the platform in.
            /// </summary>
            CT2_XXX_AskToUpgrade,
            CT2_XXX_LimitContacts,
            CT2_XXX_LimitFilesNo,
            CT2_XXX_LimitFileSize,
            CT2_XXX_FreePercent,
            CT2_XXX_PaidCountries,
            CT2_XXX_ShowAds,
            CT2_XXX_ShowRateOnHome,
            CT2_XXX_ShowCatForContacts,
            CT2_XXX_ShowCatForFiles,
            CT2_XXX_UseFAN,
            CT2_XXX_CollectReviews,
            CT2_XXX_ExtensiveErrorLog,
            CT2_XXX_AdsGraceMinutes
        }

        public enum FileType
        {
            Photo,
            Video,
            File
        }
    }
}
