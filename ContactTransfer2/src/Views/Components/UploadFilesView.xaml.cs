/*
 * Binds the view to the given upload view model and calls that model's OnAppearing each time the
 * view is attached to a parent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ContactTransfer2.ViewModels;

namespace ContactTransfer2.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadFilesView : ContentView
    {
        public UploadFilesView(UploadFilesVM uploadFilesVM)
        {
            InitializeComponent();
            BindingContext = uploadFilesVM;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // OnParentSet also runs on removal, when Parent is null; that case is skipped.
            if (Parent != null)
            {
                ((UploadFilesVM)BindingContext).OnAppearing();
            }
        }
    }
}
