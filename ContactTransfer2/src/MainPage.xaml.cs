/*
 * Builds the main page from XAML, binds a MainPageVM given its grid and the page, then sets the
 * first row's height per platform.
 */
namespace ContactTransfer2
{
    using System.ComponentModel;
    using ContactTransfer2.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            // Must run first, since it creates gridCurrentView and FirstRow, which are used below.
            this.InitializeComponent();
            this.BindingContext = new MainPageVM(this.gridCurrentView, this);
            // iOS gets 45; any other platform gets 28.
            this.FirstRow.Height = Device.RuntimePlatform == "iOS" ? 45 : 28;
        }
    }
}
