/*
 * Builds the compiled XAML modal page, then binds it to the view model passed into its
 * constructor.
 */
using ContactTransfer2.ViewModels.Modals;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RateUsPage : ContentPage
    {
        public RateUsPage(RateUsVM rateUsVM)
        {
            InitializeComponent();

            // Set after InitializeComponent, so the XAML bindings read from this view model.
            BindingContext = rateUsVM;
        }
    }
}
