/*
 * Code-behind for a compiled XAML view; the caller supplies the view model its bindings resolve
 * against.
 */
using ContactTransfer2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Files
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectFilesTypeView : ContentView
    {
        public SelectFilesTypeView(SelectFilesTypeVM selectFilesTypeVM)
        {
            // Builds the XAML-declared controls before the view model is attached.
            InitializeComponent();
            BindingContext = selectFilesTypeVM;
        }
    }
}
