/*
 * Wraps an ActionMessageVM in a XAML content view for the nav bar, storing the view model as its
 * binding context.
 */
using ContactTransfer2.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ContactTransfer2.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionMessageView : ContentView, INavBarView
    {
        public ActionMessageVM GetVM()
        {
            // The cast fails if BindingContext is later set to another type.
            return (ActionMessageVM)BindingContext;
        }
        public ActionMessageView(ActionMessageVM actionMessageVM)
        {
            InitializeComponent();

            // Assigned after InitializeComponent, so the XAML bindings resolve against this view
            // model.
            BindingContext = actionMessageVM;
            
        }
    }
}
