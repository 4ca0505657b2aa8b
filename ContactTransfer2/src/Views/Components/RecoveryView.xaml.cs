/*
 * Displays the compiled XAML layout, data-bound to a RecoveryVM supplied by the caller.
 */
using ContactTransfer2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecoveryView : ContentView
    {
        public RecoveryView(RecoveryVM recoveryVM)
        {
            InitializeComponent ();

            // Bindings declared in the XAML resolve against this view model.
            BindingContext = recoveryVM;
        }
    }
}
