/*
 * Builds the view from compiled XAML and binds it to the send/receive view model that the caller
 * passes in.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ContactTransfer2.ViewModels;
using ContactTransfer2.Translation;
using FFImageLoading.Svg.Forms;

namespace ContactTransfer2.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendReceiveView : ContentView, INavBarView
    {
        public SendReceiveView(SendReceiveVM sendReceiveVM)
        {
            InitializeComponent();
            // Child elements built by InitializeComponent inherit this context unless they set
            // their own.
            BindingContext = sendReceiveVM;
        }
    }
}
