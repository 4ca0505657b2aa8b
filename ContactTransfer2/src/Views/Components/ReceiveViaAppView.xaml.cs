/*
 * Shows a compiled XAML content view whose bindings read from the ReceiveViaAppVM handed to its
 * constructor.
 */
namespace ContactTransfer2.Views.Components
{
    using ContactTransfer2.ViewModels;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using FFImageLoading.Forms;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiveViaAppView : ContentView, INavBarView
    {
        MainPageVM _mainVM;
        public ReceiveViaAppView(ReceiveViaAppVM receiveViaAppVM)
        {
            InitializeComponent();
            // Each XAML binding that has no source of its own resolves against this view model.
            BindingContext = receiveViaAppVM;
        }
    }
}
