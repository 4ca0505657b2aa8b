/*
 * Builds a modal page bound to the given view model and sets a price label whose text depends on
 * the runtime platform.
 */
using ContactTransfer2.ViewModels.Modals;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradePage : ContentPage
    {
        public UpgradePage(UpgradePageVM upgradePageVM)
        {
            // Must run before lblAll is touched, since it creates the XAML-named controls.
            InitializeComponent();
            BindingContext = upgradePageVM;

            // iOS gets "$2.99"; every other platform gets "$2.49".
            lblAll.Text = Device.RuntimePlatform == Device.iOS ? "$2.99" : "$2.49";
        }
        
    }
}
