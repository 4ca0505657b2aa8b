namespace ContactTransfer2.DepServices
{
    /// <summary>
    /// The platform's interstitial ads.
    /// </summary>
    public interface IAdsService
    {
        void ShowAd();
    }
}
