/*
 * A compiled XAML view whose bindings come from the LimitationVM passed to its constructor.
 */
using ContactTransfer2.Translation;
using ContactTransfer2.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LimitationView : ContentView
    {
        public LimitationView(LimitationVM limitationVM)
        {
            InitializeComponent();
            // Child elements inherit this binding context, so bindings in the XAML without their
            // own source resolve against the view model.
            BindingContext = limitationVM;
        }
    }
}
