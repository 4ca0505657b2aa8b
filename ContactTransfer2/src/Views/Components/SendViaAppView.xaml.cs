/*
 * Loads the send-via-app component's XAML layout and binds it to the supplied view model.
 */
using ContactTransfer2.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ContactTransfer2.Views.Components
{
    public partial class SendViaAppView : ContentView, INavBarView
    {
        public SendViaAppView(SendViaAppVM sendViaAppVM)
        {
            InitializeComponent();
            // Child elements created by InitializeComponent inherit this context for their
            // bindings.
            BindingContext = sendViaAppVM;
        }
    }
}
