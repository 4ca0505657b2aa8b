namespace ContactTransfer2.Views
{
    /// <summary>
    /// Marks a view shown above the main page's Back/Next bar.
    /// </summary>
    public interface INavBarView
    {
    }
}
