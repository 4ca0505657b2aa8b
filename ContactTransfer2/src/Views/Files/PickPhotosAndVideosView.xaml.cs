/*
 * Shows the photo and video picker, bound to the given view model, and calls that view model's
 * OnAppearing each time the view gains a parent.
 */
using ContactTransfer2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Files
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickPhotosAndVideosView : ContentView
    {
        public PickPhotosAndVideosView(PickPhotosAndVideosVM pickPhotosVM)
        {
		    InitializeComponent();
            BindingContext = pickPhotosVM;
        }

        protected override void OnParentSet()
	    {
            base.OnParentSet();
            // Parent is null when the view is detached, so OnAppearing runs only on attach.
            if (Parent != null)
            {
                ((PickPhotosAndVideosVM)BindingContext).OnAppearing();
            }
        }
    }
}
