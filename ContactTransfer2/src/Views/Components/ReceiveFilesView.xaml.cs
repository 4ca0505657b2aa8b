/*
 * Builds this view from its compiled XAML and binds it to the view model passed to the
 * constructor.
 */
using ContactTransfer2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ContactTransfer2.Translation;

namespace ContactTransfer2.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiveFilesView : ContentView, INavBarView
    {
        MainPageVM _mainVM;

        public ReceiveFilesView(ReceiveFilesVM receiveFilesVM)
        {
            InitializeComponent();

            // Assigned after InitializeComponent, once the XAML elements exist for the bindings to
            // attach to.
            BindingContext = receiveFilesVM;           
        }
    }
}
