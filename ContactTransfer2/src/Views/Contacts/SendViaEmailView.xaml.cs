/*
 * Xamarin.Forms content view that builds its compiled XAML layout and binds it to a
 * caller-supplied SendViaEmailVM.
 */
using ContactTransfer2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ContactTransfer2.Views.Contacts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendViaEmailView : ContentView
    {
        public SendViaEmailView(SendViaEmailVM sendViaEmailVM)
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so the elements created from XAML inherit this
            // view model as their binding source.
            BindingContext = sendViaEmailVM;
        }
    }
}
