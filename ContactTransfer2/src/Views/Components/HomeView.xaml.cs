/*
 * A XAML-compiled content view that takes a home view model as its binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ContactTransfer2.ViewModels;

namespace ContactTransfer2.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentView
    {
        public HomeView(HomeVM homeVM)
        {
            InitializeComponent();

            // Bindings declared in the XAML resolve against this view model, and child elements
            // inherit it.
            BindingContext = homeVM;
        }
    }
}
