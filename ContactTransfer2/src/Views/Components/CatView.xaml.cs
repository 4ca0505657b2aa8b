/*
 * Shows a CatVM through a compiled-XAML content view, binding its elements to the view model given
 * to the constructor.
 */
using ContactTransfer2.ViewModels;
using ContactTransfer2.Helpers.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatView : ContentView
    {
        public CatView(CatVM vm)
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so the XAML-created elements exist when their
            // bindings resolve.
            BindingContext = vm;
        }
    }
}
